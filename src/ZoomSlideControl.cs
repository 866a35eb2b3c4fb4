/*
 * Keeps a slider and a Zoom value in step on a base-10 log scale, and dims the control while the
 * mouse is away. The constructor binds Zoom two-way to ZoomBox.Zoom. OnApplyTemplate finds the
 * template's RangeBase, sets its range from the panel's zoom limits, copies the current zoom in
 * and then listens for moves. From then on a Zoom change moves the slider and a slider move sets
 * Zoom, while circularUpdate stops either from echoing back. A 500 ms timer counts ticks since the
 * mouse left and fades the opacity once enough have passed; entering brightens it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace lanbevo
{
    /// <summary>
    /// The zoom slider beside the turn control. Zoom follows ZoomBox.Zoom both ways. The template
    /// should supply a RangeBase named PART_ZoomSlider; it runs on a log scale, so each step of
    /// the thumb multiplies the zoom.
    /// </summary>
    [TemplatePart(Name = "PART_ZoomSlider", Type = typeof(RangeBase))]
    public class ZoomSlideControl : Control
    {
        /// <summary>
        /// The timer ticks every 500 ms, so the control fades about 3 seconds after the mouse
        /// leaves.
        /// </summary>
        private const int TICKS_BEFORE_FADE = 6;
        /// <summary>
        /// Above zero while the slider and Zoom are being matched, so neither change comes back.
        /// </summary>
        private int circularUpdate;
        /// <summary>
        /// Null until a template supplies the part, and it stays null if the template has none;
        /// each use checks it, and the fading still works without it.
        /// </summary>
        private RangeBase sliderControl;

        #region public members
        /// <summary>
        /// The default of 100 puts the slider at 2 on its log scale; the callback moves the slider
        /// on each change of Zoom, including one the binding brings from the panel.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomSlideControl), new FrameworkPropertyMetadata(100.0,
                new PropertyChangedCallback(PropertyChanged_Zoom)));
        public static readonly DependencyProperty ZoomBoxProperty =
            DependencyProperty.Register("ZoomBox", typeof(ZoomBoxPanel), typeof(ZoomSlideControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ContOpacityProperty =
            DependencyProperty.Register("ContOpacity", typeof(double), typeof(ZoomSlideControl), new FrameworkPropertyMetadata(1.0,
                FrameworkPropertyMetadataOptions.AffectsRender, null, null));
        /// <summary>
        /// Gets the keyboard focus back after a slider move; when null, the focus is left where it
        /// is.
        /// </summary>
        public static readonly DependencyProperty TargetElementProperty =
            DependencyProperty.Register("TargetElement", typeof(UIElement), typeof(ZoomSlideControl), new FrameworkPropertyMetadata(null));

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        public ZoomBoxPanel ZoomBox
        {
            get { return (ZoomBoxPanel)GetValue(ZoomBoxProperty); }
            set { SetValue(ZoomBoxProperty, value); }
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
        /// <summary>
        /// Starts true so that the call without animation in OnApplyTemplate actually switches the
        /// control to the dim state.
        /// </summary>
        bool isVisualActive = true;
        DispatcherTimer dispatcherTimer;
        #endregion private members

        #region Ctor
        public ZoomSlideControl()
            : base()
        {
            Binding binding = new Binding("ZoomBox.Zoom");
            binding.RelativeSource = RelativeSource.Self;
            binding.Mode = BindingMode.TwoWay;
            this.SetBinding(ZoomProperty, binding);
        }

        static ZoomSlideControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomSlideControl), new FrameworkPropertyMetadata(typeof(ZoomSlideControl)));
        }
        #endregion Ctor

        #region overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.sliderControl = this.GetTemplateChild("PART_ZoomSlider") as RangeBase;
            if (sliderControl != null)
            {
                sliderControl.Minimum = Math.Log10(ZoomBoxPanel.MIN_ZOOM);
                sliderControl.Maximum = Math.Log10(ZoomBoxPanel.MAX_ZOOM);
                // Runs after the range is set: RangeBase keeps Value inside Minimum and Maximum,
                // so setting it earlier could clamp it to the old range.
                this.updateSlider();
                sliderControl.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderControl_ValueChanged);
            }
            this.setControlVisualActive(false, false);
            this.SetUpTimer();
        }
        #endregion

        #region slider
        private static void PropertyChanged_Zoom(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomSlideControl zSC = d as ZoomSlideControl;
            if (zSC != null)
            {
                zSC.updateSlider();
            }
        }

        private void updateSlider()
        {
            // When a slider move sets Zoom, this runs with circularUpdate at 1 and skips, so the
            // slider isn't reset to the value it just gave.
            if (sliderControl != null && circularUpdate <= 0)
            {
                circularUpdate++;
                sliderControl.Value = Math.Log10(Zoom);
                circularUpdate--;
            }
        }

        /// <summary>
        /// Only slider moves made by the user set Zoom, and the focus then goes back to the target.
        /// </summary>
        private void sliderControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // When updateSlider sets Value, this runs with the counter at 1 and does nothing, so a
            // zoom from the panel neither writes Zoom again nor moves the focus.
            if (circularUpdate <= 0)
            {
                circularUpdate++;
                // Undoes the log scale: a slider value of 2.5 gives about 316.2. SetCurrentValue
                // leaves the constructor's binding in place, so the new zoom reaches ZoomBox.Zoom.
                this.SetCurrentValue(ZoomProperty, Math.Pow(10.0, e.NewValue));
                circularUpdate--;
                this.FocusOnTarget();
            }
        }
        #endregion slider

        #region focus management
        private void FocusOnTarget()
        {
            if (TargetElement != null)
                TargetElement.Focus();
        }
        #endregion focus management

        #region mouse annimations
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            mouseIsOver = true;
            setControlVisualActive(true, true);
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            mouseIsOver = false;
            // Counting restarts at each leave; fading needs six ticks, and the first comes within
            // 500 ms, so the fade starts 2.5 to 3 seconds after leaving.
            ticksSinceMouseOut = 0;
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Brightening takes 450 ms and fading to 0.25 takes 2000 ms, as on the turn control.
        /// </summary>
        private void setControlVisualActive(bool isOn, bool annimate)
        {
            // An unchanged state starts no new animation, so repeated calls with the same state
            // don't restart a running fade.
            if (isVisualActive != isOn)
            {
                isVisualActive = isOn;
                if (!annimate)
                {
                    this.ContOpacity = isVisualActive ? 1.0 : 0.25;
                }
                else
                {
                    double msDuration = isVisualActive ? 450 : 2000;
                    double targetOpacity = isVisualActive ? 1.0 : 0.25;
                    // With only a target value set, the animation starts from the current value,
                    // so a fade cut short by the mouse brightens from where it stopped.
                    DoubleAnimation anim = new DoubleAnimation(targetOpacity, TimeSpan.FromMilliseconds(msDuration));
                    this.BeginAnimation(ContOpacityProperty, anim, HandoffBehavior.SnapshotAndReplace);
                }
            }
        }
        private void SetUpTimer()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            ticksSinceMouseOut++;
            if (!mouseIsOver && isVisualActive && ticksSinceMouseOut >= TICKS_BEFORE_FADE)
                setControlVisualActive(false, true);
        }
        #endregion mouse annimations
    }
}
