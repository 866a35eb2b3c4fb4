/*
 * Draws one board component as stacked DrawingVisual layers (fill, border, shadow and selection
 * outline) inside a control padded to leave room for the selection outline. Setting Component
 * links the game state and calls Update, which copies colours, opacity and z-order. Update also
 * converts the state's position, size, centre and border width from inches to points, then
 * recomputes the shape and the padded size. Draw picks one fill layer by fill type and then
 * redraws border, shadow and selection. Moving the control writes its position back to the
 * component in inches, and labels are cached until Update or a game event clears them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lanbevo
{

    class VisualComponent : VisualGameItem
    {
        /// <summary>
        /// Component size and centre in points, without padding; CX and CY are offsets from the
        /// shape's top-left, as GetShapeEllipse adds them to the padding.
        /// </summary>
        private BcDimension componentDimension;
        private BcComponentState component;
        /// <summary>
        /// Distance from the shape's edge to the middle of the selection stroke; calcPadding sets
        /// it.
        /// </summary>
        private double selectOffset;
        /// <summary>
        /// One margin used on all four sides so the selection outline fits inside the control.
        /// </summary>
        private Thickness padding;
        private Color borderColor;
        private Color borderSelectedColor;

        private DrawingVisual visBorder;
        private DrawingVisual visSolidFill;
        private DrawingVisual visText;
        private DrawingVisual visXAML;
        private DrawingVisual visImage;
        private DrawingVisual visSelection;
        private BitmapImage bitmapImage;
        /// <summary>
        /// Set after the first load attempt, so an image is loaded at most once; bitmapImage then
        /// holds the result or null.
        /// </summary>
        private bool bitmapSetup;
        /// <summary>
        /// Cached label; null means DrawVis_TextFill reads component.DisplayText again.
        /// </summary>
        private string labelText;
        /// <summary>
        /// Defaults in points until updateFromGamePosDim replaces borderWidth; calcPadding
        /// recomputes selectGap from it.
        /// </summary>
        double borderWidth = 10;
        double selectBorderWidth = 20;
        double selectGap = 15;

        public BcComponentState Component
        {
            get
            {
                return component;
            }
            set
            {
                component = value;
                this.SetUpLinkedItem(component);
                Update(null);
            }
        }

        protected override void setSelectionEnabled(bool v)
        {
            // A background component is never selectable, whatever v asks.
            if (component != null && component.IsBackground)
            {
                base.setSelectionEnabled(false);
            }
            else
            {
                base.setSelectionEnabled(v);
            }
        }

        public VisualComponent()
        {
            itemZIndex = ZPOS_Terrain;
            // Default 384 by 96 points; with the default border of 10, calcSize pads 35 on each
            // side, giving a 454 by 166 control.
            componentDimension.X = 384;
            componentDimension.Y = 96;
            this.calcSize();

            this.MinHeight = 5;
            this.MinWidth = 5;
            borderColor = Color.FromRgb(0, 0, 0);
            borderSelectedColor = Color.FromRgb(128, 128, 255);
            MovementAndTurnEnabled = false;
        }

        public override string getIDStr()
        {
            if (component != null)
            {
                return component.IndexedLabel;
            }
            else
            {
                return "Unknown";
            }
        }

        public void UpdateGameEvent(GameStatusEventArgs.eGameEvent gameEvent)
        {
            switch (gameEvent)
            {
                case GameStatusEventArgs.eGameEvent.GameStateChanged:
                case GameStatusEventArgs.eGameEvent.ActiveRoundIncreased:
                case GameStatusEventArgs.eGameEvent.ActiveRoundDecreased:
                    //If we are a HP counter or other variable label, we need to update our visuals based on the game state
                    // do that by having the labelText field clear and thus re-calculated next Draw.
                    labelText = null;
                    this.ReDraw();
                    break;
            }
        }

        protected override bool Update(string propertyName)
        {
            if (component != null)
            {
                // Clearing the cached label makes the next text draw read DisplayText again.
                labelText = null;
                borderColor = component.Component.BorderColor;
                // Opacity is held as a percentage, e.g. 75 becomes 0.75.
                visOpacity = component.Component.Opacity / 100.0;

                // Terrain stacks above the terrain base and everything else above the unit base,
                // each offset by the component's ZLevel.
                if (component.Type == BcComponent.eType.Terrain)
                {
                    this.ItemZIndex = ZPOS_Terrain + component.Component.ZLevel;
                }
                else
                {
                    this.ItemZIndex = ZPOS_Units + component.Component.ZLevel;
                }
                updateFromGamePosDim(component.Position, component.Dimension, component.BorderWidth);
                Color highlight = Color.FromRgb(128, 128, 255);
                // The rollover colour is the border colour plus the highlight, added channel by
                // channel by Color.Add.
                borderSelectedColor = Color.Add(borderColor, highlight);

                return true;
            }
            return false;
        }

        private void updateFromGamePosDim(BcPosition p, BcDimension d, double bw)
        {
            // In icon mode the control keeps its own position; only size and border are taken from
            // the game state.
            if (this.IconMode == false)
            {
                position.A = p.A;
                // The game state is in inches and the visual works in points.
                position.X = MeasurmentUnits.ConvertUnits(p.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                position.Y = MeasurmentUnits.ConvertUnits(p.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                position.onTable = true;
            }

            componentDimension.X = MeasurmentUnits.ConvertUnits(d.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            componentDimension.Y = MeasurmentUnits.ConvertUnits(d.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            componentDimension.CX = MeasurmentUnits.ConvertUnits(d.CX, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            componentDimension.CY = MeasurmentUnits.ConvertUnits(d.CY, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            // The border must be converted before calcSize, because calcPadding derives the
            // padding from borderWidth.
            borderWidth = MeasurmentUnits.ConvertUnits(bw, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            this.calcShape();
            this.calcSize();
        }

        protected override bool UpdateLinkedItemPosition()
        {
            if (component != null)
            {
                // Built from the current visual position, then X and Y are overwritten with values
                // converted from points back to inches, the reverse of updateFromGamePosDim.
                BcPosition bcPos = new BcPosition(position);
                bcPos.X = MeasurmentUnits.ConvertUnits(position.X, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                bcPos.Y = MeasurmentUnits.ConvertUnits(position.Y, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                component.Position = bcPos;
                return true;
            }
            return false;
        }

        private void calcShape()
        {
            // Any shape other than Rectangle is drawn as an ellipse.
            if (this.component.Component.Shape == BcComponent.eShape.Rectangle)
            {
                itemShape = eItemShape.Rectangle;
            }
            else
            {
                itemShape = eItemShape.Ellipse;
            }
        }
        private void calcPadding()
        {
            // The gap grows with half the border so the outline clears the border stroke;
            // borderWidth 10 gives selectGap 15, padding 35 and selectOffset 25.
            selectGap = borderWidth / 2.0 + 10;
            padding.Left = selectGap + selectBorderWidth;
            padding.Right = padding.Left;
            padding.Bottom = padding.Left;
            padding.Top = padding.Left;
            selectOffset = selectGap + selectBorderWidth / 2.0;
        }

        private void calcSize()
        {
            this.calcPadding();

            // Width and height gain padding on both sides, but the centre shifts only by left and
            // top padding because it is measured from the shape's top-left.
            dimension.X = componentDimension.X + padding.Left + padding.Right;
            dimension.Y = componentDimension.Y + padding.Top + padding.Bottom;
            dimension.CX = componentDimension.CX + padding.Left;
            dimension.CY = componentDimension.CY + padding.Top;
            Width = dimension.X;
            Height = dimension.Y;
        }

        protected override void Draw()
        {
            hasDrawn = true;

            if (component != null)
            {
                switch (component.Component.FillType)
                {
                    case BcComponent.eFillType.SolidColor:
                        DrawVis_SolidColorFill();
                        break;
                    case BcComponent.eFillType.Image:
                        DrawVis_ImageFill();
                        break;
                    case BcComponent.eFillType.Text:
                        DrawVis_TextFill();
                        break;
                    case BcComponent.eFillType.Vector:
                        DrawVis_XAMLFill();
                        break;
                }
                // These layers are redrawn after the fill on every Draw, so they follow the
                // current rollover and selection state.
                this.DrawVis_Border();
                this.DrawVis_Shadow();
                this.DrawVis_Selected();
            }
        }

        private Rect GetShapeRect(double padLeft, double padTop, double border, double offsetX, double offsetY)
        {
            // The top-left is moved in by half the border, and the size shrinks by one border
            // width, so a stroke centred on the rectangle keeps the outer edge at
            // componentDimension. Offsets widen the size by twice their value, and negative sizes
            // clamp to zero. Example: X 384 and border 10 give width 374, starting at padLeft + 5.
            double halfBorder = border / 2.0;
            double rectWidth = componentDimension.X - border + offsetX * 2;
            if (rectWidth < 0)
            {
                rectWidth = 0;
            }
            double rectHeigh = componentDimension.Y - border + offsetY * 2;
            if (rectHeigh < 0)
            {
                rectHeigh = 0;
            }
            return new Rect(new Point(padLeft + halfBorder, padTop + halfBorder), new Size(rectWidth, rectHeigh));
        }
        private Point GetShapeEllipse(double padLeft, double padTop, double border, double offsetX, double offsetY, out double radiusX, out double radiusY)
        {
            double halfBorder = border / 2.0;
            // Each radius is half the dimension minus half the border, plus the offset, clamped at
            // zero. The centre is the padding plus CX/CY, not necessarily the middle of the box.
            radiusX = componentDimension.X / 2.0 - halfBorder + offsetX;
            if (radiusX < 0)
            {
                radiusX = 0;
            }
            radiusY = componentDimension.Y / 2 - halfBorder + offsetY;
            if (radiusY < 0)
            {
                radiusY = 0;
            }
            return new Point(padLeft + componentDimension.CX, padTop + componentDimension.CY);
        }

        private void DrawVis_Border()
        {
            // The rollover emphasis applies only when hovering over an item that is unselected and
            // selectable.
            bool rollOver = (IsRollOver && !IsSelected && SelectionEnabled);
            double penWidth = borderWidth;
            // Component opacity and border opacity multiply as fractions, e.g. 80 and 50 give 0.4.
            double opacity = component.Component.Opacity / 100.0 * (component.Component.BorderOpacity / 100.0);
            if (rollOver)
            {
                // With no border the rollover still gets a 10-point outline; otherwise the pen is
                // 1.5 times wider (10 becomes 15) and fully opaque.
                if (penWidth == 0)
                {
                    penWidth = 10; // borders around the rollover is great.
                }
                else
                {
                    penWidth = penWidth * 1.5;
                }
                opacity = 1;
            }

            // Without a border or rollover the layer is removed rather than left drawn empty.
            if (penWidth <= 0)
            {
                this.RemoveVisual(ref visBorder);
                return;
            }

            this.SetUpVisual(ref visBorder);

            this.visBorder.Opacity = opacity;

            Brush backgroundColor = null;
            Pen borderPen = new Pen(new SolidColorBrush((rollOver) ? borderSelectedColor : borderColor), penWidth);

            using (DrawingContext dc = this.visBorder.RenderOpen())
            {
                if (this.itemShape == eItemShape.Rectangle)
                {
                    // The geometry uses the unwidened borderWidth, so a wider rollover pen grows
                    // around the same centre line.
                    dc.DrawRectangle(backgroundColor, borderPen, GetShapeRect(padding.Left, padding.Top, borderWidth, 0, 0));
                }
                else
                {
                    double radiusX, radiusY;
                    Point pt = GetShapeEllipse(padding.Left, padding.Top, borderWidth, 0, 0, out radiusX, out radiusY);
                    dc.DrawEllipse(backgroundColor, borderPen, pt, radiusX, radiusY);
                }
            }
        }

        private void DrawVis_Selected()
        {
            // The selection layer exists only while the item is selected.
            if (!IsSelected)
            {
                this.RemoveVisual(ref visSelection);
                return;
            }

            this.SetUpVisual(ref visSelection);

            this.visSelection.Opacity = 1;
            Brush backgroundColor = null;
            Pen dashPen = new Pen(new SolidColorBrush(Color.FromRgb(128, 128, 255)), selectBorderWidth);
            DashStyle dash = new DashStyle();
            // WPF dash lengths are multiples of the pen thickness, so with the 20-point pen dashes
            // and gaps are each 40 points.
            dash.Dashes.Add(2);
            dash.Dashes.Add(2);
            dash.Offset = 1;
            dashPen.DashStyle = dash;

            using (DrawingContext dc = this.visSelection.RenderOpen())
            {
                double halfLine = selectBorderWidth / 2.0;
                if (this.itemShape == eItemShape.Rectangle)
                {
                    dc.DrawRectangle(backgroundColor, dashPen, GetShapeRect(halfLine, halfLine, selectBorderWidth, selectOffset, selectOffset));
                }
                else
                {
                    double radiusX, radiusY;
                    Point pt = GetShapeEllipse(padding.Left, padding.Top, selectBorderWidth, selectOffset, selectOffset, out radiusX, out radiusY);
                    dc.DrawEllipse(backgroundColor, dashPen, pt, radiusX, radiusY);
                }
            }
        }

        private void DrawVis_Shadow()
        {
            // A base shadow width of 30 is scaled by level: shrub 15, man 22.5, tree 37.5 and
            // tower 75. Ground-type levels, birds and clouds get 0, and other levels keep 30.
            double sw = 30;
            switch (component.Component.Level)
            {
                case BcPosition.eLevel.Background:
                case BcPosition.eLevel.Ground:
                case BcPosition.eLevel.River:
                case BcPosition.eLevel.Road:
                    sw = 0;
                    break;
                case BcPosition.eLevel.Shrub:
                    sw *= 0.5;
                    break;
                case BcPosition.eLevel.Man:
                    sw *= 0.75;
                    break;
                case BcPosition.eLevel.Tree:
                    sw *= 1.25;
                    break;
                case BcPosition.eLevel.Tower:
                    sw *= 2.5;
                    break;
                case BcPosition.eLevel.Bird:
                    sw = 0;
                    break;
                case BcPosition.eLevel.Cloud:
                    sw = 0;
                    break;
            }
            // Text fills and selected items drop the shadow as well.
            switch (component.Component.FillType)
            {
                case BcComponent.eFillType.Text:
                    sw = 0;
                    break;
            }
            if(IsSelected == true)
            {
                sw = 0;
            }
            // The terrain shadow effect from the display profile is applied with the computed
            // width.
            this.Draw_Shadow(BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Terrain, sw);
        }

        private void DrawVis_SolidColorFill()
        {
            this.SetUpVisual(ref visSolidFill);
            Brush solidBrush = new SolidColorBrush(component.Component.FillColor);
            Pen border = null;

            using (DrawingContext dc = this.visSolidFill.RenderOpen())
            {
                if (this.itemShape == eItemShape.Rectangle)
                {
                    dc.DrawRectangle(solidBrush, border, GetShapeRect(padding.Left, padding.Top, 0, 0, 0));
                }
                else
                {
                    double radiusX, radiusY;
                    Point pt = GetShapeEllipse(padding.Left, padding.Top, 0, 0, 0, out radiusX, out radiusY);
                    dc.DrawEllipse(solidBrush, border, pt, radiusX, radiusY);
                }
            }
        }

        private bool SetupImage()
        {
            // Returns whether a bitmap is available. After the first call it only reports the
            // cached result, which is false if the path was empty or loading threw.
            bool ret = false;
            if (bitmapImage != null)
            {
                ret = true;
            }
            if (bitmapSetup == false)
            {
                try
                {
                    bitmapSetup = true;
                    string imagePath = component.Component.AbsImageFilePath;
                    if (imagePath == null || imagePath.Length == 0)
                    {
                        bitmapImage = null;
                        ret = false;
                    }
                    else
                    {
                        // new Uri(string) throws for a relative path; the catch logs that and
                        // leaves no image.
                        Uri uri = new Uri(imagePath);
                        bitmapImage = new BitmapImage(uri);
                        ret = true;
                    }
                }
                catch (Exception e)
                {
                    BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
                    bitmapImage = null;
                    ret = false;
                }
            }
            return ret;

        }

        private void DrawVis_ImageFill()
        {
            try
            {
                this.SetUpVisual(ref visImage);

                if (SetupImage() == false)
                {
                    return;
                }

                Rect rect = GetShapeRect(padding.Left, padding.Top, 0, 0, 0);
                Draw_Image(component.Component, visImage, rect, bitmapImage, false);
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }
        }

        private void DrawVis_TextFill()
        {
            try
            {
                this.SetUpVisual(ref visText);

                // The font size equals the component height minus its border, e.g. 96 and 10 give
                // 86, and it is kept positive.
                double lineHeight = componentDimension.Y - borderWidth;
                double ems = lineHeight * 100 / 100.0;
                if (ems <= 0)
                {
                    ems = 1;
                }

                // Cached until a game event or Update clears it, so variable labels only re-read
                // the game state when it changes.
                if (labelText == null)
                {
                    // Cached until a game event or Update clears it, so variable labels only
                    // re-read the game state when it changes.
                    labelText = component.DisplayText;
                }

                Brush solidBrush = new SolidColorBrush(component.Component.FillColor);
                // A fixed en-us culture makes the text layout independent of the machine's
                // settings.
                FormattedText ft = new FormattedText(labelText, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                                                    new Typeface(component.Component.FontName), ems, solidBrush);

                if (component.Component.FontItalic)
                {
                    ft.SetFontStyle(FontStyles.Italic);
                }
                if (component.Component.FontBold)
                {
                    ft.SetFontWeight(FontWeights.Bold);
                }

                ft.TextAlignment = TextAlignment.Left;
                // Height + OverhangAfter is the bottom of the ink and Extent is the ink's height,
                // so this is the gap from the layout top to the top of the ink.
                double textLineOffset = ft.Height + ft.OverhangAfter - ft.Extent;

                double textHeight = ft.Extent;
                double spareHeight = componentDimension.Y - textHeight;
                // Centres the ink vertically: component 96, extent 60 and ink starting 10 below
                // the top give offsetY 36 / 2 - 10 = 8.
                double offsetY = spareHeight / 2.0 - textLineOffset;

                using (DrawingContext dc = this.visText.RenderOpen())
                {
                    dc.DrawText(ft, new Point(padding.Left, padding.Top + offsetY));
                }
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }
        }

        private void DrawVis_XAMLFill()
        {
            // Without a parsed drawing group there is nothing to draw, so the layer is left as it
            // is.
            if (component.Component.XamlCodeDrawingGroupObject == null)
            {
                return;
            }
            try
            {
                this.SetUpVisual(ref visXAML);

                Rect rect;
                if (this.itemShape == eItemShape.Rectangle)
                {
                    rect = GetShapeRect(padding.Left, padding.Top, 0, 0, 0);
                }
                else
                {
                    double radiusX, radiusY;
                    Point pt = GetShapeEllipse(padding.Left, padding.Top, 0, 0, 0, out radiusX, out radiusY);
                    // An ellipse fill gets the ellipse's bounding box, built from its centre and
                    // radii, as the target rectangle.
                    rect = new Rect(pt.X - radiusX, pt.Y - radiusY, radiusX + radiusX, radiusY + radiusY);
                }
                // The vector drawing receives the component opacity computed in Update.
                this.Draw_XAML(component.Component, visXAML, rect, visOpacity, null);
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }

        }
    }
}
