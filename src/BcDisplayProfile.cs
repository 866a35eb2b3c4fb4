using System;

namespace lanbevo
{
    /// <summary>
    /// What is drawn at one zoom level. The set that owns the profile supplies the global options
    /// (external label mode and size, hidden movement arrows, the unit/model override).
    /// </summary>
    public class BcDisplayProfile
    {
        public enum eZoomLevel { VeryFar, Far, Mid, Near, UpClose, Print }
        /// <summary>
        /// Whatever means no choice made (no override in the set).
        /// </summary>
        public enum eUnitModelCombo { Whatever, UnitOnly, UnitWithModels, UnitWithFreeModels, ModelsOnly }
        /// <summary>
        /// DeploymentTurnOnly shows the external labels in round 1 only.
        /// </summary>
        public enum eShowExternalLabel { Hide, Show, DeploymentTurnOnly }

        private BcDisplayProfileSet displayProfileSet;
        private bool drawUnitLabel;
        private bool drawUnitOutsideLabel;
        private bool drawUnitDecoration;
        private bool drawUnitMoveArrow;
        private bool drawModelLabel;
        private bool drawModelOutsideLabel;
        private bool drawSpecialModelLabel;
        private bool drawSpecialModelOutsideLabel;
        private bool drawModelDecorationTight;
        private bool drawModelDecorationLoose;
        private double unitBorderWidth;
        private double modelBorderWidth;
        private double labelFontHeight;
        private double externalLabelScale;
        private eUnitModelCombo tightUnitModelCombo;
        private eUnitModelCombo looseUnitModelCombo;

        public BcDisplayProfile(BcDisplayProfileSet displayProfileSet,
            bool drawUnitLabel, bool drawUnitOutsideLabel, bool drawUnitDecoration, bool drawUnitMoveArrow,
            bool drawModelLabel, bool drawModelOutsideLabel, bool drawSpecialModelLabel, bool drawSpecialModelOutsideLabel,
            bool drawModelDecorationTight, bool drawModelDecorationLoose,
            double unitBorderWidth, double modelBorderWidth, double labelFontHeight, double externalLabelScale,
            eUnitModelCombo tightUnitModelCombo, eUnitModelCombo looseUnitModelCombo)
        {
            this.displayProfileSet = displayProfileSet;
            this.drawUnitLabel = drawUnitLabel;
            this.drawUnitOutsideLabel = drawUnitOutsideLabel;
            this.drawUnitDecoration = drawUnitDecoration;
            this.drawUnitMoveArrow = drawUnitMoveArrow;
            this.drawModelLabel = drawModelLabel;
            this.drawModelOutsideLabel = drawModelOutsideLabel;
            this.drawSpecialModelLabel = drawSpecialModelLabel;
            this.drawSpecialModelOutsideLabel = drawSpecialModelOutsideLabel;
            this.drawModelDecorationTight = drawModelDecorationTight;
            this.drawModelDecorationLoose = drawModelDecorationLoose;
            this.unitBorderWidth = unitBorderWidth;
            this.modelBorderWidth = modelBorderWidth;
            this.labelFontHeight = labelFontHeight;
            this.externalLabelScale = externalLabelScale;
            this.tightUnitModelCombo = tightUnitModelCombo;
            this.looseUnitModelCombo = looseUnitModelCombo;
        }

        public bool DrawUnitLabel { get { return drawUnitLabel; } }
        public bool DrawUnitOutsideLabel { get { return drawUnitOutsideLabel; } }
        public bool DrawUnitDecoration { get { return drawUnitDecoration; } }
        public bool DrawUnitMoveArrow { get { return drawUnitMoveArrow && !displayProfileSet.HideAllMovementArrows; } }
        public bool DrawModelLabel { get { return drawModelLabel; } }
        public bool DrawModelOutsideLabel { get { return drawModelOutsideLabel; } }
        public bool DrawSpecialModelLabel { get { return drawSpecialModelLabel; } }
        public bool DrawSpecialModelOutsideLabel { get { return drawSpecialModelOutsideLabel; } }
        public bool DrawModelDecorationTight { get { return drawModelDecorationTight; } }
        public bool DrawModelDecorationLoose { get { return drawModelDecorationLoose; } }

        /// <summary>
        /// border widths and font heights are in table points (96 to the inch)
        /// </summary>
        public double UnitBorderWidth { get { return unitBorderWidth; } }
        public double ModelBorderWidth { get { return modelBorderWidth; } }
        public double LabelFontHeight { get { return labelFontHeight; } }
        /// <summary>
        /// The set's size, enlarged at the far levels so the labels stay readable.
        /// </summary>
        public double ExternalLabelFontHeight { get { return displayProfileSet.ExternalLabelFontHeight * externalLabelScale; } }

        public eUnitModelCombo LooseUnitModelCombo { get { return looseUnitModelCombo; } }

        public bool OutsideLabelOnTurn(int activeRound)
        {
            switch (displayProfileSet.ShowExternalLabel)
            {
                case eShowExternalLabel.Show:
                    return true;
                case eShowExternalLabel.DeploymentTurnOnly:
                    return activeRound == BcGame.DEPLOYMENT_ROUND;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A unit of one model is drawn as the unit alone, its block being the model. Otherwise the
        /// set's override wins over this level's choice for the formation.
        /// </summary>
        public eUnitModelCombo UnitModelCombo(BcUnit.eFormation formation, bool actsAsModel)
        {
            if (actsAsModel)
                return eUnitModelCombo.UnitOnly;
            if (displayProfileSet.OverRideUnitModelCombo != eUnitModelCombo.Whatever)
                return displayProfileSet.OverRideUnitModelCombo;
            return formation == BcUnit.eFormation.Tight ? tightUnitModelCombo : looseUnitModelCombo;
        }
    }
}
