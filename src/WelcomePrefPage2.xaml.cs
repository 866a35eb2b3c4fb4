/*
 * Wizard page for the user's name, URL and license: the constructor fills the license list from
 * the shared config and loads the three values from application settings, and Save copies them
 * back to the settings object without persisting it. Setters raise PropertyChanged with a null
 * name, which tells bindings that every property changed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;

namespace lanbevo {
    /// <summary>
    /// Interaction logic for WelcomePrefPage2.xaml
    /// </summary>
    public partial class WelcomePrefPage2 : System.Windows.Controls.Page, IBcWizPage, INotifyPropertyChanged {

        private ObservableCollection<String> licensesHuman;

        private string yourName;
        public string YourName { 
            get { return yourName; } 
            set { yourName = value; NotifyPropertyChanged(); } 
        }

        private string yourURL;
        public string YourURL { 
            get { return yourURL; } 
            set { yourURL = value; NotifyPropertyChanged(); } 
        }

        private string yourLicense;
        public string YourLicense {
            // An empty or missing license reads back as the no-license constant, and the getter
            // stores it in the field, so a later Save writes that constant.
            get { if ((yourLicense == null) || (yourLicense.Length == 0)) { yourLicense = BCIPLicense.NO_LICENSE_SPECIFIED; }
                return yourLicense;
            }
            set { yourLicense = value; NotifyPropertyChanged(); }
        }
        
        public WelcomePrefPage2() {
            InitializeComponent();
            licensesHuman = BcConfig.Instance.IpRights.LicensesHuman;
            unit_YourLicense.ItemsSource = licensesHuman;
            
            Reload(); // load the settings
        }
        /// <summary>
        /// Writes the fields directly, bypassing the setters, so no PropertyChanged is raised here.
        /// </summary>
        public void Reload() {
             yourName = lanbevo.Properties.Settings.Default.YourName;
            yourURL = lanbevo.Properties.Settings.Default.YourURL; // could be empty, doesn't matter
            yourLicense = lanbevo.Properties.Settings.Default.YourLicense;
        }

        public void Validate() {
        }

        public void Save() {
            lanbevo.Properties.Settings.Default.YourName = yourName;
            lanbevo.Properties.Settings.Default.YourURL = yourURL;
            lanbevo.Properties.Settings.Default.YourLicense = yourLicense;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged() {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

    }
}
