    using System;
using System.ComponentModel;
namespace lanbevo
{
    /// <summary>
    /// One miniature's state within a unit. Its table position is derived from the owning unit's
    /// position plus its own relative offset.
    /// </summary>
    public class BcModelState : BcMoveTrackerState, ICloneable
    {
        /// <summary>
        /// Most display and formation members read through this without a null check, so it must be
        /// set before they are used.
        /// </summary>
        private BcUnitState unitState;  // the unit this model belongs to.  null if now - badly designed!
        private int specialUniqueID;    // if > 0, the unique id of the special this is an instance of.
        private int idWithinUnit;       // Model ID within unit.
        private bool isDestroyed;       // is model destroyed or just not on the battlefield?
        private bool isLOS;
        protected BcPosition relativePosition; // position information relative to it's parent unit.
        private string label;
        private string name;
        private string description;
        private BcColors unitColors;
        private bool isPositioned;
        /// ***************************************************
        /// *            PROPERTIES
        /// ***************************************************
        public override bool IsModel()
        {
            return true;
        }
        public BcPosition RelativePosition
        {
            get { return relativePosition; }
            set
            {
                relativePosition = value;
                NotifyPropertyChanged("RelativePosition");
            }
        }
        public int SpecialUniqueID { get { return specialUniqueID; } }
        public int IdWithinUnit
        {
            get { return idWithinUnit; }
            set { idWithinUnit = value; }
        }
        public BcColors UnitColors
        {
            get 
            {
                // A colour set via MakeSpecial takes priority; otherwise the unit's colours are
                // used.
                return unitColors != null ? unitColors : unitState.UnitColors; 
            }
        }
        public System.Windows.Media.Color GetLabelColor()
        {
            return UnitColors.HasLabelColor ? UnitColors.LabelColor : unitState.GetLabelColor();
        }
         public int ZLevel
        {
            get
            {
                // Drawing one level above the unit keeps models on top of the unit's own outline.
                return unitState.ZLevel + 1;   // model zlevel = 1 + unit zlevel
            }
        }
        public BcUnitState UnitState
        {
            get { return unitState; }
            set { unitState = value; }
        }
        public bool IsLOS
        {
            get { return isLOS; }
            set 
            { 
                isLOS = value;
                NotifyPropertyChanged("IsLOS");
            }
        }
        public bool IsDestroyed 
        { 
            get { return isDestroyed; }
            set
            {
                isDestroyed = value;
                NotifyPropertyChanged();
            }
        }
        public bool IsAlive
        {
            set
            {
                // The incoming value is the inverse of isDestroyed, so equality here means the
                // status really changes.
                if (isDestroyed == value)   // available property - inverse logic.
                {   // changed status - need to action
                    isDestroyed = !value;
                    // Destroyed models go to the box, and revived ones come out of it.
                    IsInBox = isDestroyed;
                    if(!isDestroyed)
                    {
                        IsPositioned = false;   // for new models resurrected...
                    }
                    NotifyPropertyChanged();
                    // The unit's model count is refreshed before the status event, so listeners
                    // see the updated count.
                    unitState.updateNumModelsFromModelStates();
                    game.RaiseGameStatusEvent(isDestroyed ? GameStatusEventArgs.eGameEvent.ModelRemovedFromTable : GameStatusEventArgs.eGameEvent.ModelPlacedOnTheTable);
                    if(IsSelected)
                    {   // re-select to make sure all model displayers are aware of the currently selected item.
                        game.SelectGameItem(unitState);
                    }
                }
            }
            get{   // available property - inverse logic of isDestroyed
                return !isDestroyed;
            }
        }
        public string IndexedLabel   // for editing identity - without prefix
        {
            get
            {
                return label != null ? label : string.Format("{0}", IdWithinUnit);
            }
        }
        public string DisplayLabel  // WhTreeview uses this.
        {
            get
            {
                return label != null ? label : unitState.IndexedLabel;
            }
        }
        public string DisplayName 
        {
            get
            {
                return name != null ? name : unitState.DisplayName;
            }
        }
        public string ShortDisplayName
        {
            get
            {
                return name != null ? name : unitState.ShortDisplayName;
            }
        }
        public string Description
        {
            get
            {
                // Both branches return description, so a null description stays null.
                return description != null ? description : null;
            }
        }
        public bool IsPositioned
        {
            get { return isPositioned; }
            set
            {
                isPositioned = value;
            }
        }
        public bool IsTightFormationModel
        {
            get { return unitState.IsTightFormation; }
        }
        public bool IsSpecial { get { return specialUniqueID > 0; } }
        /// ***************************************************
        /// *            Constructor
        /// ***************************************************
        public BcModelState()
        {
            unitState = null;
            specialUniqueID = 0;
            idWithinUnit = 0;
            relativePosition.Zero();    // centered in unit
            isDestroyed = false;
            isPositioned = false;
            isLOS = false;
            label = null;
            name = null;
            description = null;
        }
        /// ***************************************************
        /// *            Copy contructor
        /// ***************************************************
        public object Clone()
        {
            BcModelState s = new BcModelState();

