/*
 * Dialog with two choices: each button sets OptionChoice to 1 or 2 and sets DialogResult to true,
 * which closes a modally shown window so the caller can read OptionChoice.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanbevo {
    /// <summary>
    /// Interaction logic for SelectChoiceWindow.xaml
    /// </summary>
    public partial class SelectChoiceWindow : System.Windows.Window {

        /// <summary>
        /// Stays 0 if the window closes without a button click.
        /// </summary>
        public int OptionChoice;

        public SelectChoiceWindow() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

        }


        /// <summary>
        ///      Click Handlers
        /// </summary>
        private void buttonExportComplete_Click(object sender, RoutedEventArgs e) {
            this.OptionChoice = 1;
            this.DialogResult = true;
        }


        private void buttonExportSnaphot_Click(object sender, RoutedEventArgs e) {
            this.OptionChoice = 2;
            this.DialogResult = true;
        }
    }
}
