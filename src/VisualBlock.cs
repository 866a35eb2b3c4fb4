using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace lanbevo
{
    /* class to base visual classes off */
    public abstract class VisualBlock : VisualGameItem
    {

        /// <summary>
        /// Fixed pen widths for the line-of-sight outline and its ticks; unlike the fields below,
        /// no code here changes them.
        /// </summary>
        protected const double losBorderWidth = 2;              // width of border around the LOS
        protected const double losTickBorderWidth = 1;          // width of border around the LOS ticks

        /* model data - protected variables will be accessible in derived classes */
        protected BcDimension unitDimension;                 // external model dimension
        protected double frontDecorationHeight       = 50;    // height of the front decoration
        protected double frontDecorationWidth        = 50;    // width of the front decoration
        protected double frontDecorationBorderWidth  = 6;     // border width of the front decoration
        protected double borderWidth                 = 10;    // width of the border in pixels
        protected double selectBorderWidth           = 10;    // width of the border when the item is select
        /// <summary>
        /// Set in the constructor from selectGap and selectBorderWidth, so it must be recomputed if
        /// either changes. With the defaults it is 15 + 10/2 = 20.
        /// </summary>
        protected double selectOffset;                        // when a model is selected it is enclosed in a border which is offset from the model
        protected double selectGap                   = 15;    // the gap is between the main model and the selection model offset
        /// <summary>
        /// Filled by calcPadding. Left, Right and Bottom are equal, and Top also holds the front
        /// decoration.
        /// </summary>
        protected Thickness padding;                          // the external dimension is given by padding plus the unit dimension
        protected BcColors colors;                            // colours of the model
        protected double modelWidth                  = 50;    // the width of the model
        /// <summary>
        /// Written only by the symbol drawing, and read by the outside label to push the label
        /// below an image that is taller than the base. It is never negative.
        /// </summary>
        protected double imageYOverspill;                     // in cases where the image height is greater than the box
        /// <summary>
        /// Offset of the dragged outside label. MouseMoveInternal keeps each axis within -900 to
        /// 900.
        /// </summary>
        protected BcPosition labelOffset;                     // offsets for outside labels relative to the model
        protected double losOpacity                 = 0.6;    // opacity of the Line of sight when drawn
        protected double losWidth                   = 10;     // width of the line of sight item
        protected double losTickWidth               = 6;      // width of the line of sight ticks
        /// <summary>
        /// Overwritten by updateLOSSizes when the unit has a game. The value here applies only
        /// before that.
        /// </summary>
        protected double losLength                  = 500;    // initial default length of the LOS
        protected double losMinorTicks              = 100;    // initial default minor tick pos
        protected double losMajorTicks              = 1000;   // initial default major tick pos

        /* Visuals */
        protected DrawingVisual visBox;                // visual for the base
        protected DrawingVisual visText;               // visual for the internal label

        /* Symbols */ 
        protected DrawingVisual visSymbol_0;           // visual for the symbol
        protected DrawingVisual visSymbol_1;           // visual for the second symbol
        protected DrawingVisual visSymbol_2;           // visual for the third symbol

        protected DrawingVisual visSelection;          // visual for the selection border
        protected DrawingVisual visLOS;                // visual for the line of sight
        protected DrawingVisual visOutsideText;        // visual for the outside label
        protected DrawingVisual visMoveArrow;          // visual for the move arrow
        protected DrawingVisual visExtraShape;         // visual for extra shapes

        /// <summary>
        /// Rebuilt by the geometry builders on every Draw and left null when the item is not
        /// selected. DrawVis_Selection draws nothing while it is null.
        /// </summary>
        private Geometry selectionGeometry;            // geometry used for hit testing and selection rendering 
        protected bool zeroCoordIsInTheCentre;         // the zero coordinate is in the centre of the model rather than at the front edge 
        protected bool drawStatus;                     // draw the status colour around the model
        protected Color statusColor;                   // colour of the status ring
        protected bool drawLOS;                        // draw the Line of Sight helper graphic
        protected bool hideLabel;                      // do not draw the internal label
        protected bool hideMoveArrow;                  // do not draw the movement arrow
        protected Color moveArrowColor;                // colour of the movement arrow
        protected Color losColor;                      // colour of the los item
        protected Color losColorBorder;                // colour of the los item border

        /// <summary>
        /// Inner area of the base, inset by the border. Symbols are placed in it and the gradient
        /// brush is aligned to it. It is only valid after DrawVis_Base has run in the same Draw.
        /// </summary>
        private Rect boundingRectangle;                                 // dimensions, position and angle when iself is rotated
        protected BcPosition relativeMovePosition;                      // position of the move arrow when movement is drawn
        protected BcPosition mouseClickRelativePosition;                // position of the place where the mouse was clicked inside the bounding rectangle
        /// <summary>
        /// Snapshot of labelOffset taken when the label drag starts. Moves are added to it, not to
        /// the running value, so errors do not build up.
        /// </summary>
        protected BcPosition initialLabelOffset;
        /// <summary>
        /// Cleared on every click and set only when the click lands on the outside label.
        /// </summary>
        protected bool isMovingOutsideLabel;                   // used by mouse moves to handle label offset (lock onto label just once)

        /* abstract methods - these must be implemented in derived classes*/
        protected abstract string getLabelStr();                     // get the direct string to be drawn internally
        protected abstract string getOutsideLabelStr();              // get the direct string to be drawn on the outside of the model
        protected abstract bool   drawSymbol();                      // should the symbol be drawn (ie, should the logo be drawn if ready)
        protected abstract bool   drawLabel();                       // should the label be drawn (ie, should the identifer be drawn if ready)
        protected abstract bool   drawOutsideLabel();                // should the outside label be drawn
        protected abstract bool   drawMoveArrow();                   // should the movement arrow be drawn
        protected abstract bool   drawDecoration();                  // should the front decoration be drawn (vehicle only)
        protected abstract bool   isInvisible();                     // is the model invisible because the check marker is not checked
        protected abstract double currentBorderWidth();              // the current border width
        protected abstract bool   drawShadow();                      // should the shadow be drawn (object only)
        protected abstract double drawShadowDepth();                 // the shadow depth
        protected abstract Color  GetLabelColor();                   // colour of the label returned

        /* constructor */
        public VisualBlock()
        {
            // The order matters: these defaults hold until updateFromGamePosDim supplies real
            // sizes.
            ItemZIndex = ZPOS_Units;            //units are drawn in the back
            unitDimension.X = 384;             // units are 48mm wide
            unitDimension.Y = 96;              // units are 12mm deep
            MinHeight = 50;                     // window can't be smaller than 50
            MinWidth = 50;                      // window can't be smaller than 50

            colors = new BcColors();            // create the colours
            statusColor = Color.FromRgb(255, 255, 255);     // default start status colour
            moveArrowColor = statusColor;           // move Arrow is the same colour as the status colour intially
            losColor = Color.FromRgb(0x40, 0xFF, 0x40);     // los colour - soldier green
            losColorBorder = Color.FromRgb(0x00, 0x80, 0x00);   // darker colour
            // Derived from two other fields, so it must come after them. With the defaults: 15 + 5
            // = 20.
            selectOffset = selectGap + (selectBorderWidth/2);

        }

        // conversion of position
        protected BcPosition ConvertPosFromGame(BcPosition p)
        {
            // Copies the position so the caller's object is not changed. Only X and Y are
            // converted, and the angle is kept as it is.
            BcPosition np = new BcPosition(p);
            np.X = MeasurmentUnits.ConvertUnits(p.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            np.Y = MeasurmentUnits.ConvertUnits(p.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            return np;
        }

        /// <summary>
        /// Converts the game position, the previous position and the size from inches to points,
        /// then resizes the control. In icon mode the position and move arrow are left alone and
        /// only the size is updated.
        /// </summary>
        protected void updateFromGamePosDim(BcPosition p, BcDimension d, BcPosition prev)
        {
            // update all the information if not an icon
            if (!this.IconMode)
            {
                position.A = p.A;
                position.X = MeasurmentUnits.ConvertUnits(p.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                position.Y = MeasurmentUnits.ConvertUnits(p.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                position.onTable = true;    // assume always on the table in game mode

                // The previous position feeds the move arrow. It is treated later as relative to
                // the unit, and its on-table flag is copied unchanged.
                relativeMovePosition.A = prev.A;
                relativeMovePosition.X = MeasurmentUnits.ConvertUnits(prev.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                relativeMovePosition.Y = MeasurmentUnits.ConvertUnits(prev.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
                relativeMovePosition.onTable = prev.onTable;
            }

            // update unit size
            unitDimension.X = MeasurmentUnits.ConvertUnits(d.X, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            unitDimension.Y = MeasurmentUnits.ConvertUnits(d.Y, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            unitDimension.CX = MeasurmentUnits.ConvertUnits(d.CX, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            unitDimension.CY = MeasurmentUnits.ConvertUnits(d.CY, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);
            // This must run after unitDimension is set, because the padding and the control
            // Width/Height are derived from it.
            calcSize();                 // calculate the graphic size
        }

        // calculate the size of the Front decoration on a model
        void calcFrontDecoration()
        {
            // frontDecoration triangle height
            frontDecorationHeight = 48;                             // normal size
            // Narrow bases of 96 points or less get the smaller decoration.
            if (unitDimension.X <= 96)
            {
                frontDecorationHeight = 24;                          // infantry size
            }
            // Icon mode overrides both earlier sizes, so this check must stay last.
            if (this.IconMode)
            {
                frontDecorationHeight = 2;
            }

            // maximum possible width
            frontDecorationWidth = frontDecorationHeight * 1.73205; // width is the height * Math.Sqrt(3)

            // limit width by the size of the unit
            double maxW = unitDimension.X - frontDecorationBorderWidth - 2;   // outer corner after dividing in two - outer corner + a little for rounding.
            if (frontDecorationWidth > maxW)
            {
                // Continuing the example: maxH = 24 × 32 / 41.57 + 6 = 24.47. The height keeps the
                // smaller value, 24, and the width becomes 32. Only the width is guaranteed to
                // shrink.
                double maxH = (frontDecorationHeight * maxW / frontDecorationWidth) + frontDecorationBorderWidth;
                frontDecorationHeight = (frontDecorationHeight < maxH)?frontDecorationHeight:maxH;               // has to be the smaller of the two
                frontDecorationWidth = maxW;
            }
        }

        // calculate the padding for this model
        void calcPadding()
        {

            // The decoration height must be known before Top is set.
            calcFrontDecoration();                      // calculate the sides based upon the size

            // Room for the select gap plus its border, so the dashed selection outline stays
            // inside the control. With the defaults this is 15 + 10 = 25.
            padding.Left = selectGap + selectBorderWidth;    // ensure room for the select area
            padding.Right = padding.Left;               // symetrical so use the same
            padding.Bottom = padding.Left;              // symetrical so use the same
            // With the defaults and a normal decoration: 25 + 48 = 73.
            padding.Top = padding.Left + frontDecorationHeight;   // ensure room for the select area and the top decoration
        }

        // calculate the size of the final graphic size
        void calcSize()
        {
            calcPadding();                              // calculate the padding size

            // Example: a base of 384 × 96 gives a control of 384 + 25 + 25 = 434 wide and 96 + 73
            // + 25 = 194 high.
            dimension.X = unitDimension.X + padding.Left + padding.Right;       // X dimension of the base unit
            dimension.Y = unitDimension.Y + padding.Top + padding.Bottom;       // Y dimension of the base unit

            // The centre is shifted by the left and top padding so it is in control coordinates,
            // which are used by hit tests, arrows and labels.
            dimension.CX = unitDimension.CX + padding.Left;                     // X centre point of the vehicle
            dimension.CY = unitDimension.CY + padding.Top;                      // Y centre point of the vehicle

            this.Width = dimension.X;
            this.Height = dimension.Y;
        }

        // update the LOS size
        protected void updateLOSSizes(BcUnitState u)
        {
            // Without a game the previous or default LOS sizes are kept.
            if (u.Game != null)
            {
                BcTable g = u.Game.Table;                                                         // a convenient name

                // work out the los length
                // shortest negative distance is short table length plus long table length (assuming 0,0 is on the left at the height/2 centre)
                losLength = g.LengthInternal + g.WidthInternal;                                   // work out the maximum length.
                // The table length is in inches, while the ticks use the grid's own unit. Both end
                // up in points so the ruler and ticks share one scale.
                losLength = MeasurmentUnits.ConvertUnits(losLength, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.points);

                // work out the minor ticks
                losMinorTicks = MeasurmentUnits.ConvertUnits(g.GridMinor, g.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);

                // work out the major ticks
                losMajorTicks = MeasurmentUnits.ConvertUnits(g.GridMajor, g.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
            }
        }
           
        // transform point to relative coordinates
        protected BcPosition TransformPointToRelativeToOrigin(Point startPoint)
        {
            // Maps a screen point into this control's frame: first relative to the unit's position
            // and angle, then shifted by the centre, so (0,0) is the control's top-left.
            BcPosition pNoTrans = new BcPosition(startPoint);                      // convert point to a position object
            BcPosition pTrans = pNoTrans.CalcRelativePosition(this.position);      
            return new BcPosition(pTrans.X + dimension.CX, pTrans.Y + dimension.CY);    // correct origin
        }

        // method used to check if point at mouse click is actually on the object - grd is intialised on mouse click
        public override bool CheckMouseClickIsInternal(Point startPoint)
        {
            // Stored even when the click misses the label, because MouseMoveInternal measures all
            // later moves from it.
            this.mouseClickRelativePosition = TransformPointToRelativeToOrigin(startPoint);         // convert point to a relative position from the zero point
            Point relStartPoint = this.mouseClickRelativePosition.AsPoint();            // get the point relative
            this.isMovingOutsideLabel = false;
            if (this.visOutsideText != null)
            {
                // Only the outside label is hit-tested here. A click anywhere else returns false
                // and leaves the label unlocked.
                if (this.visOutsideText.ContentBounds.Contains(relStartPoint))
                {
                    this.isMovingOutsideLabel = true;                             // set flag to indicate we want to lock onto this text
                    initialLabelOffset = new BcPosition(this.labelOffset);
                    return true;                                                  // yes we are in the label
                }
            }
            return false;                                                   // no we are not in the label
        }

        // method used to move the object internally if needed - eg, label
        public override bool MouseMoveInternal(Point startPoint)
        {
            // ok - find the relative position now
            BcPosition  relPos = TransformPointToRelativeToOrigin(startPoint);
            // The drag is measured relative to the original click, undoing its rotation, so the
            // label follows the mouse however the unit is turned.
            BcPosition relationPosition = this.mouseClickRelativePosition.InvTransFormRelative(relPos);
            if (this.isMovingOutsideLabel)
            {
                // Example: an initial offset of 850 plus a drag of 100 is clamped to 900.
                double dX = Math.Max(Math.Min(initialLabelOffset.X + relationPosition.X, 900) , -900);         // limit position to 3 ft either way of the model
                double dY = Math.Max(Math.Min(initialLabelOffset.Y + relationPosition.Y, 900) , -900);         // limit position to 3 ft either way of the model
                // Returns true only when the offset actually changed, so redraws happen only when
                // the label moved.
                if (labelOffset.X != dX || labelOffset.Y != dY)
                {
                    labelOffset.X = dX;
                    labelOffset.Y = dY; 
                    return true;            // request a refresh
                }
                return false;       
            }
            return false;
        }

        // colour depth of background - depends on type
        protected virtual byte backgroundColorOpacity()
        {
            // Derived types may lower this. DrawVis_Base applies it to every colour's alpha, and
            // any value below 255 also halves the symbol opacity.
            return 255;         // item background is totally opaque
        }

        // Remove all visuals
        protected void RemoveAllVisuals(bool incMoveAndLabel)
        {
            RemoveVisual(ref visBox);
            RemoveVisual(ref visText);
            RemoveVisual(ref visSymbol_0);
            RemoveVisual(ref visSymbol_1);
            RemoveVisual(ref visSymbol_2);
            RemoveVisual(ref visSelection);
            RemoveVisual(ref visLOS);
            // When false, the outside label, move arrow and extra shapes survive. This is what
            // lets an invisible unit still show them.
            if (incMoveAndLabel)            // only remove these most if going invisible
            {
                RemoveVisual(ref visOutsideText);
                RemoveVisual(ref visMoveArrow);
                RemoveVisual(ref visExtraShape);
            }
        }

        // Draw method
        protected override void Draw()
        {
            hasDrawn = true;                    // draw has been attempted
            // This must come first: both geometry builders and the label layout read borderWidth.
            borderWidth = currentBorderWidth();       // need this in the below
            // Cleared so a deselected item does not keep the last selection outline.
            selectionGeometry = null;           // make sure it's regenerated
            imageYOverspill = 0;                // the symbols drawn below raise it again
            // if is invisible - just draw the move arrow and the outside label (don't draw the base, symbol, label, shadow or select)
            if (isInvisible())
            {
                // Passes false so the outside label, arrow and extra shapes are kept and then
                // redrawn below.
                this.RemoveAllVisuals(false);
                DrawVis_OutsideLabel();                                 // draw label outside the unit
                DrawVis_MoveArrow();                                    // draw Arrow to next move position
                DrawVis_ExtraShapes();                                  // draw extra components
                return;
            }
            // draw as normal
            DrawVis_Base();                                         // draw base thing that the label goes on top of
            DrawVis_Symbol(0);                                      // draw the symbol 1
            DrawVis_Symbol(1);                                      // draw the symbol 2
            DrawVis_Symbol(2);                                      // draw the symbol 3
            DrawVis_Label();                                        // draw label
            DrawVis_OutsideLabel();                                 // draw label outside the unit
            DrawVis_MoveArrow();                                    // draw Arrow to next move position
            DrawVis_LOS();                                          // draw Line of sight helper
            DrawVis_Shadow();                                       // draw shadow
            // The selection outline comes after the base, because the base builds
            // selectionGeometry.
            DrawVis_Selection();                                    // draw selection border
            DrawVis_ExtraShapes();                                  // draw extra components
        }

        // make the geometry - Rectangle
        void Make_Geometry_For_Rectangle(out Geometry baseGeometry, out Geometry secondGeometry, out Geometry statusGeometry)
        {
            // The pen straddles the path, so the path sits half a border inside the base edge.
            double hBorderWidth = borderWidth / 2;                  // half the bordr width
            double borderOffset = borderWidth * 2;                  // border offset to calculate box bounds
            baseGeometry = null;
            secondGeometry = null;
            statusGeometry = null;
            // The outline rectangle is inset by half a border on each side, and its width and
            // height never go below zero.
            Rect r = new Rect(padding.Left + hBorderWidth, padding.Top + hBorderWidth, (unitDimension.X > borderWidth) ? (unitDimension.X - borderWidth) : 0, (unitDimension.Y > borderWidth) ? (unitDimension.Y - borderWidth) : 0);            // main rectangle
            // The inner area is inset by a full border, so it excludes the stroke. For 384 × 96
            // with a border of 10, it is 364 × 76 at (35, 83).
            boundingRectangle = new Rect(padding.Left + borderWidth, padding.Top + borderWidth, (unitDimension.X > borderOffset) ? (unitDimension.X - borderOffset) : 0, (unitDimension.Y > borderOffset) ? (unitDimension.Y - borderOffset) : 0);            
            // The outline starts at the bottom left and goes up the left edge first. This lets the
            // decoration points be inserted along the top edge in left-to-right order.
            PathFigure f = PathStart(new Point(r.Left, r.Bottom));  // start at bottom left of main rectangle
            PathAddLine(f, new Point(r.Left, r.Top));               // draw left edge up to the top (in a single line)
            PathFigure g = null;
            if (IsSelected)                     // if selected we also draw offset rectangle
            {
                // The selection outline lies selectOffset plus half a border outside the base
                // outline. With the defaults that is 20 + 5 = 25.
                g = PathStart(new Point(r.Left - selectOffset - hBorderWidth, r.Bottom + selectOffset + hBorderWidth));      // start at bottom left of offset rectangle
                PathAddLine(g, new Point(r.Left - selectOffset - hBorderWidth, r.Top - selectOffset - hBorderWidth));        // draw up left offset to top of offset rectangle
            }
            // draw the top decoration across the edge
            if (this.drawDecoration())
            {
                double halfDecorationWidth = this.frontDecorationWidth / 2;
                double halfXDimension = (r.Right - r.Left) / 2;
                // The decoration is a triangle centred on the top edge, with its base on the edge
                // and its apex frontDecorationHeight above it.
                Point p1 = new Point(r.Left + halfXDimension - halfDecorationWidth, r.Top);             // corner branching off on the left
                Point p2 = new Point(r.Left + halfXDimension, r.Top - this.frontDecorationHeight);        // corner poking out the top
                Point p3 = new Point(r.Left + halfXDimension + halfDecorationWidth, r.Top);             // corner branching off on the right
                PathAddLine(f, p1);                                                                     // draw position 1
                PathAddLine(f, p2);                                                                     // draw position 2
                PathAddLine(f, p3);                                                                     // draw position 3
                if (IsSelected)                     // if selected we also draw offset rectangle
                {
                    PathAddLine(g, new Point(p1.X - selectOffset - hBorderWidth, p1.Y - selectOffset - hBorderWidth));        // draw offset version point 1
                    // The apex is pushed out by selectOffset plus a full border, because the
                    // sloped sides need more room than the straight edges.
                    PathAddLine(g, new Point(p2.X, p2.Y - selectOffset - hBorderWidth - hBorderWidth));                       // draw offset version point 2
                    PathAddLine(g, new Point(p3.X + selectOffset + hBorderWidth, p3.Y - selectOffset - hBorderWidth));        // draw offset version point 3
                }
                if (this.drawStatus)                    // if we are to paint the status
                {
                    // The status area is just the decoration triangle, drawn as its own closed
                    // figure.
                    PathFigure s = PathStart(p1);       // start at point1
                    PathAddLine(s, p2);                 // draw to point 2
                    PathAddLine(s, p3);                 // draw to point 3
                    PathAddLine(s, p1);                 // draw closing line back to point 1
                    statusGeometry = MakeGeometry(s);   // make it
                }
            }
            PathAddLine(f, new Point(r.Right, r.Top));          // draw line to top right of main rectangle
            PathAddLine(f, new Point(r.Right, r.Bottom));       // draw line to bottom right of main rectangle
            PathAddLine(f, new Point(r.Left, r.Bottom));        // draw line to bottom left of main rectangle
            // The figure returns to the top left again, so the left edge is stroked twice and the
            // outline is fully closed.
            PathAddLine(f, new Point(r.Left, r.Top));           // complete main rectangle
            baseGeometry = MakeGeometry(f);                     // create base geometry of the shape
            if (IsSelected)                     // if selected we also draw offset rectangle
            {
                PathAddLine(g, new Point(r.Right + selectOffset + hBorderWidth, r.Top - selectOffset - hBorderWidth));        // draw to top right of offset rectangle
                PathAddLine(g, new Point(r.Right + selectOffset + hBorderWidth, r.Bottom + selectOffset + hBorderWidth));     // draw to bottom right of offset rectangle
                PathAddLine(g, new Point(r.Left - selectOffset - hBorderWidth, r.Bottom + selectOffset + hBorderWidth));      // draw in bottom left to start of offset rectangle
                selectionGeometry = MakeGeometry(g);            // create selection geometry
            }
            else
            {
                selectionGeometry = null;
            }
            if (colors.Scheme == BcColors.eScheme.TwoColor)
            {
                // make another rectangle that's exactly the size of the outer rectangle that we are going to intersect with the Geometry with
                double frontDec = frontDecorationHeight; 
                // Avoids dividing by zero when the base has no height.
                if (r.Height > 0)
                {
                    // Widens the split rectangle in proportion to the aspect ratio, so that sloped
                    // divisions still reach past the decoration. Example: 48 × 374 / 86 ≈ 209 on
                    // each side.
                    frontDec = frontDec * r.Width / r.Height;
                }
                // The split rectangle extends above and below the base by the decoration height.
                // It is later intersected with the base, so only the base is coloured.
                Rect r2 = new Rect(r.Left - frontDec, r.Top - frontDecorationHeight, r.Right - r.Left + frontDec + frontDec, r.Bottom - r.Top + frontDecorationHeight + frontDecorationHeight);
                Make_Geometry_For_Second_Color(r2, baseGeometry, out secondGeometry);

            }
        }

        // get the ellipse shape points
        Point GetShapeEllipse(double padLeft, double padTop, double border, double offset, out double radiusX, out double radiusY)
        {
            double hBorderWidth = border / 2;                    // shift of the border - half is on the inside, half is on the outside
            // The radius is measured to the middle of the stroke and is never negative. Example:
            // 384 wide with a border of 10 gives 192 - 5 = 187.
            radiusX = (unitDimension.X / 2) - hBorderWidth + offset;
            if (radiusX < 0)
            {
                radiusX = 0;
            }
            radiusY = (unitDimension.Y / 2) - hBorderWidth + offset;
            if (radiusY < 0)
            {
                radiusY = 0;
            }

            double zeroCentre = 0;                                                  // unless we are upside down - then it is in the centre                                                
            // When zero is at the front edge, the ellipse centre sits half a depth further down.
            if (!zeroCoordIsInTheCentre)
            {
                zeroCentre = unitDimension.Y / 2;
            }

            return new Point(padLeft + unitDimension.CX, padTop + unitDimension.CY + zeroCentre);  // the centre point of the ellipse
        }

        // calc arc angles
        private static bool anglesCalculated = false;
        /// <summary>
        /// The values are static and calculated once, so changing arcTheta after the first draw has
        /// no effect.
        /// </summary>
        private static double arcTheta = 25;                        // default arc
        /// <summary>
        /// The decoration apex sits 1.45 × radiusY above the centre, so it sticks out 0.45 ×
        /// radiusY beyond the ellipse.
        /// </summary>
        private static double arcDecorationHeightRatio = 0.45;        // 45% of radiusY or r on the side will hang over the top
        private static double arcSinTheta = 0;                      // used to cache (for speed) the sin of the angle
        private static double arcCosTheta = 0;                      // used to cache (for speed) the cos of the angle
        static void calcArcValues()
        {
            if (!anglesCalculated)
            {
                // calulate the cosine and sine of theta
                double radians = arcTheta * BcUtil.DEG_TO_RAD;
                arcSinTheta = Math.Sin(radians);
                arcCosTheta = Math.Cos(radians);
                anglesCalculated = true;                            // don't need to calculate again
            }
        }

            // make the geometry - Ellipse
        void Make_Geometry_For_Ellipse(out Geometry baseGeometry, out Geometry secondGeometry, out Geometry statusGeometry)
        {
            double hBorderWidth = borderWidth / 2;                    // shift of the border - half is on the inside, half is on the outside
            baseGeometry = null;
            secondGeometry = null;
            statusGeometry = null;
            selectionGeometry = null;
            double ellipseRX;
            double ellipseRY;

            // base ellipse
            Point p = GetShapeEllipse(padding.Left, padding.Top, borderWidth, 0, out ellipseRX, out ellipseRY);
            // The second-colour square uses the larger radius so it covers the whole ellipse.
            double secondEllipseRadius = (ellipseRX > ellipseRY)?ellipseRX:ellipseRY;           //work out the maximum radius to use for the second colour

            // draw the ellipse (according to the method as to whether or not we have a front decoration)
            if (drawDecoration())                                         // draw a front decoration
            {
                calcArcValues();                                          // just make sure we've done the calculation
                // calculate decorator position
                Point decoratorPosition = new Point(p.X, p.Y - ellipseRY * (1 + arcDecorationHeightRatio) + hBorderWidth);       //point at the top of the arc that will stick up above the actual ellipse
                // The apex may stick out further than the larger radius, so the split square is
                // grown to cover it.
                if (p.Y - decoratorPosition.Y > secondEllipseRadius)                // if the top point of the decorator is out of the range of the biggest ellipse dimension
                {
                    secondEllipseRadius = p.Y - decoratorPosition.Y;                // it becomes the maximum one
                }
                // work out absolute positions based on ellipse and angle theta
                double abX = arcSinTheta * ellipseRY;           // we only need distances - not directions as these all follow the sine/cosine rule
                double abY = arcCosTheta * ellipseRY;
                Point pAl = new Point(p.X - abX, p.Y - abY);       // point at left   of arc (a)
                Point pAr = new Point(p.X + abX, p.Y - abY);       // point at right  of arc (a)
                Point pBc = new Point(p.X, p.Y + ellipseRY);       // point at bottom of arc (b)

                PathFigure pOval = PathStart(pBc);                              // start at bottom of base ellipse
                // The arc runs from the bottom up to the left end of the flat top. The decoration
                // then replaces the arc between the two end points.
                PathAddArc(pOval, pAl, ellipseRX, ellipseRY);        // start at bottom of oval and draw an arc to the left
                PathAddLine(pOval, decoratorPosition);                          // draw a line to the decorator at the top
                PathAddLine(pOval, pAr);                                        // draw a line down to the right of the arc
                PathAddArc(pOval, pBc, ellipseRX, ellipseRY);        // close back on itself

                baseGeometry = MakeGeometry(pOval);                             // make the base geometry of the ellipse

                // now the selection if there is any
                PathFigure pOvl2 = null;
                // This adds another half select border beyond selectOffset. With the defaults that
                // is 20 + 5 = 25.
                double selectEllipseOffset = selectOffset + (selectBorderWidth/2);
                if (IsSelected)
                {
                    double abX2 = arcSinTheta * (ellipseRY + selectEllipseOffset);           // we only need distances - not directions as these all follow the sine/cosine rule
                    double abY2 = arcCosTheta * (ellipseRY + selectEllipseOffset);
                    Point pAl2 = new Point(p.X - abX2, p.Y - abY2);       // point at left   of arc (a)
                    Point pAr2 = new Point(p.X + abX2, p.Y - abY2);       // point at right  of arc (a)

                    pOvl2 = PathStart(new Point(pBc.X , pBc.Y + selectEllipseOffset));    // start the shape
                    PathAddArc(pOvl2, pAl2, ellipseRX + selectEllipseOffset, ellipseRY + selectEllipseOffset);       // draw left arc
                    PathAddLine(pOvl2, new Point(decoratorPosition.X, decoratorPosition.Y - selectEllipseOffset - selectBorderWidth));     // draw a line to the decotaror
                    PathAddLine(pOvl2, pAr2);                                                                      // draw to the right arc
                    PathAddArc(pOvl2, new Point(pBc.X, pBc.Y + selectEllipseOffset), ellipseRX + selectEllipseOffset, ellipseRY + selectEllipseOffset);        // and finally back to the start
                    selectionGeometry = MakeGeometry(pOvl2);
                }

                // status - path from the decorator back to the decorator by way of 2 arcs
                if (this.drawStatus)                    // if we are to paint the status as an arc around
                {
                    // The status wedge goes from the decoration apex down to the left point, then
                    // back along the upper arc.
                    PathFigure s = PathStart(pAr);        // start at the right arc point
                    PathAddLine(s, decoratorPosition);   // draw to the decorator
                    PathAddLine(s, pAl);                 // draw to the left of the round edge (circle)
                    PathAddArc(s, pAr, ellipseRX, ellipseRY);         // draw back to the start
                    statusGeometry = MakeGeometry(s);    // make it
                }
            }
            else
            {
                // Without decoration, the shape is a plain ellipse and its selection outline uses
                // the offset without the extra half border.
                baseGeometry = new EllipseGeometry(p, ellipseRX, ellipseRY);
                if (IsSelected)
                {
                    selectionGeometry = new EllipseGeometry(p, ellipseRX + selectOffset, ellipseRY + selectOffset);
                }
            }

            if (colors.Scheme == BcColors.eScheme.TwoColor)
            {
                // make another rectangle that's exactly the size of the outer rectangle that we are going to intersect with the Geometry with
                Rect r2 = new Rect(p.X - secondEllipseRadius, p.Y - secondEllipseRadius, secondEllipseRadius +secondEllipseRadius, secondEllipseRadius + secondEllipseRadius);
                Make_Geometry_For_Second_Color(r2, baseGeometry, out secondGeometry);
            }
            //bounding rectangle
            // make another second rectangle that's exactly the size we need for locked positions/ hit testing etc.
            this.boundingRectangle = new Rect(p.X - ellipseRX + hBorderWidth, p.Y - ellipseRY + hBorderWidth, (2 * ellipseRX - borderWidth) > 0 ?(2 * ellipseRX - borderWidth) : 0,(2 * ellipseRY - borderWidth) > 0 ? (2 * ellipseRY - borderWidth) : 0 );
        }

        // make second geometry - the new way
        void Make_Geometry_For_Second_Color(Rect r, Geometry baseGeometry, out Geometry secondGeometry)
        {
            PathFigure f = null;
            double midPointX = (r.Left + r.Right) / 2;      // middle of the rectangle
            double midPointY = (r.Top + r.Bottom) / 2;      // middle of the rectangle
            // Divisions not listed leave f null, and then no second colour is drawn.
            switch (this.colors.DivisionOfTheField)
            {
                // Fills the upper half.
                case BcColors.eDivisionOfTheField.Fess:         // a fess (horizontal) is treated as the exact opposite of the pale because it is in relation to the shield
                    f = PathStart(new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(r.Right, r.Top));
                    PathAddLine(f, new Point(r.Right, midPointY));
                    PathAddLine(f, new Point(r.Left, midPointY));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    break;
                // Fills the left half.
                case BcColors.eDivisionOfTheField.Pale:         // a pale is treated as the exact opposite of the fess because it is in relation to the shield
                    f = PathStart(new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(midPointX, r.Top));
                    PathAddLine(f, new Point(midPointX, r.Bottom));
                    PathAddLine(f, new Point(r.Left, r.Bottom));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    break;
                case BcColors.eDivisionOfTheField.Bend:         // a bend runs top left to bottom right
                    f = PathStart(new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(r.Right, r.Bottom));
                    PathAddLine(f, new Point(r.Left, r.Bottom));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    break;
                case BcColors.eDivisionOfTheField.BendSinister:         // a bend sinister runs top right to bottom left
                    f = PathStart(new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(r.Right, r.Top));
                    PathAddLine(f, new Point(r.Left, r.Bottom));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    break;
                case BcColors.eDivisionOfTheField.Saltire:         // a saltire runs corner to corner to empasise the middle point (St Andrews cross)
                    // Two triangles meeting at the centre fill the left and right quarters of the
                    // saltire.
                    f = PathStart(new Point(midPointX, midPointY));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(r.Left, r.Bottom));
                    PathAddLine(f, new Point(midPointX, midPointY));
                    PathAddLine(f, new Point(r.Right, r.Top));
                    PathAddLine(f, new Point(r.Right, r.Bottom));
                    PathAddLine(f, new Point(midPointX, midPointY));
                    break;
                case BcColors.eDivisionOfTheField.Cross:         // a cross is treated as the perpendicular of the saltire (san serif cross)
                    // Two quarters, top left and bottom right, make the cross split.
                    f = PathStart(new Point(midPointX, midPointY));
                    PathAddLine(f, new Point(midPointX, r.Top));
                    PathAddLine(f, new Point(r.Left, r.Top));
                    PathAddLine(f, new Point(r.Left, midPointY));
                    PathAddLine(f, new Point(midPointX, midPointY));
                    PathAddLine(f, new Point(midPointX, r.Bottom));
                    PathAddLine(f, new Point(r.Right, r.Bottom));
                    PathAddLine(f, new Point(r.Right, midPointY));
                    PathAddLine(f, new Point(midPointX, midPointY));
                    break;
                case BcColors.eDivisionOfTheField.Chevron:      // a chevron is a triangle that uses the middle as the apex and the bottom edge as the base
                    f = PathStart(new Point(midPointX, midPointY));
                    PathAddLine(f, new Point(r.Left, r.Bottom));
                    PathAddLine(f, new Point(r.Right, r.Bottom));
                    PathAddLine(f, new Point(midPointX, midPointY));
                    break;
            }
            // make a geometry and intersect it with the existing baseGeometry
            if (f != null)
            {
                Geometry outerGeometry = MakeGeometry(f);
                // The split shape is clipped to the base shape, so the second colour never leaves
                // the outline, decoration included.
                secondGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, baseGeometry, outerGeometry);
            }
            else
            {
                secondGeometry = null;
            }
        }

        /* visual methods */

        // First drawn base block - however it works - offset from the centre, width and height (which is directly pased through to the base)
        void DrawVis_Base()
        {
            SetUpVisual(ref visBox);

            // Rectangular Geometry
            Geometry baseGeometry;
            Geometry secondGeometry;
            Geometry statusGeometry;
            // The geometry must be built before the brush, because the gradient is aligned to the
            // boundingRectangle that the builders set.
            if (this.itemShape == VisualGameItem.eItemShape.Ellipse)
            {
                Make_Geometry_For_Ellipse(out baseGeometry, out secondGeometry, out statusGeometry);
            }
            else
            {
                Make_Geometry_For_Rectangle(out baseGeometry, out secondGeometry, out statusGeometry);
            }

            // Background Colour
            Brush bgColorBrush;
            Pen penBorderColor;

            // Hover or selection changes the colours only while selection is enabled.
            bool selectedCols = (this.IsRollOver || IsSelected) && SelectionEnabled;          // we want the selected colours if hovering over or if marker is selected and there is more than one marker

            // Border Colors
            Color borderColor = selectedCols ? colors.SelectedBorderColor : colors.BorderColor;
            // The alpha is taken from backgroundColorOpacity and replaces each colour's own alpha.
            borderColor.A = backgroundColorOpacity();
            penBorderColor = new Pen(new SolidColorBrush(borderColor), borderWidth);

            // background Base Colour Gradient up top of off the brush.
            Color baseColor = selectedCols ? colors.SelectedBaseColor : colors.BaseColor;
            baseColor.A = backgroundColorOpacity();
            if (colors.Scheme == BcColors.eScheme.SolidColor || colors.Scheme == BcColors.eScheme.TwoColor)
            {
                // make a solid colour brush
                bgColorBrush = new SolidColorBrush(baseColor);
            }
            else
            {
                // Any scheme other than one or two colours gets a gradient. When not selected, the
                // selected base colour is used as the origin colour.
                Color originColor = selectedCols ? Color.FromRgb(255, 255, 255) : colors.SelectedBaseColor;
                originColor.A = backgroundColorOpacity();

                GradientStopCollection gsColl = new GradientStopCollection(2);
                Point altOriginPoint;
                if (this.itemShape == VisualGameItem.eItemShape.Ellipse)        // ellipse - radial gradent brush with destination of original color
                {
                    if (!IsUpsideDown)
                    {
                        gsColl.Add(new GradientStop(originColor, 0.2));
                        gsColl.Add(new GradientStop(baseColor, 0.5));
                        altOriginPoint = new Point((this.boundingRectangle.Left + this.boundingRectangle.Right) / 2, this.boundingRectangle.Top + (this.boundingRectangle.Height / 8));
                    }
                    else
                    {
                        gsColl.Add(new GradientStop(baseColor, 0.4));
                        gsColl.Add(new GradientStop(originColor, 0.6));
                        altOriginPoint = new Point((this.boundingRectangle.Left + this.boundingRectangle.Right) / 2, this.boundingRectangle.Top + (this.boundingRectangle.Height / 4));
                    }
                    RadialGradientBrush r = new RadialGradientBrush(gsColl);
                    r.MappingMode = BrushMappingMode.Absolute;

                    // Both radii use the width, so the radial gradient stays circular rather than
                    // following the ellipse.
                    r.RadiusX = this.boundingRectangle.Width / 1;
                    r.RadiusY = this.boundingRectangle.Width / 1;

                    r.Center = new Point((this.boundingRectangle.Left + this.boundingRectangle.Right) / 2, (this.boundingRectangle.Top + this.boundingRectangle.Bottom) / 2); // middle of rectangle
                    r.GradientOrigin = altOriginPoint;
                    bgColorBrush = r;
                }
                else      // rectangle - line gradient brush with destination so that the background colour is near the last 1/5
                {
                    if (!IsUpsideDown)
                    {
                        gsColl.Add(new GradientStop(originColor, 0.3));
                        gsColl.Add(new GradientStop(baseColor, 0.5));
                        altOriginPoint = new Point((this.boundingRectangle.Left + this.boundingRectangle.Right) / 2, this.boundingRectangle.Top + (this.boundingRectangle.Height / 4));
                    }
                    else
                    {
                        gsColl.Add(new GradientStop(baseColor, 0.6));
                        gsColl.Add(new GradientStop(originColor, 0.8));
                        altOriginPoint = new Point((this.boundingRectangle.Left + this.boundingRectangle.Right) / 2, this.boundingRectangle.Top + (this.boundingRectangle.Height / 4));
                    }
                    // A 90° angle gives a vertical gradient spanning the whole shape, so the
                    // altOriginPoint found above is not used for rectangles.
                    bgColorBrush = new LinearGradientBrush(gsColl, 90);     // this is a vertical gradient and will automatically span to reach the final colour at 80% across the diamond
                }
            }
            // Draw the base
            DrawingContext dc = visBox.RenderOpen();
            if (baseGeometry != null)
            {
                // draw the main visual part
                dc.DrawGeometry(bgColorBrush, penBorderColor, baseGeometry);

            }

            // draw second colour if needs be
            if (secondGeometry != null)
            {
                Color secondColour = selectedCols ? colors.SelectedSecondColor : colors.SecondColor;
                secondColour.A = backgroundColorOpacity();

                Brush secondColourBrush = new SolidColorBrush(secondColour);
                // The fill is drawn first and the border is drawn again after it, so the pen is
                // not hidden by the second colour.
                dc.DrawGeometry(secondColourBrush, null, secondGeometry);           // fill
                dc.DrawGeometry(null, penBorderColor, baseGeometry);                // draw border over it
            }

            dc.Close();
        }

        /// <summary>
        /// Any index other than 0 or 1 maps to the third symbol.
        /// </summary>
        protected DrawingVisual getSymbolVisual(int index)
        {
            switch (index)
            {
                case 0:
                    return visSymbol_0;
                case 1:
                    return visSymbol_1;
                case 2:
                default:
                    return visSymbol_2;
            }

        }

        // Draw the symbol for the core of the block
        void DrawVis_Symbol(int index)
        {
            try
            {
                // An index past the symbol list throws here. The exception is logged by the catch
                // below rather than stopping the rest of Draw.
                BcComponent c = this.colors.Symbols[index].Component;
                if (c == null || !this.drawSymbol())
                {
                    if (index == 0)
                        RemoveVisual(ref visSymbol_0);
                    else if (index == 1)
                        RemoveVisual(ref visSymbol_1);
                    else
                        RemoveVisual(ref visSymbol_2);

                    return;
                }
                if (index == 0)
                    SetUpVisual(ref visSymbol_0);
                else if (index == 1)
                    SetUpVisual(ref visSymbol_1);
                else
                    SetUpVisual(ref visSymbol_2);

                /* Calculate optimum square size for glyph */
                BcDimension size = default(BcDimension);
                Rect drawRect;
                bool clipped = false;
                if (this.colors.Symbols[index].Fill == BcColorsSymbol.eFill.OriginalSize)
                {
                    clipped = true;
                    size = this.colors.Symbols[index].Dimension;

                    double centreX = (boundingRectangle.Left + boundingRectangle.Right) / 2;
                    double centreY = (boundingRectangle.Top + boundingRectangle.Bottom) / 2;

                    // In original size the symbol is centred on the inner area, using its own
                    // centre point, then shifted by its offsets.
                    drawRect = new Rect(centreX - size.CX + this.colors.Symbols[index].OffsetX, centreY - size.CY + this.colors.Symbols[index].OffsetY, size.X, size.Y);
                    // Example: a 120-high image on a 76-high area with no offset spills (120 - 76)
                    // / 2 = 22 above and below. This value moves the outside label down.
                    imageYOverspill = Math.Max(imageYOverspill, (size.Y - boundingRectangle.Height) / 2 + this.colors.Symbols[index].OffsetY);                                 // calculate the overspill on top and bottom
                    if (imageYOverspill < 0)
                    {
                        imageYOverspill = 0;
                    }
                }
                else if (this.colors.Symbols[index].Fill == BcColorsSymbol.eFill.AboveUnit)
                {
                    clipped = true;
                    // When the symbol's depth is zero or less, an aspect ratio of 1 is used to
                    // avoid dividing by zero.
                    double aspectRatio = (this.colors.Symbols[index].Dimension.CY > 0) ? this.colors.Symbols[index].Dimension.CX / this.colors.Symbols[index].Dimension.CY : 1.0;
                    double symbolX, symbolY;
                    symbolX = unitDimension.X;
                    symbolY = unitDimension.X / aspectRatio;
                    // Placed directly above the front decoration, with the full base width, and
                    // its height follows the aspect ratio.
                    drawRect = new Rect(padding.Left, padding.Top - this.frontDecorationHeight - symbolY, symbolX, symbolY);
                }
                else
                {
                    // Any other fill mode stretches the symbol over the inner area.
                    drawRect = boundingRectangle;
                }

                /* Draw the image/vector */
                double symbolOpacity = (double)c.Opacity / 100;
                // Example: a component at 80% on a translucent base is drawn at 0.4.
                symbolOpacity *= (this.backgroundColorOpacity() == 255) ? 1 : 0.5;              // half the opacity of the glyph if the opacity of the background is less than 255/full

                switch (c.FillType)
                {
                    case BcComponent.eFillType.Vector:
                        // Vector symbols are recoloured to the glyph colour only when the symbol
                        // asks for it.
                        Color? colorToRecolor = ((!this.colors.Symbols[index].Recolor)) ? default(Color?) : this.colors.GlyphColor;
                        Draw_XAML(c, this.getSymbolVisual(index), drawRect, symbolOpacity, colorToRecolor);
                        break;
                    case BcComponent.eFillType.Image:
                        Draw_Image(c, this.getSymbolVisual(index), drawRect, this.colors.Symbols[index].ImageBitmap(), clipped);
                        break;
                }
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }
        }

        // Draw the Label for the core of the block
        void DrawVis_Label()
        {
            /* If no label, remove visual and leave method */
            if (!drawLabel())
            {
                RemoveVisual(ref visText);
                return;
            }

            /* Work out if selected as changes appearance */
            bool selectedCols = (IsRollOver || IsSelected) && SelectionEnabled;
            String labelStr = this.getLabelStr();

            /* Set up visual */
            SetUpVisual(ref visText);

            /* Draw text in visual object */
            double labelOffset = 2 + borderWidth/2;         // by default we're assuming vertical alignment (and that the text is centred/wraped in the middle)
            switch (colors.InsideLabelHorizontalAlignment)
            {
                case BcColors.eHorizontalAlignment.Left:    // start at an offset to avoid mistakenly assuming the right-aligned text is not there.
                case BcColors.eHorizontalAlignment.Right:
                    labelOffset = 4 + 2 * borderWidth;          // assuming non-vertical alignment here
                    break;
            }
            double maxWidth = unitDimension.X - (labelOffset + labelOffset);
            double maxHeight = unitDimension.Y - borderWidth - 4;
            // Only the big style may grow to fill the base. Other styles are capped at the
            // profile's label font height.
            if (colors.InsideLabel != BcColors.eInsideLabel.Big && currentDisplayProfile.LabelFontHeight < maxHeight)
            {
                maxHeight = currentDisplayProfile.LabelFontHeight;       // non-big labels can't be bigger than the proper size
            }
            if (colors.InsideLabel == BcColors.eInsideLabel.Outside)
            {
                switch (colors.InsideLabelHorizontalAlignment)
                {
                    case BcColors.eHorizontalAlignment.Left:    // start at an offset to avoid mistakenly assuming the right-aligned text is not there.
                    case BcColors.eHorizontalAlignment.Centre:
                        labelOffset = -2 - (2 * borderWidth);          // assuming non-vertical alignment here
                        break;
                    case BcColors.eHorizontalAlignment.Right:
                        // Outside-right puts the text beyond the right edge of the base, by 2 plus
                        // two borders.
                        labelOffset = unitDimension.X + 2 + (2 * borderWidth);
                        break;
                }
            }


            // Zero or negative space can happen on tiny bases. The minimum of 1 keeps the
            // FormattedText arguments positive.
            if (maxHeight <= 0)
            {
                maxHeight = 1;
            }
            if (maxWidth <= 0)
            {
                maxWidth = 1;
            }

            // calculate the font height based upon the number of entries
            double labelHeight = (maxHeight * 80) / 100;                                        // label height is 80% of the height available

            double strLen = labelStr.Length;                                                    // cache this
            if (strLen < 0)
            {
                strLen = 1;
            }
            // The length is capped at 3, so long strings are not shrunk beyond 3 characters' worth
            // of width. Beyond that they rely on MaxTextWidth.
            if (strLen > 3)      // ensure a reasonable minimum number of rows for the text to fit
            {
                strLen = 3;
            }
            double textLenAssumption = 0.8;  // average width of each character as a ratio of their height (this must be done as FormattedText does not work until it is on the draw context at which point it's too late for width limiting)
            // Example: a width of 370 and 3 characters give 370 / 2.4 ≈ 154, so the 80% height cap
            // usually wins.
            double altHeight = (maxWidth / (strLen * textLenAssumption));     // alternative label height based upon average widths and availabile space
            if (labelHeight > altHeight)                                                        // ensure the smallest of the two is calculated
            {
                labelHeight = altHeight;
            }
            if (labelHeight <= 0)
            {
                labelHeight = 1;
            }

            Brush labelColorBrush = new SolidColorBrush((selectedCols) ? colors.SelectedBorderColor : colors.GlyphColor);
            FormattedText ft = new FormattedText(labelStr, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), labelHeight, labelColorBrush);  //"Verdana"
            

            /* Allow three lines with different alignment options */
            if (this.colors.InsideLabel != BcColors.eInsideLabel.Outside)
            {
                switch (this.colors.InsideLabelHorizontalAlignment)      // horizontal alignment
                {
                    case BcColors.eHorizontalAlignment.Centre:
                        ft.TextAlignment = TextAlignment.Center;                // centred text
                        break;
                    case BcColors.eHorizontalAlignment.Left:
                        ft.TextAlignment = TextAlignment.Left;                  // left aligned text
                        break;
                    case BcColors.eHorizontalAlignment.Right:
                        ft.TextAlignment = TextAlignment.Right;                 // right aligned text - use padding to offset
                        break;
                }
            }
            else
            {
                switch (this.colors.InsideLabelHorizontalAlignment)
                {
                    case BcColors.eHorizontalAlignment.Left:
                    case BcColors.eHorizontalAlignment.Centre:
                        ft.TextAlignment = TextAlignment.Left;                  // left aligned text
                        // For outside left or centre, the text is moved left by its full width so
                        // it ends at the left edge.
                        labelOffset -= ft.Width;
                        break;
                    case BcColors.eHorizontalAlignment.Right:
                        ft.TextAlignment = TextAlignment.Left;                  // right aligned text
                        break;

                }

            }

            /* Draw the visual for a maximum of 3 lines and be sure if too long to widen the spacing */
            ft.MaxTextWidth = maxWidth;                 // reduce overall text size slightly
            ft.Trimming = TextTrimming.None;            // for now
            // A single line, so a long label is cut off at MaxTextWidth rather than wrapping below
            // the base.
            ft.MaxLineCount = 1;                        // force only one line of text

            // adjust the vertical alignment and offset the label correctly
            double labelOset = (ft.Height + ft.OverhangAfter - ft.Extent);                           // the amount of space between the height of the font and the actual drawn size of it
            double availableHeight = unitDimension.Y - ft.Extent;                                    // the total amount of space available for the text to be drawn into when including the overhang
            double labelTop = availableHeight / 2 - labelOset;                                       // by default the label is vertically centred in the text bounding box

            BcColors.eVerticalAlignment va = this.colors.InsideLabelVerticalAlignment;
            // Ellipses allow top or bottom alignment only for centred text, since the curved edge
            // cuts off the corners.
            if (itemShape == VisualGameItem.eItemShape.Ellipse && this.colors.InsideLabelHorizontalAlignment != BcColors.eHorizontalAlignment.Centre)
            {
                va = BcColors.eVerticalAlignment.Centre;            // align centre onle allowed for elipses
            }
            switch (va)
            {
                case BcColors.eVerticalAlignment.Top:
                    labelTop = 2 + borderWidth / 2;            // as drawing inset so when measured off the top is 2 pixels wider and a little more than half the border width
                    break;
                case BcColors.eVerticalAlignment.Bottom:
                    labelTop = unitDimension.Y - ft.Height - borderWidth / 2;            // as drawing inset so when measured off the bottom is 2 pixels wider and a little more than half the border width
                    break;
            }

            
            /* Draw the text */
            DrawingContext dc = visText.RenderOpen();
            try
            {
                bool doTransform = false;
                if (this.IsUpsideDown)
                {
                    // transform the drawing context by 180 degrees around the appropraite centre point
                    RotateTransform rt = new RotateTransform();
                    rt.Angle = 180;
                    // The label is turned about the unit's centre. When zero is at the front edge,
                    // that centre is half a depth lower, matching GetShapeEllipse.
                    rt.CenterX = this.dimension.CX;
                    if (this.zeroCoordIsInTheCentre)
                    {
                        rt.CenterY = this.dimension.CY;
                    }
                    else
                    {
                        rt.CenterY = this.dimension.CY + this.unitDimension.Y / 2;
                    }
                    // This must be popped before the context closes, so the rotation applies only
                    // to this text.
                    dc.PushTransform(rt);
                    doTransform = true;
                }
                Point locPoint = new Point(padding.Left + labelOffset, padding.Top + labelTop);
                dc.DrawText(ft, locPoint);
                if (doTransform)
                {
                    dc.Pop();
                }
            }
            finally
            {
                if (dc != null)
                {
                    ((IDisposable)dc).Dispose();
                }
            }
        }

        // Draw the outside label for the core of the block
        void DrawVis_OutsideLabel()
        {
            /* If no label, remove visual and leave method */
            if (!drawOutsideLabel())
            {
                RemoveVisual(ref visOutsideText);
                return;
            }

            String labelStr = this.getOutsideLabelStr();

            /* Set up visual */
            SetUpVisual(ref visOutsideText);

            /* Calculate optimum Height */
            double fontHeight = (currentDisplayProfile.ExternalLabelFontHeight);

            // The label sits below the base, the selection gap and any image spill, plus the
            // user's vertical drag offset.
            double textTypeOffset = this.imageYOverspill + this.selectGap + this.labelOffset.Y;       // default offset

            Brush labelColorBrush = new SolidColorBrush(this.GetLabelColor());
            FormattedText ft = new FormattedText(labelStr, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), fontHeight, labelColorBrush);  //"Verdana"

            ft.Trimming = TextTrimming.None;                            // always off for now
            ft.MaxLineCount = 1;                                        // single line of text

            // work out the height of the container
            double labelOset = (ft.Height + ft.OverhangAfter - ft.Extent);                     // the amount of space between the height of the font and the actual drawn size of it


            /* --------------------------------------- */

            Point locPoint = new Point(dimension.CX, padding.Top + unitDimension.Y);        // bottom/centre of object
            RotateTransform rt = null;
            if (colors.OutsideLabelOrientation == BcColors.eOutsideLabelOrientation.Horizontal)
            {
                // horizontal
                ft.TextAlignment = TextAlignment.Center;
                if (!IsUpsideDown)
                {
                    // When not upside down, the inked text starts right at the offset line,
                    // because labelOset is taken off.
                    locPoint = new Point(dimension.CX + labelOffset.X, padding.Top + unitDimension.Y - labelOset + textTypeOffset);        // bottom/centre of object
                }
                else
                {
                    locPoint = new Point(dimension.CX + labelOffset.X, padding.Top + unitDimension.Y + textTypeOffset);              // this is how I make it stick out
                    // Upside down, the text is turned 180° about its own middle so it reads right
                    // way up, with no change in position.
                    rt = new RotateTransform();
                    rt.Angle = 180;
                    rt.CenterX = locPoint.X;
                    if (this.zeroCoordIsInTheCentre)
                    {
                        rt.CenterY = locPoint.Y + ft.Height / 2;
                    }
                    else
                    {
                        rt.CenterY = locPoint.Y + ft.Height / 2;
                    }
                }
            }
            else
            {
                // vertical
                locPoint = new Point(dimension.CX + this.labelOffset.X + ft.Height / 2, padding.Top + unitDimension.Y + textTypeOffset);
                if (IsRotatedLeft)
                {
                    ft.TextAlignment = TextAlignment.Left;
                    rt = new RotateTransform();
                    rt.Angle = 90;
                    rt.CenterX = locPoint.X;
                    rt.CenterY = locPoint.Y;
                }
                else
                {
                    ft.TextAlignment = TextAlignment.Left;
                    // Turned 270°, the text runs upward from this point, so the start is moved
                    // down by the text width to keep the label below the base.
                    locPoint = new Point(dimension.CX + this.labelOffset.X - ft.Height / 2, padding.Top + unitDimension.Y + textTypeOffset + ft.Width);        // bottom/centre of object
                    rt = new RotateTransform();
                    rt.Angle = 270;
                    rt.CenterX = locPoint.X;
                    rt.CenterY = locPoint.Y;
                }
            }

            /* Draw the visual for a single line */
            using (DrawingContext dc = visOutsideText.RenderOpen())
            {
                bool doTransform = false;
                if (rt != null)
                {
                    dc.PushTransform(rt);
                    doTransform = true;
                }
                dc.DrawText(ft, locPoint);
                if (doTransform)
                {
                    dc.Pop();
                }
            }
                

        }

        // Draw the selected visual
        void DrawVis_Selection()
        {
            if (!IsSelected)
            {
                RemoveVisual(ref visSelection);
                return;
            }

            SetUpVisual(ref visSelection);

            Brush nullBrush = null;
            Pen selectPen = new Pen(new SolidColorBrush(Color.FromRgb(128, 128, 255)), selectBorderWidth);
            DashStyle ds = new DashStyle();
            ds.Dashes.Add(2);
            ds.Dashes.Add(2);
            // Without the offset, the 2-on/2-off dashes hide vertical edges.
            ds.Offset = 1;                              // this is essential for vertical lines - otherwise they are missing
            selectPen.DashStyle = ds;

            using (DrawingContext dc = visSelection.RenderOpen())
            {
                if (selectionGeometry != null)
                {
                    dc.DrawGeometry(nullBrush, selectPen, selectionGeometry);

                }
            }
        }

        // draw a glow in selopen area
        void DrawVis_Select_Glow()
        {
            OuterGlowBitmapEffect sEffect = new OuterGlowBitmapEffect();
            sEffect.GlowSize = 50;
            sEffect.GlowColor = Color.FromRgb(128, 128, 255);
            // This sets a glow effect on the whole control, not just on a single visual.
            this.BitmapEffect = sEffect;
        } 

        // Draw the shadow visual
        void DrawVis_Shadow()
        {
            double dropShadowDepth = this.drawShadowDepth();
            // Selected items, and types that do not want a shadow, get depth 0 rather than having
            // the effect removed.
            if (IsSelected || !this.drawShadow())
            {
                dropShadowDepth = 0;
            }
            Draw_Shadow(BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Model, dropShadowDepth);  
        }

        // Draw the Line of Sight Geometry
        PathGeometry Make_Geometry_For_LOS()
        {
            double overrun = 1;                         // make sure the end of the line goes over the border
            double losHalfWidth = losWidth/2;           // half the width of the line
            // The ruler runs from the middle of the front edge toward decreasing Y, which is ahead
            // of the unit.
            double  losCentre = padding.Left + (unitDimension.X / 2);     // centre of the LOS
            double losTop = padding.Top;                  // the top of the LOS (the world is all upside down)
            List<Point> points = new List<Point>();
            // The ruler starts one point inside the base and stops one point short of its full
            // length.
            points.Add(new Point(losCentre - losHalfWidth, losTop - overrun));    // draw points in order around the border of the shape - overlap by one pixel - bottom left
            points.Add(new Point(losCentre - losHalfWidth, losTop - losLength + overrun));    // draw points in order around the border of the shape - overlap by one pixel - top left
            points.Add(new Point(losCentre + losHalfWidth, losTop - losLength + overrun));    // draw points in order around the border of the shape - overlap by one pixel - top right
            points.Add(new Point(losCentre + losHalfWidth, losTop - overrun));      // draw points in order around the border of the shape - overlap by one pixel - bottom right

            // make the path and be sure to close it :-|
            return MakeGeometry(points, true);                                   // it's an internal minigeometry so always close it
        }

        // Draw the Line of Sight tick geometry
        PathGeometry Make_Geometry_For_Tick(double tick, bool isMajor)
        {
            // Major ticks reach 40 to each side of the centre, and minor ticks reach 20.
            double overrun = isMajor?40:20;                             // overrun from the middle of the LOS to the edge
            // The inset narrows each tick. Minor ticks lose 2 in total and major ticks lose 1, so
            // major ticks are slightly thicker.
            double losHalfWidth =  (isMajor?1.0:2.0) / 2;               // half the inset of the tick
            double losTickHalfWidth = losTickWidth / 2;                 // half the width of the tick
            double losCentre = padding.Left + (unitDimension.X / 2);    // centre of the LOS
            // Ticks are placed at the given distance ahead of the front edge.
            double losTop = padding.Top - tick;                           // the top of the LOS (the world is all upside down)
            List<Point> points = new List<Point>();
            points.Add(new Point(losCentre - overrun, losTop - losTickHalfWidth + losHalfWidth));    // draw points in order around the border of the shape - bottom left
            points.Add(new Point(losCentre - overrun, losTop + losTickHalfWidth - losHalfWidth));    // draw points in order around the border of the shape - top left
            points.Add(new Point(losCentre + overrun, losTop + losTickHalfWidth - losHalfWidth));    // draw points in order around the border of the shape - top right
            points.Add(new Point(losCentre + overrun, losTop - losTickHalfWidth + losHalfWidth));    // draw points in order around the border of the shape - bottom right

            return MakeGeometry(points, true);                                   // it's an internal minigeometry so always close it
        }

        // Draw the LOS Helper
        void DrawVis_LOS()
        {
            if (!drawLOS)
            {
                RemoveVisual(ref visLOS);
                return;
            }

            SetUpVisual(ref visLOS);
            visLOS.Opacity = this.losOpacity;

            PathGeometry losGeometryPath = null;
            losGeometryPath = Make_Geometry_For_LOS();

            Brush losBrush = new SolidColorBrush(losColor);
            Pen losPen = new Pen(new SolidColorBrush(losColorBorder), losBorderWidth);

            Pen losTickPen = new Pen(new SolidColorBrush(losColorBorder), losTickBorderWidth);

            // draw LOS geometry and then ticks
            using (DrawingContext dc = visLOS.RenderOpen())
            {
                // With minor spacing at or below 25 points, nothing is drawn at all, not even the
                // ruler bar.
                if (losMinorTicks > 25)                // needs to be bigger than 25 points - ie, more than 1/4 inch - otherwise the ticks are too close together
                {
                    // Example: with minor 100 and major 1000, minor ticks go at 100 to 900, 1000
                    // is skipped, and then 1100 continues. The 0.1 tolerance absorbs
                    // floating-point drift from the repeated additions.
                    for (double currentTick = this.losMinorTicks, nextMajorTick = this.losMajorTicks; currentTick <= losLength; currentTick += this.losMinorTicks)     // draw minor ticks first then overwrite with the major ticks
                    {
                        if (currentTick > nextMajorTick + 0.1)      // ensure overflow in floating point operations doens't make this draw annoying little lines in the middle of the line
                        {
                            nextMajorTick += this.losMajorTicks;
                        }
                        if ((Math.Abs(currentTick - nextMajorTick) >= 0.1))            // don't draw the major tick character on a minor tick
                        {
                            dc.DrawGeometry(losBrush, losTickPen, Make_Geometry_For_Tick(currentTick, false));
                        }
                    }
                    // Major ticks stop strictly before losLength, while minor ticks may land
                    // exactly on it.
                    for (double currentTick = this.losMajorTicks; currentTick < losLength; currentTick += this.losMajorTicks)     // draw ticks to the length of the LOS - 5 times the height of the unit
                    {
                        dc.DrawGeometry(losBrush, losTickPen, Make_Geometry_For_Tick(currentTick, true));
                    }

                    // The bar is drawn last, so it covers the middle of every tick.
                    dc.DrawGeometry(losBrush, losPen, losGeometryPath);
                }
            }

        }

        // calculate the width of the move arrow
        double calcArrowWidth(double moveDist)
        {
            // make it the half the dist along the line, limited by a maximum width
            double minWidth = 96;       // vehicles width
            if (this.unitDimension.X <= 96)
            {
                minWidth = 48;          // infantry width
            }
            double halfWay = moveDist * 0.5;
            // Example: a move of 150 gives min(96, 75) = 75. A move of 400 on a wide base gives
            // 96.
            return (minWidth < halfWay) ? minWidth : halfWay;       // return the smaller of the two
        }

        // Make the Move Arrow Geometry
        Geometry Make_Geometry_MoveArrow()
        {
            double relativeDist = relativeMovePosition.Pythag();         // the relative distance from origin to the destination
            // Moves shorter than 50 points get no arrow. DrawVis_MoveArrow then removes the
            // visual.
            if (relativeDist < 50)
            {
                return null;                // nothing to calculate
            }

            double hBorderWidth = borderWidth/2;                    // half the border width
            double arrowWidth = calcArrowWidth(relativeDist);       // width of the arrow on the end.
            double arrowHead = arrowWidth / 2;                      // half this for the arrow head
            double arrowMultiplierOffset = 2;                       // arrow head is X times the width of the Arrow
            double arrowMultiplierPoint = 0.4;                      // multiplier for the calculation of the point of the arrow as a ratio of the distance (from the edge of the arrow head)
            // With a width of 75: the head is 37.5 and the base is 75.
            double arrowBase = arrowHead * arrowMultiplierOffset;   // size of offset
            double arrowGetStuckIn = arrowBase;                     // used to ensure that the arrowhead doesnt get stuck outside the object
            double angle = 0;                                       // start angle calculation
            bool calcYOverrun = false;                              // when to force the final line down to the next position
            double patternMirrored = 1;                             // pattern is mirrored when pointing left

            // uses whichever has the smallest distance to the vertical
            calcAngleBetweenTwoPoints(0, 0, relativeMovePosition.X, relativeMovePosition.Y, ref angle);          // find angle from original position to where we are moving to
            // Moves within 45° of straight up leave from the front decoration. Others leave from
            // the back.
            if (angle < 45 || angle > 315)      //originally it was 60 and 315 - if it's too close to the edge it messes up.  Therefore, calcuate relative to the up position when it's within 45 degrees of the vertical
            {
                calcYOverrun = true;
            }
            // BcPosition is changed field by field here and below on the assumption that it is
            // copied on assignment. If it were a reference type, relativeMovePosition would move
            // on every draw.
            BcPosition myRelMovePos = relativeMovePosition;                     // copy of the relative move position
            myRelMovePos.X += this.dimension.CX;                                // move X to the centre
            myRelMovePos.Y += this.dimension.CY;                                // move Y to the centre
            if (!calcYOverrun)                                                  // only when we are not close to the vertical
            {
                BcPosition offset = new BcPosition(0, unitDimension.Y);         // work out how much we need to stick the move arrow out of the existing rectangle of the unit to look a little more nice
                // Off-vertical targets are pushed one unit depth further out so the arrow clears
                // the base.
                myRelMovePos = offset.RotateAndTransFormRelative(myRelMovePos); // move the position out
            }
            
            //now recalculate angle against rectangular coordinates - so could incorporate a facing angle in the base position calc
            calcAngleBetweenTwoPoints(this.dimension.CX, this.dimension.CY, myRelMovePos.X, myRelMovePos.Y + arrowGetStuckIn, ref angle);          // find angle from original position to where we are moving to
            if (angle < 90 || angle > 270)
            {
                patternMirrored = -1;
            }
            else
            {
                patternMirrored = 1;
            }
            // Near-horizontal arrows get a longer shaft before the curve, so the head and shaft do
            // not form a cross.
            if (angle > 70 && angle < 110 || angle > 250 && angle < 290)            // if we are more or less horizontal, we need to push back the arrowhead further back to allow the arrow to not just be a cross
            {
                arrowMultiplierPoint = arrowMultiplierPoint * 1.5;                  // stick out more
            }

            // need to do some translating in here so that the transforms happen to the position as we have set it and then need to be reposition for the offset for the main box.

            // first set-up the standard position before we start calculating angles (when we also use thr standard position)
            BcPosition base_pos = new BcPosition(this.dimension.CX, 0);
            if (calcYOverrun)
            {
                // Forward arrows start above the decoration and the select gap, and are flipped
                // 180°. The shaft and point offsets are negated so they grow upward.
                base_pos.Y = padding.Top - frontDecorationHeight - selectGap - hBorderWidth;            // the top of the "front hood"
                base_pos.A = 180;           // reverse direction to be consistent wiith other arrows
                arrowGetStuckIn = arrowGetStuckIn * -1;
                arrowMultiplierPoint = arrowMultiplierPoint * -1;
            }
            else
            {
                // Rear arrows start below the base and the select gap.
                base_pos.Y = padding.Top + unitDimension.Y + selectGap + hBorderWidth;      // move the point of the arrow down
                base_pos.A = 0;
            }
            Point base_point = base_pos.AsPoint();

            /* Wing Points */
            Point wingLeftPointA = new Point(base_point.X + arrowHead, base_point.Y + arrowGetStuckIn);
            Point wingLeftPointB = new Point(base_point.X + arrowBase, base_point.Y + arrowGetStuckIn);
            Point wingRightPointA = new Point(base_point.X - arrowHead, base_point.Y + arrowGetStuckIn);
            Point wingRightPointB = new Point(base_point.X - arrowBase, base_point.Y + arrowGetStuckIn);
            BcPosition pos1 = base_pos.CalcRelativeToThisPositionAndAngle(myRelMovePos);            // recalculate what the angle would be in a rectangular geometry
            relativeDist = pos1.Pythag();                                                           // and from that the new relative distance between the 
            // A target almost straight behind the start point needs at least 1.5 unit depths of
            // distance. Other targets only need one arrow base width.
            if (pos1.A < 20 || pos1.A > 340)        // deals with when the arrow is pointing backwards 
            {
                if (relativeDist < (unitDimension.Y * 1.5))
                {
                    return null;                // nothing to calculate
                }
            }
            else
            {
                if (relativeDist < arrowBase)
                {
                    return null;                // nothing to calculate
                }
            }

            // The control points of the curve are 0.4 (or 0.6 when near horizontal) of the
            // distance out from the wings. They bend the shaft toward the target.
            Point point1 = new Point(wingLeftPointA.X, wingLeftPointA.Y + (relativeDist * arrowMultiplierPoint));           // point of the arrowhead
            Point point2 = new Point(wingRightPointA.X, wingRightPointA.Y + (relativeDist * arrowMultiplierPoint));          // point of the arrowhead

            // recalculate flight length back from correct position
            calcAngleBetweenTwoPoints(this.dimension.CX, wingLeftPointA.Y + (relativeDist * arrowMultiplierPoint), myRelMovePos.X, myRelMovePos.Y + arrowGetStuckIn, ref angle);       // calculate how much to turn the arrow details so that it's pointing to the right distance

            BcPosition rotateFlightLen = myRelMovePos;       // create the base point on the centre front of the unit
            rotateFlightLen.A = angle;                      // rotate the rotation to be the angle of the drawn cross
            // The angle is reversed so the wing fix points face back along the shaft at the target
            // end.
            rotateFlightLen.AddA(-180);                     // reverse the angle
            //rotate the correcting bits to theoretical zero
            BcPosition wingLeftPointAfix = new BcPosition(arrowHead * patternMirrored, 0);
            wingLeftPointAfix = wingLeftPointAfix.RotateAndTransFormRelative(rotateFlightLen);
            BcPosition wingRightPointAfix = new BcPosition(-1 * arrowHead * patternMirrored, 0);
            wingRightPointAfix = wingRightPointAfix.RotateAndTransFormRelative(rotateFlightLen);
                
            // The outline goes: wing, base, tip, base, wing. It then curves out to the target end,
            // back along the other curve, and closes on the starting base corner.
            PathFigure f = PathStart(wingLeftPointA);                                           
            PathAddLine(f, wingLeftPointB);                                                 // draw left base
            PathAddLine(f, base_point);                                                     // draw base tip of arrow
            PathAddLine(f, wingRightPointB);                                                // draw right base
            PathAddLine(f, wingRightPointA);

            PathAddQuadBez(f, point2, wingRightPointAfix.AsPoint());
            PathAddLine(f, rotateFlightLen.AsPoint());
            PathAddLine(f, wingLeftPointAfix.AsPoint());
            PathAddQuadBez(f, point1, wingLeftPointA);

            PathAddLine(f, wingLeftPointB);

 
            return MakeGeometry(f);
        }

        // Draw the Move Arrow
        void DrawVis_MoveArrow()
        {
            if (!drawMoveArrow())
            {
                RemoveVisual(ref visMoveArrow);
                return;
            }

            SetUpVisual(ref visMoveArrow);
            Geometry moveGeometry = Make_Geometry_MoveArrow();
            // A null geometry means the move is too short, so any old arrow is removed rather than
            // left stale.
            if (moveGeometry == null)
            {
                RemoveVisual(ref visMoveArrow);
                return;
            }

            // The arrow always has a black border as thick as the base border. Only its fill
            // follows moveArrowColor.
            Color moveBorderColor = Color.FromArgb(255, 0, 0, 0);
            Pen movePen = new Pen(new SolidColorBrush(moveBorderColor), borderWidth);

            Brush moveBrush = new SolidColorBrush(moveArrowColor);

            // draw Move Arrow geometry and then ticks
            using (DrawingContext dc = visMoveArrow.RenderOpen())
            {
                dc.DrawGeometry(moveBrush, movePen, moveGeometry);
            }
        }

        // if there are any extra shapes, this is what they are drawn with
        protected virtual void DrawVis_ExtraShapes()
        {
            
        }
    }
}
