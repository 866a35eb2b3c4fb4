/*
 * Shows the running assembly's version in the about window, and opens the link text block's text
 * when that block is clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates the named text block.
            VersionNumberTextBlock.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        #region Methods
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The shell opens the block's text; any exception is swallowed, so a failed launch
                // does nothing.
                Process.Start(urlwebsitetextblock.Text);
            }
            catch { }
        }
        #endregion
    }
}
