/*
 * Welcome-wizard page for choosing a game system from the configured list. Reload copies the saved
 * setting into YourGameSystem, which raises a change notification for the bound controls, and Save
 * writes that property back to the settings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for WelcomePrefPage3.xaml
    /// </summary>
    public partial class WelcomePrefPage3 : System.Windows.Controls.Page, IBcWizPage, INotifyPropertyChanged
    {
        private ObservableCollection<string> gameSystems;
        public ObservableCollection<string> GameSystems
        {
            get { return gameSystems; }
        }

        private string yourGameSystem;
        public string YourGameSystem
        {
            // An empty setting shows as the "none" entry of the list, as in the preferences.
            get
            {
                if (yourGameSystem == null || yourGameSystem.Length == 0)
                {
                    // Because the substitute is stored in the field, Save writes it back, so an
                    // empty setting is saved as this entry.
                    yourGameSystem = BCIPRight.NO_STANDARD_GAME;
                }
                return yourGameSystem;
            }
            set { yourGameSystem = value; NotifyPropertyChanged(); }
        }

        public WelcomePrefPage3()
        {
            gameSystems = BcConfig.Instance.IpRights.GameSystems;
            InitializeComponent();
            Reload();
        }

        #region IBcWizPage Members

        public void Reload()
        {
            YourGameSystem = lanbevo.Properties.Settings.Default.YourGameSystem;
        }

        /// <summary>
        /// Any choice from the list is accepted, so there is nothing to check.
        /// </summary>
        public void Validate()
        {
        }

        public void Save()
        {
            lanbevo.Properties.Settings.Default.YourGameSystem = YourGameSystem;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged()
        {
            // A null property name tells listeners that every property may have changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }
    }
}
