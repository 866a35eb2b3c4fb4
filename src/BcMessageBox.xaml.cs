/*
 * Shows a modal message dialog and reports which button closed it. The static Show overloads store
 * the text, caption and button set in private fields and then block in ShowDialog. Window_Loaded
 * copies those fields into the window and builds the buttons through AddButton, and butt_Click
 * looks up the clicked button's result before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for BcMessageBox.xaml
    /// </summary>
    public partial class BcMessageBox : Window
    {
        /// <summary>
        /// Logs the text as a warning first, then shows it with one OK button and the caption
        /// Warning.
        /// </summary>
        public static MessageBoxResult ShowWarning(Window owner, String messageBoxText)
        {
            BcLogger.Instance.Log(BcLogger.LogEntryType.Warning, messageBoxText);
            return Show(owner, messageBoxText, "Warning", MessageBoxButton.OK);
        }
        /// <summary>
        /// Logs at error level and uses the caption Error.
        /// </summary>
        public static MessageBoxResult ShowError(Window owner, String messageBoxText)
        {
            BcLogger.Instance.Log(BcLogger.LogEntryType.Error, messageBoxText);
            return Show(owner, messageBoxText, "Error", MessageBoxButton.OK);
        }
        /// <summary>
        /// Does not log; the caption still defaults to Warning.
        /// </summary>
        public static MessageBoxResult Show(Window owner, String messageBoxText)
        {
            return Show(owner, messageBoxText, "Warning", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption)
        {
            return Show(owner, messageBoxText, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// The fields must be set before ShowDialog, because the window reads them only in
        /// Window_Loaded. A null owner leaves the dialog unowned. ShowDialog blocks until the
        /// window closes, and Result then holds the chosen button.
        /// </summary>
        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption, MessageBoxButton button)
        {
            BcMessageBox box = new BcMessageBox();
            if (owner != null)
                box.Owner = owner;
            box.MessageBoxText = messageBoxText;
            box.Caption = caption;
            box.ButtonsToShow = button;
            box.ShowDialog();
            return box.Result;
        }

        private string MessageBoxText;
        private string Caption;
        private MessageBoxButton ButtonsToShow;

        /// <summary>
        /// Starts as Cancel, so closing the window without pressing any created button, for example
        /// from its title bar, returns Cancel.
        /// </summary>
        private MessageBoxResult Result = MessageBoxResult.Cancel;

        /// <summary>
        /// Maps each created button to the result it reports; AddButton fills it and butt_Click
        /// reads it.
        /// </summary>
        Dictionary<Button, MessageBoxResult> buttons;

        public BcMessageBox()
        {
            buttons = new Dictionary<Button, MessageBoxResult>();
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Labels the button with the result's enum name, such as OK or Yes, and appends it to the
        /// button row. Escape triggers the Cancel button and Enter triggers the OK button.
        /// </summary>
        private Button AddButton(MessageBoxResult buttType)
        {
            TextBlock text = new TextBlock();
            text.Text = buttType.ToString("g");
            text.Margin = new Thickness(10, 0, 10, 0);
            Button button = new Button();

            switch (buttType)
            {
                case MessageBoxResult.Cancel:
                    button.IsCancel = true; break;
                case MessageBoxResult.OK:
                    button.IsDefault = true; break;
            }

            button.Content = text;
            button.Margin = new Thickness(8, 0, 0, 0);
            button.MinWidth = 60;
            button.Click += new RoutedEventHandler(butt_Click);

            stackPanelButtons.Children.Add(button);

            buttons[button] = buttType;
            return button;
        }

        /// <summary>
        /// Records the clicked button's result; setting DialogResult closes the modal window so
        /// that ShowDialog in Show returns.
        /// </summary>
        void butt_Click(object sender, RoutedEventArgs e)
        {
            Result = buttons[((Button)sender)];
            base.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Caption != null)
                Title = Caption;
            if (MessageBoxText != null)
                textBlockMessage.Text = MessageBoxText;
            // The first button added gets focus. Any value outside these four cases adds no
            // buttons, so closing the window is the only way out, and that returns Cancel.
            switch (ButtonsToShow)
            {
                case MessageBoxButton.OK: AddButton(MessageBoxResult.OK).Focus(); break;
                case MessageBoxButton.OKCancel:
                    AddButton(MessageBoxResult.OK).Focus();
                    AddButton(MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(MessageBoxResult.Yes).Focus();
                    AddButton(MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(MessageBoxResult.Yes).Focus();
                    AddButton(MessageBoxResult.No);
                    AddButton(MessageBoxResult.Cancel);
                    break;
            }
        }
    }
}