            CloneTrackerBase(s);       // base class entries
            // below are specific to this class
            s.unitState = unitState;    // not cloned - simply copies handle to previous unit.
            s.specialUniqueID = specialUniqueID;
            s.idWithinUnit = idWithinUnit;
            s.relativePosition = relativePosition;
            s.isDestroyed = isDestroyed;
            s.isPositioned = isPositioned;
            s.isLOS = isLOS;
            s.label = label;
            s.name = name;
            s.description = description;
            s.unitColors = unitColors;
            return s;
        }

        /// **********************************************************
        /// Copy contructor when we have a previous battlePlan
        /// **********************************************************
        public override bool ResetFromPrevious(BcState prev)
        {
            BcModelState s = prev as BcModelState;
            if (s == null)
            {
                return false;
            }
            // Only placement and status carry over from the previous turn; identity, label and
            // colours stay as they are on this instance.
            relativePosition = s.relativePosition;
            isDestroyed = s.isDestroyed;
            isPositioned = s.isPositioned;
            isLOS = s.isLOS;
            base.ResetFromPrevious(prev);            // base class entries    
          
            return true;
        }

        /// **************************************************
        /// *              DESTRUCTOR
        /// **************************************************
        public override void Unlink()
        {
            unitState = null;
            base.Unlink();
        }

