/*
 * Draws one model of a unit as a VisualBlock, taking its label, colours, status, base shape,
 * position and size from a BcModelState. Assigning Model or calling UpdateFromModelState stores
 * the state, links it with SetUpLinkedItem and calls UpdateBase, and Update refreshes the drawing
 * fields through updateFromUnit. When the block is moved, UpdateLinkedItemPosition writes its
 * position back to the model state in inches. The display profile decides what is drawn, and
 * special models follow their own label switches.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Ink;
using Ionic.Zip;

namespace lanbevo
{
    class VisualBlockModel : VisualBlock
    {
        /// <summary>
        /// getIDStr, Match, UpdateLinkedItemPosition and updateFromUnit check this for null, but
        /// the label, colour and drawing overrides do not, so they need a model to have been set
        /// first.
        /// </summary>
        private BcModelState model;
        public bool mark = false;

        public BcModelState Model
        {
            get { return model; }
            // Assigning the property goes through setModel without animation, so it also relinks
            // the item and refreshes the block.
            set { setModel(value, false); }
        }

        protected override string getLabelStr()
        {
            return model.DisplayLabel;
        }

        protected override string getOutsideLabelStr()
        {
            return model.ShortDisplayName;
        }

        /// <summary>
        /// Model blocks use their own fixed line-of-sight widths.
        /// </summary>
        public VisualBlockModel()
        {
            losWidth = 7;
            losTickWidth = 5;
        }

        public override String getIDStr()
        {
            if (model != null)
            {
                return model.IndexedLabel; 
            }
            else
            {
                return "Unknown";
            }
        }

        public bool IsTightFormationModel
        {
            get { return model.IsTightFormationModel; }
        }

        protected override Color GetLabelColor()
        {
            return model.GetLabelColor();
        }

        protected override bool drawSymbol()
        {
            return model.IsSpecial ? currentDisplayProfile.DrawSpecialModelLabel : currentDisplayProfile.DrawModelLabel;
        }

        protected override bool drawLabel()
        {
             // Same special or ordinary switch as drawSymbol, but the label also needs
             // colors.ShowLabel to be true.
             return model.IsSpecial ? currentDisplayProfile.DrawSpecialModelLabel && colors.ShowLabel : currentDisplayProfile.DrawModelLabel && colors.ShowLabel;
        }

        protected bool drawBackgroundFullOpacity()
        {
            return model.IsSpecial ? currentDisplayProfile.DrawSpecialModelLabel : currentDisplayProfile.DrawModelLabel;
        }

        protected override bool drawOutsideLabel()
        {
            if ( model.IsSpecial)
            {
                // Only special models obey hideLabel, which this class never assigns; both kinds
                // show the outside label only on turns that OutsideLabelOnTurn accepts for the
                // model's ActiveRound.
                return currentDisplayProfile.DrawSpecialModelOutsideLabel && !hideLabel && currentDisplayProfile.OutsideLabelOnTurn(model.ActiveRound);
            }
            else
            {
                return currentDisplayProfile.DrawModelOutsideLabel && currentDisplayProfile.OutsideLabelOnTurn(model.ActiveRound);
            }
        }
 
        protected override bool drawMoveArrow()
        {
            return false;
        }

        protected override bool drawDecoration()
        {
            // Tight and loose formation models have separate decoration switches, and icons are
            // never decorated.
            return (IsTightFormationModel ? currentDisplayProfile.DrawModelDecorationTight : currentDisplayProfile.DrawModelDecorationLoose) && !IconMode;
        }

        protected override bool isInvisible()
        {
            return false;   // gets overridden by  drawSymbol, drawLabel etc
        }

        protected override double currentBorderWidth()
        {
            return currentDisplayProfile.ModelBorderWidth;
        }

        protected override double drawShadowDepth()
        {
            return 15;
        }

        protected override bool drawShadow()
        {
            // Uses the same test that VisualBlockUnit.isInvisible uses to hide the unit block, so
            // models get a shadow only when their unit is shown as models alone.
            return !IconMode && currentDisplayProfile.UnitModelCombo(model.UnitState.Formation, model.UnitState.IsActsAsModel()) == BcDisplayProfile.eUnitModelCombo.ModelsOnly ;
        }

        protected override byte backgroundColorOpacity()
        {
            // An alpha of 150 out of 255 makes the background partly see-through when the label
            // switch is off; otherwise it is fully opaque.
            if (drawBackgroundFullOpacity() == false)
            {
                return 150;
            }

            return 255;

        }
       
        public bool Match(BcModelState m)
        {
            // Returns true only when both states exist and BcModelState.Match accepts the stored
            // model.
            if (model == null || m == null || m.Match(model) == false)
                return false;
            else
                return true;
        }


        private void setModel(BcModelState u, bool animate)
        {
            // The field is assigned before SetUpLinkedItem and UpdateBase so that both work on the
            // new state.
            model = u;
            SetUpLinkedItem(model);
            // pass in "Model" because the property has already been updated, otherwise
            // we will get an infinite loop
            UpdateBase("Model", animate);
        }

        public void UpdateFromModelState(BcModelState u, bool animate, GameStatusEventArgs.eGameEvent gameEvent)
        {

            // The event is recorded even when the same state object comes back, but only a
            // different object causes setModel and a refresh.
            lastGameEvent = gameEvent;
            if (model != u )
            {
                setModel(u, animate);
            }
        }

        protected override bool Update(string propertyName)
        {
            return updateFromUnit();
        }

        protected override bool UpdateLinkedItemPosition()
        {
            if (model != null)
            {
                // The block works in points and the game state in inches, so the copy's X and Y
                // are converted before it is stored.
                BcPosition p = new BcPosition(position);
                p.X = MeasurmentUnits.ConvertUnits(position.X, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                p.Y = MeasurmentUnits.ConvertUnits(position.Y, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
                model.Position = p;
                model.Changed();

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool updateFromUnit()
        {
            if (model != null)
            {
                // A higher ZLevel stacks the model above others in the unit layer.
                ItemZIndex = ZPOS_Units + model.ZLevel;
                colors = model.UnitColors;
                drawLOS = model.IsLOS;
                // The model is dimmed to 0.4 opacity if either it or its unit is destroyed.
                visOpacity = (model.IsDestroyed == true || model.UnitState.IsDestroyed == true ? .4 : 1.0);
                drawStatus = true;

                // Only one status colour is used, and routed wins over charging, then combat, then
                // shooting; with none of these the status is not drawn.
                if (model.UnitState.IsRouted)
                {
                    statusColor = Color.FromRgb(0xff, 0xff, 0x25);
                }
                else if (model.UnitState.IsCharging)
                {
                    statusColor = Color.FromRgb(0xff, 0x1f, 0x19);
                }
                else if (model.UnitState.IsInCombat)
                {
                    statusColor = Color.FromRgb(0, 0xc8, 0);
                }
                else if (model.UnitState.IsShooting)
                {
                    statusColor = Color.FromRgb(0x19, 0x75, 0xd0);
                }
                else
                {
                    drawStatus = false;
                    statusColor = Color.FromRgb(0xff, 0xff, 0xff);
                }

                calcShape();
                updateFromGamePosDim(model.Position, model.Dimension, model.RelativePrevPosition);
                // Reads unitDimension after updateFromGamePosDim has been given the model's
                // dimension.
                modelWidth = unitDimension.X;
                // Models in tight formation cannot be selected on their own.
                SelectionEnabled = !IsTightFormationModel;
                updateLOSSizes(model.UnitState);

                return true;
            }
            else
            {
                return false;
            }
        }

        private void calcShape()
        {
            // Model blocks are placed by their centre, unlike unit blocks. A rectangle is used
            // unless the unit's base shape is Ellipse.
            zeroCoordIsInTheCentre = true;
            itemShape = eItemShape.Rectangle;
            if (model.UnitState.Unit.BaseShape == BcUnit.eBaseShape.Ellipse)
            {
                itemShape = eItemShape.Ellipse;
                zeroCoordIsInTheCentre = true;
            }
        }
    } 

 
 

 

   
}
