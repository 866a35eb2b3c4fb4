/*
 * Edits a private clone of an IP right in a dialog. On load it fills the level combo from the
 * item-type enum and lists the configured right and license templates, each after a leading "None"
 * entry. It preselects the entries whose template names match the edited right and binds the main
 * panel to the clone. Picking a template copies its settings into the clone. OK runs the clone's
 * validity check and closes with a true result, or shows the exception message and keeps the
 * dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for IPRightWindow.xaml
    /// </summary>
    public partial class IPRightWindow : Window
    {
        public BCIPRight IpRight
        {
            get
            {
                return ipRight;
            }
            set
            {
                // The setter stores a clone, so edits made in the dialog never reach the caller's
                // object; the caller reads the edited copy back through the getter.
                ipRight = (BCIPRight)value.Clone();
            }
        }

        BCIPRight ipRight = null;
        /// <summary>
        /// True while Window_Loaded fills the combos or a template is being copied, so the
        /// SelectionChanged handlers ignore selections that the code itself makes.
        /// </summary>
        bool selectionInProgress;
        public IPRightWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BcCommonUtils.LoadEnumIntoList<BCIPRight.ItemType>(comboBoxLevel);
            if (ipRight == null)
            {
                ipRight = new BCIPRight();
            }
            selectionInProgress = true;

            // Slot 0 holds "None", so template entries start at index 1; a match on the third
            // configured right selects index 3, and no match leaves "None" selected.
            int index = 1;
            int selectedIndex = 0;
            comboTemplate.Items.Add("None");
            foreach (BCIPRight r in BcConfig.Instance.IpRights.Rights)
            {
                comboTemplate.Items.Add(r.TemplateName);
                if (this.ipRight.TemplateName == r.TemplateName)
                {
                    selectedIndex = index;
                }
                index++;
            }
            comboTemplate.SelectedIndex = selectedIndex;

            index = 1;
            selectedIndex = 0;
            comboLicenseTemplate.Items.Add("None");
            foreach (BCIPLicense r in BcConfig.Instance.IpRights.Licenses)
            {
                comboLicenseTemplate.Items.Add(r.TemplateName);
                if (this.ipRight.License.TemplateName == r.TemplateName)
                {
                    selectedIndex = index;
                }
                index++;
            }
            comboLicenseTemplate.SelectedIndex = selectedIndex;

            // The panel is bound only after the clone exists, so the bindings and the template
            // handlers act on the same object.
            stackPanelMain.DataContext = this.ipRight;
            selectionInProgress = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ValidityCheck reports failure by throwing; the catch shows its message and
                // leaves DialogResult unset, so the window stays open.
                this.ipRight.ValidityCheck();
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void comboTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectionInProgress == false)
            {
                if (comboTemplate.SelectedIndex >= 0)
                {
                    // This stays set while Copy overwrites the right, so any selection change
                    // raised meanwhile is ignored.
                    selectionInProgress = true;
                    string s = comboTemplate.SelectedItem.ToString();
                    BCIPRight r = BcConfig.Instance.IpRights.FindRight(s);
                    if (r != null)
                    {
                        ipRight.Copy(r);
                    }
                    selectionInProgress = false;
                }
            }
        }

        private void comboLicenseTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectionInProgress == false)
            {
                if (comboLicenseTemplate.SelectedIndex >= 0)
                {
                    string s = comboLicenseTemplate.SelectedItem.ToString();
                    BCIPLicense l = BcConfig.Instance.IpRights.FindLicense(s);
                    // A name that FindLicense can't resolve clears the license, whereas the
                    // right-template handler leaves the right unchanged in that case.
                    if (l != null)
                    {
                        ipRight.License.Copy(l);
                    }
                    else
                    {
                        ipRight.License.Clear();
                    }
                }
            }
        }
    }
}
