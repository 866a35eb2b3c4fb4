using System;
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// It generates a small thumbnail of a unit
    /// </summary>
    public class UnitIconCustomControl : Control
    {
        /// <summary>
        /// Stays null until Colors is first set. Label alone never creates it.
        /// </summary>
        private VisualBlockUnit visualUnit = null;
        private bool visualChildSetUp = false;

        #region dependency properties
        /// <summary>
        /// Colors    - the colors of the table and block
        /// </summary>
        private static DependencyProperty ColorsProperty;

        public BcColors Colors
        {
            get { return (BcColors)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }
        //Label
        private static DependencyProperty LabelProperty;

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        #endregion

        /// <summary>
        /// A Colors change rebuilds the preview visual. A Label change only relabels the existing
        /// one.
        /// </summary>
        static UnitIconCustomControl()
        {
            //This OverrideMetadata call tells the system that this element wants to provide
            //a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UnitIconCustomControl),
                new FrameworkPropertyMetadata(typeof(UnitIconCustomControl)));

            ColorsProperty = DependencyProperty.Register("Colors", typeof(BcColors),
                typeof(UnitIconCustomControl), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(PropertyChanged_Colors)));

            LabelProperty = DependencyProperty.Register("Label", typeof(String),
                typeof(UnitIconCustomControl), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(PropertyChanged_Label)));
        }

        //----------------------------------------------------------------------
        public UnitIconCustomControl()
        {
            //Register to the Loadedevent.
            this.Loaded +=new RoutedEventHandler(Control_Loaded);
            // The template part may not exist yet at Loaded or when Colors is set. Every layout
            // pass retries until the visual is placed.
            this.LayoutUpdated += new EventHandler(UnitIconCustomControl_LayoutUpdated);
        }
        //------------------------------------------------------
        void UnitIconCustomControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (!this.visualChildSetUp)
            {
                this.SetVisualChild();
            }
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            //Add a primitive visual at Run Time.
            this.SetVisualChild();
        }

        //---------------------------------------------------------------
        private void SetVisualChild()         
        {
            // Needs both the visual and the applied template. Either may arrive first, so this is
            // called from several places.
            if (visualUnit != null)
            {
                Viewbox viewbox = this.GetTemplateChild("PART_viewboxPreview") as Viewbox;
                if (viewbox != null)
                {
                    viewbox.Child = visualUnit;
                    // ensure layout update occurs until we have our visuals
                    visualChildSetUp = true;
                }
            }
        }

        /// <summary>
        /// The colors have changed - get new visual block
        /// </summary>
        private void SetUnitColors()
        {
            if (this.Colors != null)
            {
                // A new visual is built on each Colors change. The current Label is passed in
                // because a Label set earlier was ignored while visualUnit was null.
                visualUnit = VisualBlockUnit.CreateExample(this.Colors, this.Label);
                this.SetVisualChild();
                // we want to track changes to the colors
                this.Colors.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(workingColors_PropertyChanged);
            }
        }
        /// <summary>
        /// Change the visual block label and redraw it
        /// </summary>
        private void SetLabel()
        {
            if (visualUnit != null)
            {
                // No effect before Colors is set; CreateExample picks the label up later.
                visualUnit.Unit.Unit.Label = Label;
                visualUnit.ForceReDraw();
            }
        }
        /// <summary>
        /// Redraw the unit graphic
        /// </summary>
        public void Update()
        {
            if (visualUnit != null)
            {
                visualUnit.ForceReDraw();
            }
        }
        //-------------------------------------------------------------------
        private static void PropertyChanged_Colors(DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            UnitIconCustomControl control = d as UnitIconCustomControl;
            if (control != null)
            {
                if (e.OldValue != null)
                    ((BcColors)e.OldValue).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(control.workingColors_PropertyChanged);
                control.SetUnitColors();
            }
        }

        private static void PropertyChanged_Label(DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            UnitIconCustomControl control = d as UnitIconCustomControl;
            if (control != null)
            {
                control.SetLabel();
            }
        }
        /// <summary>
        /// respond when colors are changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void workingColors_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Update();
        }
    }
}
