using System.Windows;
using System.ComponentModel;

namespace lanbevo {
    /// <summary>
    ///  To show a window with a hint and a checkbox asking if you want to see this hint in the future
    /// Be sure to prime with static(!) DefaultWindow.
    /// </summary>
    public partial class BcHintBox : Window {

        // Owner window is a major source of confusion, so default it to whatever
        // you are likely to want. This should be instead of whatever is the current window.
        static public Window DefaultWindow;
        private BcHints.eHints activeHint;

        static public void Show(BcHints.eHints hint) {
            Show(hint, null);
        }


        /// <summary>
        /// A null owner falls back to DefaultWindow; if that is also null the box opens unowned.
        /// </summary>
        static public void Show(BcHints.eHints hint, Window owner) {
            if (owner == null) {
                owner = DefaultWindow; // dare we use the static default?
            }

            // A hint turned off is skipped before any window is built.
            if (!BcHints.IsShowHint(hint)) {
                return; // skip showing this window entirely if we don't have to
            }

            BcHintBox box = new BcHintBox(hint);
            if(owner != null) {
                box.Owner = owner;
            }
            box.ShowDialog();
        }
        public BcHintBox(BcHints.eHints hint) {
            activeHint = hint;

            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            textBlockMessage.Text = BcHints.Hint(activeHint);
        }

        /// <summary>
        /// Starts true, matching the state Show requires, so closing with it untouched saves
        /// nothing.
        /// </summary>
        private bool showThisTipAgain = true;
        public bool ShowThisTipAgain {
            get { return showThisTipAgain; }
            set { showThisTipAgain = value; }
        }

        

        private void Window_Closing(object sender, CancelEventArgs e) {
            // Runs on every close; settings are written only when the choice differs from the
            // stored one.
            if ((BcHints.IsShowHint(activeHint) != showThisTipAgain)) {
                BcHints.SetShowHint(activeHint, showThisTipAgain);
                BcConfig.Instance.SaveDefault();
            }
        }
    }
}
