/*
 * A three-page preference wizard shown as a modal dialog, followed by a check that shows the
 * release notes after an upgrade. The pages are created when the window loads. Setting ActivePage
 * clamps the index, moves the frame to that page and raises one change notification for all
 * properties, which refreshes the OK, Next and Prev button states. On OK every page is validated
 * and then every page is saved, stopping at the first failure and jumping to that page. On success
 * the welcome hint is turned off and the default config is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using lanbevo.Properties;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for WelcomePrefWindow.xaml
    /// </summary>
    public partial class WelcomePrefWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays -1 until Window_Loaded adds the pages and sets it to 0.
        /// </summary>
        int activePage = -1;
        /// <summary>
        /// Clamps to the page range. With 3 pages, 5 becomes 2 and -1 becomes 0. Setting the
        /// current value again does nothing.
        /// </summary>
        public int ActivePage 
            { 
                get 
                { 
                    return activePage; 
                }
                set 
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    else if (value >= pages.Count)
                    {
                        value = pages.Count - 1;
                    }
                    if (activePage != value)
                    {
                        activePage = value;
                        Navigate();
                        NotifyPropertyChanged();
                    }
                }   
            }


        List<Page> pages;

        private static BcHints.eHints hint = BcHints.eHints.Welcome_pref_conf;
        public static void Show(Window owner)
        {
            // Once the wizard has been completed the hint is off, and only the upgrade check runs.
            if(!BcHints.IsShowHint(hint))
            {
                CheckForUpgrade(owner);
                return;
            }

            WelcomePrefWindow wizard = new WelcomePrefWindow();
            if(owner != null)
                wizard.Owner = owner;
            wizard.ShowDialog();
            CheckForUpgrade(owner);
        }

        private static bool CheckForUpgrade(Window owner)
        {
            bool ret = false;
            try
            {
                // An empty stored version or an older stored version both count as an upgrade. The
                // current version is then stored, so the next check compares against it.
                if (Settings.Default.UpgradeCheck == null || Settings.Default.UpgradeCheck.Length == 0)
                {
                    ret = true;
                }
                else if (BcPathManager.IsOldVersion(Settings.Default.UpgradeCheck))
                {
                    ret = true;
                }
                if (ret)
                {
                    Settings.Default.UpgradeCheck = BcPathManager.ProgramVersion();
                    DocViewerWindow.ShowReleaseNotes(owner);
                }
            }
            catch (System.Exception exc)
            {
                BcMessageBox.ShowError(owner, exc.Message.ToString());
            }
            return ret;
        }

        public WelcomePrefWindow()
        {
            pages = new List<Page>();
            InitializeComponent();
        }

        public Visibility Visibility_OK 
            { get 
                { 
                    // OK appears only on the last page, and Next appears on all the others.
                    if(ActivePage != pages.Count-1)
                    { 
                        return Visibility.Collapsed; 
                    }
                return Visibility.Visible;  
                } 
            }

        public Visibility Visibility_Next 
            { get 
                { 
                    if(ActivePage >= pages.Count-1)
                    { 
                        return Visibility.Collapsed; 
                    }
                return Visibility.Visible;  
                } 
            }
        
        public bool IsEnabled_Prev { get { return (ActivePage > 0); } }
        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged()
        {
            if (this.PropertyChanged != null)
            {
                // A null property name tells bindings that all properties changed. That is how the
                // computed Visibility and IsEnabled properties get read again.
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.pageFrame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;

            this.pages.Add(new WelcomePrefPage1());
            this.pages.Add(new WelcomePrefPage2());
            this.pages.Add(new WelcomePrefPage3());

            this.ActivePage = 0;
        }

        private void Navigate()
        {
            if (ActivePage < 0 || ActivePage >= pages.Count)
            {
                throw new Exception("Invalid activePage");
            }

            this.pageFrame.NavigationService.Navigate(pages[ActivePage]);
        }

        private bool Validate()
        {
            bool ret = true;
            // Stops at the first page whose Validate throws and makes that page active so the user
            // sees it. The exception itself is discarded.
            for (int i = 0; i < pages.Count && ret != false; i++)
            {
                try
                {
                    ((IBcWizPage)pages[i]).Validate();
                }
                catch (Exception )
                {
                    ret = false;
                    this.ActivePage = i;
                }
            }
            return ret;
        }

        private bool Save()
        {
            bool ret = true;
            // Pages before a failing one have already saved; the failing page is shown and the
            // loop stops.
            for (int i = 0; i < pages.Count && ret != false; i++)
            {
                try
                {
                    ((IBcWizPage)pages[i]).Save();
                }
                catch (Exception )
                {
                    ret = false;
                    this.ActivePage = i;
                }
            }
            return ret;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            if (Validate() && Save())
            {
                // The hint is switched off before SaveDefault so that the saved hints include it.
                // If SaveDefault throws, DialogResult is not set.
                BcHints.SetShowHint(hint, false);
                BcConfig.Instance.SaveDefault();
                this.DialogResult = true;
            }
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // Moving past the last page is clamped by the setter.
            this.ActivePage += 1;
        }

        private void buttonPrev_Click(object sender, RoutedEventArgs e)
        {
            this.ActivePage -= 1;
        }


    }
}
