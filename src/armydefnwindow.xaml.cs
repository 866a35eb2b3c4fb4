/*
 * Edits an army in a dialog by working on a deep copy of the army passed in. The unit list, combos
 * and colour previews are all bound to that copy, and the original is written only in the OK
 * handler: it copies the clone back with CopyFrom after the field and army checks pass. Buttons
 * add, duplicate, delete, reorder and import units, and load units from or save them to named army
 * templates kept by BcConfig. The internalSelection and isClosing flags make the selection
 * handlers skip changes the code makes itself or makes while closing. A template picked by hand
 * from the combo overwrites the working army from that template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms;

namespace lanbevo
{
    public partial class ArmyDefnWindow : Window
    {
        /// <summary>
        /// The caller's army: here it is read for IsTemplate and ArmyId and written only by
        /// CopyFrom on OK.
        /// </summary>
        BcArmy army;
        /// <summary>
        /// Every edit goes to this clone, so closing without OK leaves the caller's army untouched.
        /// </summary>
        BcArmy workingArmy;
        /// <summary>
        /// May be null; it is used for the table colour and passed on to SpecialsWindow.
        /// </summary>
        BcGame game;
        /// <summary>
        /// While true, the template and category selection handlers return at once, so selections
        /// set in code don't copy a template or write a category.
        /// </summary>
        bool internalSelection = false;
        /// <summary>
        /// Set by the caller and passed to CopyFromTemplate when a template is chosen.
        /// </summary>
        public bool isNewGame = false;
        /// <summary>
        /// Raised just before DialogResult is set, so selection events fired after the commit
        /// change nothing.
        /// </summary>
        bool isClosing = false;
        /// <summary>
        /// Background colour handed to every colour dialog this window opens.
        /// </summary>
        Color tableColor;

        /// <summary>
        /// After a true DialogResult this holds the committed values.
        /// </summary>
        public BcArmy Army { get { return army; } }
        public BcArmy WorkingArmy { get { return workingArmy; } }

        public ArmyDefnWindow(BcArmy a)
        {
            //Construct
            army = a;
            workingArmy = (BcArmy)army.Clone(); // deep copy
            game = workingArmy.Game;
            // An army with no game falls back to the default table colour.
            tableColor = game != null ? game.Table.BaseColor : BcTable.DefaultTableColor();
            // The named controls exist only after InitializeComponent, so the combos are filled
            // and the data context is set after it.
            InitializeComponent();

            LoadComboboxes();
            MainGrid.DataContext = workingArmy;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the first unit here also runs listBoxUnits_SelectionChanged, which that
            // flag does not guard.
            LoadUnits();

            // Covers the template combo reload and the category ItemsSource assignment below, both
            // of which raise selection events.
            internalSelection = true;

            //Template or not
            if (army.IsTemplate == true)
            {
                // A template army gets no template controls, so nothing here can load from, save
                // to or create another template while one is being edited.
                this.buttonCreateTemplate.Visibility = Visibility.Hidden;
                this.buttonLoadFromTemplate.Visibility = Visibility.Hidden;
                this.buttonSaveToTemplate.Visibility = Visibility.Hidden;
                this.labelTemplateCombo.Visibility = Visibility.Hidden;
                this.combo_Templates.Visibility = Visibility.Hidden;

                this.Title = "Template Definition";
                this.labelName.Content = "Template:";
            }
            else
            {
                ReloadTemplateCombo();
            }

            unit_Category.ItemsSource = BcConfig.Instance.UnitCategoriesWithEditItem;
           
            // Army id 0 is labelled A and any other id is labelled B, the same rule the army
            // colour dialog uses.
            ArmyColorPreview.Label = (WorkingArmy.ArmyId == 0 ? "A" : "B");
            ArmyColorPreview.Colors = WorkingArmy.UnitColors;

            internalSelection = false;

            if (workingArmy.Units.Count == 0)
            {
                // The hint appears only for an army with no units, after the flag is lowered.
                BcHintBox.Show(BcHints.eHints.NewArmyDef, this);
            }
        }

        private void ReloadTemplateCombo()
        {
            // A fresh collection is built on each call, so a template just created shows up in the
            // combo.
            ObservableCollection<string> templates = new ObservableCollection<string>();

            // Reload army template collection
            foreach (string t in BcConfig.Instance.ArmyTemplateNames)
            {
                templates.Add(t);
            }

            combo_Templates.ItemsSource = templates;
            combo_Templates.SelectedItem = workingArmy.ActiveTemplate; // Set to templte we just made/saved to
        }


        private void LoadUnits()
        {
            // The list shows workingArmy.Units itself, so the list's SelectedIndex is an index
            // into that collection, which the add, move and delete handlers rely on.
            listBoxUnits.ItemsSource = workingArmy.Units;

            if (workingArmy.Units.Count > 0)
            {
                listBoxUnits.SelectedIndex = 0;
            }

            UpdateUnitColor();
        }

        private void LoadComboboxes()
        {
            // Have to load items in code if they exist in a resx file or the designer fails to render
            BcCommonUtils.LoadEnumIntoList<BcUnit.eBaseSize>(unit_BaseSize);
            // Each measurement-unit combo gets its own copy of the enum items.
            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxBaseMeasurmentUnit);
            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxFormationGapMeasurmentUnit);
            BcCommonUtils.LoadEnumIntoList<BcUnit.eLabelType>(combo_LabelType);
            BcCommonUtils.LoadEnumIntoList<BcUnit.eBaseShape>(comboBoxBaseShape);
            BcCommonUtils.LoadEnumIntoList<BcUnit.eFormation>(unit_Formation);
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int theIndex = listBoxUnits.SelectedIndex;
                // Refuses when the army has one unit or fewer, or when nothing is selected (index
                // -1); both cases show the same warning.
                if (workingArmy.Units.Count <= 1 || theIndex <= -1)
                {
                    throw new Exception("An army must contain at least one unit");
                }
                workingArmy.Units.Remove((BcUnit)listBoxUnits.SelectedItem);

                // Example: with 3 units and index 2 deleted, the count drops to 2 and theIndex is
                // clamped to 1.
                if (theIndex >= workingArmy.Units.Count)
                {
                    theIndex = workingArmy.Units.Count - 1; // set to last item if we deleted the last one
                }
                listBoxUnits.SelectedIndex = theIndex;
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
                int theIndex = listBoxUnits.SelectedIndex;
                if (theIndex > -1)
                {
                    // AddDuplicateUnit returns the index of the new copy, which becomes the
                    // selection.
                    listBoxUnits.SelectedIndex = workingArmy.AddDuplicateUnit((BcUnit)listBoxUnits.SelectedItem, false);
                }
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowWarning(this, ex.Message.ToString());
            }
        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            // AddUnit returns the index of the new unit, which is selected so it can be edited at
            // once.
            listBoxUnits.SelectedIndex = workingArmy.AddUnit();
        }

        private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // -1 moves the unit toward the top; a negative result leaves the selection as it is.
            int theIndex = workingArmy.ChangeUnitOrder(listBoxUnits.SelectedIndex, -1);
            if (theIndex > -1)
            {
                listBoxUnits.SelectedIndex = theIndex;
            }
        }

        private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            // +1 moves the unit toward the bottom, with the same rule for a negative result.
            int theIndex = workingArmy.ChangeUnitOrder(listBoxUnits.SelectedIndex, 1);
            if (theIndex > -1)
            {
                listBoxUnits.SelectedIndex = theIndex;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The bound fields are checked first, then the army's own rules; if either throws,
                // the error is shown, the dialog stays open and nothing is copied.
                BcCommonUtils.CheckAllFieldsAreValid(this);
                workingArmy.ValidityCheck();

                // Commit changes
                army.CopyFrom(workingArmy);
                // Setting DialogResult closes the window, so the flag must be raised before it.
                isClosing = true;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void buttonImportArmy_Click(object sender, RoutedEventArgs e)
        {
            // Imports into the working copy only, so they are kept only if OK follows.
            SelectArmyWindow.SelectArmy(this, workingArmy);
        }

        private void buttonImportArmyBuilder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = null;

                // OpenDialog fills filename through ref and returns true only when a file was
                // chosen.
                if (BcPathManager.OpenDialog(ref filename))
                {
                    // Do import
                    BcArmyBuilder builder = new BcArmyBuilder();

                    builder.Import(filename, workingArmy);
                }
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void buttonLoadFromTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no template selected, SelectedItem.ToString throws and the catch shows that
                // message.
                BcArmy t = BcConfig.Instance.ArmyTemplate(combo_Templates.SelectedItem.ToString());
                if (t == null)
                {
                    throw new Exception("Template not found");
                }

                // The units copied afterwards are those of the template whose IsSelected is true
                // when this dialog closes.
                SelectUnitWindow sw = new SelectUnitWindow(t);
                sw.Owner = this;
                bool? dialogResult = sw.ShowDialog();

                if (dialogResult == true)
                {
                    // Counts the copied units so that only the first one is selected; for example,
                    // if three are picked and the first lands at index 5, index 5 is selected.
                    int count = 0;
                    foreach (BcUnit u in t.Units)
                    {
                        if (u.IsSelected)
                        {
                            int ndx = workingArmy.AddDuplicateUnit(u,true);
                            count++;

                            if (count == 1)
                            {
                                listBoxUnits.SelectedIndex = ndx;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void buttonSaveToTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag stays raised until after the catch, so it is lowered even when the save
                // fails.
                internalSelection = true;

                BcArmy t = BcConfig.Instance.ArmyTemplate(combo_Templates.SelectedItem.ToString());
                if (t == null)
                {
                    throw new Exception("Template not found");
                }

                // The selected unit is copied into the template and the whole template is saved;
                // the working army itself is not changed.
                t.AddDuplicateUnit((BcUnit)listBoxUnits.SelectedItem, true);
                BcConfig.Instance.SaveArmyTemplate(t);

                BcMessageBox.Show(this, "Unit saved into template");
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }

            internalSelection = false;
        }

        private void buttonSecrets_Click(object sender, RoutedEventArgs e)
        {
            SecretsDlg secrets = new SecretsDlg(workingArmy.Notes, workingArmy.Name, workingArmy.ArmyId);
            secrets.Owner = this;
            secrets.ShowDialog();
        }

        private void Button_EditUnitNotes_Click(object sender, RoutedEventArgs e)
        {
            BcUnit unit = (BcUnit)listBoxUnits.SelectedItem;
            if (unit != null)
            {
                // Opens the selected unit's notes, with the army id of the working copy.
                SecretsDlg notesDlg = new SecretsDlg(unit.Notes, unit.Name, workingArmy.ArmyId);
                notesDlg.Owner = this;
                notesDlg.ShowDialog();
            }
        }


        private void buttonCreateTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                internalSelection = true;

                BcCommonUtils.CheckAllFieldsAreValid(this);
                workingArmy.ValidityCheck();

                // A blank army with no game and id 0, filled from the working copy before it is
                // saved as a template.
                BcArmy t = new BcArmy(null, 0);
                t.CopyFrom(workingArmy);
                BcConfig.Instance.SaveArmyTemplate(t);
                // ActiveTemplate is set before the reload so that the combo selects the new
                // template, and the raised flag stops that selection from copying the template
                // back.
                workingArmy.ActiveTemplate = t.Name;
                ReloadTemplateCombo();

                BcMessageBox.Show(this, "New army template created");
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }

            internalSelection = false;
        }

        private void combo_Templates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isClosing) return;
            
            if (internalSelection) return;
            if (combo_Templates.SelectedItem == null) return;
            
            BcArmy t = BcConfig.Instance.ArmyTemplate((string)combo_Templates.SelectedItem);
            if (t != null)
            {
                // A template picked by hand replaces the working army's contents, with the
                // new-game setting passed along.
                workingArmy.CopyFromTemplate(t, isNewGame);
            }
        }

        private void unit_Category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isClosing) return;
            if (internalSelection) return;

            // The category is written only from here, so neither the edit entry nor an emptied
            // selection reaches the unit.
            if (unit_Category.SelectedIndex == unit_Category.Items.Count - 1)
            {
                // The edit entry is the last item of UnitCategoriesWithEditItem; the selection is
                // cleared, the list is edited, and UpdateTarget then restores the unit's own
                // category from its binding.
                unit_Category.SelectedIndex = -1;
                EditStringListWindow.Edit(this, BcConfig.Instance.UnitCategories);
                unit_Category.GetBindingExpression(System.Windows.Controls.ComboBox.SelectedItemProperty).UpdateTarget();
            }
            else if (unit_Category.SelectedItem != null)
            {
                // The chosen category is pushed into the unit through the binding only here.
                unit_Category.GetBindingExpression(System.Windows.Controls.ComboBox.SelectedItemProperty).UpdateSource();
            }
        }

        private void buttonEditSpecials_Click(object sender, RoutedEventArgs e)
        {
            BcUnit unit = (BcUnit)listBoxUnits.SelectedItem;
            if (unit != null)
            {
                // game can be null here when the army has none.
                SpecialsWindow swDlg = new SpecialsWindow(unit, game, workingArmy);
                swDlg.Owner = this;
                swDlg.ShowDialog();
            }
        }

        private void buttonEditColors1_Click(object sender, RoutedEventArgs e)
        {
            ColorsDefnWindow ca = new ColorsDefnWindow(WorkingArmy.UnitColors, tableColor, (army.ArmyId == 0 ? "A" : "B"));
            ca.Owner = this;
            ca.ShowDialog();
        }

        private void buttonEditColorsUnit_Click(object sender, RoutedEventArgs e)
        {
            BcUnit unit = (BcUnit)listBoxUnits.SelectedItem;
            if (unit != null)
            {
                // Set before the dialog opens, so opening it at all marks the unit as having its
                // own colours.
                unit.HasOwnColor = true;
                ColorsDefnWindow ca = new ColorsDefnWindow(unit.UnitColors, tableColor, unit.IndexedLabel);
                ca.Owner = this;
                ca.ShowDialog();
            }
        }

        private void UpdateUnitColor()
        {
            BcUnit unit = (BcUnit)listBoxUnits.SelectedItem;
            if (unit != null)
            {
                // Units without their own colours leave the unit preview as it was.
                if (unit.HasOwnColor == true)
                {
                    UnitColorPreview.Label = unit.IndexedLabel;
                    UnitColorPreview.Colors = unit.UnitColors;
                }
            }
        }

        private void listBoxUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the unit colour preview in step with the list selection.
            UpdateUnitColor();
        }

        private void checkBoxOwnColor_Checked(object sender, RoutedEventArgs e)
        {
            // Refreshes the preview as soon as the own-colour box is ticked.
            UpdateUnitColor();
        }
    }
}
