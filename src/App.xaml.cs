using System;
using System.Windows;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Runs before the window of StartupUri opens: sets up the user folders, puts the shipped
        /// files in place and loads the config and the component library.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            BcPathManager.Init();
            BcPathManager.Instance.PlaceShippedFiles(AppDomain.CurrentDomain.BaseDirectory);
            BcConfig.Instance.Load();
            BcComponentManager.Instance.LoadComponents();
            base.OnStartup(e);
        }
    }
}
