/*
 * A modal dialog that edits a copy of a color set and writes it back to the caller's object only
 * when OK succeeds. The constructor clones the passed BcColors into workingColors. Window_Loaded
 * binds the form and three symbol group boxes to that copy, subscribes to change events on it and
 * its three symbols, and feeds the preview control. Each color button opens a picker for one
 * property of the copy, and every change redraws the preview.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanbevo {
    /// <summary>
    /// Interaction logic for ColorsDefnWindow.xaml
    /// </summary>
    public partial class ColorsDefnWindow : System.Windows.Window {
        private BcColors colors;
        /// <summary>
        /// All edits go to this copy, and colors is left alone until OK, so closing any other way
        /// discards the changes.
        /// </summary>
        private BcColors workingColors;
        private bool isClosing;
        public Color TableColor;
        public string UnitLabel;
        private ObservableCollection<BcComponent> componentList;

        public BcColors WorkingColors
        {
            get { return workingColors; }
        }

        /// <summary>
        /// Stays true until the first render, so checkbox events raised while bindings apply
        /// initial values do not reset InsideLabel.
        /// </summary>
        private bool loading = true;

        public ColorsDefnWindow(BcColors value, Color tableColor, string label) {
            colors = value;
            UnitLabel = label;
            workingColors = new BcColors(colors);
            TableColor = tableColor;
            // One list of symbol components serves as the item source for all three symbol combo
            // boxes.
            componentList = BcComponentManager.Instance.ComponentsByType(BcComponent.eType.Symbol);
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            stackPanelMain.DataContext = workingColors;
            // Symbols is indexed up to 2, so it must hold at least three entries or loading
            // throws.
            GroupboxSymbol1.DataContext = workingColors.Symbols[0];
            GroupboxSymbol2.DataContext = workingColors.Symbols[1];
            GroupboxSymbol3.DataContext = workingColors.Symbols[2];
            checkBoxSymbol1.DataContext = workingColors.Symbols[0];
            checkBoxSymbol2.DataContext = workingColors.Symbols[1];
            checkBoxSymbol3.DataContext = workingColors.Symbols[2];
            UnitColorPreview.Background = new SolidColorBrush(TableColor);
            // Changes on the copy and on each of its three symbols all go to one handler that
            // redraws the preview.
            workingColors.PropertyChanged += workingColors_PropertyChanged;
            workingColors.Symbols[0].PropertyChanged += workingColors_PropertyChanged;
            workingColors.Symbols[1].PropertyChanged += workingColors_PropertyChanged;
            workingColors.Symbols[2].PropertyChanged += workingColors_PropertyChanged;
            SetUnitColor();
            comboboxComponentSymbols1.ItemsSource = componentList;
            comboboxComponentSymbols2.ItemsSource = componentList;
            comboboxComponentSymbols3.ItemsSource = componentList;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e) {
            try {
                // Either check throws on invalid input. The catch shows the message and leaves the
                // dialog open with its edits intact, and CopyFrom runs only after both checks
                // pass.
                BcCommonUtils.CheckAllFieldsAreValid(this);
                workingColors.ValidityCheck();
                colors.CopyFrom(workingColors);
                isClosing = true;
                DialogResult = true;
            } catch (Exception es) {
                BcMessageBox.ShowError(this, es.Message.ToString());
            }
        }

        private void buttonColor1_Click(object sender, RoutedEventArgs e) {
            Color workingColor = WorkingColors.BaseColor;
            // The picker receives the current color by ref, and the property is assigned only when
            // it returns true, so cancelling the picker leaves the color unchanged.
            if (BcCommonUtils.ChooseColorDialog(ref workingColor)) {
                WorkingColors.BaseColor = workingColor;
            }
        }

        private void buttonColor1Border_Click(object sender, RoutedEventArgs e) {
            Color workingColor = WorkingColors.BorderColor;
            if (BcCommonUtils.ChooseColorDialog(ref workingColor)) {
                WorkingColors.BorderColor = workingColor;
            }
        }

        private void buttonColor1Glyph_Click(object sender, RoutedEventArgs e)
        {
            Color workingColor = WorkingColors.GlyphColor;
            if (BcCommonUtils.ChooseColorDialog(ref workingColor))
            {
                WorkingColors.GlyphColor = workingColor;
            }
        }
        private void buttonColor1SecondColor_Click(object sender, RoutedEventArgs e)
        {
            Color workingColor = WorkingColors.SecondColor;
            if (BcCommonUtils.ChooseColorDialog(ref workingColor))
            {
                WorkingColors.SecondColor = workingColor;
            }
        }

        private void buttonColor1ExternalLabelColor_Click(object sender, RoutedEventArgs e) {
            Color workingColor = WorkingColors.LabelColor;
            if (BcCommonUtils.ChooseColorDialog(ref workingColor))
            {
                WorkingColors.LabelColor = workingColor;
            }
        }

        void workingColors_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Redraws on any property name, without filtering.
            UnitColorPreview.Update();
        }

        private void SetUnitColor() {
            UnitColorPreview.Label = UnitLabel;
            // The preview gets the working copy, not the caller's colors, so it shows unsaved
            // edits.
            UnitColorPreview.Colors = WorkingColors;
        }

        private void checkBoxSymbol_Checked(object sender, RoutedEventArgs e) {
            if (!loading) {
                // After loading, checking any symbol box resets the inside-label choice to None.
                WorkingColors.InsideLabel = BcColors.eInsideLabel.None;
            }
        }

        private void Window_Activated(object sender, EventArgs e) {

        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            // The first completed render marks the end of the loading phase.
            loading = false;
        }

        private void Window_Initialized(object sender, EventArgs e) {

        }
    }
}
