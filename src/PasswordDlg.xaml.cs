/*
 * Asks for a password twice in a modal window. On OK it checks that the entry is not blank, has at
 * least five characters and equals the confirmation. When all checks pass it stores the entry in
 * Password and closes with DialogResult true; otherwise it shows the error and stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
	/// <summary>
	/// Interaction logic for PasswordDlg.xaml
	/// </summary>
	public partial class PasswordDlg : Window
	{
        public string Password { get; set; }

        public PasswordDlg()
		{
			this.InitializeComponent();
		}
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String pv = PasswordBox.Password;
                // A whitespace-only entry is rejected even if it is five or more characters long,
                // and "abcd" is rejected for length.
                if (String.IsNullOrWhiteSpace(pv) || pv.Length < 5)
                    throw (new Exception("A password of at least five characters must be given"));
                if (pv != PasswordBoxConf.Password)
                    throw (new Exception("The confirmation does not match the password"));
                Password = pv;
                // Setting DialogResult closes a window opened with ShowDialog, so Password is set
                // only before a successful close.
                this.DialogResult = true;
            }
            catch(Exception ex)
            {
                // Password keeps its previous value, and the dialog stays open for another try.
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }
    }
}
