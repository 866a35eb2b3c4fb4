/*
 * Lets the user tick units of one army in a list, working directly on the army's units rather than
 * on a copy. Loading clears every selection, and the select-all box selects or clears all units at
 * once. OK closes the dialog with a true result only if at least one unit is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for SelectUnitWindow.xaml
    /// Use to allow someone to select units of an army
    /// </summary>
    public partial class SelectUnitWindow : Window
    {
        private BcArmy army;
        public SelectUnitWindow(BcArmy a)
        {
            army = a;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // deselect all units
            army.ClearSelected();
            listBoxUnits.ItemsSource = army.Units;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            int selCnt = 0;
            foreach (BcUnit u in army.Units)
            {
                if (u.IsSelected)
                {
                    selCnt += 1;
                }
            }
            if (selCnt == 0)
            {
                BcMessageBox.ShowWarning(this, "No units have been selected");
                // Returning without setting DialogResult keeps the window open so the user can
                // pick a unit.
                return;
            }
            this.DialogResult = true;
        }

        private void checkBoxSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxSelectAll.IsChecked == true)
            {
                army.SelectAllUnits();
            }
            else
            {
                army.ClearSelected();
            }
        }
    }
}
