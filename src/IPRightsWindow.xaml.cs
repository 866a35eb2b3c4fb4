/*
 * Edits a list of IP rights on a private copy. Setting IpRights stores a clone, so the caller's
 * set changes only if the caller reads IpRights back after the dialog returns true. Add and Edit
 * open an IPRightWindow for one right each. The move buttons reorder through ChangeRightOrder and
 * keep the moved right selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWWPFUtilityLib;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for IPRightsWindow.xaml
    /// </summary>
    public partial class IPRightsWindow : Window
    {
        private BCIPRights ipRights;
        public BCIPRights IpRights { get { return ipRights; } set { ipRights = (BCIPRights)value.Clone(); } }

        public IPRightsWindow()
        {
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When no set was assigned before the window is shown, the dialog edits a new empty
            // one.
            if (ipRights == null) { ipRights = new BCIPRights(); }
            this.listBoxRights.ItemsSource = ipRights.Rights;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            IPRightWindow dwindow = new IPRightWindow();
            dwindow.Owner = this;
            bool? ret = dwindow.ShowDialog();
            if (ret != null && (bool)ret == true) { ipRights.Add(dwindow.IpRight); }
        }


        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the item is null and Remove finds nothing, so the list is
            // unchanged.
            ipRights.Rights.Remove((BCIPRight)this.listBoxRights.SelectedItem);
        }

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            BCIPRight r = (BCIPRight)this.listBoxRights.SelectedItem;
            if ( r != null)
            {
                IPRightWindow dwindow = new IPRightWindow();
                dwindow.IpRight = r;
                dwindow.Owner = this;
                bool? ret = dwindow.ShowDialog();
                if (ret != null && (bool)ret == true)
                {
                    // The edited values are copied into the existing object, so the list keeps the
                    // same instance at the same position.
                    r.Copy(dwindow.IpRight);
                }
            }
        }

        private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 with no selection, and ChangeRightOrder answers that with -1, so
            // the selection is left alone.
            int index = ipRights.ChangeRightOrder(this.listBoxRights.SelectedIndex, -1);
            if (index > -1)
            {
                this.listBoxRights.SelectedIndex = index;
            }
        }

        private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            int index = ipRights.ChangeRightOrder(this.listBoxRights.SelectedIndex, 1);
            if (index > -1)
            {
                this.listBoxRights.SelectedIndex = index;
            }
        }

        private void listBoxRights_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            buttonEdit_Click(sender, new RoutedEventArgs());
        }

    }
}
