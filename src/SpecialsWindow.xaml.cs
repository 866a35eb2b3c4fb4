/*
 * Edits a unit's special models on a clone, so the original unit changes only when OK passes
 * validation and CopySpecialsFrom copies the clone's specials back. The add, duplicate, delete and
 * reorder buttons call the clone's methods, most of which return the index the list box should
 * select next. The name combo lists the sorted special-model names gathered from the army and,
 * when a game is given, from the game as well. Selecting a model that has its own colors shows
 * them in the preview control. The color editor opens on the selected model's colors and receives
 * the table color.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for SpecialsWindow.xaml
    /// </summary>
    public partial class SpecialsWindow : Window
    {
        private bool internalSelection = false;
        private Boolean isClosing = false;
        private BcUnit unit;
        private BcUnit workingUnit;
        private BcGame game;
        private BcArmy army;
        private List<String> specialNames;
        private System.Windows.Media.Color tableColor;

        //constructor
        public SpecialsWindow( BcUnit u, BcGame g, BcArmy a)
        {
            unit = u;
            game = g;
            army = a;
            // Edits act on this clone and its Specials list, so cancelling the window leaves the
            // original unit untouched.
            workingUnit = (BcUnit)unit.Clone();
            // The window can be opened without a game, in which case the default table color is
            // used and only the army supplies model names.
            if (game != null)
            {
                tableColor = game.Table.BaseColor;
            }
            else
            {
                tableColor = BcTable.DefaultTableColor();
            }
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = String.Format("Special Models of {0}", workingUnit.DisplayName);
            LoadNamesIntoCombo();
            listBoxModels.ItemsSource = workingUnit.Specials;
            // Selecting the first model gives the editor something to show. An empty list leaves
            // nothing selected.
            if (workingUnit.Specials.Count > 0)
            {
                listBoxModels.SelectedIndex = 0;
            }
        }

        // event handlers - Buttons
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int sel = listBoxModels.SelectedIndex;
                workingUnit.Specials.Remove((BcSpecialModel)listBoxModels.SelectedItem);
                // Keeps the selection near the removed item. For example, deleting index 2 of
                // three models leaves two, so the selection moves to 1; deleting the only model
                // gives -1, which clears the selection.
                if (sel >= workingUnit.Specials.Count)
                {
                    sel = workingUnit.Specials.Count - 1;
                }
                listBoxModels.SelectedIndex = sel;
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowWarning(this, ex.Message.ToString());
            }
        }

        private void buttonDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int sel = listBoxModels.SelectedIndex;
                // Duplication needs a selected model; with none selected, the button does nothing.
                if (sel > -1)
                {
                    listBoxModels.SelectedIndex = workingUnit.AddDuplicateSpecial((BcSpecialModel)listBoxModels.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowWarning(this, ex.Message.ToString());
            }
        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            listBoxModels.SelectedIndex = workingUnit.AddSpecial();
        }

        private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            int newPosition = workingUnit.ChangeSpecialOrder(listBoxModels.SelectedIndex, -1);
            // A negative result leaves the current selection as it was.
            if (newPosition > -1)
            {
                listBoxModels.SelectedIndex = newPosition;
            }
        }

        private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            int newPosition = workingUnit.ChangeSpecialOrder(listBoxModels.SelectedIndex, 1);
            if (newPosition > -1)
            {
                listBoxModels.SelectedIndex = newPosition;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure in either check throws, so the error is shown, nothing is copied back
                // and the dialog stays open.
                BcCommonUtils.CheckAllFieldsAreValid(this);
                workingUnit.ValidityCheck();
                // copy the working stuff back to the original
                unit.CopySpecialsFrom(workingUnit);
                isClosing = true;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }
        //-------------------------------------------------
        private void LoadNamesIntoCombo()
        {
            // load the current names from units' and game
            specialNames = new List<string>();
            army.GetSpecialModelNames(ref specialNames);
            if (game != null)
            {
                game.GetSpecialModelNames(ref specialNames);
            }
            // Sorting gives the user an alphabetical list, whatever order the army and game
            // returned the names in.
            specialNames.Sort();
            ComboBox.ItemsSource = specialNames;
        }
        //------------------------------------------------
        private void buttonEditColorsModel_Click(object sender, RoutedEventArgs e)
        {
            BcSpecialModel s = (BcSpecialModel)listBoxModels.SelectedItem;
            if (s != null)
            {
                // The model is marked as having its own colors before the editor opens, so this
                // holds however the editor is closed. The editor changes that model's colors on
                // the clone.
                s.HasOwnColor = true;
                ColorsDefnWindow ocolor = new ColorsDefnWindow(s.UnitColors,
                   tableColor, s.Label);
                ocolor.Owner = this;
                ocolor.ShowDialog();
            }
        }

        private void listBoxModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BcSpecialModel s = (BcSpecialModel)listBoxModels.SelectedItem;
            if (s != null)
            {
                // A model without its own colors leaves the preview showing whatever it held
                // before.
                if (s.HasOwnColor)
                {
                    ModelColorPreview.Label = s.Label;
                    ModelColorPreview.Colors = s.UnitColors;
                }
            }
        }

        private void checkBoxOwnColor_Checked(object sender, RoutedEventArgs e)
        {
            // Repeats the selection-change refresh so the preview follows the currently selected
            // model when the box is ticked.
            BcSpecialModel s = (BcSpecialModel)listBoxModels.SelectedItem;
            if (s != null)
            {
                if (s.HasOwnColor)
                {
                    ModelColorPreview.Label = s.Label;
                    ModelColorPreview.Colors = s.UnitColors;
                }
            }
        }
    }
}
