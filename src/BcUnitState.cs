/*
 * Holds the per-turn state of one game unit: its status flags, its count of living models, its
 * rank-and-file layout, its position, and an optional carrier unit it rides in. Changing the unit,
 * the model count or the desired files runs GenerateModels to match the model list to the unit
 * definition. It then runs CheckModelsMatchesNumModelsField to destroy or revive models, and
 * LayoutModels to place unpositioned models and fit the unit's dimension and origin around them.
 * Position changes flow down to the models, and through the army state to embedded units. Clone
 * and ResetFromPrevious copy state between turns, RefreshLog and LogMoveDistance turn the
 * difference into text, and SaveXML/LoadXML persist it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Media;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// Extends the move tracker base, which provides Position, position, Dimension, dimension, game
    /// and IsSelected; the class is not partial, so those members are inherited.
    /// </summary>
    public class BcUnitState : BcMoveTrackerState, ICloneable
    {
        //
        // model property
        //
        private BcUnit unit;
        private bool hideLabel;
        private bool isDestroyed;
        private bool isRouted;
        private bool isInCombat;
        private bool isShooting;
        private bool isCharging;
        private bool isEmbedded;
        private bool isLOS;
        /// <summary>
        /// Frontage the user asked for; numFiles is the frontage actually used, which
        /// calcRanksAndFiles caps at the number of living models.
        /// </summary>
        private int numDesiredFiles;
        /// <summary>
        /// Target count of living models; models.Count can be larger because destroyed models stay
        /// in the list.
        /// </summary>
        private int numModels;
        private int numFiles;
        /// <summary>
        /// Starts at 1 and is recomputed by calcRanksAndFiles on every LayoutModels call.
        /// </summary>
        private int numRanks;
        /// <summary>
        /// Mirrors unit.UniqueID, or 0 with no unit, and is what SaveXML writes, so it survives
        /// even when the unit reference is not set.
        /// </summary>
        private int unitUniqueID;
        private BcArmyState armyState;
        private BcPosition outsideLabelOffset;
        /// <summary>
        /// -1 means not embedded; Clone and LoadXML keep this id while leaving embeddedInUnitState
        /// null, so the carrier reference has to be linked again separately.
        /// </summary>
        private int embeddedInUnitUniqueID;
        private BcUnitState embeddedInUnitState;
        private ObservableCollection<BcModelState> models;
        /// <summary>
        /// Set by LogMoveDistance only when a wheel move is logged; it is reset to null at the
        /// start of every LogMoveDistance call and whenever RefreshLog sees the unit enter or leave
        /// the table.
        /// </summary>
        public WheeledMovement WheeledMove;

        /// <summary>
        /// Exactly one model counts as a model; zero models does not.
        /// </summary>
        public override bool IsActsAsModel() { return numModels == 1; }

        public BcPosition RelativePosition
        {
            get { return relativePosition; }
            // Offset of this unit from its carrier, read by calcPositionRelativeToEmbeddedIn and
            // rewritten by modifyChangedPosition while the unit is on the table.
            set { 
                relativePosition = value;
                NotifyPropertyChanged("RelativePosition");
            }
        }
        protected BcPosition relativePosition;
        
        public BcPosition OutsideLabelOffset 
        { 
            // Copies X and Y into the existing offset instead of replacing it, so any other
            // members of outsideLabelOffset keep their values.
            set { 
                outsideLabelOffset.X = value.X;
                outsideLabelOffset.Y = value.Y;
                NotifyPropertyChanged("OutsideLabelOffset");
            } 
            get {return outsideLabelOffset; } 
        }

        /// <summary>
        /// Write-only; GetLabelColor and handlePositionChangedEffectTracked read the field and
        /// tolerate null.
        /// </summary>
        public BcArmyState ArmyState { set { armyState = value; } }
        public override BcGame Game 
        { 
            // The second constructor assigns Game before defaultState has created the list, so
            // models can be null here; otherwise every current model gets the same game.
            set 
            { 
                game = value;
                if (models != null)
                {
                    foreach (BcModelState m in models)
                    {
                        m.Game = game;
                    }
                }
            } 
            get { return game; }
        }

        public int UnitUniqueID
        {
            get { return unitUniqueID; }
        }

        public BcDimension VisualDimension
        {
            get { return dimension; }
        }

        public ObservableCollection<BcModelState> Models
        {
            get { return models; }
        }

        public BcColors UnitColors { get { return unit.UnitColors; } }
        
        public Color UnitColor { get { return unit.UnitColor; } }
        public Color UnitBorderColor { get { return unit.UnitBorderColor; } }
        public Color UnitGlyphColor { get { return unit.UnitGlyphColor; } }

        /// <summary>
        /// Chooses the unit's own label color if one is set, then the army's, and falls back to the
        /// unit's LabelColor when there is no army state.
        /// </summary>
        public Color GetLabelColor()
        {
            if (UnitColors.HasLabelColor)
                return UnitColors.LabelColor;
            if (null != armyState)
                return armyState.GetLabelColor();
            return UnitColors.LabelColor;
        }

        public int ZLevel
        {
            get
            {
                // Destroyed units drop to the ground level. An embedded unit draws one level
                // above a carrier that is on the table and alive. Single-model units go one level
                // higher again. Example: a carrier at Z gives a single-model passenger Z + 2.
                int zlevel = BcPosition.LevelToZIndex((IsDestroyed) ? BcPosition.eLevel.Ground : BcPosition.eLevel.Man);
                // A passenger whose carrier is off the table or destroyed keeps its own level, so
                // it is not hidden under or over a carrier that is not drawn.
                if ((null != embeddedInUnitState)
                    && embeddedInUnitState.Position.onTable
                    && !embeddedInUnitState.IsDestroyed
                )
                {
                    zlevel = embeddedInUnitState.ZLevel + 1;
                }
                if (1 == unit.NumModels)
                {
                    zlevel = zlevel + 1;
                }
                return zlevel;
            }
        }

        public BcUnit Unit
        {
            get { return unit; }
            // Records the id (0 for null), then regenerates and lays out the models; with a null
            // unit GenerateModels and LayoutModels return at once, but the count check still runs.
            set { 
                unit = value;
                if (null != unit)
                {
                    unitUniqueID = unit.UniqueID;
                }
                else
                {
                    unitUniqueID = 0;
                }
                OnUnitChangedEvent();
            }
        }

        public bool IsWheelMover
        {
            get { return unit.IsWheelMover; }
        }

        public bool IsDestroyed { get { return isDestroyed; } 
            // Destruction clears LOS and every action flag in the backing fields directly, so only
            // the IsDestroyed change is announced; setting false restores none of them.
            set { 
                isDestroyed = value;
                if (isDestroyed)
                {
                    isLOS = false;
                    isInCombat = false;
                    isShooting = false;
                    isRouted = false;
                    isCharging = false;
                }
                NotifyPropertyChanged();
            } 
        }
        public bool IsLOS { 
            get { return isLOS; } 
            // Each model sees the unit's LOS only while it is alive, so destroyed model icons stay
            // without LOS even when the unit has it.
            set {
                isLOS = value;
                NotifyPropertyChanged("IsLOS");
                // give a chance to the icons to refresh themselves
                if (null != models)
                {
                    foreach (BcModelState m in models)
                    {
                        m.IsLOS = isLOS && m.IsAlive;
                    }
                }
            }
        }

        public bool HideLabel
        {
            get { return hideLabel; }
            set { hideLabel = value; NotifyPropertyChanged("HideLabel"); }
        }

        /// <summary>
        /// Plain status flags; each setter announces its change, and RefreshLog compares them with
        /// the previous turn.
        /// </summary>
        public bool IsInCombat { set { isInCombat = value; NotifyPropertyChanged("IsInCombat");} get { return isInCombat; } }
        public bool IsShooting { set { isShooting = value; NotifyPropertyChanged("IsShooting"); } get { return isShooting; } }
        public bool IsRouted { set { isRouted = value; NotifyPropertyChanged("IsRouted"); } get { return isRouted; } }
        public bool IsCharging { set { isCharging = value; NotifyPropertyChanged("IsCharging"); } get { return isCharging; } }

        public int EmbeddedInUnitUniqueID
        { get { return embeddedInUnitUniqueID; } }

        public bool IsEmbedded
        {
            get { return isEmbedded; }
            // Acts only on a real change. Clearing drops the carrier link, sets the id to -1 and
            // shows the label; setting only hides the label and does not choose a carrier.
            set 
            {
                if (isEmbedded != value)
                {
                    isEmbedded = value;
                    if (!isEmbedded)
                    {
                        embeddedInUnitState = null;
                        embeddedInUnitUniqueID = -1;
                        NotifyPropertyChanged("EmbeddedInUnitState");
                        HideLabel = false;
                    }
                    else
                    {
                        HideLabel = true;
                    }
                    NotifyPropertyChanged("IsEmbedded");
                }
            }
        }
        public BcUnitState EmbeddedInUnitState
        {
            get { return embeddedInUnitState; }
            // After linking, a passenger already on the table is moved onto its carrier if the
            // carrier is on the table too.
            set { SetEmbeddedInUnitState(value); 
            ChangePositionOnEmbedding();}
        }
        /// <summary>
        /// Rejects a carrier that would form a loop and syncs the id and isEmbedded fields
        /// directly, so IsEmbedded and HideLabel are not announced. Example: with A embedded in B,
        /// setting B's carrier to A calls A.CanEmbed(B), which walks from A up to B, finds B,
        /// returns false, and B's carrier becomes null.
        /// </summary>
        public void SetEmbeddedInUnitState(BcUnitState value)
        {
            bool notifypropchange = false;
            if (embeddedInUnitState != value)
            {
                notifypropchange = true;
                if ((null != value) && (!value.CanEmbed(this, 0)))
                    value = null;
                embeddedInUnitState = value;
            }
            if (null == embeddedInUnitState)
            {
                embeddedInUnitUniqueID = -1;
                isEmbedded = false;
            }
            else
            {
                embeddedInUnitUniqueID = embeddedInUnitState.UnitUniqueID;
                isEmbedded = true;
            }
            if (notifypropchange)
                NotifyPropertyChanged("EmbeddedInUnitState");
        }

        public int NumDesiredFiles
        {
            get { return numDesiredFiles; }
            set
            {
                // Zero or negative values are ignored; a valid value unpositions every model so
                // the whole block is laid out again at the new width.
                if (value > 0)
                {
                    numDesiredFiles = value;
                    UnPositionAllModels();
                    OnUnitStateChangedEvent();
                    NotifyPropertyChanged("NumDesiredFiles");
                }
            }
        }

        public int NumModels
        {
            get { return numModels; }
            set { 
                // Negative values are ignored. Example: with 10 models in the list, setting 12
                // regenerates the list, which grows to 12 because GenerateModels takes the larger
                // of unit.NumModels and numModels; setting 7 only destroys the last 3 living
                // models.
                if (value >= 0)
                {
                    numModels = value;
                    if (numModels > models.Count)
                    {
                        // add/remove models on new unit
                        OnUnitChangedEvent();
                    }
                    else
                    {
                        // remove models from existing unit
                        OnUnitStateChangedEvent();
                    }
                    NotifyPropertyChanged("NumModels");
                }
            }
        }
        public int NumFiles
        {
            get { return numFiles; }
        }
        public int NumEmbeddedModels
        {
            // Returns 0, so LayoutModels sizes ranks and files from numModels alone.
            get { return 0; }
        }

        public string NumberOfDisplayName
        {
            get 
            {
                // Example: numModels 12 gives "12 " followed by the display name; 0 or 1 gives the
                // name alone.
                return (numModels <= 1) ? unit.DisplayName : String.Format("{0} {1}", numModels, unit.DisplayName);
            }
        }

        public string DisplayName
        {
            get { return unit.DisplayName; }
        }
        public string ShortDisplayName
        {
            get { return unit.ShortDisplayName; }
        }
        public string Description
        {
            get { return unit.Description; }
        }

        public string PointsLabel
        {
            get { return unit.PointsLabel; }
        }

        public string IndexedLabel
        {
            get { return unit.IndexedLabel; }
        }

        public BcUnit.eFormation Formation
        {
            get { return unit.Formation; }
        }

        public bool IsTightFormation { get { return unit.IsTightFormation; } }

        /// <summary>
        /// With no unit, defaultState builds no models and sets five desired files.
        /// </summary>
        public BcUnitState() : base() 
        {
            unit = null;
            armyState = null;
            defaultState();
        }

        /// <summary>
        /// Game is set while models is still null; defaultState then creates the list and, with a
        /// unit, generates models that pick up this game through Add.
        /// </summary>
        public BcUnitState(BcUnit u, BcArmyState ars, BcGame g):base()
        {
            Game = g;
            unit = u;
            armyState = ars;
            defaultState();
        }

        /// <summary>
        /// Resets every flag and clears the carrier link. With a unit it copies the counts and
        /// immediately generates and lays out the models; numFiles starts equal to the desired
        /// files and is then recomputed by layout.
        /// </summary>
        private void defaultState()
        {
            models = new ObservableCollection<BcModelState>();
            isLOS = false;
            hideLabel = false;
            isDestroyed = false;
            isRouted = false;
            isInCombat = false;
            isShooting = false;
            isCharging = false;
            isEmbedded = false;
            numModels = 0;
            numRanks = 1;
            embeddedInUnitUniqueID = -1;
            embeddedInUnitState = null;
            outsideLabelOffset = new BcPosition();
            if (null != unit)
            {
                unitUniqueID = unit.UniqueID;
                numModels = unit.NumModels;
                numFiles = unit.NumDesiredFiles;
                numDesiredFiles = unit.NumDesiredFiles;
                OnUnitChangedEvent();
            }
            else
            {
                unitUniqueID = 0;
                numModels = 0;
                numFiles = 5;
                numDesiredFiles = 5;
            }
        }

        /// <summary>
        /// The new instance has no unit when its constructor runs, so it starts with an empty model
        /// list that CopymodelsFrom fills with clones. The carrier reference is not copied, only
        /// its id, so the caller must link it again. The final state event checks counts and lays
        /// out any unpositioned models on the copy.
        /// </summary>
        public object Clone()
        {
            BcUnitState p = new BcUnitState();

            // BcMoveTrackerState
            CloneTrackerBase(p);

            // member
            p.unit = unit;
            p.unitUniqueID = unitUniqueID;
            p.isLOS = isLOS;
            p.hideLabel = hideLabel;
            p.isDestroyed = isDestroyed;
            p.isRouted = isRouted;
            p.isInCombat = isInCombat;
            p.isShooting = isShooting;
            p.isCharging = isCharging;
            p.numModels = numModels;
            p.numDesiredFiles = numDesiredFiles;
            p.numFiles = numFiles;
            p.isEmbedded = isEmbedded;
            p.embeddedInUnitUniqueID = embeddedInUnitUniqueID;
            p.embeddedInUnitState = null; // this isn't a smart clone; not clone yet dependencies yet
            p.relativePosition = relativePosition;
            p.outsideLabelOffset = outsideLabelOffset;
            p.CopymodelsFrom(this);
            p.OnUnitStateChangedEvent();
            return p;
        }

        /// <summary>
        /// Returns false for states that are not units. Otherwise it copies the same fields as
        /// Clone except the unit and its id, rebuilds the models, and runs the base reset last.
        /// </summary>
        public override bool ResetFromPrevious(BcState prev)
        {
            BcUnitState rhs = prev as BcUnitState;
            if (null == rhs)
                return false;
            // member
            isLOS = rhs.isLOS;
            hideLabel = rhs.hideLabel;
            isDestroyed = rhs.isDestroyed;
            isRouted = rhs.isRouted;
            isInCombat = rhs.isInCombat;
            isShooting = rhs.isShooting;
            isCharging = rhs.isCharging;
            numModels = rhs.numModels;
            numDesiredFiles = rhs.numDesiredFiles;
            numFiles = rhs.numFiles;
            isEmbedded = rhs.isEmbedded;
            embeddedInUnitUniqueID = rhs.embeddedInUnitUniqueID;
            embeddedInUnitState = null; // this isn't a smart clone; not clone yet dependencies yet
            relativePosition = rhs.relativePosition;
            outsideLabelOffset = rhs.outsideLabelOffset;
            CopymodelsFrom(rhs);
            OnUnitStateChangedEvent();
            base.ResetFromPrevious(prev);
            return true;
        }

        /// <summary>
        /// Clears this list and adds a clone of each source model, re-parenting each one to this
        /// unit through Add.
        /// </summary>
        public void CopymodelsFrom(BcUnitState rhs)
        {
            models.Clear();
            foreach (BcModelState m in rhs.models)
            {
                Add((BcModelState)m.Clone());
            }
        }

        /// <summary>
        /// Game and owner are set before the insert, so anything watching the collection sees a
        /// model that is already linked.
        /// </summary>
        private void Add(BcModelState value)
        {
            value.Game = game;
            value.UnitState = this;
            models.Add(value);
        }

        /// <summary>
        /// True for the same instance or for two states of the same unit definition, which pairs a
        /// unit's states across turns.
        /// </summary>
        public bool Match(BcUnitState rhs)
        {
            if (this == rhs)
                return true;
            if (Unit == rhs.Unit)
                return true;
            return false;
        }

        /// <summary>
        /// Tracks the base position, then pairs each model with its counterpart in prev; a model
        /// with no match is tracked against null.
        /// </summary>
        public void TrackFromPrev(BcUnitState prev)
        {
            if (null == prev)
                return;
            TrackerFromPrev(prev);
            foreach (BcModelState m in models)
            {
                m.TrackFromPrev(prev.FindModelThatMatches(m));
            }
        }

        /// <summary>
        /// Returns null without a previous state, an empty string when nothing changed, and
        /// otherwise one line starting with two spaces and the indexed label. Phrases are added in
        /// a fixed order: combat, shooting, table or move, rout, destruction or casualties,
        /// formation.
        /// </summary>
        public string RefreshLog(LogOptions options, BcUnitState prev)
        {
            if (null == prev)
                return null;
            bool dist_shown = false;
            StringBuilder sb = new StringBuilder();
            string movePrefix = "Moved ";
            if (IsInCombat)
            {
                if (prev.IsInCombat == false)
                {
                    sb.Append("Entered combat. ");
                }
                else
                {
                    sb.Append("In combat. ");
                }
            }
            if (IsShooting)
            {
                if (prev.IsShooting == false)
                {
                    sb.Append("Shooting. ");
                }
                else
                {
                    sb.Append("Continued shooting. ");
                }
            }
            if (IsCharging)
            {
                // The verb is chosen by priority: routed beats charging, which beats a plain move,
                // so a routed unit that moved is logged as "Fled".
                movePrefix = "Charged ";

            }
            if (IsRouted)
            {
                movePrefix = "Fled ";
            }

            // Entering or leaving the table is logged instead of a distance; a distance is
            // measured only when the unit is on the table in both turns.
            if (Position.onTable != prev.Position.onTable)
            {
                WheeledMove = null;
                if (false == Position.onTable)
                {
                    sb.Append("Removed from table. ");
                }
                else
                {
                    sb.Append("Placed on table. ");
                }
            }
            else if (Position.onTable)
            {
                sb.Append(LogMoveDistance(options, prev, movePrefix, out dist_shown));
            }

            // "Routed." is written only when no distance was shown, because a routed unit that
            // moved has already been logged with "Fled".
            if (!dist_shown)
            {
                if (IsRouted)
                {
                    sb.Append("Routed. ");
                }
            }

            if (IsDestroyed)
            {
                if (prev.IsDestroyed == false)
                {
                    sb.Append("Destroyed. ");
                }
            }
            else
            {
                // Example: 10 models before and 7 now gives "Received 3 casualties, 7 remaining.
                // ".
                int ndelta = this.NumModels - prev.NumModels;
                if (ndelta < 0)
                {
                    sb.AppendFormat("Received {0} casualties, {1} remaining. ", (ndelta * -1), this.NumModels);
                }
                else if (ndelta > 0)
                {
                    sb.AppendFormat("Gained {0} models. ", ndelta);
                }
                // Reported only when more models than files remain, meaning at least two ranks;
                // numRanks holds the value from the last layout.
                if ((this.NumFiles != prev.NumFiles) && (this.NumModels > this.NumFiles))
                {
                    sb.AppendFormat("Changed formation to {0} files and {1} ranks. ", NumFiles, numRanks);
                }
            }
            if (sb.Length > 0)
            {
                // The label prefix goes in only when there is something to say, so a unit with no
                // change yields an empty string.
                sb.Insert(0, ("  " + IndexedLabel + ": "));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Measures the move as the offset from prev's position; the out flag is true only when the
        /// coordinates changed, not for a turn alone.
        /// </summary>
        public string LogMoveDistance(LogOptions options, BcUnitState prev, string movePrefix, out bool movedistshown)
        {
            WheeledMove = null;
            movedistshown = false;
            if (null == prev)
                return null;
            StringBuilder sb = new StringBuilder();
               
            BcPosition distance = Position.CalcRelativePosition(prev.Position);
            
            if( !distance.IsZero )
            {
                bool logTurn = true;
                if(!distance.IsZeroCoords)
                {
                    movedistshown = true;
                    bool nonWheelMove = true;
                    // With wheel moves enabled for a wheel mover, the turn is left out only when
                    // the wheel succeeds, since the wheel text already describes it; a failed
                    // wheel falls back to straight distance plus turn.
                    if ((options.WheelMovesEnabled) && IsWheelMover)
                    {
                        logTurn = false;
                        WheeledMove = new WheeledMovement();
                        if (WheeledMove.LogWheeledMove(ref sb, distance, dimension, movePrefix))
                        {                       
                            nonWheelMove = false;
                        }
                        else
                        {
                            WheeledMove = null;
                            sb.Append("Wheel not possible. ");
                        }
                    }
                    if (nonWheelMove)
                    {
                        logTurn = true;
                        // Example: an offset of 3 by 4 inches is written as "Moved 5.0 inches. ".
                        sb.AppendFormat("{0}{1:0.0} inches. ", movePrefix, distance.Pythag());
                    }
                }
                 // Note: could be distance-wheel_dist since distance includes wheeling moves
                
                if( 0 != distance.A )
                {
                    if (logTurn)
                    {
                        // description IWSBoH 53
                        if (distance.A > 180)
                            distance.A = distance.A - 360.0;
                        string leftright = "right";
                        if (distance.A < 0.0)
                        {
                            distance.A = distance.A*-1;
                            leftright = "left";
                        }
                        else if ((distance.A <= 180.5) && (distance.A >=179.5))
                        {
                            leftright ="around";
                        }
                        sb.AppendFormat("Turned {0:0} degrees {1}. ", distance.A, leftright);
                    }
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// A special match with a positive id wins at once; otherwise the last model with the same
        /// IdWithinUnit is returned. A null argument gives null.
        /// </summary>
        private BcModelState FindModelThatMatches(BcModelState other_model)
        {
            BcModelState candidate = null;
            if (null != other_model)
            {
                foreach (BcModelState m in models)
                {
                    if ((other_model.SpecialUniqueID == m.SpecialUniqueID)
                      && (m.SpecialUniqueID > 0)
                      )
                    {
                        return m;
                    }
                    if (other_model.IdWithinUnit == m.IdWithinUnit)
                    {
                        candidate = m;
                    }
                }
            }
            return candidate;
        }

        /// <summary>
        /// Returns the first model whose SpecialUniqueID equals id, or null when none does.
        /// </summary>
        private BcModelState FindSpecial(int id)
        {
            foreach (BcModelState m in models)
            {
                if (id == m.SpecialUniqueID)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for an empty list, so the first generated model gets id 1.
        /// </summary>
        private int MaxModelIdWithinUnit()
        {
            int max_id = 0;
            foreach (BcModelState m in models)
            {
                if (max_id < m.IdWithinUnit)
                    max_id = m.IdWithinUnit;
            }
            return max_id;
        }

        /// <summary>
        /// Destroyed models are marked positioned elsewhere, so they are counted here too.
        /// </summary>
        private int NumModelsPositioned()
        {
            int count = 0;
            foreach (BcModelState m in models)
            {
                if (m.IsPositioned)
                    count++;
            }
            return count;
        }

        private void UnPositionAllModels()
        {
            foreach (BcModelState m in models)
            {
                m.IsPositioned = false;
            }
        }

        /// <summary>
        /// Builds the model list to match the unit definition. The target is the larger of
        /// unit.NumModels and numModels, so a unit that gained models keeps them. Specials the unit
        /// no longer has are dropped and the others refreshed; absent specials are inserted at
        /// their index in unit.Specials. The list is then trimmed from the end, with specials
        /// counting toward the total, and topped up with plain models with fresh ids.
        /// </summary>
        private void GenerateModels()
        {
            if (null == unit)
                return;

            int max_id = MaxModelIdWithinUnit() ;
            int desired_model_count = unit.NumModels;
            if (numModels > desired_model_count)
            {
                desired_model_count = numModels;
            }

            // remove specials
            int count = models.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                if (models[i].SpecialUniqueID > 0)
                {
                    BcSpecialModel sm = unit.FindSpecial(models[i].SpecialUniqueID);
                    
                    if (null == sm)
                    {
                        {
                            models[i].Unlink();
                            models.RemoveAt(i);
                        }
                    }
                    else
                    {
                        models[i].MakeSpecial(sm);
                    }
                }
            }
            // add missing specials
            count = unit.Specials.Count;
            for (int i = 0; i < count; i++)
            {
                if (null == FindSpecial(unit.Specials[i].UniqueID))
                {
                    BcModelState m = new BcModelState();
                    max_id ++;
                    m.IdWithinUnit = max_id;
                    m.MakeSpecial(unit.Specials[i]);
                    m.UnitState = this;
                    m.Game = game;
                    if (i < models.Count)
                    {
                        models.Insert(i, m);
                    }
                    else
                    {
                        Add(m);
                    }
                }
            }
            // remove extra RankAndFile models
            count = models.Count;
            if (count > desired_model_count)
            {
                for (int i = count - 1; i >= desired_model_count; i--)
                {
                    models[i].Unlink();
                    models.RemoveAt(i);
                }
            }
            // add missing RankAndFile models
            count = models.Count;
            for (int i = count; i < desired_model_count; i++)
            {
                BcModelState m = new BcModelState();
                max_id++;
                m.IdWithinUnit = max_id;
                Add(m);
            }

            // set same initial dimension to all models for now (done here so only for the new ones created)
            BcDimension d = new BcDimension();
            // The base size is converted to inches; CX and CY are half the width and length, so
            // each model's origin is the center of its base.
            d.X = MeasurmentUnits.ConvertUnits(unit.BaseWidth, unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            d.Y = MeasurmentUnits.ConvertUnits(unit.BaseLength, unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            d.CX = d.X / 2;
            d.CY = d.Y / 2;
            foreach (BcModelState m in models)
            {
                m.Dimension = d;
            }
        }

        /// <summary>
        /// Recounts living models into numModels and re-runs the check and layout only while the
        /// unit is on the table; the count change is announced either way.
        /// </summary>
        public void updateNumModelsFromModelStates()
        {
            int new_model_count = 0;
            foreach (BcModelState m in models)
            {
                if (!m.IsDestroyed)
                    new_model_count++;
            }
            numModels = new_model_count;
            if (IsOnTable)
                OnUnitStateChangedEvent();
            NotifyPropertyChanged("NumModels");
        }

        /// <summary>
        /// alive_count holds the number of living models. Surplus living models are destroyed
        /// from the end of the list and marked positioned. Missing ones are revived from the front,
        /// and then every model is unpositioned so the whole block is laid out again. Example: 10
        /// living with numModels 7 destroys the last 3 living.
        /// </summary>
        private GameStatusEventArgs.eGameEvent
        CheckModelsMatchesNumModelsField()
        {
            GameStatusEventArgs.eGameEvent result = GameStatusEventArgs.eGameEvent.None;

            // If a destroyed model was selected, selection moves to the unit so nothing destroyed
            // stays selected.
            bool deleted_selected_model = false;
            int alive_count = 0;
            foreach (BcModelState m in models)
            {
                if (!m.IsDestroyed)
                    alive_count++;
            }
            if (numModels == alive_count)
                return result;

            if (alive_count > numModels)
            {
                int count = models.Count;
                for (int i = count - 1; (i >= 0) && (alive_count > numModels); i--)
                {
                    if (!models[i].IsDestroyed)
                    {
                        if (models[i].IsSelected)
                            deleted_selected_model = true;
                        models[i].IsDestroyed = true;
                        // Marking destroyed models as positioned keeps LayoutModels from counting
                        // them as waiting for placement.
                        models[i].IsPositioned = true;
                        alive_count--;
                    }
                }
                result = GameStatusEventArgs.eGameEvent.ModelRemovedFromTable;
            }
            else
            {
                // Reviving unpositions the whole list so the full rank-and-file layout runs. If
                // numModels exceeds the list size, revival stops at the end of the list and fewer
                // models are alive than numModels.
                UnPositionAllModels();
                int count = models.Count;
                for (int i = 0; (i < count) && (alive_count < numModels); i++)
                {
                    if (models[i].IsDestroyed)
                    {
                        models[i].IsDestroyed = false;
                        models[i].IsPositioned = false;
                        alive_count++;
                    }
                }
                result = GameStatusEventArgs.eGameEvent.ModelPlacedOnTheTable;
            }
            if (deleted_selected_model)
            {
                game.SelectGameItem(this);
            }
            return result;
        }

        /// <summary>
        /// Lays out every living model in list order, rank by rank, relative to the unit origin.
        /// Destroyed models are taken off the table, marked positioned and skipped without using a
        /// file. The first file sits at the center (odd frontage) or half a model left of it (even
        /// frontage), then files alternate east and west. Returns ModelPlacedOnTheTable if any
        /// model was placed.
        /// </summary>
        private GameStatusEventArgs.eGameEvent
        LayoutModelsRankAndFile()
        {
            GameStatusEventArgs.eGameEvent result = GameStatusEventArgs.eGameEvent.None;

            int r, f;
            int m = 0;
            double ytop = 0;

            double ly, wx, ex;
            double stagger_offset_per_row = 0;
            double port_starboard_offset_row = 0;
            bool even_files = (numFiles % 2 == 0);
            bool staggered_row = false;
            double between_model_gap;
            // Only loose formations use the deployment gap; tight ones pack bases edge to edge.
            if (Formation != BcUnit.eFormation.Tight)
            {
                between_model_gap = MeasurmentUnits.ConvertUnits(unit.DeploymentFormationGap, unit.FormationGapMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
                if (Formation == BcUnit.eFormation.Loose_Staggered)
                {
                    staggered_row = true;
                }
            }
            else
            {
                between_model_gap = 0.0;
            }

            if (staggered_row)
            {   // IWSBoH p. 47: staggered ranks, rows moved +/- half the per-model frontage + half of the spacing between models.
                // Example: 1-inch bases with a 1-inch gap give an adjust of 1.0. With at least two
                // full ranks, even rows shift +0.5 and odd rows -0.5; with fewer, even rows stay
                // put and odd rows shift -1.0.
                double unitOffsetAdjust = (between_model_gap / 2.0) + (MeasurmentUnits.ConvertUnits(unit.BaseWidth, unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches) / 2.0);
                // special handling if one rank; else force models apart by unitOffsetAdjust
                if (numModels < numFiles + numFiles)
                {
                    stagger_offset_per_row = 0; // no moves for staggered ranks if all models stand in one or two ranks		 			
                    port_starboard_offset_row = -unitOffsetAdjust;
                }
                else
                {
                    stagger_offset_per_row = unitOffsetAdjust / 2.0; // split the unit half left, half right		
                    port_starboard_offset_row = (unitOffsetAdjust) / -2.0;
                }
            }

            for (r = 0; r < numRanks; r++)
            {
                ly = 0.0;
                wx = 0.0;
                ex = 0.0;
                double delta_x_start_pos;

                // Even-numbered ranks (0, 2, ...) take the first offset and odd ranks the second;
                // without staggering both are 0.
                delta_x_start_pos = ((r % 2) == 1) ? port_starboard_offset_row : stagger_offset_per_row;  // movement within the ranks; port or starboard

                for (f = 0; f < numFiles; f++)
                {
                    bool skip_model = true;
                    while ((m < models.Count) && skip_model)
                    {
                        if (models[m].IsDestroyed)
                        {
                            if (models[m].IsOnTable)
                            {
                                models[m].IsOnTable = false;
                            }
                            models[m].IsPositioned = true;
                        }
                        else
                        {
                            skip_model = false;

                            BcPosition pm = new BcPosition();

                            pm.onTable = !models[m].IsDestroyed;

                            if (models[m].Dimension.Y > ly)
                                ly = models[m].Dimension.Y;
                            // Each rank's Y starts at ytop, which grows by the deepest base in the
                            // previous rank plus the gap.
                            pm.Y = ytop + models[m].Dimension.CY;                            
                            if (f == 0)
                            {
                                if (even_files)
                                {
                                    pm.X = (-1 * models[m].Dimension.CX) - (between_model_gap/2.0) + delta_x_start_pos;
                                }
                                else
                                {
                                    pm.X = delta_x_start_pos;
                                }
                                wx = pm.X - models[m].Dimension.CX - between_model_gap;
                                ex = pm.X + models[m].Dimension.CX + between_model_gap;
                            }
                            else
                            {
                                // Layout alternate filse east and west from center-model.
                                if ((f % 2) == 1)
                                {
                                    // Example with three 1-inch files and no gap: file 0 at X 0
                                    // leaves ex 0.5 and wx -0.5, file 1 goes to 1.0 and file 2 to
                                    // -1.0. With two files, file 0 sits at -0.5 and file 1 at 0.5.
                                    pm.X = ex + models[m].Dimension.CX;
                                    ex = pm.X + models[m].Dimension.CX + between_model_gap;
                                }
                                else
                                {
                                    pm.X = wx - models[m].Dimension.CX;
                                    wx = pm.X - models[m].Dimension.CX - between_model_gap;
                                }
                            }
                            // assign relative position to track any uni adjustments in relative position
                            models[m].RelativePosition = pm;
                            models[m].IsPositioned = true;
                            // if the unit is already on-table, update model absolute positions
                            if (position.onTable)
                            {
                                // Models on a unit already on the table get their absolute
                                // position at once; off-table units leave that to later position
                                // updates.
                                models[m].UpdatePositionFromUnitsPosition(numModels);
                            }
                            result = GameStatusEventArgs.eGameEvent.ModelPlacedOnTheTable;
                        }
                        m++;
                    }
                    // Once the list is used up the file loop stops; the rank loop still runs its
                    // remaining ranks but places nothing.
                    if (m >= models.Count)
                        break;
                }
                if (staggered_row)
                {   // size of row vertical = number of stagger rows * row height + model diameters
                    // 0.866025403 = sin(60 degree)
                    ytop += (ly + between_model_gap) * 0.866025403; // was:  .86
                }
                else
                {
                    ytop += ly + between_model_gap;
                }

            }
            return result;
        }

        private GameStatusEventArgs.eGameEvent
        LayoutExtraUnpositionedModels()
        {
            GameStatusEventArgs.eGameEvent result = GameStatusEventArgs.eGameEvent.None;

            int r, f;
            int m = 0;
            double ytop = 0;

            double ly, wx, ex;
            double stagger_offset_per_row = 0;
            double port_starboard_offset_row = 0;
            bool even_files = (numFiles % 2 == 0);
            bool staggered_row = false;
            double between_model_gap;
            between_model_gap = 0.0;

            ytop = Dimension.Y + 0.25;
            

            for (r = 0; r < numRanks; r++)
            {
                ly = 0.0;
                wx = 0.0;
                ex = 0.0;
                double delta_x_start_pos;

                delta_x_start_pos = ((r % 2) == 1) ? port_starboard_offset_row : stagger_offset_per_row;  // movement within the ranks; port or starboard

                for (f = 0; f < numFiles; f++)
                {
                    bool skip_model = true;
                    while ((m < models.Count) && skip_model)
                    {
                        if ((!models[m].IsDestroyed) && (!models[m].IsPositioned))
                        {
                            skip_model = false;
                            // models added at 0,0 in base coords; move to second rank behind unit
                            // otherwise we just stack extra models on models already positioned.
                            BcPosition pm = new BcPosition();

                            pm.onTable = !models[m].IsDestroyed;


                            if (models[m].Dimension.Y > ly)
                                ly = models[m].Dimension.Y;
                            pm.Y = ytop + models[m].Dimension.CY;
                            if (f == 0)
                            {
                                if (even_files)
                                {
                                    pm.X = (-1 * models[m].Dimension.CX) - (between_model_gap / 2.0) + delta_x_start_pos;
                                }
                                else
                                {
                                    pm.X = delta_x_start_pos;
                                }
                                wx = pm.X - models[m].Dimension.CX - between_model_gap;
                                ex = pm.X + models[m].Dimension.CX + between_model_gap;
                            }
                            else
                            {
                                // Layout alternate filse east and west from center-model.
                                if ((f % 2) == 1)
                                {
                                    pm.X = ex + models[m].Dimension.CX;
                                    ex = pm.X + models[m].Dimension.CX + between_model_gap;
                                }
                                else
                                {
                                    pm.X = wx - models[m].Dimension.CX;
                                    wx = pm.X - models[m].Dimension.CX - between_model_gap;
                                }
                            }
                            // assign relative position to track any uni adjustments in relative position
                            models[m].RelativePosition = pm;
                            models[m].IsPositioned = true;
                            // if the unit is already on-table, update model absolute positions
                            if (position.onTable)
                            {
                                models[m].UpdatePositionFromUnitsPosition(numModels);
                            }
                            result = GameStatusEventArgs.eGameEvent.ModelPlacedOnTheTable;
                        }
                        m++;
                    }
                    if (m >= models.Count)
                        break;
                }
                if (staggered_row)
                {   // size of row vertical = number of stagger rows * row height + model diameters
                    // 0.866025403 = sin(60 degree)
                    ytop += (ly + between_model_gap) * 0.866025403; // was:  .86
                }
                else
                {
                    ytop += ly + between_model_gap;
                }

            }
            return result;
        }

        void
            calcRanksAndFiles(
            ref int ranks
                    , ref int files
                    , int models
                    , int desiredFiles
            )
        {
            // One model or a non-positive frontage gives a single rank and file. Example: 10
            // models with 4 desired files gives 4 files and 10/4 = 2 remainder 2, so 3 ranks; 3
            // models with 5 desired gives 3 files and 1 rank.
            if ((models <= 1) || (desiredFiles <= 0))
            {
                ranks = 1;
                files = 1;
                return;
            }
            files = (desiredFiles < models) ? desiredFiles : models;
            int rem = 0;
            ranks = Math.DivRem(models, files, out rem);
            if (rem > 0)
                ranks += 1;
        }

        /// <summary>
        /// Sizes the unit to the union of its living models' footprints, or to one base when none
        /// is alive. CY is 0, so the unit origin lies on the center of its front edge.
        /// </summary>
        void calcLooseDimension(ref BcDimension d, out BcRegion unitRegion)
        {
            unitRegion = new BcRegion();
            foreach (BcModelState m in models)
            {
                if (!m.IsDestroyed)
                {
                    BcRegion mr = new BcRegion();
                    mr.Calc(m.RelativePosition, m.Dimension);
                    unitRegion.Union(mr);
                }
            }
            if (unitRegion.IsZero)
            {
                d.X = MeasurmentUnits.ConvertUnits(unit.BaseWidth, unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
                d.Y = MeasurmentUnits.ConvertUnits(unit.BaseLength, unit.BaseMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            }
            else
            {
                d.X = unitRegion.Width;
                d.Y = unitRegion.Height;
            }
            d.CX = d.X / 2;
            d.CY = 0;
        }

        private GameStatusEventArgs.eGameEvent
            LayoutModels()
        {
            GameStatusEventArgs.eGameEvent result = GameStatusEventArgs.eGameEvent.None;

            if (null == unit)
                return result;

            // Ranks and files come from the living count, so they shrink with casualties even when
            // no model is laid out again.
            calcRanksAndFiles(ref numRanks, ref numFiles, numModels+NumEmbeddedModels, numDesiredFiles);
            int positioned_count = NumModelsPositioned();
            int need_positioning_count = models.Count - positioned_count;
            if (need_positioning_count > 0)
            {
                // A full layout runs only when no model is positioned; otherwise only the
                // newcomers are added behind the block. The unit is resized in both cases and also
                // when nothing needed placing.
                if (0 == positioned_count)
                {
                    result = LayoutModelsRankAndFile();
                }
                else
                {
                    result = LayoutExtraUnpositionedModels();
                }
            }
            ResizeAndRepositionUnitFromModels();
            return result;
        }

        // called when contained units change to update models from unit positions/dimensions
        protected void updateModelPositionsFromUnitPosition()
        {
            foreach (BcModelState m in models)
            {
                m.UpdatePositionFromUnitsPosition(numModels);
            }
        }

        private void ChangePositionOnEmbedding()
        {
            // Zeroing the offset puts the passenger on its carrier's origin, but only when both
            // are already on the table.
            if ((null != embeddedInUnitState)
                    && position.onTable
                    && embeddedInUnitState.Position.onTable
                    )
            {
                relativePosition.Zero();
                Position = calcPositionRelativeToEmbeddedIn();
            }
        }

        /// <summary>
        /// Adjusts a requested position for an embedded unit. Going onto the table next to a
        /// carrier that is on the table, the stored offset replaces the request; if the carrier is
        /// off the table, the offset is cleared and the unit is no longer embedded. Moving while on
        /// the table keeps the request and records a new offset. Off-table requests are left as
        /// given.
        /// </summary>
        protected override void modifyChangedPosition(ref BcPosition value)
        {
            if ((null != embeddedInUnitState) && value.onTable)
            {
                if (!position.onTable)
                {
                    // we will be placed on table bypassing the base unit's relative position
                    if (embeddedInUnitState.Position.onTable)
                    {
                        // use the pre-exising relative position to calculate new position
                        value = calcPositionRelativeToEmbeddedIn();
                    }
                    else
                    {
                        relativePosition.Zero();
                        IsEmbedded = false;
                    }
                }
                else
                {
                    // calculate the new relative position
                    relativePosition =  value.CalcRelativePosition(embeddedInUnitState.Position);
                }
            }
        }

        protected override void handlePositionChangedEffectTracked()
        {
            // Models follow the unit first; then the army state is given this unit so units
            // embedded in it can be updated.
            updateModelPositionsFromUnitPosition();
            // I realize this minor backwards dependency isn't clean but efficency out weights it for now
            if (null != armyState)
            {
                armyState.UpdateEmbeddedUnits(this);
            }
        }

        protected BcPosition calcPositionRelativeToEmbeddedIn()
        {
            if (null != embeddedInUnitState)
            {
                // The offset is rotated and moved by the carrier's position; with no carrier the
                // current position is returned unchanged.
                return relativePosition.RotateAndTransFormRelative(embeddedInUnitState.Position);
            }
             return position;
        }

        public void UpdateFromEmbeddedIn()
        {
            if (null != embeddedInUnitState)
            {
                BcPosition newpos = calcPositionRelativeToEmbeddedIn();
                // The flag is raised around the assignment so modifyChangedPosition does not
                // recompute the offset from a position that was just derived from it.
                surpressModifyChangedPosition = true;
                Position = newpos;
                surpressModifyChangedPosition = false;
            }
        }


        private void OnUnitChangedEvent()
        {
            // Models must be generated before the state event, because the count check and layout
            // both work on the list as it stands.
            GenerateModels();
            OnUnitStateChangedEvent();
        }

        private void OnUnitStateChangedEvent()
        {
            // The count check runs before layout so destroyed models are already marked
            // positioned; the layout event replaces the check's event when layout placed anything,
            // and nothing is raised without a game.
            GameStatusEventArgs.eGameEvent gwevent = CheckModelsMatchesNumModelsField();
            GameStatusEventArgs.eGameEvent layout_gwevent = LayoutModels();
            if(layout_gwevent != GameStatusEventArgs.eGameEvent.None)
            {
                gwevent = layout_gwevent;
            }
            if ((gwevent != GameStatusEventArgs.eGameEvent.None)
                && (null != game))
            {
                // pass up the chain
                game.RaiseGameStatusEvent(gwevent);
            }
        }

        public void SelectGameItem(BcState item)
        {
            // The unit is selected only when item is itself, and each model runs the same test, so
            // at most the matching element is selected.
            IsSelected = (item == this);
            foreach (BcModelState m in models)
            {
                m.SelectGameItem(item);
            }
        }
        public BcState GetSelectedGameItem()
        {
            // The unit itself is reported first, then the first model that reports a selected
            // item, or null.
            BcState selected = null;
            if (IsSelected)
                return this;
            foreach (BcModelState m in models)
            {
                selected = m.GetSelectedGameItem();
                if (null != selected)
                    break;
            }
            return selected;
        }

        public void UpdateStates(BcUnit u, bool updateProperties)
        {
            // Passing the current unit does nothing, even with updateProperties. Otherwise the
            // desired files are stored before the Unit setter so regeneration and layout use the
            // new frontage.
            if (u != unit)
            {
                if (updateProperties)
                {
                    numDesiredFiles = u.NumDesiredFiles;
                }
                Unit = u;
            }
        }

        public bool getExtent(out double west, out double east)
        {
            west = 0;
            east = 0;
            if (position.onTable)
            {
                // With CX at half the width this gives X minus and plus half the width. Example: X
                // 10 and width 4 give 8 and 12. Off the table both stay 0 and the result is false.
                west = position.X - VisualDimension.X + VisualDimension.CX;
                east = position.X + VisualDimension.X - VisualDimension.CX;
                return true;
            }
            return false;
        }

        public bool CanEmbed(BcUnitState unitState, int recurseCount)
        {
            // False when the candidate is this unit or any carrier above it; the depth cap ends
            // the walk if the carrier chain already loops.
            if (this == unitState)
                return false;
            recurseCount++;
            if (recurseCount > 1000)
                return false;
            return ((null == embeddedInUnitState) || embeddedInUnitState.CanEmbed(unitState, recurseCount));
        }

        // call this method on an update basis; not coalesced
        public void ResizeAndRepositionUnitFromModels()
        {
            // Finds the front-center of the living models' block, shifts every model so that point
            // becomes the origin, and moves the unit's Position by the same offset through its
            // rotation so the models stay in place on the table.
            BcDimension d = new BcDimension();
            BcRegion region;
            calcLooseDimension(ref d, out region);
            BcPosition new_center = new BcPosition();
            new_center.X = (region.Left + region.Right) / 2.0;
            new_center.Y = region.Top;

            Dimension = d;
            foreach (BcModelState m in models)
            {
                m.TransformUnitOrigin(new_center);
            }
            Position = new_center.RotateAndTransFormRelative(Position);
            // Dimension is announced explicitly only when the origin did not move.
            if( new_center.IsZeroCoords) 
                NotifyPropertyChanged("Dimension");
        }


        public bool Reform()
        {
            // Unpositioning every model forces the full rank-and-file layout; the result is always
            // true.
            UnPositionAllModels();
            OnUnitStateChangedEvent();
            return true;
        }

        // load and save

        public void SaveXML(XElement elparent)
        {
            // unit def
            XElement el = new XElement("unit",
                new XAttribute("id", unitUniqueID.ToString())
                );
            // The carrier id and offset are written only when embedded, and each flag only when
            // true, so LoadXML falls back to its defaults for absent attributes.
            if (embeddedInUnitUniqueID > -1)
            {
                el.SetAttributeValue("embeddedIn", XMLUtil.XMLString(embeddedInUnitUniqueID));
            }

            el.SetAttributeValue("numModels", XMLUtil.XMLString(numModels));
            // The "numFiles" attribute holds the desired frontage, not the computed one; LoadXML
            // reads it back into numDesiredFiles.
            el.SetAttributeValue("numFiles", XMLUtil.XMLString(NumDesiredFiles));

            if (hideLabel)
            {
                el.SetAttributeValue("hideLabel", XMLUtil.convertBool(hideLabel));
            }

            if (HideMoveArrow)
            {
                el.SetAttributeValue("hideMoveArrow", XMLUtil.convertBool(HideMoveArrow));
            }

            if (isDestroyed)
            {
                el.SetAttributeValue("isDestroyed", XMLUtil.convertBool(isDestroyed));
            }
            if (isRouted)
            {
                el.SetAttributeValue("isRouted", XMLUtil.convertBool(isRouted));
            }
            if (isInCombat)
            {
                el.SetAttributeValue("isInCombat", XMLUtil.convertBool(isInCombat));
            }
            if (isShooting)
            {
                el.SetAttributeValue("isShooting", XMLUtil.convertBool(isShooting));
            }
            if (isCharging)
            {
                el.SetAttributeValue("isCharging", XMLUtil.convertBool(isCharging));
            }

            position.SaveXML(el, "pos");
            if (!outsideLabelOffset.IsZeroCoords)
            {
                outsideLabelOffset.SaveXML(el, "labelOffset");
            }
            if (embeddedInUnitUniqueID > -1)
            {
                relativePosition.SaveXML(el, "relative");
            }
            if (models.Count > 0)
            {
                XElement elmodels = new XElement("models");
                el.Add(elmodels);
                foreach (BcModelState m in models)
                {
                    m.SaveXML(elmodels);
                }
            }

            elparent.Add(el);
        }

        public void LoadXML(XElement el)
        {
            // Fields are set directly without the property setters, so no models are generated and
            // no layout runs; the model list comes entirely from the "models" element.
            unitUniqueID = XMLUtil.getMandatoryIntegerAttribute(el, "id");
            numModels = XMLUtil.getMandatoryIntegerAttribute(el, "numModels");
            numDesiredFiles = XMLUtil.getMandatoryIntegerAttribute(el, "numFiles");

            // Only the carrier id is restored; embeddedInUnitState stays as it was and has to be
            // linked separately.
            embeddedInUnitUniqueID = XMLUtil.getIntegerAttribute(el, "embeddedIn", -1);

            hideLabel = XMLUtil.getBoolAttribute(el, "hideLabel", hideLabel);
            HideMoveArrow = XMLUtil.getBoolAttribute(el, "hideMoveArrow", HideMoveArrow);

            isDestroyed = XMLUtil.getBoolAttribute(el, "isDestroyed", isDestroyed);

            isRouted = XMLUtil.getBoolAttribute(el, "isRouted", isRouted);
            isInCombat = XMLUtil.getBoolAttribute(el, "isInCombat", isInCombat);
            isShooting = XMLUtil.getBoolAttribute(el, "isShooting", isShooting);
            isCharging = XMLUtil.getBoolAttribute(el, "isCharging", isCharging);

            position.LoadXML(el, "pos");
            ResetTracker();
            // The final argument is passed for the label offset only; the position and the
            // relative offset are read without it.
            outsideLabelOffset.LoadXML(el, "labelOffset",true);
            if (embeddedInUnitUniqueID > -1)
            {
                relativePosition.LoadXML(el, "relative");
            }
            // The numModels attribute is not compared with the model elements, so the list holds
            // exactly what the file contains.
            models.Clear();
            XElement elmodels = XMLUtil.getElement(el, "models");
            if (null != elmodels)
            {
                IEnumerable<XElement> els = elmodels.Elements("model");

                foreach (XElement eli in els)
                {
                    BcModelState m = new BcModelState();
                    m.LoadXML(eli);
                    m.Game = game;
                    m.UnitState = this;
                    // Models of a unit already on the table get absolute positions from the
                    // just-loaded unit position, using the loaded model count.
                    if( position.onTable)
                    {
                        m.UpdatePositionFromUnitsPosition(numModels);
                    }
                    Add(m);
                }
            }
        }
    }
}
