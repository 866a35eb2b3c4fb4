using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lanbevo
{
    /// <summary>
    /// Shows its child zoomed, panned and turned through one render transform; the child keeps its
    /// own size. Zoom is the child's scale in percent. Any zoom or pan by the user, the slider or
    /// SetPan switches the fit modes to CustomSize, which raises ModeChange.
    /// </summary>
    public class ZoomBoxPanel : Panel
    {
        public enum eZoomMode
        {
            CustomSize,
            FitPage,
            FitWidth,
            FitHeight,
            FitVisible
        }

        public enum eMouseMode
        {
            None,
            Pointer,
            Pan,
            Zoom
        }

        public enum eWheelMode
        {
            None,
            Zoom,
            Scroll,
            Rotate
        }

        // Limits of zooming by the user (wheel, click, slider); the fit modes may go beyond them.
        internal const double MIN_ZOOM = 1.0;
        internal const double MAX_ZOOM = 1000.0;
        private const double ZOOM_STEP = 1.25;
        private const double SCROLL_STEP = 48.0;
        private const double ROTATE_WHEEL_STEP = 15.0;
        private const double ROTATE_COMMAND_STEP = 90.0;

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomBoxPanel),
                new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(PropertyChanged_Zoom)));
        public static readonly DependencyProperty ZoomModeProperty =
            DependencyProperty.Register("ZoomMode", typeof(eZoomMode), typeof(ZoomBoxPanel),
                new FrameworkPropertyMetadata(eZoomMode.CustomSize, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(PropertyChanged_Mode)));
        public static readonly DependencyProperty MouseModeProperty =
            DependencyProperty.Register("MouseMode", typeof(eMouseMode), typeof(ZoomBoxPanel),
                new FrameworkPropertyMetadata(eMouseMode.Pointer, new PropertyChangedCallback(PropertyChanged_Mode)));
        public static readonly DependencyProperty WheelModeProperty =
            DependencyProperty.Register("WheelMode", typeof(eWheelMode), typeof(ZoomBoxPanel),
                new FrameworkPropertyMetadata(eWheelMode.Zoom, new PropertyChangedCallback(PropertyChanged_Mode)));

        public static readonly RoutedEvent ModeChangeEvent = EventManager.RegisterRoutedEvent("ModeChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoomBoxPanel));
        public event RoutedEventHandler ModeChange
        {
            add { AddHandler(ModeChangeEvent, value); }
            remove { RemoveHandler(ModeChangeEvent, value); }
        }

        public static readonly RoutedUICommand RotateClockwise = new RoutedUICommand("Rotate Clockwise", "RotateClockwise", typeof(ZoomBoxPanel));
        public static readonly RoutedUICommand RotateCounterclockwise = new RoutedUICommand("Rotate Counterclockwise", "RotateCounterclockwise", typeof(ZoomBoxPanel));

        // The view: child coordinates to panel coordinates. Its scale is always Zoom / 100.
        private readonly MatrixTransform viewTransform = new MatrixTransform();
        private double angle;
        // Above zero while the panel itself sets Zoom, so the change is not taken as a user zoom.
        private int zoomUpdating;
        private bool isPanning;
        private Point lastPanPoint;

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public eZoomMode ZoomMode
        {
            get { return (eZoomMode)GetValue(ZoomModeProperty); }
            set { SetValue(ZoomModeProperty, value); }
        }

        public eMouseMode MouseMode
        {
            get { return (eMouseMode)GetValue(MouseModeProperty); }
            set { SetValue(MouseModeProperty, value); }
        }

        public eWheelMode WheelMode
        {
            get { return (eWheelMode)GetValue(WheelModeProperty); }
            set { SetValue(WheelModeProperty, value); }
        }

        /// <summary>
        /// While true the child gets no mouse buttons, moves or wheel.
        /// </summary>
        private bool lockContent = false;
        public bool LockContent
        {
            get { return this.lockContent; }
            set { this.lockContent = value; }
        }

        public ZoomBoxPanel()
        {
            this.CommandBindings.Add(new CommandBinding(RotateClockwise, RotateClockwise_Executed));
            this.CommandBindings.Add(new CommandBinding(RotateCounterclockwise, RotateCounterclockwise_Executed));
        }

        private UIElement Child
        {
            get { return (InternalChildren.Count > 0) ? InternalChildren[0] : null; }
        }

        private Point ViewCentre
        {
            get { return new Point(ActualWidth / 2, ActualHeight / 2); }
        }

        #region public methods
        /// <summary>
        /// The centre of the visible area in the child's coordinates.
        /// </summary>
        public Point LogicalCentrePoint()
        {
            Matrix inverse = viewTransform.Matrix;
            inverse.Invert();
            return inverse.Transform(ViewCentre);
        }

        /// <summary>
        /// Puts the child's top left corner (unturned) at x,y of the panel.
        /// </summary>
        public void SetPan(double x, double y)
        {
            SetCurrentValue(ZoomModeProperty, eZoomMode.CustomSize);
            Matrix m = viewTransform.Matrix;
            m.OffsetX = x;
            m.OffsetY = y;
            viewTransform.Matrix = m;
        }

        /// <summary>
        /// Zooms so that the child is width pixels wide, with its top left at the panel's top left.
        /// </summary>
        public void SetZoomForVirtualWidth(int width)
        {
            UIElement child = Child;
            if (child == null || child.DesiredSize.Width <= 0)
                return;
            SetCurrentValue(ZoomModeProperty, eZoomMode.CustomSize);
            Size content = child.DesiredSize;
            double scale = width / content.Width;
            SetView(content, scale, new Point(content.Width * scale / 2, content.Height * scale / 2));
        }
        #endregion

        #region layout
        protected override Size MeasureOverride(Size availableSize)
        {
            // The child takes its own size; the transform does the scaling.
            foreach (UIElement c in InternalChildren)
                c.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size childSize = (Child != null) ? Child.DesiredSize : new Size();
            return new Size(double.IsInfinity(availableSize.Width) ? childSize.Width : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? childSize.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElement child = Child;
            if (child != null && ZoomMode != eZoomMode.CustomSize)
                FitChild(child.DesiredSize, finalSize);
            foreach (UIElement c in InternalChildren)
            {
                c.Arrange(new Rect(c.DesiredSize));
                c.RenderTransform = viewTransform;
            }
            return finalSize;
        }

        /// <summary>
        /// Centres the child and scales it to the panel. FitPage, FitWidth and FitHeight fit the
        /// child's own width and height; FitVisible fits its bounds as turned, so all of it stays
        /// in view at any angle.
        /// </summary>
        private void FitChild(Size content, Size view)
        {
            // Nothing to fit while the child or the panel has no size yet.
            if (content.Width <= 0 || content.Height <= 0 || view.Width <= 0 || view.Height <= 0)
                return;
            double fitWidth = content.Width;
            double fitHeight = content.Height;
            if (ZoomMode == eZoomMode.FitVisible)
            {
                double radians = angle * BcUtil.DEG_TO_RAD;
                double cos = Math.Abs(Math.Cos(radians));
                double sin = Math.Abs(Math.Sin(radians));
                fitWidth = content.Width * cos + content.Height * sin;
                fitHeight = content.Width * sin + content.Height * cos;
            }
            double scale;
            switch (ZoomMode)
            {
                case eZoomMode.FitWidth:
                    scale = view.Width / fitWidth;
                    break;
                case eZoomMode.FitHeight:
                    scale = view.Height / fitHeight;
                    break;
                default:
                    scale = Math.Min(view.Width / fitWidth, view.Height / fitHeight);
                    break;
            }
            SetView(content, scale, new Point(view.Width / 2, view.Height / 2));
        }

        /// <summary>
        /// Scales the child about its centre, turns it by the current angle and puts its centre at
        /// centre.
        /// </summary>
        private void SetView(Size content, double scale, Point centre)
        {
            Matrix m = Matrix.Identity;
            m.Translate(-content.Width / 2, -content.Height / 2);
            m.Scale(scale, scale);
            m.Rotate(angle);
            m.Translate(centre.X, centre.Y);
            viewTransform.Matrix = m;
            SetZoomInternal(scale * 100.0);
        }
        #endregion

        #region zoom, pan and rotate
        private void SetZoomInternal(double zoom)
        {
            zoomUpdating++;
            SetCurrentValue(ZoomProperty, zoom);
            zoomUpdating--;
        }

        private static void PropertyChanged_Zoom(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomBoxPanel zbp = d as ZoomBoxPanel;
            if (zbp != null && zbp.zoomUpdating <= 0)
                zbp.process_PropertyChanged_Zoom((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// A zoom set from outside (the slider) keeps the centre of the view where it is.
        /// </summary>
        private void process_PropertyChanged_Zoom(double oldZoom, double newZoom)
        {
            SetCurrentValue(ZoomModeProperty, eZoomMode.CustomSize);
            double factor = newZoom / oldZoom;
            Matrix m = viewTransform.Matrix;
            m.ScaleAt(factor, factor, ActualWidth / 2, ActualHeight / 2);
            viewTransform.Matrix = m;
        }

        /// <summary>
        /// Multiplies the zoom by factor, keeping the point at in place. Zooming out stops at
        /// MIN_ZOOM and zooming in at MAX_ZOOM; a fitted zoom already past a limit is not pulled
        /// back to it.
        /// </summary>
        private void ZoomAt(double factor, Point at)
        {
            double zoom = Zoom * factor;
            if (factor < 1.0)
                zoom = Math.Max(Math.Min(MIN_ZOOM, Zoom), zoom);
            else
                zoom = Math.Min(Math.Max(MAX_ZOOM, Zoom), zoom);
            factor = zoom / Zoom;
            SetCurrentValue(ZoomModeProperty, eZoomMode.CustomSize);
            Matrix m = viewTransform.Matrix;
            m.ScaleAt(factor, factor, at.X, at.Y);
            viewTransform.Matrix = m;
            SetZoomInternal(zoom);
        }

        private void PanBy(double x, double y)
        {
            SetCurrentValue(ZoomModeProperty, eZoomMode.CustomSize);
            Matrix m = viewTransform.Matrix;
            m.Translate(x, y);
            viewTransform.Matrix = m;
        }

        /// <summary>
        /// Turns the view clockwise about the point at. The fit modes stay and refit, centred.
        /// </summary>
        private void RotateView(double degrees, Point at)
        {
            angle = (angle + degrees) % 360.0;
            if (ZoomMode == eZoomMode.CustomSize)
            {
                Matrix m = viewTransform.Matrix;
                m.RotateAt(degrees, at.X, at.Y);
                viewTransform.Matrix = m;
            }
            else
                InvalidateArrange();
        }

        private void RotateClockwise_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RotateView(ROTATE_COMMAND_STEP, ViewCentre);
        }

        private void RotateCounterclockwise_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RotateView(-ROTATE_COMMAND_STEP, ViewCentre);
        }

        private static void PropertyChanged_Mode(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomBoxPanel zbp = d as ZoomBoxPanel;
            if (zbp != null)
            {
                if (e.Property == MouseModeProperty)
                    zbp.Cursor = (zbp.MouseMode == eMouseMode.Pan) ? Cursors.Hand : null;
                zbp.RaiseEvent(new RoutedEventArgs(ModeChangeEvent));
            }
        }
        #endregion

        #region mouse
        /// <summary>
        /// The whole panel takes the mouse, not only where the child is drawn, so panning, zooming
        /// and the wheel also work over the empty space around the child.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (new Rect(RenderSize).Contains(hitTestParameters.HitPoint))
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            return null;
        }

        // The preview events reach the panel before the child, so handling them here keeps them
        // from the child: the left button in Pan and Zoom modes, the wheel unless its mode is
        // None, and everything while LockContent is set.
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                if (MouseMode == eMouseMode.Pan)
                {
                    lastPanPoint = e.GetPosition(this);
                    isPanning = CaptureMouse();
                    e.Handled = true;
                }
                else if (MouseMode == eMouseMode.Zoom)
                {
                    // Shift zooms out.
                    bool zoomOut = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                    ZoomAt(zoomOut ? 1.0 / ZOOM_STEP : ZOOM_STEP, e.GetPosition(this));
                    e.Handled = true;
                }
            }
            if (lockContent)
                e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (isPanning)
            {
                Point point = e.GetPosition(this);
                PanBy(point.X - lastPanPoint.X, point.Y - lastPanPoint.Y);
                lastPanPoint = point;
                e.Handled = true;
            }
            if (lockContent)
                e.Handled = true;
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                if (isPanning)
                    ReleaseMouseCapture();
                if (MouseMode == eMouseMode.Pan || MouseMode == eMouseMode.Zoom)
                    e.Handled = true;
            }
            if (lockContent)
                e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            isPanning = false;
        }

        /// <summary>
        /// One wheel notch (a delta of 120) zooms by ZOOM_STEP about the pointer, scrolls
        /// SCROLL_STEP pixels (sideways with Shift) or turns ROTATE_WHEEL_STEP degrees about the
        /// pointer.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            double notches = e.Delta / 120.0;
            switch (WheelMode)
            {
                case eWheelMode.Zoom:
                    ZoomAt(Math.Pow(ZOOM_STEP, notches), e.GetPosition(this));
                    e.Handled = true;
                    break;
                case eWheelMode.Scroll:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        PanBy(notches * SCROLL_STEP, 0);
                    else
                        PanBy(0, notches * SCROLL_STEP);
                    e.Handled = true;
                    break;
                case eWheelMode.Rotate:
                    RotateView(notches * ROTATE_WHEEL_STEP, e.GetPosition(this));
                    e.Handled = true;
                    break;
            }
            if (lockContent)
                e.Handled = true;
        }
        #endregion
    }
}
