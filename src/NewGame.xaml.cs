/*
 * Runs a WPF dialog that builds a new game, or edits a clone of a given one, and hands back the
 * working game through Game. The constructor chooses the source and copies the table size, units,
 * overlay and grid tone into window fields before the XAML is built. Button handlers open
 * sub-dialogs for armies, colours, secrets, scenarios and terrain, and refresh the colour previews
 * when these report success. OK writes the held table values back into the game and closes the
 * dialog only if every step succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TWWPFUtilityLib;
using System.ComponentModel;

namespace lanbevo
{
    public partial class NewGame : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by ImportTerrain, with a null property name, which in WPF tells listeners
        /// that every property of this window may have changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// game is the working copy edited here and exposed by Game; oldGame is the constructor
        /// argument, null for a new game.
        /// </summary>
        BcGame game;
        BcGame oldGame;
        public BcGame Game
        {
            get { return game; }
        }

        /// <summary>
        /// Table size and units are held on the window and reach game.Table only when OK calls
        /// SetDimensionsOtherUnit.
        /// </summary>
        double tablewidth;
        public double TableWidth { get { return tablewidth; } set { tablewidth = value; } }

        double tablelength;
        public double TableLength { get { return tablelength; } set { tablelength = value; } }

        /// <summary>
        /// Width and length units both start from the table's single unit but are kept apart, so
        /// the dialog can accept each dimension in a different unit.
        /// </summary>
        MeasurmentUnits.eMeasurmentUnits widthUnits;
        public MeasurmentUnits.eMeasurmentUnits WidthUnits { get { return widthUnits; } set { widthUnits = value; } }

        MeasurmentUnits.eMeasurmentUnits lengthUnits;
        public MeasurmentUnits.eMeasurmentUnits LengthUnits { get { return lengthUnits; } set { lengthUnits = value; } }

        BcTable.eOverlay overlay = BcTable.eOverlay.None;
        public BcTable.eOverlay Overlay { get { return overlay; } set { overlay = value; } }

        BcTable.eTone gridTone = BcTable.eTone.Dark;
        public BcTable.eTone GridTone { get { return gridTone; } set { gridTone = value; } }

        /// <summary>
        /// Set by the constructor; it selects the title, the hint, where the grid tone comes from,
        /// and is passed on to ArmyDefnWindow.
        /// </summary>
        bool isNewGame;

        /// <summary>
        /// A null argument means a new game; any other value is cloned, so edits go to the clone
        /// rather than to the argument itself.
        /// </summary>
        public NewGame(BcGame g)
        {
            oldGame = g;
            if (oldGame == null)
            {
                game = new BcGame();
                isNewGame = true;
                game.AddDefaultIPRights();                
            }
            else
            {
                game = (BcGame)oldGame.Clone();
                isNewGame = false;
            }

            // These copies are made before InitializeComponent, so the values are already in place
            // when the XAML is built.
            tablewidth = game.Table.Width;
            tablelength = game.Table.Length;
            widthUnits = game.Table.TableMeasurmentUnit;
            lengthUnits = game.Table.TableMeasurmentUnit;
            Overlay = game.Table.Overlay;
            
            if( !isNewGame)
            {
                GridTone = game.Table.GridTone;
            }
            else
            {
                // The true argument makes the parse ignore case; a setting string that names no
                // eTone makes Enum.Parse throw here, inside the constructor.
                GridTone = (BcTable.eTone) Enum.Parse(typeof(BcTable.eTone), Properties.Settings.Default.GridTone, true);                
            }

            InitializeComponent();
        }

        /// <summary>
        /// Fills the scenario and unit lists, then points each section of the form at the game or
        /// at one of its armies.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {                  
            unit_Scenario.ItemsSource = BcConfig.Instance.ScenariosWithEditItem;

            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>( comboBoxTableWidthUnits);
            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxTableHeightUnits);
            
            stackPanelMain.DataContext = game;
            groupBoxArmy1.DataContext = game.ArmyA;
            groupBoxArmy2.DataContext = game.ArmyB;
      
            updateColorButtons();

            if( !isNewGame )
            {
                Title = "Edit Game Details";
            }
            else
            {
                // The default-army hint is shown only when creating a game, not when editing one.
                BcHintBox.Show(BcHints.eHints.NewGameDefArmy, this);
            }
        }

        /// <summary>
        /// Called again after any sub-dialog that may have replaced the table base colour or an
        /// army's unit colours.
        /// </summary>
        private void updateColorButtons()
        {
            colorRect3.Fill = (new SolidColorBrush(game.Table.BaseColor));

            Army1ColorPreview.Label = "A";
            Army1ColorPreview.Colors = game.ArmyA.UnitColors;
            
            Army2ColorPreview.Label = "B";
            Army2ColorPreview.Colors = game.ArmyB.UnitColors;
        }
        
        /// <summary>
        /// Walks the logical tree depth first; the first node with a validation error gets keyboard
        /// focus, if it can take input, and the walk returns false at once.
        /// </summary>
        private bool IsValid(DependencyObject node)
        {            
            if( node != null )
            {
                if (Validation.GetHasError(node))
                {
                    if (node is IInputElement) Keyboard.Focus((IInputElement)node);
                    return false;
                }
            }

            foreach (object subnode in LogicalTreeHelper.GetChildren(node))
            {
                if (subnode is DependencyObject)
                {
                    if (IsValid((DependencyObject)subnode) == false) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If any step throws, the message is shown and DialogResult stays unset, so the dialog
        /// stays open; changes made by earlier steps, such as the table dimensions, remain in the
        /// game.
        /// </summary>
        private void buttonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                game.UntitledIfRequired();
                BcCommonUtils.CheckAllFieldsAreValid(this);

                game.Table.SetDimensionsOtherUnit(TableWidth, WidthUnits, TableLength, LengthUnits);                
                game.Table.Overlay = Overlay;
                game.Table.GridTone = GridTone;
                
                game.ValidityCheck();
                game.IsDirty = true;
                                
                // Setting DialogResult on a modal WPF window closes it, and ShowDialog returns
                // true to the caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {                
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }            
        }
   
        private void stackPanelMain_Error(object sender, ValidationErrorEventArgs e)
        {
        }

        /// <summary>
        /// The base colour and its swatch change only when the colour chooser returns true.
        /// </summary>
        private void buttonColor3_Click(object sender, RoutedEventArgs e)
        {
            Color select = game.Table.BaseColor;
            if (BcCommonUtils.ChooseColorDialog(ref select))
            {
                game.Table.BaseColor = select;
                colorRect3.Fill = new SolidColorBrush(game.Table.BaseColor);
            }
        }

        private void armyPayingFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          
        }

        private void buttonDefineArmyA_Click(object sender, RoutedEventArgs e)
        {
            defineArmy(game.ArmyA);
        }

        private void buttonImportArmyA_Click(object sender, RoutedEventArgs e)
        {
            // Previews are refreshed only when SelectArmy returns true, since army A's colours may
            // then have been replaced.
            if (SelectArmyWindow.SelectArmy(this, game.ArmyA))
            {
                updateColorButtons();
            }
        }

        private void buttonDefineArmyB_Click(object sender, RoutedEventArgs e)
        {
            defineArmy(game.ArmyB);
        }

        private void buttonImportArmyB_Click(object sender, RoutedEventArgs e)
        {
            if (SelectArmyWindow.SelectArmy(this, game.ArmyB))
            {
                updateColorButtons();
            }
        }

        private void buttonSecretsA_Click(object sender, RoutedEventArgs e)
        {
            editSecrets(game.ArmyA);
            
        }

        private void buttonSecretsB_Click(object sender, RoutedEventArgs e)
        {
            editSecrets(game.ArmyB);
            
        }

        /// <summary>
        /// The SecretsDlg result is not checked, and nothing on this form is refreshed afterwards.
        /// </summary>
        private void editSecrets(BcArmy army)
        {
            SecretsDlg dlg = new SecretsDlg(army.Notes, army.Name, army.ArmyId);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Opens the army editor for one army, passing isNewGame on, and refreshes the colour
        /// previews only when it returns true.
        /// </summary>
        private void defineArmy(BcArmy army)
        {
            ArmyDefnWindow dlg = new ArmyDefnWindow(army);
            dlg.Owner = this;
            dlg.isNewGame = isNewGame;
            if (dlg.ShowDialog() == true)
            {
                updateColorButtons();
            }
        }

        private void unit_Scenario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The last scenario item is the edit entry. Clearing the selection keeps it from
            // showing as the chosen scenario and lets it fire again next time. The scenario is
            // written only from here, so neither the edit entry nor an emptied selection reaches
            // the game.
            if (this.unit_Scenario.SelectedIndex == this.unit_Scenario.Items.Count - 1)
            {
                this.unit_Scenario.SelectedIndex = -1;
                EditStringListWindow.Edit(this, BcConfig.Instance.Scenarios);
                // UpdateTarget reads the bound scenario back from the game, so the box shows the
                // stored choice again after the list is edited.
                this.unit_Scenario.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateTarget();
            }
            else if (this.unit_Scenario.SelectedItem != null)
            {
                // UpdateSource writes the chosen scenario into the binding source, which is the
                // only way this selection reaches the game.
                this.unit_Scenario.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateSource();
            }
        }

        private void buttonEditColors1_Click(object sender, RoutedEventArgs e)
        {
            // The table base colour is passed for reference alongside army A's colours; the dialog
            // result is unused and the previews are not refreshed here.
            ColorsDefnWindow c = new ColorsDefnWindow(game.ArmyA.UnitColors, game.Table.BaseColor, "A");
            c.Owner = this;
            if (c.ShowDialog() == true)
            {              
            }
        }

        private void buttonEditColors2_Click(object sender, RoutedEventArgs e)
        {
            ColorsDefnWindow c = new ColorsDefnWindow(game.ArmyB.UnitColors, game.Table.BaseColor, "B");
            c.Owner = this;
            if (c.ShowDialog() == true)
            {              
            }
        }

        private void buttonImportTerrain_Click(object sender, RoutedEventArgs e)
        {
            // The import hint is shown before the file dialog opens.
            BcHintBox.Show(BcHints.eHints.ImportTerrain, this);
            if (ImportTerrain())
            {
                updateColorButtons();
            }
        }

        /// <summary>
        /// Loads a whole game from the chosen file into a temporary BcGame and copies only its
        /// terrain into the working game. Returns false on cancel, or on any load or copy error,
        /// which is shown to the user.
        /// </summary>
        public bool ImportTerrain()
        {
            bool ret = false;
            
            try
            {
                string fileName = null;
                if (BcPathManager.OpenDialog(ref fileName))
                {
                    BcGame g = new BcGame();
                    g.LoadFromFile(fileName);

                    // The table fields are read again afterwards because the copy may change the
                    // table that the window fields mirror.
                    game.CopyTerrain( ref g);
                    tablewidth = game.Table.Width;
                    tablelength = game.Table.Length;
                    widthUnits = game.Table.TableMeasurmentUnit;
                    lengthUnits = game.Table.TableMeasurmentUnit;
                    Overlay = game.Table.Overlay;
                    // Unlike the constructor, the grid tone here always comes from the imported
                    // table, even for a new game.
                    GridTone = game.Table.GridTone;

                    // propertychanged handlers dont work for controls in dialog (generates PropertyDescriptor null exceptions) so update manually
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null));

                    ret = true;
                }
            }
            catch (Exception e)
            {
                BcMessageBox.ShowError(this,e.Message.ToString());
                ret = false;

            }
            return ret;
        }
    }
}
