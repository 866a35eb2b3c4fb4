/*
 * A templated turn selector that shows the current turn as a label and drives an optional slider
 * part. Coerce callbacks clamp Turn into ActiveMinTurn..ActiveMaxTurn and the active bounds into
 * MinTurn..MaxTurn. When a bound passes another value, they move that value too. A change to Turn
 * refreshes TurnTitle and raises the bubbling TurnChanged event, except while circularUpdate shows
 * the control is changing Turn itself. NextPage and PreviousPage commands step the turn within the
 * active range unless IsLocked is set. A half-second timer fades the control to 0.25 opacity a few
 * seconds after the mouse leaves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Data;

namespace lanbevo
{
    /// <summary>
    /// If the template has no RangeBase with this name, the control still works without a slider,
    /// because each use of sliderControl is null-checked.
    /// </summary>
    [TemplatePart(Name = "PART_TurnSlider", Type = typeof(RangeBase))]
    public class TurnTitleControl : Control
    {
        /// <summary>
        /// With the 500 ms timer, six ticks fade the control about three seconds after the mouse
        /// leaves.
        /// </summary>
        private const int TICKS_BEFORE_FADE = 6;
        /// <summary>
        /// Maps a turn number to custom text; turns without an entry show their number.
        /// </summary>
        private readonly Dictionary<int, String> labels;
        /// <summary>
        /// Nesting depth, above zero while the control itself writes Turn or raises TurnChanged; it
        /// is always incremented and decremented in pairs.
        /// </summary>
        private int circularUpdate;
        private RangeBase sliderControl;
        #region public members
        /// <summary>
        /// Blocks only the page commands; a slider drag or a code assignment still changes Turn.
        /// </summary>
        private bool isLocked = false;
        public bool IsLocked
        {
            get { return this.isLocked; }
            set { this.isLocked = value; }
        }
        // Events
        public static readonly RoutedEvent TurnChangedEvent = EventManager.RegisterRoutedEvent("TurnChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TurnTitleControl));
        // .Net event wrapper for the routed event
        public event RoutedEventHandler TurnChanged
        {
            // The TurnChanged event bubbles, so a parent element can handle it.
            add { AddHandler(TurnChangedEvent, value); }
            remove { RemoveHandler(TurnChangedEvent, value); }
        }
        // Dependency Properties
        private static DependencyProperty TurnTitleProperty =
            DependencyProperty.Register("TurnTitle", typeof(String), typeof(TurnTitleControl), new FrameworkPropertyMetadata("XXXX",
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, null));
        /// <summary>
        /// Defaults give a full range of 0..20 with the active range equal to it and Turn at 0.
        /// </summary>
        private static DependencyProperty MinTurnProperty =
            DependencyProperty.Register("MinTurn", typeof(int), typeof(TurnTitleControl), new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, CoerceMinTurn));
        private static DependencyProperty MaxTurnProperty =
            DependencyProperty.Register("MaxTurn", typeof(int), typeof(TurnTitleControl), new FrameworkPropertyMetadata(20,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, CoerceMaxTurn));
        private static DependencyProperty ActiveMinTurnProperty =
            DependencyProperty.Register("ActiveMinTurn", typeof(int), typeof(TurnTitleControl), new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, CoerceActiveMinTurn));
        private static DependencyProperty ActiveMaxTurnProperty =
            DependencyProperty.Register("ActiveMaxTurn", typeof(int), typeof(TurnTitleControl), new FrameworkPropertyMetadata(20,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, CoerceActiveMaxTurn));
        /// <summary>
        /// Turn is the only property with a change callback; the bound properties only coerce.
        /// </summary>
        private static DependencyProperty TurnProperty =
            DependencyProperty.Register("Turn", typeof(int), typeof(TurnTitleControl), new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback(PropertyChanged_Turn), new CoerceValueCallback(CoerceTurn)));
        /// <summary>
        /// Changed only by setControlVisualActive, directly or by animation, between 0.25 and 1.0.
        /// </summary>
        private static DependencyProperty ContOpacityProperty =
            DependencyProperty.Register("ContOpacity", typeof(double), typeof(TurnTitleControl), new FrameworkPropertyMetadata(1.0, 
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Journal, null, null));
        /// <summary>
        /// Receives keyboard focus after a page command so that key input returns to it.
        /// </summary>
        private static DependencyProperty TargetElementProperty =
            DependencyProperty.Register("TargetElement", typeof(UIElement), typeof(TurnTitleControl), new FrameworkPropertyMetadata(null));
        // Properties
        public String TurnTitle
        {
            // Has no public setter; only updateTurnTitle writes it, and until then it shows the
            // registered default "XXXX".
            get { return (String)GetValue(TurnTitleProperty); }
        }
        public int MinTurn
        {
            get { return (int)GetValue(MinTurnProperty); }
            set { SetValue(MinTurnProperty, value); }
        }
        public int MaxTurn
        {
            get { return (int)GetValue(MaxTurnProperty); }
            set { SetValue(MaxTurnProperty, value); }
        }
        public int ActiveMinTurn
        {
            get { return (int)GetValue(ActiveMinTurnProperty); }
            set { SetValue(ActiveMinTurnProperty, value); }
        }
        public int ActiveMaxTurn
        {
            get { return (int)GetValue(ActiveMaxTurnProperty); }
            set { SetValue(ActiveMaxTurnProperty, value); }
        }
        public int Turn
        {
            get { return (int)GetValue(TurnProperty); }
            set { SetValue(TurnProperty, value); }
        }
        public double ContOpacity
        {
            get { return (double)GetValue(ContOpacityProperty); }
            set { SetValue(ContOpacityProperty, value); }
        }
        public UIElement TargetElement
        {
            get { return (UIElement)GetValue(TargetElementProperty); }
            set { SetValue(TargetElementProperty, value); }
        }
        #endregion public members
        #region private members
        bool mouseIsOver = false;
        int ticksSinceMouseOut = 0;
        bool isVisualActive = true;
        DispatcherTimer dispatcherTimer;
        #endregion private members
        #region Ctor
        public TurnTitleControl()
            : base()
        {
            labels = new Dictionary<int, string>();
            this.SetUpCommands();
        }

        static TurnTitleControl()
        {
            // Points the default style key at this type, so its look comes from a theme style
            // keyed on TurnTitleControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TurnTitleControl), new FrameworkPropertyMetadata(typeof(TurnTitleControl)));
        }
        #endregion ctor

        #region Commands
        private void SetUpCommands()
        {
            // Assign Commandbindings
            CommandBinding cbPageUp = new CommandBinding(NavigationCommands.NextPage, NextPageCommand_Executed, NextPageCommand_CanExecute);
            // Bindings on the control itself, so the commands apply when invoked from the control
            // or from focus inside it.
            this.CommandBindings.Add(cbPageUp);
            cbPageUp = new CommandBinding(NavigationCommands.PreviousPage, PreviousPageCommand_Executed, PreviousPageCommand_CanExecute);
            this.CommandBindings.Add(cbPageUp);
        }
        #endregion Commands

        #region overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Refreshes the title first so it replaces the registered default even before any Turn
            // change.
            this.updateTurnTitle();
            this.sliderControl = this.GetTemplateChild("PART_TurnSlider") as RangeBase;
            if (sliderControl != null)
            {
                Binding binding = new Binding("Turn");
                binding.Source = this;
                // Two-way, so a slider drag writes Turn and passes through CoerceTurn. Minimum and
                // Maximum are one-way from MinTurn and MaxTurn, so the slider spans the full range
                // while Turn stays within the active range.
                binding.Mode = BindingMode.TwoWay;
                sliderControl.SetBinding(RangeBase.ValueProperty, binding);
                binding = new Binding("MinTurn");
                binding.Source = this;
                binding.Mode = BindingMode.OneWay;
                sliderControl.SetBinding(RangeBase.MinimumProperty, binding);
                binding = new Binding("MaxTurn");
                binding.Source = this;
                binding.Mode = BindingMode.OneWay;
                sliderControl.SetBinding(RangeBase.MaximumProperty, binding);
            }
            // isVisualActive starts true, so this sets the dimmed 0.25 opacity at once with no
            // animation.
            this.setControlVisualActive(false, false);
            // Reapplying the template stops the old timer and starts a new one.
            this.SetUpTimer();
        }
        #endregion

        #region value storage and adjustmnet
        private static Object CoerceTurn(DependencyObject d, object value)
        {
            int iV = (int)value;
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                // Keeps the requested value so the code can tell whether clamping changed it.
                int newValue = iV;
                if (iV > tTC.ActiveMaxTurn)
                    iV = tTC.ActiveMaxTurn;
                else if (iV < tTC.ActiveMinTurn)
                    iV = tTC.ActiveMinTurn;
                // Example: with the active range 2..8, a slider drag to 11 is returned as 8. The
                // slider's Value is then pushed back to 8 so the thumb doesn't rest at 11, with
                // circularUpdate raised around that write.
                if (newValue != iV && tTC.sliderControl != null) // we adjusted the new value
                {
                    tTC.circularUpdate++;
                    tTC.sliderControl.Value = iV;
                    tTC.circularUpdate--;
                }
            }
            return iV;
        }
        /// <summary>
        /// MinTurn is not clamped itself; instead it drags MaxTurn, the active bounds and Turn up
        /// to it. Example: MinTurn 5 with ActiveMinTurn 0 and Turn 3 gives ActiveMinTurn 5 and Turn
        /// 5. The Turn change updates the title, but because circularUpdate is raised, no
        /// TurnChanged is sent.
        /// </summary>
        private static Object CoerceMinTurn(DependencyObject d, object value)
        {
            int iV = (int)value;
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                // if masters change, then changed slave bars
                if (iV > tTC.MaxTurn)
                    tTC.MaxTurn = iV;
                // make low bar match master min
                if (iV > tTC.ActiveMaxTurn)
                    tTC.ActiveMaxTurn = iV;
                // Setting ActiveMinTurn runs its own coercion, which may already move Turn before
                // the check below.
                if (iV > tTC.ActiveMinTurn)
                    tTC.ActiveMinTurn = iV;
                // if master change, but slave falls behind it, change it to match
                if (tTC.Turn < iV)
                {
                    tTC.circularUpdate++;
                    tTC.Turn = iV;
                    tTC.circularUpdate--;
                }
            }
            return iV;
        }
        /// <summary>
        /// Mirror of CoerceMinTurn: lowering MaxTurn pulls MinTurn, both active bounds and Turn
        /// down to the new value, and the moved Turn raises no TurnChanged.
        /// </summary>
        private static Object CoerceMaxTurn(DependencyObject d, object value)
        {
            int iV = (int)value;
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                // if masters change, then changed slave bars
                if (iV < tTC.MinTurn)
                    tTC.MinTurn = iV;
                // make high bar match master max
                if (iV < tTC.ActiveMaxTurn)
                    tTC.ActiveMaxTurn = iV;
                if (iV < tTC.ActiveMinTurn)
                    tTC.ActiveMinTurn = iV;
                // if master change, but slave falls behind it, change it to match
                if (tTC.Turn > iV)
                {
                    tTC.circularUpdate++;
                    tTC.Turn = iV;
                    tTC.circularUpdate--;
                }
            }
            return iV;
        }
        /// <summary>
        /// Clamps itself into MinTurn..MaxTurn, then pushes ActiveMaxTurn and Turn up if they lie
        /// below. Example: with the range 0..20, a request for 25 becomes 20, and ActiveMaxTurn and
        /// Turn both become 20.
        /// </summary>
        private static Object CoerceActiveMinTurn(DependencyObject d, object value)
        {
            int iV = (int)value;
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                if (iV < tTC.MinTurn)
                    iV = tTC.MinTurn;
                if (iV > tTC.MaxTurn)
                    iV = tTC.MaxTurn;
                // make low bar match master min
                if (iV > tTC.ActiveMaxTurn)
                    tTC.ActiveMaxTurn = iV;
                // if master change, but slave falls behind it, change it to match
                if (tTC.Turn < iV)
                {
                    tTC.circularUpdate++;
                    tTC.Turn = iV;
                    tTC.circularUpdate--;
                }
            }
            return iV;
        }
        /// <summary>
        /// Mirror of CoerceActiveMinTurn: clamps into MinTurn..MaxTurn, then pulls ActiveMinTurn
        /// and Turn down if they lie above it.
        /// </summary>
        private static Object CoerceActiveMaxTurn(DependencyObject d, object value)
        {
            int iV = (int)value;
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                if (iV < tTC.MinTurn)
                    iV = tTC.MinTurn;
                if (iV > tTC.MaxTurn)
                    iV = tTC.MaxTurn;
                // make high bar match master max
                if (iV < tTC.ActiveMinTurn)
                    tTC.ActiveMinTurn = iV;
                // if master change, but slave falls behind it, change it to match
                if (tTC.Turn > iV)
                {
                    tTC.circularUpdate++;
                    tTC.Turn = iV;
                    tTC.circularUpdate--;
                }
            }
            return iV;
        }

        private static void PropertyChanged_Turn(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TurnTitleControl tTC = d as TurnTitleControl;
            if (tTC != null)
            {
                tTC.process_PropertyChanged_Turn(e);
            }
        }
        private void process_PropertyChanged_Turn(DependencyPropertyChangedEventArgs e)
        {
            // The title is refreshed on every change, even when the event is suppressed.
            this.updateTurnTitle();
            if (circularUpdate <= 0) // stops circular updates if going to fire events (circularUpdate > 0 if another event pending)
            {
                // The counter stays raised during RaiseEvent, so a handler that sets Turn changes
                // the value without a nested TurnChanged.
                this.circularUpdate++;
                RoutedEventArgs args = new RoutedEventArgs(TurnChangedEvent);
                RaiseEvent(args);
                this.circularUpdate--;
            }
        }
        #endregion value storage and adjustmnet


        #region command activations
        private void NextPageCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled at the top of the active range, so the step below never needs clamping;
            // CoerceTurn would clamp it anyway.
            e.CanExecute = (this.Turn < this.ActiveMaxTurn) && 
                          !this.IsLocked;
        }
        private void PreviousPageCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.Turn > this.ActiveMinTurn) && 
                           !this.IsLocked;
       }
        private void NextPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The assignment goes through CoerceTurn and, if the value changes, raises
            // TurnChanged.
            this.Turn += 1;
            this.FocusOnTarget();
        }
        private void PreviousPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Turn -= 1;
            this.FocusOnTarget();
        }
        #endregion command activations

        #region labels
        private string getLabel(int t)
        {
            // Example: with labels {3: "Setup"}, turn 3 shows "Setup" and turn 4 shows "4".
            if (labels.ContainsKey(t))
                return (labels[t]);
            return (t.ToString());
        }
        private void updateTurnTitle()
        {
            this.SetValue(TurnTitleProperty, getLabel(Turn));
        }
        #endregion labels

        #region focus management
        private void FocusOnTarget()
        {
            if (TargetElement != null)
                TargetElement.Focus();
        }
        public void SetLabel(int t, string v)
        {
            labels[t] = v;
            // The title is refreshed only when the label belongs to the turn now shown.
            if (t == Turn)
                updateTurnTitle();
        }
        public void ClearLabels()
        {
            // The shown title is not refreshed here; it keeps any old label until Turn changes or
            // SetLabel targets the current turn.
            labels.Clear();
        }
        #endregion focus management

        #region mouse annimations
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            mouseIsOver = true;
            // Animates up to full opacity over 450 ms.
            setControlVisualActive(true, true);
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            mouseIsOver = false;
            // Doesn't fade here; restarting the count lets the timer fade the control after
            // TICKS_BEFORE_FADE ticks, and re-entering cancels that by setting mouseIsOver.
            ticksSinceMouseOut = 0;

            base.OnMouseLeave(e);
        }
        private void setControlVisualActive(bool isOn, bool annimate)
        {
            // Does nothing when the state is unchanged, so repeated calls from the timer or mouse
            // events don't restart animations.
            if (isVisualActive != isOn) // need a change
            {
                isVisualActive = isOn;
                if (!annimate)
                {
                    this.ContOpacity = isVisualActive ? 1.0 : 0.25;
                }
                else
                {
                    // Brightening takes 450 ms and fading takes 2000 ms. SnapshotAndReplace starts
                    // the new animation from the current animated value, so an interrupted fade
                    // reverses smoothly.
                    double msDuration = isVisualActive ? 450 : 2000;
                    double targetOpacity = isVisualActive ? 1.0 : 0.25;
                    DoubleAnimation anim = new DoubleAnimation(targetOpacity, TimeSpan.FromMilliseconds(msDuration));
                    this.BeginAnimation(ContOpacityProperty, anim, HandoffBehavior.SnapshotAndReplace);
                }
            }
        }
        private void SetUpTimer()
        {
            if (dispatcherTimer != null)
                dispatcherTimer.Stop();
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The count also grows while the mouse is over, but OnMouseLeave resets it, so the
            // fade is measured from the last exit. Once faded, isVisualActive is false and later
            // ticks do nothing.
            ticksSinceMouseOut++;
            if (!mouseIsOver  && isVisualActive && ticksSinceMouseOut >= TICKS_BEFORE_FADE)
                setControlVisualActive(false, true);
        }
        #endregion mouse annimation
    }
}
