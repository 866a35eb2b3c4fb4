/*
 * Runs the main window of an editor that records a table-top battle round by round. It holds at
 * most one BcGame and lets the user create, open, save and close it. From that game it drives the
 * table view, the turn slider, the army and component panels, the property box and the report text
 * editor. Clicks in the lists, trees and table call game.SelectGameItem, and
 * gamePropertyChangedEventHandler reads the game's selection back into the three Selected*
 * properties on each PropertyChanged from the game; a shared selectionChangeInprogress flag stops
 * their control updates from feeding back. Round changes go through ChangeActiveRound, and each
 * GameStatus event refreshes the turn control, expanders and text boxes. Every step that leaves or
 * replaces a game first calls CheckSaveGame, which also stores the typed report and notes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using Ionic.Zip;
using System.Windows.Threading;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Signature of the parameterless task that SelectComponentFromTreeView queues on the
        /// dispatcher, so that a new component state is built after the tree's selection event has
        /// finished.
        /// </summary>
        public delegate void SelectNewComponentDelegate();

        /// <summary>
        /// The loaded game, or null when nothing is open. Replace it only through setGame, so the
        /// PropertyChanged and GameStatus handlers move from the old game to the new one.
        /// </summary>
        private BcGame game;
        /// <summary>
        /// Backing fields of the three selection properties. SetUnloadedState and the component
        /// setter write these fields directly, so that clearing them does not run
        /// LoadItemStateSelection or touch the list controls.
        /// </summary>
        private BcUnitState selectedUnitState;
        private BcComponentState selectedComponentState;
        private BcModelState selectedModelState;
        /// <summary>
        /// Set after the locked-turn warning is shown once and cleared by UpdateGameControl, so
        /// each round change can warn again, but only once.
        /// </summary>
        private bool warnedOfLock = false;

        #region Dependency Properties

        // display properties of selected unit
        private bool selectionChangeInprogress = false;

        /// <summary>
        /// Selected unit, as read back from the game; setting it refreshes the army list boxes and
        /// the property box. The private selectionChangeInprogress flag stays true while a setter
        /// is reloading controls, so that the selection events those controls raise are ignored and
        /// do not feed back into the game.
        /// </summary>
        public BcUnitState SelectedUnitState
        {
            get { return selectedUnitState; }
            // Example: a unit is chosen while a component is selected. The flag is set, the unit
            // is stored, the component field is cleared directly (without running its setter), the
            // property box is reloaded for the unit and the flag is cleared. The two flag
            // assignments after the if run even when the guard skips the change: assigning null
            // when the unit field is already null still drives UnitIsSelected and
            // UnitOrComponentIsSelected to false, and this is how clearing a component selection
            // turns them off.
            set { if (selectedUnitState != value && !selectionChangeInprogress) { selectionChangeInprogress = true; selectedUnitState = value; if (selectedUnitState != null) selectedComponentState = null; LoadItemStateSelection(); selectionChangeInprogress = false; } UnitIsSelected = (selectedUnitState != null); UnitOrComponentIsSelected = UnitIsSelected; }
        }
        /// <summary>
        /// Selected model; it also selects the model's owning unit and shows the model in the
        /// models tab.
        /// </summary>
        public BcModelState SelectedModelState
        {
            get { return selectedModelState; }
            // The guard covers only the assignment and is released before SelectedUnitState is
            // set. Otherwise the unit setter would see the flag still set and skip the reload. A
            // null model only clears the field and leaves the unit as it is.
            set { if (selectedModelState != value && !selectionChangeInprogress) { selectionChangeInprogress = true; selectedModelState = value; selectionChangeInprogress = false; if (selectedModelState!=null) { SelectedUnitState = selectedModelState.UnitState; SelectSelectedModelInListBox(); } } }
        }
        /// <summary>
        /// Selected component state, either on the table or just picked from a component tree.
        /// </summary>
        public BcComponentState SelectedComponentState
        {
            get { return selectedComponentState; }
            // A non-null component clears the unit and model fields directly and sets the two
            // selection flags by hand, because the unit setter is not run. A null value leaves
            // those flags alone; gamePropertyChangedEventHandler always follows a null component
            // with SelectedUnitState = null, which resets them.
            set { if (selectedComponentState != value && !selectionChangeInprogress) { selectionChangeInprogress = true; selectedComponentState = value; if (selectedComponentState != null) { selectedModelState = null; selectedUnitState = null; UnitIsSelected = false; UnitOrComponentIsSelected = true; } LoadItemStateSelection(); selectionChangeInprogress = false; } }
        }

        /// <summary>
        /// Plain flag properties with no change callbacks. They exist so that XAML can bind control
        /// visibility and enabling to them; code in this window only writes them.
        /// </summary>
        private static DependencyProperty DisplayItemDetailsProperty = System.Windows.DependencyProperty.Register(
          "DisplayItemDetails", typeof(Boolean), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool DisplayItemDetails
        {
            get { return (bool)GetValue(DisplayItemDetailsProperty); }
            set { SetValue(DisplayItemDetailsProperty, value); }
        }

        private static DependencyProperty AlwaysDisplayItemDetailsProperty = System.Windows.DependencyProperty.Register(
          "AlwaysDisplayItemDetails", typeof(Boolean), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool AlwaysDisplayItemDetails
        {
            get { return (bool)GetValue(AlwaysDisplayItemDetailsProperty); }
            set { SetValue(AlwaysDisplayItemDetailsProperty, value); }
        }



        /// <summary>
        /// True between LoadGame and the next SetUnloadedState. Menu items such as Edit Game check
        /// it before acting.
        /// </summary>
        private static DependencyProperty GameIsLoadedProperty = System.Windows.DependencyProperty.Register(
          "GameIsLoaded", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool GameIsLoaded
        {
            get { return (bool)GetValue(GameIsLoadedProperty); }
            set { SetValue(GameIsLoadedProperty, value); }
        }

        /// <summary>
        /// When true, placing a terrain item reselects the same tree entry so another copy can be
        /// placed. SetUnloadedState, ClearComponentListboxSelection and every new tree selection
        /// reset it to false.
        /// </summary>
        private static DependencyProperty MultiPlaceProperty = System.Windows.DependencyProperty.Register(
          "MultiPlace", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool MultiPlace
        {
            get { return (bool)GetValue(MultiPlaceProperty); }
            set { SetValue(MultiPlaceProperty, value); }
        }

        /// <summary>
        /// Written only by the selection setters. It is true only while a unit (or a model, through
        /// its unit) is selected.
        /// </summary>
        private static DependencyProperty UnitIsSelectedProperty = System.Windows.DependencyProperty.Register(
          "UnitIsSelected", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool UnitIsSelected
        {
            get { return (bool)GetValue(UnitIsSelectedProperty); }
            set { SetValue(UnitIsSelectedProperty, value); }
        }

        /// <summary>
        /// True while either a unit or a component is selected. It is set true by both setters but
        /// only turned false through the unit setter's trailing assignments.
        /// </summary>
        private static DependencyProperty UnitOrComponentIsSelectedProperty = System.Windows.DependencyProperty.Register(
          "UnitOrComponentIsSelected", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool UnitOrComponentIsSelected
        {
            get { return (bool)GetValue(UnitOrComponentIsSelectedProperty); }
            set { SetValue(UnitOrComponentIsSelectedProperty, value); }
        }

        private static DependencyProperty TurnLockedProperty = System.Windows.DependencyProperty.Register(
          "TurnLocked", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        /// <summary>
        /// Kept paired with TurnNotLocked, which gives XAML the inverted value to bind. The pairing
        /// happens only in this CLR setter: a value set on the dependency property directly does
        /// not update TurnNotLocked, and until the first assignment here both read false.
        /// </summary>
        public bool TurnLocked
        {
            get { return (bool)GetValue(TurnLockedProperty); }
            set { SetValue(TurnLockedProperty, value); TurnNotLocked = !value; }
        }

        private static DependencyProperty TurnNotLockedProperty = System.Windows.DependencyProperty.Register(
          "TurnNotLocked", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, null, null), null);

        public bool TurnNotLocked
        {
            get { return (bool)GetValue(TurnNotLockedProperty); }
            set { SetValue(TurnNotLockedProperty, value); }
        }

        /// <summary>
        /// The visibility of the report editor panel. WPF calls PropertyChanged_TextEditorDisplayed
        /// only when the value actually changes, so assigning false while it is already false does
        /// nothing; this is why the constructor calls setTextEditorVisibility itself.
        /// </summary>
        private static DependencyProperty TextEditorDisplayedProperty = System.Windows.DependencyProperty.Register("TextEditorDisplayed", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback(PropertyChanged_TextEditorDisplayed), null), null);

        public bool TextEditorDisplayed
        {
            get { return (bool)GetValue(TextEditorDisplayedProperty); }
            set { SetValue(TextEditorDisplayedProperty, value); }
        }

        /// <summary>
        /// Static change callbacks receive only the DependencyObject, so this one casts back to the
        /// window and forwards the call to the instance.
        /// </summary>
        private static void PropertyChanged_TextEditorDisplayed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window1 w = d as Window1;
            if (w != null)
                w.process_PropertyChanged_TextEditorDisplayed(e);
        }
        private void process_PropertyChanged_TextEditorDisplayed(DependencyPropertyChangedEventArgs e)
        {
            setTextEditorVisibility();
        }

        #region Unit Display Model

        /// <summary>
        /// Shows the unit-display toolbar, which is collapsed while no game is loaded and made
        /// visible in LoadGameIntoTurnControl.
        /// </summary>
        private static DependencyProperty UnitDisplayModeToolbarVisibleProperty
            = System.Windows.DependencyProperty.Register("UnitDisplayModeToolbarVisible", typeof(Visibility), typeof(Window1), new FrameworkPropertyMetadata(Visibility.Visible, null, null), null);

        public Visibility UnitDisplayModeToolbarVisible
        {
            get { return (Visibility)GetValue(UnitDisplayModeToolbarVisibleProperty); }
            set { SetValue(UnitDisplayModeToolbarVisibleProperty, value); }
        }

        /// <summary>
        /// Three nullable flags that act as a radio group for GameTable.ActiveUnitModelCombo: unit
        /// only, unit with models, and models only. Unit only starts as true. Each one shares the
        /// PropertyChanged_UnitDisplayMode callback, which reacts only to the flag that became
        /// true.
        /// </summary>
        private static DependencyProperty UnitDisplayModeIsUnitProperty
            = System.Windows.DependencyProperty.Register("UnitDisplayModeIsUnit", typeof(bool?), typeof(Window1), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(PropertyChanged_UnitDisplayMode), null), null);

        public bool? UnitDisplayModeIsUnit
        {
            get { return (bool?)GetValue(UnitDisplayModeIsUnitProperty); }
            set { SetValue(UnitDisplayModeIsUnitProperty, value); }
        }

        private static DependencyProperty UnitDisplayModeIsUnitAndModelsProperty
            = System.Windows.DependencyProperty.Register("UnitDisplayModeIsUnitAndModels", typeof(bool?), typeof(Window1), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChanged_UnitDisplayMode), null), null);

        public bool? UnitDisplayModeIsUnitAndModels
        {
            get { return (bool?)GetValue(UnitDisplayModeIsUnitAndModelsProperty); }
            set { SetValue(UnitDisplayModeIsUnitAndModelsProperty, value); }
        }

        private static DependencyProperty UnitDisplayModeIsModelsProperty
            = System.Windows.DependencyProperty.Register("UnitDisplayModeIsModels", typeof(bool?), typeof(Window1), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(PropertyChanged_UnitDisplayMode), null), null);

        public bool? UnitDisplayModeIsModels
        {
            get { return (bool?)GetValue(UnitDisplayModeIsModelsProperty); }
            set { SetValue(UnitDisplayModeIsModelsProperty, value); }
        }

        #endregion

        #region display external labels

        /// <summary>
        /// Toolbar toggle for external labels. UpdateShowExternalLabelToolBar computes it from the
        /// display profile and the active round; a change made by the user is written back as Show
        /// or Hide.
        /// </summary>
        private static DependencyProperty DisplayExternalLabelsProperty
            = System.Windows.DependencyProperty.Register("DisplayExternalLabels", typeof(bool?), typeof(Window1), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(PropertyChanged_DisplayExternalLabels), null), null);

        public bool? DisplayExternalLabels
        {
            get { return (bool?)GetValue(DisplayExternalLabelsProperty); }
            set { SetValue(DisplayExternalLabelsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Defaults to true. LoadViewExternalLabel replaces it from settings during construction,
        /// and the callback copies any real change into the shared display profile and the
        /// settings.
        /// </summary>
        private static DependencyProperty HideAllMovementArrowsProperty
            = System.Windows.DependencyProperty.Register("HideAllMovementArrows", typeof(bool), typeof(Window1), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(PropertyChanged_HideAllMovementArrows), null), null);

        public bool HideAllMovementArrows
        {
            get { return (bool)GetValue(HideAllMovementArrowsProperty); }
            set { SetValue(HideAllMovementArrowsProperty, value); }
        }

        #endregion

        /// <summary>
        /// The component id captured when the tree selection changes. Each queued
        /// SelectNewComponentTask reads it when it runs, so if several selections are queued before
        /// the dispatcher gets to them, all the tasks use the last id.
        /// </summary>
        private Nullable<Guid> nextNewComponentIDToDispatch = null;
        /// <summary>
        /// The height of the text editor row is remembered here while the panel is hidden and
        /// restored when it is shown again. Values below 50 become 50.
        /// </summary>
        private double textPanelHeight = 200;

        /// <summary>
        /// The order matters: controls must exist before SetUnloadedState touches them. Display
        /// settings are loaded before the table events are wired, and UpdateUnitDisplayMode then
        /// copies the table's current unit/model combination into the three toolbar flags.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            // set default window
            BcHintBox.DefaultWindow = this;

            // Puts every panel, expander and flag into the no-game state. This also collapses the
            // editor, because TextEditorDisplayed is set to false.
            SetUnloadedState();
            // Setting TextEditorDisplayed to its default value raises no callback, so the grid
            // rows are laid out here directly.
            setTextEditorVisibility();

            LoadViewExternalLabel();

            // Moving the turn slider reaches OnTurnSliderEvent, and pointer status from the table
            // updates the status bar text.
            turnTitleControl.TurnChanged += new RoutedEventHandler(OnTurnSliderEvent);
            turnTitleControl.TargetElement = GameTable;
            zoomSlideControl.TargetElement = GameTable;
            zoomSlideControl.ZoomBox = zoomBox;
            GameTable.AddHandler(TableControl.MouseStatusEvent, new RoutedMouseStatusEventHandler(GameTable_MouseStatus));
            GameTable.ActiveUnitModelComboChanged += new EventHandler(GameTable_ActiveUnitModelComboChanged);
            UpdateUnitDisplayMode();

            BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "App Started");
        }

        /// <summary>
        /// Detaches both handlers from the previous game before attaching them to the new one, so
        /// events from a closed game no longer reach this window. Passing null only detaches and
        /// leaves the window with no game. The window title is rebuilt in either case.
        /// </summary>
        private void setGame(BcGame g)
        {
            if (game != null)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // they share a target and method.
                game.PropertyChanged -= new PropertyChangedEventHandler(gamePropertyChangedEventHandler);
                game.GameStatus -= new EventHandler<GameStatusEventArgs>(GameStatus_EventHandle);
            }
            game = g;
            if (game != null)
            {
                game.PropertyChanged += new PropertyChangedEventHandler(gamePropertyChangedEventHandler);
                game.GameStatus += new EventHandler<GameStatusEventArgs>(GameStatus_EventHandle);
                // Behaviour options stored in the application settings are pushed into every game
                // that is set, whether new, edited or opened.
                SetGamePreferences();
            }

            UpdateWindowTitle();
        }

        /// <summary>
        /// Copies the auto-lock and wheel-move options from application settings into the current
        /// game. Callers ensure the game is not null.
        /// </summary>
        private void SetGamePreferences()
        {
            game.AutoLock = Properties.Settings.Default.AutoLock;
            game.WheelMovesEnabled = Properties.Settings.Default.WheelMovesEnabled;
            game.DisplayWheelMoves = Properties.Settings.Default.DisplayWheelMoves;
        }
        /// <summary>
        /// Returns the window to its no-game state without changing the game field; callers that
        /// close the game also call setGame(null).
        /// </summary>
        private void SetUnloadedState()
        {
            GameIsLoaded = false;
            MultiPlace = false;
            // The backing fields are cleared directly so that the setters' list and property-box
            // updates do not run on controls that are being reset.
            selectedUnitState = null;
            selectedComponentState = null;
            selectedModelState = null;
            // A value of -1 matches no round index (the turn control starts at 0), so the next
            // UpdateReportTextControl reloads the report and notes.
            reportTextRound = -1;
            DisplayItemDetails = false;
            MapBorder.Visibility = Visibility.Hidden;
            turnTitleControl.Visibility = Visibility.Hidden;
            zoomSlideControl.Visibility = Visibility.Hidden;
            UnitDisplayModeToolbarVisible = Visibility.Collapsed;

            expanderArmy1.IsEnabled = false;
            expanderArmy2.IsEnabled = false;
            expanderCounter.IsEnabled = false;
            expanderTerrain.IsEnabled = false;
            expanderArmy1.IsExpanded = false;
            expanderArmy2.IsExpanded = false;
            expanderCounter.IsExpanded = false;
            expanderTerrain.IsExpanded = false;

            TextEditorDisplayed = false;
            // Ticks the zoom, wheel and mouse menu entries to match zoomBox. The table is then
            // emptied and the preview item is unlinked.
            this.SetModeStates();
            GameTable.UnloadGame();
            disposeOldViewBoxItem();

            UpdateWindowTitle();
        }

        /// <summary>
        /// Syncs the three groups of menu radio entries with the modes that zoomBox currently
        /// holds.
        /// </summary>
        private void SetModeStates()
        {
            SetZoomModeRadio();
            SetWheelModeRadio();
            SetMouseModeRadio();
        }

        /// <summary>
        /// Returns true when the caller may go on to discard or replace the game. Yes saves and
        /// goes on only if the save succeeds. No goes on without saving. Cancel, or a failed or
        /// cancelled save, returns false. With no game, or a game that is not modified, it returns
        /// true without asking.
        /// </summary>
        private bool CheckSaveGame()
        {
            // Pending report and notes text is stored first, so that edits made only in the text
            // boxes count toward IsDirty before the question is asked.
            SaveAnyUnsaveRoundChanges();
            UpdateReportTextControl();
            if (game != null && game.IsDirty)
            {
                MessageBoxResult m = BcMessageBox.Show(this, "Game is modified. Save Changes?", "Warning", System.Windows.MessageBoxButton.YesNoCancel);
                // Short-circuit order matters: SaveGame runs only when the answer is Yes.
                if (m == MessageBoxResult.Cancel || (m == MessageBoxResult.Yes && SaveGame(false) == false))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only after SaveToFile completes. A game without a file name always goes
        /// through the dialog. A cancelled dialog returns false without writing, and any exception
        /// from the save is shown to the user and returns false.
        /// </summary>
        private bool SaveGame(bool saveAs)
        {
            bool saved = false;
            string path = null;
            if (game == null)
                return false;

            SaveAnyUnsaveRoundChanges();

            bool isSaveAs = saveAs;
            // The caller's original saveAs request is kept in isSaveAs before a game that has no
            // file name forces the dialog.
            if (game.FileName == null)
                saveAs = true;
            path = game.FileName;

            if (saveAs)
            {
                // A revision is cleared only when the user has just confirmed a path in the
                // dialog; a plain save to the existing file keeps it.
                if (!SaveDialog(isSaveAs, ref path, true))
                    return false;
                else
                    game.ClearRevision();
            }
            try
            {
                game.SaveToFile(path);
                saved = true;
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
                saved = false;
            }
            return saved;
        }

        /// <summary>
        /// Loads the game chosen in the dialog into a fresh BcGame. The window switches to it only
        /// if LoadFromFile does not throw, so a failed load leaves the current game in place. The
        /// dialog starts at the current game's file, if there is one.
        /// </summary>
        private bool OpenGame()
        {
            bool loaded = false;
            string path = null;
            if (game != null)
                path = game.FileName;
            if (!OpenDialog(ref path))
                return false;
            try
            {
                BcGame openedGame = new BcGame();
                openedGame.LoadFromFile(path);
                setGame(openedGame);
                // false keeps the grid settings stored in the opened file instead of replacing
                // them with the user's preferences.
                LoadUserPrefs(false);

                loaded = true;
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
                loaded = false;
            }
            return loaded;
        }

        /// <summary>
        /// Shows a save dialog and writes the chosen path back through ref. isBattChronFile picks
        /// either the game file filter and games folder, or the image filters and export folder.
        /// The first image filter, .jpg, is the default. It returns true only when the user
        /// confirms.
        /// </summary>
        private bool SaveDialog(bool hardSaveAs, ref string path, bool isBattChronFile)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Prefilling the current path lets the dialog open on the existing file name.
            if (path != null)
                dlg.FileName = path;
            // Default file extension
            if (isBattChronFile)
            {
                dlg.DefaultExt = ".xml";
                dlg.Filter = "Battle Chronicle Files (.xml)|*.xml";
            }
            else
            {
                dlg.DefaultExt = ".jpg";
                dlg.Filter = "JPEG (.jpg)|*.jpg|PNG Portable Network Graphics (.png)|*.png|GIF Compuserve Graphics Interchange (.gif)|*.gif|TIFF Tagged Image File Format (.tiff)|*.tiff";
            }

            dlg.AddExtension = true;
            dlg.CheckPathExists = true;
            dlg.OverwritePrompt = true;
            dlg.ValidateNames = true;
            // The games folder is used only when it is set; the export folder is assigned without
            // that check.
            if (isBattChronFile)
            {
                if (BcPathManager.Instance.UserGamesDir != null)
                    dlg.InitialDirectory = BcPathManager.Instance.UserGamesDir;
            }
            else
            {
                dlg.InitialDirectory = BcPathManager.Instance.UserExportDir;
            }
            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result == true)
            {
                path = dlg.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as SaveDialog for opening: the .xml filter, an existing file is required,
        /// and the path comes back through ref on OK.
        /// </summary>
        private bool OpenDialog(ref string path)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (path != null)
                dlg.FileName = path;
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Battle Chronicle Files (.xml)|*.xml";
            dlg.CheckFileExists = true;
            if (BcPathManager.Instance.UserGamesDir != null)
                dlg.InitialDirectory = BcPathManager.Instance.UserGamesDir;
            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();
            // Process open file dialog box results
            if (result == true)
            {
                path = dlg.FileName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// CanExecute handler shared by commands that need a game; they stay disabled while game is
        /// null.
        /// </summary>
        private void Command_CanExecuted_IfHasGame(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = game != null;
        }

        /// <summary>
        /// Example: with a game titled "Ambush", the title becomes the program name, " - ", then
        /// "Ambush". With no game it is the program name alone.
        /// </summary>
        private void UpdateWindowTitle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(BcPathManager.BCPROGNAME);
            if (game != null)
            {
                sb.Append(" - ");
                sb.Append(game.GameTitle);
            }
            this.Title = sb.ToString();
        }

        /// <summary>
        /// Clears the game passwords held by BcSecrets. It is called when a new game is created or
        /// another is opened, but not when the current game is edited.
        /// </summary>
        private void ClearGameSpecificData()
        {
            BcSecrets.ClearGamePasswords();
        }

        /// <summary>
        /// Rebuilds every view from the current game. Call setGame first, because this reads the
        /// game field throughout.
        /// </summary>
        private void LoadGame()
        {
            // The old selection, expanders and table contents are reset before the new game is
            // drawn, so nothing from the previous game remains.
            SetUnloadedState();
            zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitPage;
            GameTable.LoadGame(game);
            MapBorder.Visibility = Visibility.Visible;
            LoadGameIntoTurnControl();
            LoadGameIntoExpanders();
            UpdateReportTextControl();
            this.SetModeStates();
            GameIsLoaded = true;
            // The editor opens by itself only when the game has text or unsaved changes; otherwise
            // it stays hidden after the reset above.
            if (game.HasText || game.IsDirty)
                TextEditorDisplayed = true;
            // Runs last so the error list appears over a fully drawn table.
            CheckGameForErrorsFound();
        }

        /// <summary>
        /// Shows all the load errors together in one message and then clears the list, so the same
        /// errors are not reported again.
        /// </summary>
        private void CheckGameForErrorsFound()
        {
            if (game.ErrorsFound.Count>0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("The following errors were detected in the game:");
                foreach (string str in game.ErrorsFound)
                {
                    sb.AppendLine(str);
                }
                BcMessageBox.ShowError(this, sb.ToString());
                game.ErrorsFound.Clear();
            }
        }

        private void LoadGameIntoTurnControl()
        {
            turnTitleControl.MinTurn = 0;
            // Turn indices run from 0 to NumRounds - 1; with five rounds, for example, the slider
            // covers 0 to 4 and gets five labels.
            turnTitleControl.MaxTurn = game.NumRounds-1;
            turnTitleControl.ClearLabels();
            for (int i = 0; i < game.NumRounds; i++)
            {
                turnTitleControl.SetLabel(i, game.RoundTitle(i, true));
            }
            UpdateGameControl();
            turnTitleControl.Visibility = Visibility.Visible;
            zoomSlideControl.Visibility = Visibility.Visible;
            UnitDisplayModeToolbarVisible = Visibility.Visible;

        }

        /// <summary>
        /// Returns true when the active turn is unlocked. When it is locked, it shows the warning
        /// and returns false, so callers simply return.
        /// </summary>
        private bool CheckTurnLock()
        {
            if (TurnLocked)
                BcMessageBox.ShowWarning(this, "The current turn is locked, so that operation cannot be performed.\n You can unlock the turn from the Game menu if you need to make changes.");
            return !TurnLocked;
        }

        /// <summary>
        /// Copies the game's round state into the turn control and lock menu. Setting Turn can
        /// raise TurnChanged, which OnTurnSliderEvent ignores because the value already equals
        /// ActiveRound.
        /// </summary>
        private void UpdateGameControl()
        {
            turnTitleControl.ActiveMaxTurn = game.NumDefinedRounds;
            turnTitleControl.Turn = game.ActiveRound;
            TurnLocked = game.ActiveState.IsLocked;
            menuitem_LockCurrentTurn.IsChecked = TurnLocked;
            // A fresh round position allows the locked-turn warning in
            // gamePropertyChangedEventHandler to show once more.
            warnedOfLock = false;

            UpdateShowExternalLabelToolBar();
        }

        /// <summary>
        /// Moves the game to another round, asking first in one case: the active round is at least
        /// FIRST_TURN, it is unlocked, it is still an unchanged clone, and the move is forward.
        /// Moving back, or from a locked or edited round, needs no confirmation.
        /// </summary>
        private void ChangeActiveRound(int round)
        {
            bool proceed = true;
            // Example: round 3 was cloned and not touched, and the user moves to 4; the prompt
            // warns that edits made later to round 3 will not flow into the following rounds.
            if (game.ActiveRound >= BcGame.FIRST_TURN && !TurnLocked && game.IsActiveRoundAClone && round > game.ActiveRound)
            {
                MessageBoxResult r = BcMessageBox.Show(this, "No changes were made this turn.\nIf you edit this turn later on then subsequent turns will not reflect future changes.\nAre you sure you want to proceed?", "Confirmation required", System.Windows.MessageBoxButton.OKCancel);
                if (r == MessageBoxResult.Cancel)
                    proceed = false;
            }
            // If the user cancels, UpdateGameControl moves the slider back to the round that is
            // still active. If the user goes on, the typed text and state are recorded against the
            // old round before ActiveRound changes.
            if (proceed)
            {
                SaveAnyUnsaveRoundChanges();
                game.ActiveRound = round;
            }
            else
                UpdateGameControl();
        }

        /// <summary>
        /// Stores the report and notes from the text boxes and then records the game state. It is
        /// run before any save, close or round change.
        /// </summary>
        private void SaveAnyUnsaveRoundChanges()
        {
            SaveReportTextControl();
        }

        /// <summary>
        /// andLater chooses between resetting only this turn and also removing later turns. The
        /// lock check and the OK/Cancel confirmation both come before anything changes.
        /// </summary>
        private void ResetTurn(bool andLater)
        {
            if (!CheckTurnLock())
                return;

            string msg = andLater ? "This will reset this turn to be the same as the previous turn and remove any future turns." : "This will reset just this turn to be the same as the previous turn.";
            MessageBoxResult r = BcMessageBox.Show(this, msg, "Confirmation required", System.Windows.MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.Cancel)
                return;
            // The reset clears the round's text, so the boxes are refilled from it.
            reportTextRound = -1;
            game.ResetActiveRound(andLater);
        }


        /// <summary>
        /// Fills the terrain and counter trees from the component library, then shows the details
        /// panel and sets the preview background to the table's base colour.
        /// </summary>
        private void LoadGameIntoExpanders()
        {
            LoadComponentExpander(expanderTerrain, this.treeTerrain, BcComponent.eType.Terrain);
            LoadComponentExpander(expanderCounter, this.treeCounters, BcComponent.eType.Counter);
            LoadPropertbox_Unit();
            DisplayItemDetails = true;
            viewboxPreviewBackground.Background = new SolidColorBrush(game.Table.BaseColor);
            // true marks a full load, so the army expanders open even when the active round is
            // past deployment.
            SetExpanderStatusOnRound(true);
        }

        /// <summary>
        /// Fills both army lists with the unit states of the active round. If the game has no
        /// active state, the lists keep their previous contents.
        /// </summary>
        private void LoadArmyExpanders()
        {
            if (game.ActiveState != null)
            {
                LoadArmyExpander(expanderArmy1, this.listBoxArmy1, game.ArmyA.Name, game.ActiveState.ArmyA);
                LoadArmyExpander(expanderArmy2, this.listBoxArmy2, game.ArmyB.Name, game.ActiveState.ArmyB);
            }
        }

        /// <summary>
        /// Enables and expands the panels that make sense for the active round. isFullLoad is true
        /// only from LoadGameIntoExpanders; round changes pass false so that the user's expand
        /// choices are kept.
        /// </summary>
        private void SetExpanderStatusOnRound(bool isFullLoad)
        {
            // The terrain panel is expanded only on the step that enables it, so a user who
            // collapses it on the terrain round does not see it reopen on every refresh.
            if (game.ActiveRound == BcGame.TERRAIN_ROUND && !TurnLocked)
            {
                if (!expanderTerrain.IsEnabled)
                {
                    expanderTerrain.IsEnabled = true;
                    expanderTerrain.IsExpanded = true;
                }
            }
            else
            {
                expanderTerrain.IsExpanded = false;
                expanderTerrain.IsEnabled = false;
            }

            LoadArmyExpanders();

            // Army lists are available from the deployment round onward; in rounds below it both
            // are collapsed and disabled.
            if (game.ActiveRound >= BcGame.DEPLOYMENT_ROUND)
            {
                expanderArmy1.IsEnabled = true;
                expanderArmy2.IsEnabled = true;
                if (game.ActiveRound == BcGame.DEPLOYMENT_ROUND || isFullLoad)
                {
                    expanderArmy1.IsExpanded = true;
                    expanderArmy2.IsExpanded = true;
                }
            }
            else
            {
                expanderArmy1.IsExpanded = false;
                expanderArmy2.IsExpanded = false;
                expanderArmy1.IsEnabled = false;
                expanderArmy2.IsEnabled = false;
            }

            // The counter panel opens on an unlocked deployment round. In later unlocked rounds it
            // is only enabled and keeps the user's expand state; a locked round, or one before
            // deployment, collapses and disables it.
            if (game.ActiveRound == BcGame.DEPLOYMENT_ROUND && !TurnLocked)
            {
                expanderCounter.IsEnabled = true;
                expanderCounter.IsExpanded = true;
            }
            else
                if (game.ActiveRound > BcGame.DEPLOYMENT_ROUND && !TurnLocked)
                {
                    expanderCounter.IsEnabled = true;
                }
                else
                {
                    expanderCounter.IsEnabled = false;
                    expanderCounter.IsExpanded = false;
                }
        }

        /// <summary>
        /// The list holds the BcUnitState objects themselves, which is what SelectUnitInListbox and
        /// listBoxArmy2_SelectionChanged rely on. The header comes from the army state, and a null
        /// state leaves the list empty.
        /// </summary>
        private void LoadArmyExpander(Expander expander, ListBox listBox, string armyName, BcArmyState armyState)
        {
            listBox.Items.Clear();
            if (armyState != null)
            {
                expander.Header = armyState.Army.Name;
                foreach (BcUnitState u in armyState.Units)
                {
                    listBox.Items.Add(u);
                }
            }
        }

        private void LoadComponentExpander(Expander expander, TreeView tree, BcComponent.eType compType)
        {
            // The trees are bound to the component library grouped by category, so their items can
            // be category nodes as well as BcComponent entries.
            tree.ItemsSource = BcComponentManager.Instance.ComponentsByCategory(BcComponentCategory.eGroupBy.Category, compType, true);
        }


        /// <summary>
        /// Syncs the component trees, the army lists and the property box with the current
        /// selection. It runs inside the selection setters with selectionChangeInprogress set, so
        /// the tree and list events raised here return early.
        /// </summary>
        private void LoadItemStateSelection()
        {
            // When a unit is selected, the component trees lose their selection and MultiPlace is
            // turned off.
            if (SelectedUnitState != null)
            {
                ClearComponentListboxSelection();
            }

            // A component that is already on the table clears the tree selection too; a component
            // still in the box keeps its tree entry selected so it can be placed.
            if (SelectedComponentState != null)
            {
                if (SelectedComponentState.IsOnTable)
                {
                    ClearComponentListboxSelection();
                }
            }

            // Both lists are checked; the one that does not hold the unit ends up with no
            // selection.
            SelectUnitInListbox(listBoxArmy1);
            SelectUnitInListbox(listBoxArmy2);
            LoadPropertbox_Unit();
        }

        /// <summary>
        /// Selects the list entry that holds the selected unit, or clears the selection when that
        /// unit is absent or none is selected.
        /// </summary>
        private void SelectUnitInListbox(ListBox listBox)
        {
            int selIndex = -1;
            if (this.SelectedUnitState != null)
            {
                for (int i = 0; i < listBox.Items.Count; i++)
                {
                    // Items[i] is typed object, so == compares references. The match must be the
                    // same instance the list was filled with, not an equal copy.
                    if (listBox.Items[i] == SelectedUnitState)
                    {
                        selIndex = i;
                        break;
                    }
                }
            }
            // The index is assigned only when it differs, which avoids raising SelectionChanged
            // for no change.
            if (listBox.SelectedIndex != selIndex)
                listBox.SelectedIndex = selIndex;
        }

        /// <summary>
        /// Clearing the tree selection also ends MultiPlace, since nothing is left to place again.
        /// </summary>
        private void ClearComponentListboxSelection()
        {
            MultiPlace = false;
            AlreVansUtils.ClearTreeViewSelection(treeTerrain);
            AlreVansUtils.ClearTreeViewSelection(treeCounters);
        }

        /// <summary>
        /// Selects the chosen tree entry again so that a fresh component state is built for the
        /// next placement. The terrain tree is checked before the counters tree.
        /// </summary>
        private void ReselectComponentListboxSelection()
        {
            if (treeTerrain.SelectedItem != null)
                SelectComponentFromTreeView(treeTerrain);
            else
                if (treeCounters.SelectedItem != null)
                    SelectComponentFromTreeView(treeCounters);
        }
        /// <summary>
        /// Fills the property box for the unit, the component, or neither. Any exception is logged
        /// rather than shown, so a bad binding leaves the box partly filled instead of stopping the
        /// selection.
        /// </summary>
        private void LoadPropertbox_Unit()
        {
            try
            {
                if (SelectedUnitState != null)
                {
                    // unit
                    this.PropertyBoxUnit.Visibility = Visibility.Visible;
                    this.PropertyBoxComponent.Visibility = Visibility.Collapsed;

                    // The unit view has no preview, so any component preview is unlinked and
                    // removed.
                    this.disposeOldViewBoxItem();

                    BindingUtils.OneWayBinding(this.PropertyBoxTitleBlock, SelectedUnitState, "IndexedLabel", new TWWPFUtilityLib.StringAppenderConverter() { PrependString = "Properties - Unit", AddDash = true });
                    BindingUtils.OneWayBinding(this.Prop_unit_title, SelectedUnitState, "DisplayName");
                    BindingUtils.OneWayBinding(this.Prop_unit_IsInBox, SelectedUnitState, "IsInBox");
                    BindingUtils.TwoWayBinding(this.Prop_unit_LOS, SelectedUnitState, "IsLOS");
                    BindingUtils.TwoWayBinding(this.Prop_hide_label, SelectedUnitState, "HideLabel");
                    BindingUtils.TwoWayBinding(this.Prop_hide_move_arrow, SelectedUnitState, "HideMoveArrow");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsEmbedded, SelectedUnitState, "IsEmbedded");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsInCombat, SelectedUnitState, "IsInCombat");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsShooting, SelectedUnitState, "IsShooting");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsCharging, SelectedUnitState, "IsCharging");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsRouted, SelectedUnitState, "IsRouted");
                    BindingUtils.TwoWayBinding(this.Prop_unit_IsDestroyed, SelectedUnitState, "IsDestroyed");
                    // Model count must stay within 0..10000 and file count within 1..10000; values
                    // outside these ranges fail validation.
                    BindingUtils.TwoWayBinding(this.Prop_unit_NumModels, SelectedUnitState, "NumModels", null, new IntValidationRule() { MaxValue = 10000, MinValue = 0 });
                    BindingUtils.TwoWayBinding(this.Prop_unit_NumFiles, SelectedUnitState, "NumDesiredFiles", null, new IntValidationRule() { MaxValue = 10000, MinValue = 1 });

                    LoadEmbeddedInCombo(SelectedUnitState);
                    LoadModelsIntoListbox();
                }
                else if (SelectedComponentState != null)
                {
                    PropertyBoxComponent.Visibility = Visibility.Visible;
                    PropertyBoxUnit.Visibility = Visibility.Collapsed;

                    BindingUtils.OneWayBinding(this.PropertyBoxTitleBlock, SelectedComponentState, "IndexedLabel", new TWWPFUtilityLib.StringAppenderConverter() { PrependString = "Properties", AddDash = true });
                    BindingUtils.OneWayBinding(this.Prop_component_title, SelectedComponentState, "Type", new TWWPFUtilityLib.HumanizeConverter());

                    // A component still in the box shows the multi-place option in place of the
                    // in-box checkbox, whose binding is removed.
                    if (SelectedComponentState.IsInBox)
                    {
                        BindingUtils.ClearCommonBinding(this.Prop_component_IsInBox);
                        this.Prop_component_IsInBox.Visibility = Visibility.Collapsed;
                        this.Prop_component_MultiPlace.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Prop_component_IsInBox.Visibility = Visibility.Visible;
                        BindingUtils.OneWayBinding(this.Prop_component_IsInBox, SelectedComponentState, "IsInBox");
                        this.Prop_component_MultiPlace.Visibility = Visibility.Collapsed;
                    }
                    // The text editor row is bound only for text-filled components; for other
                    // components the binding is cleared and the row is hidden.
                    if (SelectedComponentState.FillType == BcComponent.eFillType.Text)
                    {
                        BindingUtils.TwoWayBinding(this.Prop_comp_textbox, SelectedComponentState, "Text");
                        this.Prop_comp_text.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Prop_comp_text.Visibility = Visibility.Collapsed;
                        BindingUtils.ClearCommonBinding(this.Prop_comp_textbox);
                    }
                    this.Prop_component_HeightUnits.Text = MeasurmentUnits.unitsToString(SelectedComponentState.MeasurmentUnit);
                    BindingUtils.TwoWayBinding(this.Prop_component_Width, SelectedComponentState, "Width");
                    BindingUtils.TwoWayBinding(this.Prop_component_Height, SelectedComponentState, "Length");


                    // Each selection builds a new preview item with selection turned off, so
                    // clicks on it do not change the game's selection.
                    VisualComponent vc = new VisualComponent();
                    vc.DisplayProfileSet = BcConfig.Instance.VisualDisplayProfile;
                    vc.Component = SelectedComponentState;
                    vc.SelectionEnabled = false;
                    // The old preview is unlinked before the new one takes its place.
                    this.disposeOldViewBoxItem();
                    this.viewboxPreview.Child = vc;
                }
                else
                {
                    // With no selection, both property panels are hidden and the title bindings
                    // are removed, so they stop showing the last item.
                    PropertyBoxUnit.Visibility = Visibility.Collapsed;
                    PropertyBoxComponent.Visibility = Visibility.Collapsed;
                    disposeOldViewBoxItem();
                    BindingUtils.ClearCommonBinding(PropertyBoxTitleBlock);
                    BindingUtils.ClearCommonBinding(Prop_unit_title);
                }
            }
            catch (System.Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error property box");
            }
        }

        /// <summary>
        /// A VisualGameItem in the preview is unlinked before it is removed; any other child is
        /// simply removed.
        /// </summary>
        private void disposeOldViewBoxItem()
        {
            VisualGameItem vgi = this.viewboxPreview.Child as VisualGameItem;
            if (vgi != null)
                vgi.Unlink();
            this.viewboxPreview.Child = null;
        }

        /// <summary>
        /// Rebuilds the models tab from the selected unit. A null selection leaves it empty.
        /// </summary>
        private void LoadModelsIntoListbox()
        {
            listboxModels.Items.Clear();
            if (SelectedUnitState != null)
            {
                foreach (BcModelState m in SelectedUnitState.Models)
                {
                    listboxModels.Items.Add(m);
                }
            }
        }

        /// <summary>
        /// Selecting a model also switches the unit panel to the models tab so the highlighted
        /// entry can be seen.
        /// </summary>
        private void SelectSelectedModelInListBox()
        {
            if (SelectedModelState != null)
            {
                listboxModels.SelectedItem = SelectedModelState;
                unitTabItemModels.IsSelected = true;
            }
        }

        /// <summary>
        /// Rebuilds the embedded-in combo. The old binding and item source are cleared first.
        /// </summary>
        private void LoadEmbeddedInCombo(BcUnitState unitState)
        {
            BindingUtils.ClearCommonBinding(combobox_embedded_in);
            this.embeddedInCombo_Loading = true;
            combobox_embedded_in.ItemsSource = null;
            // Only an embedded unit gets a list of hosts. With no candidates the combo stays empty
            // and unbound.
            if (unitState != null)
                if (unitState.IsEmbedded)
                {
                    // The candidates come from the active round's state, so the host list changes
                    // from one round to the next.
                    List<BcUnitState> candidates = game.ActiveState.GetEmbeddableUnits(unitState);
                    if (candidates != null && candidates.Count > 0)
                    {
                        combobox_embedded_in.ItemsSource = candidates;
                        BindingUtils.TwoWayBinding(combobox_embedded_in, SelectedUnitState, "EmbeddedInUnitState");
                    }
                }

                // This runs whether or not the unit is embedded, closing the loading window opened
                // above.
                this.embeddedInCombo_Loading = false;

        }

        private bool embeddedInCombo_Loading = false;
        private void combobox_embedded_in_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PropertyBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // An edit of the selected unit in the property box marks the game modified.
            if (SelectedUnitState != null)
                SelectedUnitState.Changed();
        }

        /// <summary>
        /// Toggling the embedded checkbox rebuilds the host combo straight away, so it fills or
        /// empties to match.
        /// </summary>
        private void Prop_unit_IsEmbedded_Click(object sender, RoutedEventArgs e)
        {
            LoadEmbeddedInCombo(SelectedUnitState);
        }

        
        /// <summary>
        /// Creating a new game first checks for unsaved changes. A confirmed dialog then installs
        /// the game, overrides its grid with the user's preferences, and rebuilds the views.
        /// </summary>
        private void CommandExecuted_New(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckSaveGame())
            {
                NewGame w2 = new NewGame(null);
                w2.Owner = this;
                Nullable<bool> b=w2.ShowDialog();
                if (b.HasValue && b.Value)
                {
                    // Passwords belong to the previous game, so they are cleared before the new
                    // one is installed.
                    ClearGameSpecificData();
                    setGame(w2.Game);
                    LoadUserPrefs(true);
                    LoadGame();
                }
            }
        }

        /// <summary>
        /// Edits the current game in the same dialog used for new games. The game the dialog
        /// returns replaces the current one and is redrawn; passwords are kept.
        /// </summary>
        private void MenuExecuted_EditGame(Object sender, RoutedEventArgs e)
        {
            if (GameIsLoaded)
            {
                NewGame w2 = new NewGame(game);
                w2.Owner = this;
                Nullable<bool> b = w2.ShowDialog();
                if (b.HasValue && b.Value)
                {
                    setGame(w2.Game);
                    LoadUserPrefs(true);
                    LoadGame();
                }
            }
        }

        /// <summary>
        /// On a successful open, passwords are cleared and every view is rebuilt from the loaded
        /// game.
        /// </summary>
        private void CommandExecuted_Open(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckSaveGame())
            {
                if (OpenGame())
                {
                    ClearGameSpecificData();
                    LoadGame();
                }
            }
        }

        private void CommandExecuted_Save(object sender, ExecutedRoutedEventArgs e)
        {
            SaveGame(false);
        }

        private void CommandExecuted_SaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            SaveGame(true);
        }

        /// <summary>
        /// The views are reset before the game is detached, so SetUnloadedState still has the game
        /// to unload from the table.
        /// </summary>
        private void CommandExecuted_Close(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckSaveGame())
            {
                SetUnloadedState();
                setGame(null);
            }
        }
        /// <summary>
        /// Close() raises OnClosing, which calls CheckSaveGame again before the window goes.
        /// </summary>
        private void MenuExecuted_Exit(object sender, RoutedEventArgs e)
        {
            if (CheckSaveGame())
            {
                Close();
            }
        }

        /// <summary>
        /// Closing the window is cancelled if the user cancels the save prompt or the save fails.
        /// The close is logged only when it goes ahead.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!CheckSaveGame())
            {
                e.Cancel = true;
            }
            else
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "App Close");

            base.OnClosing(e);
        }

        /// <summary>
        /// The component library can only be edited with no game open. The user must agree to close
        /// the game, after any save prompt, or nothing happens.
        /// </summary>
        private void MenuExecuted_Components(object sender, RoutedEventArgs e)
        {
            if (!CheckSaveGame())
                return;

            if (game != null)
            {
                MessageBoxResult m = BcMessageBox.Show(this, "The game needs to be closed before editing the components.", "Warning", System.Windows.MessageBoxButton.OKCancel);
                if (m == MessageBoxResult.Cancel)
                    return;
                SetUnloadedState();
                setGame(null);
            }
            ComponentsView w2 = new ComponentsView();
            w2.Owner = this;
            w2.ShowDialog();
        }

        /// <summary>
        /// Same close-first rule as the component editor, applied to army templates.
        /// </summary>
        private void MenuExecuted_ArmyTemplates(object sender, RoutedEventArgs e)
        {
            if (!CheckSaveGame())
                return;

            if (game != null)
            {
                MessageBoxResult m = BcMessageBox.Show(this, "The game needs to be closed before editing the army templates.", "Warning", System.Windows.MessageBoxButton.OKCancel);
                if (m == MessageBoxResult.Cancel)
                    return;
                SetUnloadedState();
                setGame(null);
            }
            ArmyTemplatesWindow w2 = new ArmyTemplatesWindow();
            w2.Owner = this;
            w2.ShowDialog();
        }

        /// <summary>
        /// Both list editors change the shared configuration in place, and no game needs to be
        /// closed.
        /// </summary>
        private void MenuExecuted_UnitCategories(object sender, RoutedEventArgs e)
        {
            EditStringListWindow.Edit(this, BcConfig.Instance.UnitCategories);
        }


        private void MenuExecuted_Scenarios(object sender, RoutedEventArgs e)
        {
            EditStringListWindow.Edit(this, BcConfig.Instance.Scenarios);
        }

        /// <summary>
        /// Maps the clicked menu item to a zoom mode. The radio ticks are then refreshed from
        /// zoomBox, so they show the mode actually in force.
        /// </summary>
        private void MenuExecuted_ZoomMode(object sender, RoutedEventArgs e)
        {
            if (sender == ZoomMode_Custom)
                zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.CustomSize;
            else if (sender == ZoomMode_Page)
                zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitPage;
            else if (sender == ZoomMode_Width)
                zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitWidth;
            else if (sender == ZoomMode_Height)
                zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitHeight;
            else if (sender == ZoomMode_Visible)
                zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
            SetZoomModeRadio();
        }

        /// <summary>
        /// Clears all five ticks, then ticks the one matching zoomBox.ZoomMode; a mode outside the
        /// five leaves none ticked.
        /// </summary>
        private void SetZoomModeRadio()
        {
            ZoomMode_Custom.IsChecked = false;
            ZoomMode_Page.IsChecked = false;
            ZoomMode_Width.IsChecked = false;
            ZoomMode_Height.IsChecked = false;
            ZoomMode_Visible.IsChecked = false;
            switch (zoomBox.ZoomMode)
            {
                case ZoomBoxPanel.eZoomMode.CustomSize:
                    ZoomMode_Custom.IsChecked = true;
                    break;
                case ZoomBoxPanel.eZoomMode.FitPage:
                    ZoomMode_Page.IsChecked = true;
                    break;
                case ZoomBoxPanel.eZoomMode.FitWidth:
                    ZoomMode_Width.IsChecked = true;
                    break;
                case ZoomBoxPanel.eZoomMode.FitHeight:
                    ZoomMode_Height.IsChecked = true;
                    break;
                case ZoomBoxPanel.eZoomMode.FitVisible:
                    ZoomMode_Visible.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Wheel and mouse modes follow the same pattern as the zoom mode: set from the sender,
        /// then read back into the menu ticks.
        /// </summary>
        private void MenuExecuted_WheelMode(object sender, RoutedEventArgs e)
        {
            if (sender == WheelModeMenu_None)
                zoomBox.WheelMode = ZoomBoxPanel.eWheelMode.None;
            else if (sender == WheelModeMenu_Rotate)
                zoomBox.WheelMode = ZoomBoxPanel.eWheelMode.Rotate;
            else if (sender == WheelModeMenu_Scroll)
                zoomBox.WheelMode = ZoomBoxPanel.eWheelMode.Scroll;
            else if (sender == WheelModeMenu_Zoom)
                zoomBox.WheelMode = ZoomBoxPanel.eWheelMode.Zoom;

            SetWheelModeRadio();

        }

        private void SetWheelModeRadio()
        {
            WheelModeMenu_None.IsChecked = zoomBox.WheelMode == ZoomBoxPanel.eWheelMode.None;
            WheelModeMenu_Rotate.IsChecked = zoomBox.WheelMode == ZoomBoxPanel.eWheelMode.Rotate;
            WheelModeMenu_Scroll.IsChecked = zoomBox.WheelMode == ZoomBoxPanel.eWheelMode.Scroll;
            WheelModeMenu_Zoom.IsChecked = zoomBox.WheelMode == ZoomBoxPanel.eWheelMode.Zoom;
        }

        private void MenuExecuted_MouseMode(object sender, RoutedEventArgs e)
        {
            if (sender == MouseModeMenu_Select)
                zoomBox.MouseMode = ZoomBoxPanel.eMouseMode.Pointer;
            else if (sender == MouseModeMenu_Pan)
                zoomBox.MouseMode = ZoomBoxPanel.eMouseMode.Pan;
            else if (sender == MouseModeMenu_Zoom)
                zoomBox.MouseMode = ZoomBoxPanel.eMouseMode.Zoom;
            SetMouseModeRadio();
        }

        private void SetMouseModeRadio()
        {
            MouseModeMenu_Select.IsChecked = zoomBox.MouseMode == ZoomBoxPanel.eMouseMode.Pointer;
            MouseModeMenu_Pan.IsChecked = zoomBox.MouseMode == ZoomBoxPanel.eMouseMode.Pan;
            MouseModeMenu_Zoom.IsChecked = zoomBox.MouseMode == ZoomBoxPanel.eMouseMode.Zoom;
        }

        /// <summary>
        /// Asks which kind of image export is wanted. Choice 1 opens the full export window for
        /// images and choice 2 saves a snapshot of the visible table; closing the chooser any other
        /// way does nothing. Errors are shown to the user.
        /// </summary>
        private void MenuExecuted_ExportToImageFile(Object sender, RoutedEventArgs e)
        {
            if (!CheckSaveGame())
                return;
            try
            {
                SelectChoiceWindow sw = new SelectChoiceWindow();
                sw.Owner = this;
                sw.ShowDialog();

                if (sw.OptionChoice==1)
                {
                    ExportFile(ExportToHTMLWindow.eExportType.Image);  
                }
                else if (sw.OptionChoice == 2)
                {
                    MenuExecuted_ExportSnaphotToImageFile();
                }
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }


        /// <summary>
        /// Saves what zoomBox is showing as an image file. The format comes from the file extension
        /// and the resolution from the DPI setting.
        /// </summary>
        private void MenuExecuted_ExportSnaphotToImageFile()
        {
            int width = 500;
            int height = 100;

            // A game with no file name must pass the save prompt first; declining leaves this
            // export.
            if (!game.HasFileName && !CheckSaveGame())
                return;
            try
            {
                string path = game.getExportBaseName();
                if (!SaveDialog(true, ref path, false))
                    return;
                // The bitmap has the on-screen pixel size of the view, truncated to whole pixels.
                width = (int)this.zoomBox.ActualWidth;
                height = (int)this.zoomBox.ActualHeight;

                // At 96 DPI one device-independent unit is one pixel, so the view can be rendered
                // directly.
                const double dotsPerInch = 96;
                double scale = Properties.Settings.Default.DPI / dotsPerInch;
                double invertScale = 1 / scale;
                RenderTargetBitmap bmp;
                if (Properties.Settings.Default.DPI == dotsPerInch)
                {
                    bmp = new RenderTargetBitmap(width, height, Properties.Settings.Default.DPI, Properties.Settings.Default.DPI, PixelFormats.Pbgra32);
                    bmp.Render(zoomBox);
                }
                else
                {
                    // At any other DPI, the view is painted through a VisualBrush and scaled by
                    // 96/DPI. Example: at 192 DPI the scale is 2 and the inverse 0.5, so the
                    // width×height drawing shrinks to half size in units. At 192 DPI that half
                    // size fills the same width×height pixels, so the whole view fits and the file
                    // records 192 DPI. Rendered without the transform, only the top-left quarter
                    // would fit.
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        VisualBrush brush = new VisualBrush(zoomBox);
                        drawingContext.DrawRectangle(brush, null, new Rect(new Point(), new Size(width, height)));
                    }
                    drawingVisual.Transform = new ScaleTransform(invertScale, invertScale);
                    bmp = new RenderTargetBitmap(width, height, Properties.Settings.Default.DPI, Properties.Settings.Default.DPI, PixelFormats.Pbgra32);
                    bmp.Render(drawingVisual);
                }

                // The extension is matched in lower case against .gif, .png, .tiff and .jpg only.
                // Any other extension, .tif included, returns without writing a file.
                BitmapEncoder enc;
                string ext = System.IO.Path.GetExtension(path).ToLower();
                if (ext == ".gif")
                {
                    enc = new GifBitmapEncoder();
                }
                else if (ext == ".png")
                {
                    enc = new PngBitmapEncoder();
                }
                else if (ext == ".tiff")
                {
                    enc = new TiffBitmapEncoder();
                }
                else if (ext == ".jpg")
                {
                    JpegBitmapEncoder jenc = new JpegBitmapEncoder();
                    // JPEG quality comes from the settings; the other encoders use their defaults.
                    jenc.QualityLevel = Properties.Settings.Default.JpgQuality;
                    enc = jenc;
                }
                else
                    return;
                enc.Frames.Add(BitmapFrame.Create(bmp));
                // File.Create overwrites an existing file; the dialog has already asked about
                // overwriting.
                using (Stream stm = File.Create(path))
                {
                    enc.Save(stm);
                }
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void MenuExecuted_ExportToHTMLFile(Object sender, RoutedEventArgs e)
        {
            ExportFile(ExportToHTMLWindow.eExportType.HTML);
        }

        private void MenuExecuted_ExportToTextFile(Object sender, RoutedEventArgs e)
        {
            ExportFile(ExportToHTMLWindow.eExportType.Text);
        }

        /// <summary>
        /// Every export through the export window first passes the save prompt. Errors opening the
        /// window are shown to the user.
        /// </summary>
        private void ExportFile(ExportToHTMLWindow.eExportType exportType)
        {
            if (!CheckSaveGame())
                return;
            try
            {
                ExportToHTMLWindow w2 = new ExportToHTMLWindow(game, exportType);
                w2.Owner = this;
                w2.ShowDialog();
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        /// <summary>
        /// Unlike the other exports, this one opens its window without the save prompt.
        /// </summary>
        private void MenuExecuted_ExportToGamePlayFile(Object sender, RoutedEventArgs e)
        {
            try
            {
                ExportToGamePlayWindow w2 = new ExportToGamePlayWindow(game);
                w2.Owner = this;
                w2.ShowDialog();
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }


        /// <summary>
        /// Handles round and state events from the game. A change of round or of the game state
        /// refreshes the turn control, expanders and text boxes.
        /// </summary>
        public void GameStatus_EventHandle(Object sender, GameStatusEventArgs e)
        {
            switch (e.GameEvent)
            {
                case GameStatusEventArgs.eGameEvent.GameStateChanged:
                case GameStatusEventArgs.eGameEvent.ActiveRoundIncreased:
                case GameStatusEventArgs.eGameEvent.ActiveRoundDecreased:
                    UpdateGameControl();
                    // false keeps the user's expander choices instead of reopening the army
                    // panels.
                    SetExpanderStatusOnRound(false);
                    UpdateReportTextControl();
                    break;
                // After terrain is placed, multi-place mode selects the same tree entry again to
                // get a fresh state for the next copy; otherwise the tree selection is cleared.
                case GameStatusEventArgs.eGameEvent.TerrainPlacedOnTable:
                    if (MultiPlace)
                        ReselectComponentListboxSelection();
                    else
                        ClearComponentListboxSelection();
                    break;
            }
        }


        private void OnTurnSliderEvent(object sender, RoutedEventArgs e)
        {
            // A turn set by UpdateGameControl after the round has changed is not changed again.
            if (turnTitleControl.Turn != game.ActiveRound)
                ChangeActiveRound(turnTitleControl.Turn);
        }

        /// <summary>
        /// Menu shortcuts for round navigation all go through ChangeActiveRound, so they get the
        /// same confirmation and text saving as the slider.
        /// </summary>
        private void MenuExecuted_Terrain(Object sender, RoutedEventArgs e)
        {
            ChangeActiveRound(BcGame.TERRAIN_ROUND);
        }

        private void MenuExecuted_Deployment(Object sender, RoutedEventArgs e)
        {
            ChangeActiveRound(BcGame.DEPLOYMENT_ROUND);
        }

        private void MenuExecuted_NextTurn(Object sender, RoutedEventArgs e)
        {
            ChangeActiveRound(game.ActiveRound+1);
        }

        private void MenuExecuted_PreviousTurn(Object sender, RoutedEventArgs e)
        {
            ChangeActiveRound(game.ActiveRound-1);
        }

        private void MenuExecuted_ResetTurn(object sender, RoutedEventArgs e)
        {
            ResetTurn(false);
        }

        private void MenuExecuted_ResetTurns(object sender, RoutedEventArgs e)
        {
            ResetTurn(true);
        }

        /// <summary>
        /// Resets only the selected unit to its previous-turn state, after the lock check and a
        /// confirmation.
        /// </summary>
        private void MenuExecuted_ResetUnit(object sender, RoutedEventArgs e)
        {
            if (!CheckTurnLock())
                return;

            string msg = "This will reset just the selected unit to be the same as the previous turn.";
            MessageBoxResult r = BcMessageBox.Show(this, msg, "Confirmation required", System.Windows.MessageBoxButton.OKCancel);
            if (r == MessageBoxResult.Cancel)
                return;
            game.ResetSelectedUnit(SelectedUnitState);
        }

        /// <summary>
        /// Reforms the selected unit after the lock check, with no confirmation.
        /// </summary>
        private void MenuExecuted_ReformUnit(object sender, RoutedEventArgs e)
        {
            if (!CheckTurnLock())
                return;
            game.ReformSelectedUnit(SelectedUnitState);        
        }

        /// <summary>
        /// The lock check comes before the null check, so a locked turn warns even with no game
        /// loaded.
        /// </summary>
        private void MenuExecuted_ResetBackground(Object sender, RoutedEventArgs e)
        {
            if (!CheckTurnLock())
                return;

            if (game != null)
                game.ResetTerrainBackground();
        }

        /// <summary>
        /// Builds the three status-bar fields from the table's pointer report: coordinates, item
        /// details and eye altitude.
        /// </summary>
        private void GameTable_MouseStatus(Object sender, MouseStatusEventArgs e)
        {
            string unit = MeasurmentUnits.unitShortWithGapToString(e.unit);
            // Example: at position (12.34, 3.06) the text is 12.3, the unit string and E, two
            // spaces, then 3.1, the unit string and S. It is empty when the pointer is off the
            // table.
            StatusTextMapCoords.Text = (!e.HasMouse? "" : string.Format("{1}{0}E  {2}{0}S", unit, Math.Round(e.TablePosition.X, 1), Math.Round(e.TablePosition.Y,1)));
            switch (e.ItemType)
            {
                case MouseStatusEventArgs.eItemType.MouseOver:
                    StatusTextMapCenter.Text = e.ItemName;
                    break;
                case MouseStatusEventArgs.eItemType.Moving:
                    // While an item is dragged, the field shows its name, how far it has moved
                    // from its start, and its Z index. A selected item shows the distance first,
                    // then the name.
                    StatusTextMapCenter.Text = string.Format("'{1}' Moved {2}{0}  Z:{3}", unit, e.ItemName, Math.Round(e.DistanceFrom, 1), e.ZIndex);
                    break;
                case MouseStatusEventArgs.eItemType.Selected:
                    StatusTextMapCenter.Text = string.Format("{1}{0} From '{2}'  Z:{3}", unit, Math.Round(e.DistanceFrom, 1), e.ItemName, e.ZIndex);
                    break;
                default:
                    StatusTextMapCenter.Text = null;
                    break;
            }
            // Each zoom level gets a display name; any other level leaves it null, which
            // string.Format writes as nothing.
            string zoomLeveal=null;
            switch (e.ZoomLevel)
            {
                case BcDisplayProfile.eZoomLevel.VeryFar:
                    zoomLeveal = "Very Far"; break;
                case BcDisplayProfile.eZoomLevel.Far:
                    zoomLeveal = "Far"; break;
                case BcDisplayProfile.eZoomLevel.Mid:
                    zoomLeveal = "Mid"; break;
                case BcDisplayProfile.eZoomLevel.Near:
                    zoomLeveal = "Near"; break;
                case BcDisplayProfile.eZoomLevel.UpClose:
                    zoomLeveal = "Up Close"; break;
            }

            // The altitude and magnification are rounded to whole numbers.
            StatusTextMapAlt.Text = string.Format("Eye alt {1}{0}  Mag {2}% {3}", unit, Math.Round(e.Alt, 0), Math.Round(e.Zoom,0), zoomLeveal);

        }


        /// <summary>
        /// The zoom box can change mode by itself, for example by fit buttons or the wheel, so all
        /// three sets of menu ticks are refreshed.
        /// </summary>
        private void zoomBox_ModeChange(object sender, RoutedEventArgs e)
        {
            SetModeStates();
        }


        /// <summary>
        /// Places a boxed unit on the table only on double-click, through game.PlaceOnTable with 0,
        /// 0 as the coordinates. A unit already on the table is left in place. The details panel
        /// opens in both cases.
        /// </summary>
        private void AddUnitStateToTable(BcUnitState unit, bool doubleClicked)
        {
            if (unit == null)
                return;

            if (unit.IsInBox)
            {
                if (doubleClicked)
                    game.PlaceOnTable(unit, false, 0, 0);
            }
            DisplayItemDetails = true;
        }

        /// <summary>
        /// Places the selected component, if it is not yet on the table, at the centre of the
        /// visible area. The centre is converted from view coordinates to table coordinates.
        /// </summary>
        private void AddNewComponentToTable()
        {
            if (SelectedComponentState != null)
            {
                if (!SelectedComponentState.IsOnTable)
                {
                    System.Windows.Point pos = GameTable.ConvertToGamePosition(zoomBox.LogicalCentrePoint());
                    this.game.PlaceOnTable(SelectedComponentState, true, pos.X, pos.Y);
                }
            }
        }


        /// <summary>
        /// Only a left double-click on a tree with a selection places the component. It uses
        /// SelectedComponentState, which the queued selection task built from the clicked entry.
        /// </summary>
        private void treeCounters_MouseDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeView tv = sender as TreeView;
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            if (tv != null)
            {
                if (tv.SelectedItem != null)
                {
                    AddNewComponentToTable();
                    DisplayItemDetails = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the log from the game, reloads the text boxes and switches the report tabs to
        /// the third tab.
        /// </summary>
        private void MenuExecuted_RefreshLog(object sender, RoutedEventArgs e)
        {
            game.RefreshLog();
            this.UpdateReportTextControl();
            tabControlReports.SelectedIndex = 2;
        }

        /// <summary>
        /// Left double-click on a unit in either army list places it on the table if it is still in
        /// the box.
        /// </summary>
        private void listBoxArmy_MouseDoubleClick(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListBox lb = sender as ListBox;

            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            if (lb != null)
            {
                if (lb.SelectedIndex >= 0)
                {
                    BcUnitState unit = lb.SelectedValue as BcUnitState;
                    AddUnitStateToTable(unit, true);
                }
            }
        }

        private void buttonClosePropertBox_Click(object sender, RoutedEventArgs e)
        {
            DisplayItemDetails = false;

        }


        /// <summary>
        /// Forwards a list selection to the game; the window's own selection is updated later by
        /// gamePropertyChangedEventHandler.
        /// </summary>
        private void listBoxArmy2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made by LoadItemStateSelection while a setter runs are ignored here, so they
            // cannot start a second selection.
            if (selectionChangeInprogress)
                return;
            BcUnitState us = null;
            // Only added items count: deselecting a list entry does not clear the game's
            // selection.
            if (e.AddedItems.Count > 0)
                us = e.AddedItems[0] as BcUnitState;
            if (us != null)
                game.SelectGameItem(us);
        }

        /// <summary>
        /// Handles selection changes in both component trees. A new tree selection ends multi-place
        /// mode before the component is selected.
        /// </summary>
        private void treeCounters_SelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!selectionChangeInprogress)
            {
                MultiPlace = false;
                SelectComponentFromTreeView(sender as TreeView);
            }

        }

        /// <summary>
        /// Takes the id of the selected BcComponent, or null for a category node or an empty
        /// selection, and queues the selection instead of running it inside the tree event.
        /// </summary>
        private void SelectComponentFromTreeView(TreeView tv)
        {
            if (tv != null)
            {
                Nullable<Guid> id = null;
                if (tv.SelectedItem != null)
                {
                    BcComponent bcComponent = tv.SelectedItem as BcComponent;
                    if (bcComponent != null)
                    {
                        id = bcComponent.CGuid;
                    }
                }
                // Stored in a field because the delegate takes no argument.
                this.nextNewComponentIDToDispatch = id;

                // At Normal priority the task runs after the current event handler returns, so the
                // game's selection is not changed while the tree is still raising its own event.
                this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new SelectNewComponentDelegate(SelectNewComponentTask));
            }
        }

        /// <summary>
        /// Runs the queued selection and shows any exception, since it runs outside the tree event
        /// that queued it.
        /// </summary>
        public void SelectNewComponentTask()
        {
            try
            {
                this.SelectNewComponent(this.nextNewComponentIDToDispatch);
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds a new BcComponentState for the chosen component each time and makes it the game's
        /// selection. A null id, or one the library cannot find, selects nothing, which clears the
        /// current selection.
        /// </summary>
        private void SelectNewComponent(Nullable<Guid> id)
        {
            BcComponentState newComponentState = null;
            if (id.HasValue)
            {
                BcComponent bcComponent = BcComponentManager.Instance.Retrieve(id.Value);

                if (bcComponent != null)
                {
                    newComponentState = new BcComponentState(bcComponent, game);
                }
            }
            game.SelectGameItem(newComponentState);
        }

        /// <summary>
        /// Reads the game's current selection on every PropertyChanged from the game, whatever
        /// property the event names, and maps its type onto the three selection properties.
        /// </summary>
        public void gamePropertyChangedEventHandler(Object sender, PropertyChangedEventArgs e)
        {
            // Types are tested in order: component, then unit, then model. A selection of any
            // other type clears all three, like a null selection.
            BcState selection = game.GetSelectedGameItem();
            if (selection == null)
            {
                SelectedModelState = null;
                SelectedComponentState = null;
                SelectedUnitState = null;
                return;
            }
            else
            {
                // The model is cleared before the component is set; the component setter then
                // clears the unit field itself.
                BcComponentState selectCompState = selection as BcComponentState;
                if (selectCompState != null)
                {
                    SelectedModelState = null;
                    SelectedComponentState = selectCompState;
                }
                else
                {
                    BcUnitState selectUnitState = selection as BcUnitState;
                    if (selectUnitState != null)
                    {
                        SelectedModelState = null;
                        SelectedUnitState = selectUnitState;
                    }
                    else
                    {
                        BcModelState selectModelState = selection as BcModelState;
                        if (selectModelState != null)
                        {
                            SelectedModelState = selectModelState;
                        }
                        else
                        {
                            SelectedModelState = null;
                            SelectedComponentState = null;
                            SelectedUnitState = null;
                        }
                    }
                }
            }
            // On a locked turn, the first selection change warns once per round position. A change
            // named "reselection" never warns.
            if (!warnedOfLock && TurnLocked && e.PropertyName!="reselection")
            {
                BcMessageBox.ShowWarning(this, "The current turn is locked, so the selected item cannot be changed.\n You can unlock the turn from the Game menu if you need to make changes.");
                warnedOfLock = true;
            }
        }
        /// <summary>
        /// Toggles the selected unit between table and box. Removing it from the table also clears
        /// the game's selection; placing it uses 0, 0 as the coordinates.
        /// </summary>
        private void Prop_unit_IsInBox_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedUnitState != null)
            {
                if (SelectedUnitState.IsOnTable)
                {
                    game.RemoveFromTable(SelectedUnitState);
                    game.SelectGameItem(null);
                }
                else
                {
                    game.PlaceOnTable(SelectedUnitState, false, 0, 0);
                }
            }
        }

        /// <summary>
        /// Toggles the selected component. A placed component goes to the centre of the visible
        /// area, as with a double-click in the tree.
        /// </summary>
        private void Prop_component_IsInBox_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedComponentState != null)
            {
                if (SelectedComponentState.IsOnTable)
                {
                    game.RemoveFromTable(SelectedComponentState);
                }
                else
                {
                    System.Windows.Point pos = GameTable.ConvertToGamePosition(zoomBox.LogicalCentrePoint());
                    game.PlaceOnTable(SelectedComponentState, true, pos.X, pos.Y);
                }
            }
        }

        /// <summary>
        /// Saves the window position each time it closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // RestoreBounds holds the normal-state bounds even while the window is maximised or
            // minimised, so the stored position is one that can be restored.
            Properties.Settings.Default.MainWindowPosition = this.RestoreBounds;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Restores the saved position, then shows the welcome window. Any failure is logged and
        /// the window keeps its default placement.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Rect bounds = Properties.Settings.Default.MainWindowPosition;
                // A stored size of 100 or less on either side, which includes an empty default
                // Rect, is treated as no saved position.
                if (bounds.Width > 100 && bounds.Height > 100)
                {
                    this.Top = bounds.Top;
                    this.Left = bounds.Left;
                    // The size is applied only when the window is not sizing itself to its
                    // content.
                    if (this.SizeToContent == SizeToContent.Manual)
                    {
                        this.Width = bounds.Width;
                        this.Height = bounds.Height;
                    }
                }

                WelcomePrefWindow.Show(this);
            }
            catch (Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex);
            }

        }

        private void MenuExecuted_About(Object sender, RoutedEventArgs e)
        {
            AboutWindow w2 = new AboutWindow();
            w2.Owner = this;
            w2.ShowDialog();
        }

        /// <summary>
        /// On OK, the settings are saved and reapplied: table options, the user's grid over the
        /// current game, and the game's behaviour options.
        /// </summary>
        private void MenuExecuted_Preferences(Object sender, RoutedEventArgs e)
        {
            PreferencesWindow w2 = new PreferencesWindow();
            w2.Owner = this;
            Nullable<bool> b = w2.ShowDialog();
            if (b.HasValue && b.Value)
            {
                Properties.Settings.Default.Save();
                this.LoadUserPrefs(true);
                this.GameTable.LoadPropertiesFromGame();
                if (game != null)
                    this.SetGamePreferences();
            }
        }

        /// <summary>
        /// Applies table behaviour from the settings. The three mouse-move operations are parsed by
        /// enum name without regard to case.
        /// </summary>
        private void LoadUserPrefs(bool overRideGame)
        {
            // from preferences
            GameTable.HideMinor = Properties.Settings.Default.HideMinor2;
            GameTable.SnapAngle = Properties.Settings.Default.SnapAngle;
            GameTable.TurnDistance = Properties.Settings.Default.TurnDistance;
            GameTable.NoKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.NoKeyMouseMoveOperation, true);
            GameTable.AltKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.AltKeyMouseMoveOperation, true);
            GameTable.CtrlKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.CtrlKeyMouseMoveOperation, true);
            GameTable.MoveAnimationDuration = Properties.Settings.Default.MoveAnimationDuration;

            // from game, but controlled by this user
            //   only if user opens new game that they want to override with their saved prefernces
            if (overRideGame)
            {
                // This branch writes the user's grid settings into the game's table, replacing the
                // values stored with the game.
                if (game != null)
                {
                    game.Table.GridMajor = Properties.Settings.Default.GridMajor;
                    game.Table.GridMinor = Properties.Settings.Default.GridMinor;
                    game.Table.GridMeasurmentUnit = MeasurmentUnits.stringToUnits(Properties.Settings.Default.GridUnits);
                    game.Table.GridWidth = Properties.Settings.Default.GridWidth;
                }
            }
        }

        #region IP Rights
        /// <summary>
        /// Edits the game's rights text. Only OK writes it back and marks the game modified.
        /// </summary>
        private void Menu_Edit_IPR_Click(object sender, RoutedEventArgs e)
        {
            IPRightsWindow w = new IPRightsWindow();
            w.IpRights = game.IpRights;
            w.Owner = this;
            Nullable<bool> b = w.ShowDialog();
            if (b.HasValue && b.Value)
            {
                game.IpRights = w.IpRights;
                game.IsDirty = true;
            }

        }
        #endregion

        /// <summary>
        /// Hides the report editor panel; the property callback collapses its rows.
        /// </summary>
        private void buttonCloseTextBox_Click(object sender, RoutedEventArgs e)
        {
            TextEditorDisplayed = false;
        }

        /// <summary>
        /// Shows or collapses the editor row and its splitter. The splitter's visibility records
        /// the current state, so repeated calls in the same state do nothing.
        /// </summary>
        private void setTextEditorVisibility()
        {
            if (!TextEditorDisplayed)
            {
                if (gridSplitter2.Visibility == System.Windows.Visibility.Visible)
                {
                    // The user's dragged height is kept before the row is zeroed, so showing the
                    // panel again restores it.
                    textPanelHeight = rowDefTextEditor.Height.Value;

                    gridSplitter2.Visibility = System.Windows.Visibility.Collapsed;
                    TextEditorBox.Visibility = System.Windows.Visibility.Collapsed;
                    rowDefHorzSplitter.MinHeight = 0;
                    rowDefHorzSplitter.Height = new GridLength(0, GridUnitType.Pixel);
                    rowDefTextEditor.Height = new GridLength(0, GridUnitType.Pixel);
                }
            }
            else
            {
                // Example: a remembered height of 30 is raised to 50, so the panel never reopens
                // too small to use.
                if (gridSplitter2.Visibility != System.Windows.Visibility.Visible)
                {
                    if (textPanelHeight < 50)
                        textPanelHeight = 50;

                    gridSplitter2.Visibility = System.Windows.Visibility.Visible;
                    TextEditorBox.Visibility = System.Windows.Visibility.Visible;
                    // The panel is made visible before the text is loaded, because
                    // UpdateReportTextControl does nothing while it is hidden.
                    UpdateReportTextControl();
                    rowDefHorzSplitter.MinHeight = 7;
                    rowDefHorzSplitter.Height = new GridLength(7, GridUnitType.Auto);
                    rowDefTextEditor.Height = new GridLength(textPanelHeight, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// The round whose report and notes the text boxes hold, or -1 to force a reload.
        /// </summary>
        private int reportTextRound = -1;

        /// <summary>
        /// Called on load, round changes, resets, log refresh and before saving. Report and notes
        /// are reloaded only when the round differs from reportTextRound.
        /// </summary>
        private void UpdateReportTextControl()
        {
            if (this.TextEditorBox.Visibility == System.Windows.Visibility.Visible)
            {
                // Only runs while the panel is visible; a round without text clears all three
                // boxes so the previous round's text is not shown. Within the same round only the
                // log is refreshed, so typed report and notes stay until they are saved.
                if (reportTextRound != game.ActiveRound)
                {
                    this.textBoxEditorReport.Text = game.ActiveState.TextReport;
                    this.textBoxEditorNotes.Text = game.ActiveState.TextNotes;
                    reportTextRound = game.ActiveRound;
                }
                this.textBoxEditorLog.Text = game.ActiveState.TextLog;
            }
        }

        /// <summary>
        /// Writes the report and notes only while the panel is visible, so text boxes that were
        /// never loaded are not saved over the game. The game state is recorded whenever a game
        /// exists.
        /// </summary>
        private void SaveReportTextControl()
        {
            if (game != null &&  this.TextEditorBox.Visibility == System.Windows.Visibility.Visible)
            {
                game.SaveTextReport(this.textBoxEditorReport.Text);
                game.SaveTextNotes(this.textBoxEditorNotes.Text);
            }
            if (game != null)
                game.RecordActiveGameState();
        }


        /// <summary>
        /// Asks the game to flip the lock and updates the flag and menu tick only when it reports
        /// success, taking the value from the game rather than assuming the flip.
        /// </summary>
        private void MenuItem_Lock_Current_Turn(object sender, RoutedEventArgs e)
        {
            if (game.LockActiveRound(!TurnLocked))
            {
                this.TurnLocked = game.ActiveState.IsLocked;
                menuitem_LockCurrentTurn.IsChecked = TurnLocked;
            }
        }

        private void MenuItem_Click_ShowReleaseNotes(object sender, RoutedEventArgs e)
        {
            DocViewerWindow.ShowReleaseNotes(this);
        }

        private void MenuItem_Click_Help(object sender, RoutedEventArgs e)
        {
            ShowURL("http://www.tabletop-records.example/docs/");
        }

        private void MenuItem_Click_FAQ(object sender, RoutedEventArgs e)
        {
            ShowURL("http://www.tabletop-records.example/docs/faq.html");
        }

        private void MenuItem_Click_LatestVersionCheck(object sender, RoutedEventArgs e)
        {
            ShowURL("http://www.tabletop-records.example/download/");
        }

        /// <summary>
        /// Opens the address through the shell, which hands it to the default browser; failures are
        /// shown as an error.
        /// </summary>
        private void ShowURL(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (System.Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        #region External Label

        /// <summary>
        /// True while UpdateShowExternalLabelToolBar sets DisplayExternalLabels from code, so the
        /// change callback does not write that value back as a user choice.
        /// </summary>
        bool UpdatingShowExternalLabelToolBar;

        /// <summary>
        /// Reads the label mode from settings, falling back to deployment-turn-only when the stored
        /// name does not parse; the error is logged. It also loads the arrow setting and refreshes
        /// the menus.
        /// </summary>
        private void LoadViewExternalLabel()
        {
            BcDisplayProfile.eShowExternalLabel v = BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly;
            try
            {
                v = (BcDisplayProfile.eShowExternalLabel)Enum.Parse(typeof(BcDisplayProfile.eShowExternalLabel), Properties.Settings.Default.ShowExternalLabel, true);
            }
            catch (System.Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex);
            }
            BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = v;

            // Assigning the property runs its callback if the value differs from the default, and
            // the profile is then set again directly so it matches the setting in either case.
            HideAllMovementArrows = Properties.Settings.Default.HideAllMovementArrows;
            BcConfig.Instance.VisualDisplayProfile.HideAllMovementArrows = HideAllMovementArrows;

            UpdateExternalLabelMenuItems(); // will update more other parts of UI
        }

        /// <summary>
        /// Ticks the label mode and label size menu entries to match the display profile, and
        /// refreshes the toolbar toggle.
        /// </summary>
        private void UpdateExternalLabelMenuItems()
        {
            this.menuExternalLabelHide.IsChecked = (BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel == BcDisplayProfile.eShowExternalLabel.Hide);
            this.menuExternalLabelShow.IsChecked = (BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel == BcDisplayProfile.eShowExternalLabel.Show);
            this.menuExternalLabelDeploy.IsChecked = (BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel == BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly);

            UpdateShowExternalLabelToolBar();

            this.menuExternalLabelSize_Largest.IsChecked = false;
            this.menuExternalLabelSize_Larger.IsChecked = false;
            this.menuExternalLabelSize_Medium.IsChecked = false;
            this.menuExternalLabelSize_Smaller.IsChecked = false;
            this.menuExternalLabelSize_Smallest.IsChecked = false;
            // Thresholds are tested from largest down, and the first one reached wins. For
            // example, a height between the Medium and Larger values ticks Medium, and one below
            // Smaller ticks Smallest.
            if (BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight >= BcDisplayProfileSet.LABELSIZE_Largest)
                this.menuExternalLabelSize_Largest.IsChecked = true;
            else if (BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight >= BcDisplayProfileSet.LABELSIZE_Larger)
                this.menuExternalLabelSize_Larger.IsChecked = true;
            else if (BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight >= BcDisplayProfileSet.LABELSIZE_Medium)
                this.menuExternalLabelSize_Medium.IsChecked = true;
            else if (BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight >= BcDisplayProfileSet.LABELSIZE_Smaller)
                this.menuExternalLabelSize_Smaller.IsChecked = true;
            else
                this.menuExternalLabelSize_Smallest.IsChecked = true;

        }

        /// <summary>
        /// The toolbar shows labels as on when the mode is Show, or when the mode is
        /// deployment-turn-only and the game's active round is the deployment round. It is
        /// recomputed after each round change through UpdateGameControl.
        /// </summary>
        private void UpdateShowExternalLabelToolBar()
        {
            UpdatingShowExternalLabelToolBar = true;
            this.DisplayExternalLabels = BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel == BcDisplayProfile.eShowExternalLabel.Show ||
                   (BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel == BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly && this.game != null && this.game.ActiveRound == BcGame.DEPLOYMENT_ROUND);
            UpdatingShowExternalLabelToolBar = false;
        }
        /// <summary>
        /// A user toggle of the toolbar sets the mode to plain Show or Hide, so a
        /// deployment-turn-only mode is replaced. The mode is stored by enum name in the settings,
        /// the menus are refreshed, and the game is told to redraw.
        /// </summary>
        private static void PropertyChanged_DisplayExternalLabels(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window1 w = d as Window1;
            if (w != null)
            {
                if (!w.UpdatingShowExternalLabelToolBar)
                {
                    if ((bool)e.NewValue)
                        BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = BcDisplayProfile.eShowExternalLabel.Show;
                    else
                        BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = BcDisplayProfile.eShowExternalLabel.Hide;
                    Properties.Settings.Default.ShowExternalLabel = BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel.ToString("g");
                    w.UpdateExternalLabelMenuItems();
                    if (w.game != null)
                        w.game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
                }
            }
        }


        #region External label size
        /// <summary>
        /// Changes the label size by one step, saves the profile to its settings file and asks the
        /// game to redraw.
        /// </summary>
        private void Toolbar_Label_Bigger_Click(object sender, RoutedEventArgs e)
        {
            BcConfig.Instance.VisualDisplayProfile.MakeExternalLabelFontHeightBigger();
            BcConfig.Instance.VisualDisplayProfile.SaveSettingsIni();
            this.UpdateExternalLabelMenuItems();
            game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
        }

        private void Toolbar_Label_Smaller_Click(object sender, RoutedEventArgs e)
        {
            BcConfig.Instance.VisualDisplayProfile.MakeExternalLabelFontHeightSmaller();
            BcConfig.Instance.VisualDisplayProfile.SaveSettingsIni();
            this.UpdateExternalLabelMenuItems();
            game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
        }
        #endregion


        /// <summary>
        /// A checkable menu item has already flipped IsChecked by the time Click runs, so the new
        /// state decides the mode. Unchecking Hide gives Show, and unchecking Show or
        /// deployment-only gives Hide. The menus are then rebuilt from the profile, leaving exactly
        /// one entry ticked.
        /// </summary>
        private void menuExternalLabel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m != null)
            {
                if (sender == this.menuExternalLabelHide)
                {
                    BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = m.IsChecked ? BcDisplayProfile.eShowExternalLabel.Hide : BcDisplayProfile.eShowExternalLabel.Show;
                }
                else if (sender == this.menuExternalLabelShow)
                {
                    BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = m.IsChecked ? BcDisplayProfile.eShowExternalLabel.Show : BcDisplayProfile.eShowExternalLabel.Hide;
                }
                else if (sender == this.menuExternalLabelDeploy)
                {
                    BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel = m.IsChecked ? BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly : BcDisplayProfile.eShowExternalLabel.Hide;
                }
                Properties.Settings.Default.ShowExternalLabel = BcConfig.Instance.VisualDisplayProfile.ShowExternalLabel.ToString("g");
            }
            this.UpdateExternalLabelMenuItems();
            if (game != null)
                game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
        }

        /// <summary>
        /// Sets one of the five fixed label heights, saves the profile, and refreshes the menus and
        /// the table.
        /// </summary>
        private void menuExternalLabelSize_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            if (m != null)
            {
                if (m == this.menuExternalLabelSize_Largest)
                {
                    BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Largest;
                }
                else if (m == this.menuExternalLabelSize_Larger)
                {
                    BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Larger;
                }
                else if (m == this.menuExternalLabelSize_Medium)
                {
                    BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Medium;
                }
                else if (m == this.menuExternalLabelSize_Smaller)
                {
                    BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Smaller;
                }
                else if (m == this.menuExternalLabelSize_Smallest)
                {
                    BcConfig.Instance.VisualDisplayProfile.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Smallest;
                }
                BcConfig.Instance.VisualDisplayProfile.SaveSettingsIni();
                this.UpdateExternalLabelMenuItems();
                if (game != null)
                    game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
            }
        }


        #endregion

        #region Toolbar Movements

        /// <summary>
        /// Each button moves the selected table item in one direction. The second argument is
        /// passed through to the table: 0 for the plain moves, 15 for the turn and wheel buttons,
        /// and 1 to 9 for the numbered forward buttons.
        /// </summary>
        private void Toolbar_Forward_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 0);
        }

        private void Toolbar_Backwards_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Backwards, 0);
        }

        private void Toolbar_Left_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Left, 0);
        }

        private void Toolbar_Right_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Right, 0);
        }

        private void Toolbar_Flip_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Flip, 0);
        }

        private void Toolbar_TurnLeft_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.AntiClockwise, 15);
        }

        private void Toolbar_TurnRight_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Clockwise, 15);
        }

        private void Toolbar_WheelLeft_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.WheelAntiClockwise, 15);
        }

        private void Toolbar_WheelRight_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.WheelClockwise, 15);
        }

        private void Toolbar_Forwards_1_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 1);
        }

        private void Toolbar_Forwards2__Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 2);
        }

        private void Toolbar_Forwards_3_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 3);
        }

        private void Toolbar_Forwards_4_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 4);
        }

        private void Toolbar_Forwards_5_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 5);
        }

        private void Toolbar_Forwards_6_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 6);
        }

        private void Toolbar_Forwards_7_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 7);
        }

        private void Toolbar_Forwards_8_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 8);
        }

        private void Toolbar_Forwards_9_Click(object sender, RoutedEventArgs e)
        {
            this.GameTable.SelectedGameItemKeyMove(MeasurmentUnits.eDirection.Forwards, 9);
        }

        #endregion

        #region Unit Display Model


        /// <summary>
        /// True while UpdateUnitDisplayMode writes the three flags, so their callback does not send
        /// each step back to the table.
        /// </summary>
        private bool UnitDisplayModeUpdatinging = false;
        /// <summary>
        /// Sets the three toolbar flags so that only the one matching the table's current
        /// combination is true. Any combination other than unit-only and models-only counts as unit
        /// with models.
        /// </summary>
        private void UpdateUnitDisplayMode()
        {
            UnitDisplayModeUpdatinging = true;
            switch (GameTable.ActiveUnitModelCombo)
            {
                case BcDisplayProfile.eUnitModelCombo.UnitOnly:
                    UnitDisplayModeIsUnitAndModels = false;
                    UnitDisplayModeIsModels = false;
                    UnitDisplayModeIsUnit = true;
                    break;
                case BcDisplayProfile.eUnitModelCombo.ModelsOnly:
                    UnitDisplayModeIsUnit = false;
                    UnitDisplayModeIsUnitAndModels = false;
                    UnitDisplayModeIsModels = true;
                    break;
                default:
                    UnitDisplayModeIsUnit = false;
                    UnitDisplayModeIsModels = false;
                    UnitDisplayModeIsUnitAndModels = true;
                    break;
            }
            UnitDisplayModeUpdatinging = false;
        }

        /// <summary>
        /// Applies a toolbar choice to the table. Only the flag that became true acts; the flags
        /// that turn false as the group switches are ignored.
        /// </summary>
        private static void PropertyChanged_UnitDisplayMode(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window1 w = d as Window1;
            if (w != null && (bool)e.NewValue && !w.UnitDisplayModeUpdatinging)
            {
                if (e.Property == UnitDisplayModeIsUnitProperty)
                {
                    w.GameTable.ActiveUnitModelCombo = BcDisplayProfile.eUnitModelCombo.UnitOnly;
                }
                else if (e.Property == UnitDisplayModeIsModelsProperty)
                {
                    w.GameTable.ActiveUnitModelCombo = BcDisplayProfile.eUnitModelCombo.ModelsOnly;
                }
                else if (e.Property == UnitDisplayModeIsUnitAndModelsProperty)
                {
                    w.GameTable.ActiveUnitModelCombo = BcDisplayProfile.eUnitModelCombo.UnitWithModels;
                }
            }
        }

        /// <summary>
        /// The table can change its combination by itself, so the toolbar flags are read back from
        /// it each time.
        /// </summary>
        private void GameTable_ActiveUnitModelComboChanged(object sender, EventArgs e)
        {
            UpdateUnitDisplayMode();
        }

        #endregion

        #region arrows

        /// <summary>
        /// Copies a real change into the display profile and settings and asks the game to redraw.
        /// A value that already matches the profile does nothing.
        /// </summary>
        private static void PropertyChanged_HideAllMovementArrows(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window1 w = d as Window1;
            if (w != null)
            {
                bool isHide = (bool)e.NewValue;
                if (isHide != BcConfig.Instance.VisualDisplayProfile.HideAllMovementArrows)
                {
                    BcConfig.Instance.VisualDisplayProfile.HideAllMovementArrows = isHide;
                    Properties.Settings.Default.HideAllMovementArrows = isHide;
                    if (w.game != null)
                        w.game.RaiseGameStatusEvent(GameStatusEventArgs.eGameEvent.DisplayOptionChanged);
                }
            }
        }

        #endregion
    }
}
