/*
 * Draws a whole unit as a VisualBlock from a BcUnitState: its label, colours, status and
 * move-arrow colours, base shape, position and size, and an optional overlay that traces a wheeled
 * move. Assigning Unit or calling UpdateFromUnitState stores the state through setUnit, and Update
 * refreshes the drawing fields through updateFromUnit. UpdateLinkedItemPosition writes a dragged
 * position, in inches, and the outside label offset back to the state. When the display profile's
 * unit and model combination is ModelsOnly, the unit block is invisible and its background almost
 * fully transparent, and the VisualBlockModel blocks draw shadows instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using Ionic.Zip;

namespace lanbevo
{
    class VisualBlockUnit : VisualBlock
    {
        /// <summary>
        /// getIDStr, Match, drawOutsideLabel, drawMoveArrow, isInvisible and the update methods
        /// check this for null, but the label, colour, border opacity and shape code do not.
        /// </summary>
        private BcUnitState unit;

        public BcUnitState Unit
        {
            get { return unit; }
            set { setUnit(value, false); }
        }

        protected override string getLabelStr()
        {
            return unit.IndexedLabel;            
        }

        protected override string getOutsideLabelStr()
        {
            return unit.ShortDisplayName;
        }

        public VisualBlockUnit()
        {
        }

        public override String getIDStr()
        {
            if (unit != null)
            { 
                return unit.IndexedLabel; 
            }
            else
            { 
                return "Unknown"; 
            }
        }

        static public VisualBlockUnit CreateExample(BcColors colors, String label)
        {
            // Builds a 15-model unit with the given colours and an optional label, then shows it
            // as an icon at mid zoom with moving and selecting turned off. In icon mode this class
            // never draws the outside label, decoration or shadow.
            BcUnit sUnit = new BcUnit();
            sUnit.NumModels = 15;
            sUnit.UnitColors = colors;
            if (label != null)
                sUnit.Label = label;

            BcUnitState sUnitState = new BcUnitState(sUnit, null, null);

            VisualBlockUnit div = new VisualBlockUnit();
            div.DisplayProfileSet = BcConfig.Instance.VisualDisplayProfile;
            div.IconMode = true;
            div.ZoomLevel = BcDisplayProfile.eZoomLevel.Mid;
            // The unit is assigned after the profile, icon mode and zoom, so the refresh that
            // setUnit triggers already uses them.
            div.Unit = sUnitState;
            div.MovementEnabled = false;
            div.SelectionEnabled = false;

            return div;
        }

        protected override Color GetLabelColor()
        {
            return unit.GetLabelColor();
        }

        protected override bool drawSymbol()
        {
            return currentDisplayProfile.DrawUnitLabel;
        }

        protected override bool drawLabel()
        {
            return currentDisplayProfile.DrawUnitLabel && colors.ShowLabel;
        }

        protected override bool drawOutsideLabel()
        {
            // hideLabel is copied from the unit's HideLabel in updateFromUnit.
            if (unit == null || IconMode || hideLabel)
                return false;

            return currentDisplayProfile.DrawUnitOutsideLabel && currentDisplayProfile.OutsideLabelOnTurn(unit.ActiveRound);
        }

        protected override bool drawMoveArrow()
        {
            // The arrow is shown only after a real move in a round later than the first, for a
            // unit that is not embedded and whose arrow is not hidden; the profile switch then
            // decides.
            if (unit == null || hideMoveArrow || unit.HasMoved == false || unit.IsEmbedded == true || unit.ActiveRound <= 1)
                return false;
            else
                return currentDisplayProfile.DrawUnitMoveArrow;
        }

        protected override bool drawDecoration()
        {
            return currentDisplayProfile.DrawUnitDecoration && !IconMode;
        }

        protected override bool isInvisible()
        {
            // colors stays null until updateFromUnit copies the unit's colours, so a block that
            // has not been refreshed counts as invisible.
            return unit == null || colors == null || currentDisplayProfile.UnitModelCombo(unit.Formation, unit.IsActsAsModel()) == BcDisplayProfile.eUnitModelCombo.ModelsOnly;
        }

        protected override double drawShadowDepth()
        {
            return 30.0;
        }

        protected override bool drawShadow()
        {
            return !IconMode;
        }

        protected override double currentBorderWidth()
        {
            double res = currentDisplayProfile.UnitBorderWidth;

            // Narrow units get thinner borders: from 20 up becomes 12, from 15 up 10, from 10 up
            // 7, and below 10 stays as it is. For example, width 80 with a profile border of 16
            // gives 10.
            if (unitDimension.X <= 96)
            {
                if (res >= 20)
                {
                    res = 12;
                }
                else if (res >= 15)
                {
                    res = 10;
                }
                else if (res >= 10)
                {
                    res = 7;
                }

            }


            return res;
        }

        protected override byte backgroundColorOpacity()
        {

            // Alpha per combination: ModelsOnly 10, UnitWithModels 150, UnitWithFreeModels 80, and
            // fully opaque for any other value.
            switch (currentDisplayProfile.UnitModelCombo(unit.Formation, unit.IsActsAsModel()))
            {
                case BcDisplayProfile.eUnitModelCombo.ModelsOnly:
                    return 10;

                case BcDisplayProfile.eUnitModelCombo.UnitWithModels:
                    return 150;

                case BcDisplayProfile.eUnitModelCombo.UnitWithFreeModels:
                    return 80;

                default:
                    return 255;

            }
        }

        public bool Match(BcUnitState u)
        {
            // Matches either the same state object or any state of the same underlying BcUnit, so
            // a new state for the same unit still finds this block.
            if (unit == null || u == null || (unit != u && unit.Unit != u.Unit))
                return false;
            else
                return true;

        }

        private void setUnit(BcUnitState u, bool animate)
        {
            unit = u;
            SetUpLinkedItem(unit);
            // pass in "Unit" because the property has already been updated, otherwise
            // we will get an infinite loop
            UpdateBase("Unit", animate);
        }

        public void UpdateFromUnitState(BcUnitState u, bool animate, GameStatusEventArgs.eGameEvent gameEvent)
        {
            // The event is recorded every time, but only a different state object relinks the
            // block.
            lastGameEvent = gameEvent;
            if (unit != u)
            {
                setUnit(u, animate);
            }

            // A display option change redraws the block even when the state object has not
            // changed.
            if (gameEvent == GameStatusEventArgs.eGameEvent.DisplayOptionChanged)
                ForceReDraw(); // only need to force redraw on zoom in and out
        }

        protected override bool Update(string propertyName)
        {
            return updateFromUnit();
        }

        protected override bool UpdateLinkedItemPosition()
        {
            if (unit != null)
            {
                // The position is converted from points to inches, and the label offset is stored
                // as well so a dragged outside label keeps its place; Changed is called after both
                // are written.
                BcPosition p = new BcPosition(position);
                p.X = MeasurmentUnits.ConvertUnits(position.X, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                p.Y = MeasurmentUnits.ConvertUnits(position.Y, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                unit.Position = p;
                unit.OutsideLabelOffset = labelOffset;
                unit.Changed();

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool updateFromUnit()
        {
            if (unit != null)
            {
                ItemZIndex = ZPOS_Units + unit.ZLevel;
                colors = unit.UnitColors;
                drawLOS = unit.IsLOS;
                // These flags are read later by drawOutsideLabel and drawMoveArrow.
                hideLabel = unit.HideLabel;
                hideMoveArrow = unit.HideMoveArrow;
                // Unlike a model, a unit is dimmed only by its own destroyed flag.
                visOpacity = (unit.IsDestroyed == true ? .4 : 1.0);
                drawStatus = true;

                if (unit.IsRouted)
                {
                    statusColor = Color.FromRgb(0xff, 0xff, 0x25);
                }
                else if (unit.IsCharging)
                {
                    statusColor = Color.FromRgb(0xff, 0x1f, 0x19);
                }
                else if (unit.IsInCombat)
                {
                    statusColor = Color.FromRgb(0, 0xc8, 0);
                }
                else if (unit.IsShooting)
                {
                    statusColor = Color.FromRgb(0x19, 0x75, 0xd0);
                }
                else
                {
                    drawStatus = false;
                    statusColor = Color.FromRgb(0xff, 0xff, 0xff);
                }

                // The move arrow shares the routed and charging colours with the status; combat
                // and shooting leave it at the default colour.
                if (unit.IsRouted)
                {
                    moveArrowColor = Color.FromRgb(0xff, 0xff, 0x25);
                }
                else if (unit.IsCharging)
                {
                    moveArrowColor = Color.FromRgb(0xff, 0x1f, 0x19);
                }
                else
                {
                    moveArrowColor = Color.FromRgb(0xff, 0xff, 0xff);
                }

                calcShape();
                updateFromGamePosDim(unit.Position, unit.VisualDimension, unit.RelativePrevPosition);
                // The offset is copied field by field rather than assigned as a whole.
                labelOffset.X = unit.OutsideLabelOffset.X;
                labelOffset.Y = unit.OutsideLabelOffset.Y;
                // The base width is converted from the unit's own measurement unit into points.
                modelWidth = MeasurmentUnits.ConvertUnits(unit.Unit.BaseWidth, unit.Unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
                updateLOSSizes(unit);

                return true;
            }
            else
            {
                return false;
            }
        }

        private void calcShape()
        {
            // Unit blocks are placed from a corner, not their centre. Round-based units become an
            // ellipse for a single model and a rounded rectangle otherwise.
            itemShape = eItemShape.Rectangle;
            zeroCoordIsInTheCentre = false;

            // round the corners off if it is a unit of round based chaps
            if (unit.Unit.BaseShape == BcUnit.eBaseShape.Ellipse)
            {
                if (unit.NumModels == 1)
                {
                    itemShape = eItemShape.Ellipse;

                }
                else
                {
                    itemShape = eItemShape.Rounded_Rectangle;
                }
            }
        }

        private bool drawExtraShapes()
        {
            BcLogger.Instance.Log(BcLogger.LogEntryType.Info, $"drawExtraShapes {((unit.WheeledMove != null) ? "WM" : "-")}");

            

            // Needs a wheeled move that has really wheeled, and the game must have wheel-move
            // display on.
            if (unit != null && unit.WheeledMove != null && unit.WheeledMove.HasWheeledMoved &&
                unit.Game.DisplayWheelMoves == true)
                return true;

            return false;
        }

        /// <summary>
        /// Builds the wheeled-move overlay: one outline running down the left side from start to
        /// end and back up the right side, plus a line across the start and two diagonals. Arcs of
        /// radius unitDimension.X are added on the pivot side at the start and at the end.
        /// </summary>
        List<Geometry> Make_Geometry_ExtraShapes()
        {
            List<Geometry> cc = new List<Geometry>();

            if (unit.WheeledMove == null)
                return cc;

            // The block's centre inside its padding is the origin that every converted game
            // position is made relative to.
            BcPosition pos = new BcPosition(padding.Left + unitDimension.CX, padding.Top + unitDimension.CY);

            

            PathFigure selShapeL = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LstartPos)).AsPoint());

            // At the start, the arc is on the left edge when the pivot is on the right; otherwise
            // it closes the outline on the right edge.
            if (unit.WheeledMove.PivotStartIsRight == true)
            {
                PathAddArc(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LP1Pos)).AsPoint(), unitDimension.X, unitDimension.X);
            }

            PathAddLine(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LP2Pos)).AsPoint());

            if (unit.WheeledMove.PivotEndIsRight == true)
            {
                PathAddArc(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LendPos)).AsPoint(), unitDimension.X, unitDimension.X);
            }
            PathAddLine(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RendPos)).AsPoint());

            if (unit.WheeledMove.PivotEndIsRight == false)
            {
                PathAddArc(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RP2Pos)).AsPoint(), unitDimension.X, unitDimension.X);
            }
            PathAddLine(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RP1Pos)).AsPoint());

            if (unit.WheeledMove.PivotStartIsRight == false)
            {
                PathAddArc(selShapeL, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RstartPos)).AsPoint(), unitDimension.X, unitDimension.X);

            }

            cc.Add(MakeGeometry(selShapeL));

            // This line joins the left and right start corners.
            PathFigure selShapeLine3 = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LstartPos)).AsPoint());
            PathAddLine(selShapeLine3, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RstartPos)).AsPoint());
            
            cc.Add(MakeGeometry(selShapeLine3));

            PathFigure selShapeLine1;
            // Each diagonal runs from the start corner on the pivot side to the first point past
            // the arc on the opposite side, and the end diagonal mirrors this.
            if (unit.WheeledMove.PivotStartIsRight == true)
            {

                selShapeLine1 = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RstartPos)).AsPoint());
                PathAddLine(selShapeLine1, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LP1Pos)).AsPoint());
                cc.Add(MakeGeometry(selShapeLine1));
            }
            else
            {


                selShapeLine1 = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LstartPos)).AsPoint());
                PathAddLine(selShapeLine1, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RP1Pos)).AsPoint());
                cc.Add(MakeGeometry(selShapeLine1));

            }

            PathFigure selShapeLine2;
            if (unit.WheeledMove.PivotEndIsRight == true)
            {
                selShapeLine2 = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RendPos)).AsPoint());
                PathAddLine(selShapeLine2, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LP2Pos)).AsPoint());
                cc.Add(MakeGeometry(selShapeLine2));
            }
            else
            {
                selShapeLine2 = PathStart(pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_LendPos)).AsPoint());
                PathAddLine(selShapeLine2, pos.TransFormRelative(ConvertPosFromGame(unit.WheeledMove.Res_RP2Pos)).AsPoint());
                cc.Add(MakeGeometry(selShapeLine2));

            }

            return cc;
        }

        protected override void DrawVis_ExtraShapes()
        {
            if (drawExtraShapes() == false)
            {
                // The visual is removed whenever the overlay is off, so stale shapes do not
                // linger.
                RemoveVisual(ref visExtraShape);
                return;
            }
             
            SetUpVisual(ref visExtraShape);

            List<Geometry> geoms = Make_Geometry_ExtraShapes();
            // A missing wheeled move gives an empty list, and the visual that was just set up is
            // removed again.
            if (geoms.Count == 0)
            {
                RemoveVisual(ref visExtraShape);
                return;
            }

            // Translucent white: alpha 128 for the outlines and 60 for the fill, with the pen
            // using the block's current borderWidth.
            Color extraStatusLineColor = Color.FromArgb(128, 255, 255, 255);

            Pen selLinePen = new Pen(new SolidColorBrush(extraStatusLineColor), borderWidth);
            Color extraStatusColor = Color.FromArgb(60, 255, 255, 255);
            Brush selBrush = new SolidColorBrush(extraStatusColor);

            // Each RenderOpen replaces what the visual drew before, so the overlay is rebuilt in
            // full every time.
            using (DrawingContext dc = visExtraShape.RenderOpen())
            {
                foreach (Geometry g in geoms)
                    dc.DrawGeometry(selBrush, selLinePen, g);
            }


        }

    }
}
