/*
 * Draws a grid of minor and major lines across a canvas as two DrawingVisual objects, which it
 * hosts itself by overriding the visual child list. Draw scales the spacing by Zoom only to decide
 * whether each set of lines is dense enough to show. It then picks pen widths from the zoom band,
 * removes the old visuals and rebuilds the enabled ones at unscaled GridMinor and GridMajor steps.
 * Changing Zoom redraws at once, while the other setters only store values that take effect on the
 * next Draw.
 */
namespace lanbevo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Xml.Linq;

    public class LineGridControl : Canvas
    {
        /// <summary>
        /// Visuals reported to WPF through GetVisualChild and VisualChildrenCount; their order is
        /// the rendering order, so later entries draw on top.
        /// </summary>
        List<Visual> visuals = new List<Visual>();
        public double GridMajor { get; set; }
        public double GridMinor { get; set; }
        bool showMinor;
        bool showMajor;
        double minorWidth = 1;
        double majorWidth = 2;
        /// <summary>
        /// Zoom and widthFactor are percentages, where 100 means no scaling.
        /// </summary>
        double zoom = 100;
        double widthFactor = 100;

        public bool ShowMinor
        {
            get { return this.showMinor; }
            set { this.showMinor = value; }
        }

        public bool ShowMajor
        {
            get { return this.showMajor; }
            set { this.showMajor = value; }
        }

        bool minorEnabled;
        bool majorEnabled;

        DrawingVisual visualMajor;
        DrawingVisual visualMinor;

        /// <summary>
        /// Zoom percentage at or below which minor lines are hidden; 0 or less turns this check
        /// off.
        /// </summary>
        double hideMinor;
        public double HideMinor
        {
            get { return this.hideMinor; }
            set { this.hideMinor = value; }
        }

        public double Zoom
        {
            get { return this.zoom; }
            set
            {
                // Only a changed value redraws, so setting the same zoom does no work.
                if (this.zoom != value)
                {
                    this.zoom = value;
                    this.Draw();
                }
            }
        }
        public double WidthFactor
        {
            get { return this.widthFactor; }
            set { this.widthFactor = value; }
        }

        BcTable.eTone tone = BcTable.eTone.Dark;
        Color minorColor;
        Color majorColor;

        public BcTable.eTone Tone
        {
            get { return this.tone; }
            set
            {
                this.tone = value;
                // Each tone sets a translucent minor and major colour, and the major colour is the
                // more extreme of the pair. Alpha grows from 128 for Light and Dark to 208 for
                // Lightest and Darkest.
                switch (this.tone)
                {
                    case BcTable.eTone.Lightest:
                        this.minorColor = Color.FromArgb(208, 192, 192, 192);
                        this.majorColor = Color.FromArgb(208, 255, 255, 255);
                        break;
                    case BcTable.eTone.Lighter:
                        this.minorColor = Color.FromArgb(160, 176, 176, 176);
                        this.majorColor = Color.FromArgb(160, 208, 208, 208);
                        break;
                    case BcTable.eTone.Light:
                        this.minorColor = Color.FromArgb(128, 160, 160, 160);
                        this.majorColor = Color.FromArgb(128, 192, 192, 192);
                        break;
                    case BcTable.eTone.Dark:
                        this.minorColor = Color.FromArgb(128, 64, 64, 64);
                        this.majorColor = Color.FromArgb(128, 32, 32, 32);
                        break;
                    case BcTable.eTone.Darker:
                        this.minorColor = Color.FromArgb(160, 48, 48, 48);
                        this.majorColor = Color.FromArgb(160, 16, 16, 16);
                        break;
                    case BcTable.eTone.Darkest:
                        this.minorColor = Color.FromArgb(208, 32, 32, 32);
                        this.majorColor = Color.FromArgb(208, 0, 0, 0);
                        break;
                }
            }
        }

        public LineGridControl()
        {
            this.showMinor = true;
            this.showMajor = true;
            this.minorEnabled = true;
            this.majorEnabled = true;

            this.visualMajor = null;
            this.visualMinor = null;

            // Set through the property rather than the field so the Dark colours are actually
            // assigned.
            this.Tone = BcTable.eTone.Dark;
        }

        private void calcWidths()
        {
            // Pens get thicker as zoom drops: up to 25 gives 3 and 7, up to 75 gives 2 and 5, and
            // above that 1 and 3, before WidthFactor scaling.
            if (this.Zoom <= 25)
            {
                this.minorWidth = 3;
                this.majorWidth = 7;
            }
            else if (this.Zoom <= 75)
            {
                this.minorWidth = 2;
                this.majorWidth = 5;
            }
            else
            { 
                this.minorWidth = 1;
                this.majorWidth = 3;
            }
            // For example, Zoom 50 with WidthFactor 150 gives minor 2 × 1.5 = 3 and major 5 × 1.5
            // = 7.5.
            this.minorWidth *= this.widthFactor / 100;
            this.majorWidth *= this.widthFactor / 100;
        }
        public void Draw()
        {
            double patternMinor = this.GridMinor * (Zoom / 100);
            double patternMajor = this.GridMajor * (Zoom / 100);
            this.calcWidths();
            // determine whether grid lines are needed (not user selection)
            this.minorEnabled = this.showMinor;
            this.majorEnabled = this.showMajor;
            // Lines closer than 6 units at the current zoom are dropped; for example, GridMinor 5
            // at Zoom 100 gives 5 and hides the minor lines. A zero spacing also fails this test,
            // which keeps the drawing loops from running with no step.
            if ((patternMinor < 6) || ((this.HideMinor > 0) && (this.Zoom <= this.HideMinor)))
            {
                this.minorEnabled = false;
            }
            if (patternMajor < 6)
            {
                this.majorEnabled = false;
            }

            // DeleteVisual ignores null, so the first Draw, before any visual exists, works.
            this.DeleteVisual(this.visualMajor);
            this.DeleteVisual(this.visualMinor);
            // Minor is added before major, so the major lines render above the minor ones.
            if (this.minorEnabled)
            {
                this.DrawMinor();
            }
            if (this.majorEnabled)
            {
                this.DrawMajor();
            }
        }
        protected void DrawMinor()
        {
            this.visualMinor = new DrawingVisual();
            Pen pen = new Pen(new SolidColorBrush(this.minorColor), this.minorWidth);
            using (DrawingContext dc = this.visualMinor.RenderOpen())
            {
                // posNext tracks the next major position, so minor lines that fall on a major line
                // are skipped, within 0.1 to absorb rounding from repeated addition. With
                // GridMinor 10 and GridMajor 50, lines go at 10 to 40, 50 is skipped, then 60
                // moves posNext to 100.
                double pos = this.GridMinor;
                double posNext = this.GridMajor;
                // Lines start one step in from 0 and stop before Width. An unset Width is NaN, so
                // the comparison fails and no vertical lines are drawn.
                while (pos < this.Width)
                {
                    if (pos > posNext + 0.1)
                    {
                        posNext += this.GridMajor;
                    }
                    if (Math.Abs(pos - posNext) >= 0.1)
                    {
                        dc.DrawLine(pen, new Point(pos, 0), new Point(pos, this.Height));
                    }
                    pos += this.GridMinor;
                }
                // Both counters are reset before the horizontal pass, which repeats the same
                // skipping against Height.
                pos = this.GridMinor;
                posNext = this.GridMajor;
                while (pos < this.Height)
                {
                    if (pos > posNext + 0.1)
                    {
                        posNext += this.GridMajor;
                    }
                    if (Math.Abs(pos - posNext) >= 0.1)
                    {
                        dc.DrawLine(pen, new Point(0, pos), new Point(this.Width, pos));
                    }
                    pos += this.GridMinor;
                }
            }
            this.AddVisual(this.visualMinor);
        }

        protected void DrawMajor()
        {
            this.visualMajor = new DrawingVisual();
            Pen pen = new Pen(new SolidColorBrush(this.majorColor), this.majorWidth);
            using (DrawingContext dc = this.visualMajor.RenderOpen())
            {
                // Major lines follow the same start and end rules as the minor ones but skip
                // nothing.
                double pos = this.GridMajor;
                while (pos < this.Width)
                {
                    dc.DrawLine(pen, new Point(pos, 0), new Point(pos, this.Height));
                    pos += this.GridMajor;
                }
                pos = this.GridMajor;
                while (pos < this.Height)
                {
                    dc.DrawLine(pen, new Point(0, pos), new Point(this.Width, pos));
                    pos += this.GridMajor;
                }
            }
            this.AddVisual(this.visualMajor);
        }

        // Provide a required override for the GetVisualChild method.
        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return this.visuals.Count; }
        }

        // methods for adding / deleting visuals
        public void AddVisual(Visual visual)
        {
            if (visual != null)
            {
                this.visuals.Add(visual);
                // the 2 statements below enable the VisualTreeHelper methods
                // to work correctly for hit testing, etc
                this.AddVisualChild(visual);
                this.AddLogicalChild(visual);
            }
        }

        public void DeleteVisual(Visual visual)
        {
            if (visual != null)
            {
                // Removing a visual that is not in the list leaves the list unchanged.
                this.visuals.Remove(visual);
                this.RemoveVisualChild(visual);
                this.RemoveLogicalChild(visual);
            }
        }

    }

}