        public bool Match(BcModelState rhs)
        {
            if (this == rhs)
            {
                return true;  // identical pointers
            }
            // Identity is the pair of parent unit and id within that unit. Like-numbered models in
            // different units never match.
            if (unitState.Match(rhs.UnitState) && 
                IdWithinUnit == rhs.IdWithinUnit
                )
            {
                return true;  // identical ids in identical parents.
            }
            return false;     // different on id or parentship.
        }
        /// <summary>
        /// keep the prev state updated.  
        /// </summary>
        public void TrackFromPrev(BcModelState prev)
        {
            if (prev == null)
            {
                return;
            }
            TrackerFromPrev(prev);
        }
        public void MakeSpecial(BcSpecialModel spec)
        {
            specialUniqueID = spec.UniqueID;
            // A special's label, name and description replace the ones inherited from the unit,
            // because the getters use them when non-null.
            label = spec.Label;       // can override
            name = spec.Name;
            description = spec.Description;
            if (spec.HasOwnColor)
            {
                unitColors = spec.UnitColors;
            }
            else
            {
                // Colours are cleared so the model falls back to the unit's colours, not to a
                // previous special's.
                unitColors = null;
            }
        }
        public void TransformUnitOrigin(BcPosition relPos)
        {
            // Re-expresses the offset after the unit's origin moves, so the model's table position
            // stays the same.
            relativePosition = relPos.InvTransFormRelative(relativePosition);
        }
        protected BcPosition calcPositionRelativeToEmbeddedIn()
        {
            // Without a unit, the model keeps its own stored position.
            return unitState != null ? (relativePosition.RotateAndTransFormRelative(unitState.Position)) : position;
        }
        public void UpdatePositionFromUnitsPosition(int numModels)
        {
            if (unitState != null)
            {
                if (numModels == 1)
                {
                    // With one model, unit and model positions coincide, so the unit's rotation is
                    // not applied to the model.
                    relativePosition.A = 0.0d; // so a 1-model units position equals its model's position ie don't apply parents angle
                }
                BcPosition p = calcPositionRelativeToEmbeddedIn();
                // A destroyed model is never placed on the table, even if its unit is.
                p.onTable = p.onTable && IsAlive;   // model only position calc is irrelevant for this flag.
                // Suppression stops modifyChangedPosition from recomputing the relative offset
                // from this derived position, which would feed it back into itself.
                surpressModifyChangedPosition = true;
                Position = p; // raises PropertyChanged   - not relevant
                surpressModifyChangedPosition = false;
            }
        }
        protected override void modifyChangedPosition(ref BcPosition value)
        {   // more interested in relative position when changing than normal position
            // The offset can only be derived when both model and unit are on the table; otherwise
            // the old offset is kept.
            if (unitState != null && value.onTable && unitState.Position.onTable)
            {   // probably called from player - recalc relative position.
                relativePosition = value.CalcRelativePosition(unitState.Position);
            }
        }
        public override void EndOfMove()
        {   // models are finished moving - so we can now adjust the parent unit
            //   if parent is not in loose formation then the models
            //     cause the unit to recalculate location.
            if (unitState.IsTightFormation)
            {
                // In any formation but loose, the unit's footprint follows its models, so it is
                // rebuilt after they move.
                unitState.ResizeAndRepositionUnitFromModels();
            }
            SignalMoveCompleted();
        }
        public void SelectGameItem(BcState item)
        {
            IsSelected = (item == this);
        }

        public BcState GetSelectedGameItem()
        {
            BcState ret = null;
            if(IsSelected)
            {
                ret = this;
            }
            return ret;
        }
        /// ********************************************************************
        /// ********************* LEAF SAVE / LOAD XML ROUTINES ****************
        /// ********************************************************************
        public void SaveXML(System.Xml.Linq.XElement elparent)
        {
            System.Xml.Linq.XElement el = new System.Xml.Linq.XElement("model", new System.Xml.Linq.XAttribute("id", idWithinUnit.ToString()));
            if(specialUniqueID > 0)
            {
                el.SetAttributeValue("sid", XMLUtil.XMLString(specialUniqueID));
            }
            if (isDestroyed)
            {
                el.SetAttributeValue("des", XMLUtil.convertBool(isDestroyed));
            }
            else if (!isPositioned)
            {
                el.SetAttributeValue("ip", XMLUtil.convertBool(isPositioned));
            }
            relativePosition.SaveXMLInline(el);
            elparent.Add(el);
        }
        public void LoadXML(System.Xml.Linq.XElement el)
        {
            // "id" is mandatory, while "sid" defaults to 0, meaning not a special.
            idWithinUnit = XMLUtil.getMandatoryIntegerAttribute(el, "id");
            specialUniqueID = XMLUtil.getIntegerAttribute(el, "sid", 0);
            // A missing "des" keeps the current value, which is false for a newly constructed
            // model.
            isDestroyed = XMLUtil.getBoolAttribute(el, "des", isDestroyed);
            if(isDestroyed)
            {
                isPositioned = false;   // forget it all happened
            }
            else
            {
                // A missing "ip" means positioned, because the saver writes "ip" only when it is
                // false.
                isPositioned = XMLUtil.getBoolAttribute(el, "ip", true);    // true is backwards compatable behavioiur
            }
            relativePosition.LoadXMLInline(el);
            // After loading, the previous position equals the current one, so no arrow shows and
            // HasMoved is false.
            ResetTracker();
        }
    }
}
