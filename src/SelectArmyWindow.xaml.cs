/*
 * Lets the user pick one of the two armies in a saved game file. SelectArmy asks for a path, loads
 * the game, and fills the dialog with the names of ArmyA and ArmyB in that order. It then copies
 * the chosen army into the army passed in. It returns true only after that copy. It returns false
 * when the file dialog is cancelled, when the dialog closes without OK, or when an error is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TWWPFUtilityLib;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for SelectArmyWindow.xaml
    /// </summary>
    public partial class SelectArmyWindow : Window
    {
        public static bool SelectArmy(Window owner, BcArmy army)
        {
            bool ret = false;
            try
            {
                string p = null;
                if (BcPathManager.OpenDialog(ref p) == true)
                {
                    BcGame game = new BcGame();
                    game.LoadFromFile(p);

                    SelectArmyWindow d = new SelectArmyWindow();
                    // Order matters: index 0 maps to ArmyA below and any other index to ArmyB.
                    // Names must be added before ShowDialog, since Window_Loaded copies them into
                    // the list box.
                    d.armyNames.Add(game.ArmyA.Name);
                    d.armyNames.Add(game.ArmyB.Name);

                    d.Owner = owner;
                    bool? result = d.ShowDialog();

                    if (result != null && (bool)result == true)
                    {
                        BcArmy selected = null;
                        if (d.selectedArmy == 0) { selected = game.ArmyA; }
                        else { selected = game.ArmyB; }

                        if (selected != null)
                        {
                            army.CopyFrom(selected);
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(owner, ex.Message.ToString());
                ret = false;
            }
            return ret;
        }
        private List<string> armyNames;
        private int selectedArmy = -1;

        public SelectArmyWindow()
        {
            armyNames = new List<string>();
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string s in armyNames)
            {
                this.listBoxNames.Items.Add(s);
            }
            if (armyNames.Count > 0)
            {
                this.listBoxNames.SelectedIndex = 0;
            }

        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            selectedArmy = this.listBoxNames.SelectedIndex;
            // With no selection the dialog stays open, so a true result always comes with an index
            // of 0 or more.
            if (selectedArmy >= 0)
            {
                this.DialogResult = true;
            }
        }

        private void listBoxNames_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            buttonOK_Click(sender, new RoutedEventArgs());
        }
    }
}
