/*
 * Holds everything that defines one turn: the round number, a state for each army, a list of
 * counter states, three optional texts, and two flags marking the turn as a recording or as locked
 * against editing. Most operations fan out in a fixed order to army A, army B and the counters,
 * and lookups return the first non-null answer in that order. Clone deep-copies the army states
 * and counters while sharing the game. PlaceOnTable works out a default deployment spot next to
 * the army's existing units. SaveXML and LoadXML write and read a gameState element, relinking
 * embedded units after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;

namespace lanbevo
{
    /*
     * CLASS BcGameState
     *
     * container to hold everything that defines a turn state
     * 
     */
    public class BcGameState : ICloneable
    {
        private BcArmyState                 armyA;
        private BcArmyState                 armyB;
        public BcArmyState ArmyA
        {
            get { return armyA; }
        }

        public BcArmyState ArmyB
        {
            get { return armyB; }
        }

        private int round;

        public int Round
        {
            get {return round;}
            set {round = value;}
        }

        /// <summary>
        /// Cleared by PlaceOnTable when a unit is deployed.
        /// </summary>
        private bool isClone;                   // basically a recording
        public bool IsClone
        {
            get { return isClone; }
            set { isClone = value; }
        }

        /// <summary>
        /// ResetSelectedUnit and ReformSelectedUnit refuse to act while this is set; PlaceOnTable
        /// does not check it.
        /// </summary>
        private bool isLocked;                  // don't let the editing mode alter this state
        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }   // can only happen externally
        }

        private BcGame game;
        private BcComponentStateList counters;
        public BcComponentStateList Counters
        {
            get { return counters; }
        }

        private string textReport;
        public string TextReport 
        { 
		    get { return textReport; }
            set
            {
                // Empty strings are stored as null, so HasText and SaveXML treat absent and empty
                // text alike; the same holds for the two texts below.
                if (value != null && value.Length > 0)
                {
                    textReport = value;
                }
                else
                {
                    textReport = null;
                }
            }
        }

        private string textNotes;
        public string TextNotes
        {
            get { return textNotes; }
            set
            {
                if (value != null && value.Length > 0)
                {
                    textNotes = value;
                }
                else
                {
                    textNotes = null;
                }
            }
        }

        private string textLog;
        public string TextLog 
        { 
	        get { return textLog; }
            set
            {
                if (value != null && value.Length > 0)
                {
                    textLog = value;
                }
                else
                {
                    textLog = null;
                }
            }
        }

        public bool HasText
        {
            get
            {
                if (textReport != null && textReport.Length > 0)
                {
                    return true;
                }
                if (textNotes != null && textNotes.Length > 0)
                {
                    return true;
                }
                if (textLog != null && textLog.Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public BcGame Game
        {
            get { return game; }
            set 
            { 
                // Needs the army states and counters to exist, which the default constructor does
                // not create, and a non-null game whose ArmyA and ArmyB are read. Assigning Army
                // makes each army state resync its unit states with the game's current roster.
                game = value;
                counters.Game = game;
                armyA.Game = game;
                armyB.Game = game;
                armyA.Army = game.ArmyA;
                armyB.Army = game.ArmyB;
            }
        }

	    public BcGameState()
	    {
            // armyA, armyB and counters stay null here; Clone fills them directly.
            game = null;
            round = 0;
            isClone = false;            // it is the real thing
            isLocked = false;           // editable
	    }

	    public BcGameState(BcGame g)
	    {
            game = g;
            round = 0;
            isClone = false;            // it is the real thing
            isLocked = false;           // editable

		    // g must be non-null, since its armies are read to build the states.
		    armyA = new BcArmyState(game.ArmyA, g);
		    armyB = new BcArmyState(game.ArmyB, g);
            counters = new BcComponentStateList("counters");
	    }

	    //
	    // clones
	    public object Clone()
	    {
            BcGameState clone = new BcGameState();
            clone.game = game;
		    clone.round = round;
            clone.isClone = isClone;
            clone.isLocked = isLocked;

            // deep copies
		    clone.armyA = (BcArmyState)armyA.Clone();
		    clone.armyB = (BcArmyState)armyB.Clone();
            clone.counters = counters.Clone();
            // Strings are immutable, so sharing the text references is enough.
            clone.textReport = textReport;
            clone.textNotes = textNotes;
            clone.textLog = textLog;
		    return clone;
	    }

	    public void ValidityCheck()
	    {
            // If a check throws, the later ones do not run: counters first, then army A, then army
            // B.
            counters.ValidityCheck();
            armyA.ValidityCheck();
            armyB.ValidityCheck();
	    }

        public void DeleteOneTurnComponents()
        {
            counters.DeleteOneTurnComponents();
        }

        //
        // when the army updates, counters do, too
        // when the counters update, the units dont
    	public void UpdateStates() 
	    {
            counters.UpdateStates();
            armyA.UpdateStates(true);
            armyB.UpdateStates(true);
	    }

        // counters dont record embedding
        public void RelinkStates()
        {
            armyA.RelinkStates();
            armyB.RelinkStates();
        }

	    //
	    // track movement from one BcGameState to another
        public void TrackFromPrev(BcGameState prev)
	    {
            if (prev == null) { return; }
            armyA.TrackFromPrev(prev.armyA);
            armyB.TrackFromPrev(prev.armyB);
	    }

        /// <summary>
        /// The active army's section is written first: activeArmy 0 means army A, and any other
        /// value means army B. The composed text always begins with turnTitle and a blank line,
        /// even when neither army reports anything. It replaces TextLog, and true is returned, only
        /// when it differs from the stored log.
        /// </summary>
        public bool RefreshLog(LogOptions options, BcGameState prev, int activeArmy, string turnTitle)
        {
            if (prev == null) { return false; }
            StringBuilder newLogSb = new StringBuilder();
            newLogSb.AppendLine(turnTitle);
            newLogSb.AppendLine();
            bool changed;
            string newLog;
            if (activeArmy == 0)
            {
                newLogSb.Append(armyA.RefreshLog(options, prev.armyA));
                newLogSb.Append(armyB.RefreshLog(options, prev.armyB));
            }
            else
            {
                newLogSb.Append(armyB.RefreshLog(options, prev.armyB));
                newLogSb.Append(armyA.RefreshLog(options, prev.armyA));
            }
            newLog = newLogSb.ToString();
            // Example: when the stored log already equals the new text, changed is false and
            // TextLog is left alone.
            changed = (!string.IsNullOrEmpty(newLog) || !string.IsNullOrEmpty(textLog)) && newLog != textLog;
            if (changed)
            {
                TextLog = newLog;
            }
            return changed;
        }

        //
        // clear text
        public void ClearAllText()
        {
            // Writes the fields directly; armies, counters and flags are untouched.
            textReport = null;
            textNotes = null;
            textLog = null;
        }

        public bool PlaceOnTable(BcUnitState unit, double x, double y)
        {
            // Refuses a null unit or one already on the table. Otherwise it marks this state as no
            // longer a recording and returns true.
            if (unit == null || unit.IsOnTable)
            {
                return false;
            }
            IsClone = false;
            BcPosition p;
            // BcPosition is a value type, so default gives zeroed fields before the placement
            // values are set.
            p = default(BcPosition);
            p.onTable = true;
            p.X = x;
            p.Y = y;
            // Units of a north-edge army get angle 180, and all others get 0.
            if (unit.Unit.Army.PlayingFrom == BcTable.ePlayingFrom.North)
            {
                p.A = 180;
            }
            else
            {
                p.A = 0;
            }
            unit.Position = p;              // this will auto-deploy too
            return true;
        }

        /// <summary>
        /// Puts the unit beside its army's existing units, on the side nearer the table's centre
        /// line, or at the centre when none of them reports an extent. The y position is that
        /// army's base line.
        /// </summary>
        public bool PlaceOnTable(BcUnitState unit)
        {
            if (unit == null || unit.IsOnTable)
            {
                return false;
            }
            double x = 0;
            double y = 0;
            bool foundOne = false;
            double e = 0;
            double w = 0;
            // Armies are compared by reference; any unit not belonging to army A's army is treated
            // as army B's.
            if (unit.Unit.Army == armyA.Army)
            {
                foundOne = armyA.getExtent(out w, out e);
            }
            else
            {
                foundOne = armyB.getExtent(out w, out e);
            }
            double centreNS = game.Table.WidthInternal / 2;
            if (foundOne)
            {
                // Example: a table width of 120 gives a centre of 60. With bounds w 40 and e 70,
                // east is nearer (10 against 20), so a unit 4 wide goes at x = 70 + 0.5 + 2 =
                // 72.5. Ties go to the west side.
                if (Math.Abs(w - centreNS) <= Math.Abs(e - centreNS))
                {
                    x = w - 0.5 - unit.VisualDimension.X / 2;
                }
                else
                {
                    x = e + 0.5 + unit.VisualDimension.X / 2;
                }
            }
            else
            {
                x = centreNS;
            }

            y = game.Table.GetBaseLine(unit.Unit.Army.PlayingFrom);

            return PlaceOnTable(unit, x, y);
        }
        

        //
        // next selection please
        //
        public void SelectGameItem(BcState item)
        {
            // Every part receives the item, and each decides whether it concerns it.
            armyA.SelectGameItem(item);
            armyB.SelectGameItem(item);
            Counters.SelectGameItem(item);
        }

        public BcState GetSelectedGameItem()
        {
            // The first non-null result in the order army A, army B, counters is returned.
            BcState selected = armyA.GetSelectedGameItem();
            if (selected == null)
            {
                selected = armyB.GetSelectedGameItem();
            }
            if (selected == null)
            {
                selected = Counters.GetSelectedGameItem();
            }
            return selected;
        }

        public BcState GetStateWithUnit(BcUnit unit)
        {
            // Counters are not searched; a null unit returns null.
            if (unit == null)
            {
                return null;
            }
            BcState match = armyA.GetStateWithUnit(unit);
            if (match == null)
            {
                match = armyB.GetStateWithUnit(unit);
            }
            return match;
        }

        //
        // reset a selected unit to its previous state
        //
        public bool ResetSelectedUnit(BcUnitState unit, BcGameState previousActiveState)
        {
            bool madeAChange = false;
            // Refuses while locked or when either argument is null. Only unit.Unit is used, so the
            // passed state may come from another turn.
            if (unit == null || previousActiveState == null || IsLocked) { return false; }
            BcState previous;
            // previous is null when the unit had no state in the earlier turn; it is passed on as
            // is.
            previous = previousActiveState.GetStateWithUnit(unit.Unit);
            BcState us;
            us = GetStateWithUnit(unit.Unit);
            if (us != null)
            {
                madeAChange = us.ResetFromPrevious(previous);
                // Both armies are relinked so that embedding references resolve against the reset
                // state.
                RelinkStates();
            }
            return madeAChange;
        }

        public bool ReformSelectedUnit(BcUnitState unit)
        {
            bool madeAChange = false;
            if (unit == null || IsLocked) { return false; }
            // Acts on the passed state directly, without looking it up in this turn.
            madeAChange = unit.Reform();
            return madeAChange;
        }

        public void AddComponentIDs(ref Dictionary<Guid,int> ids)
        {
            // Only the counters contribute ids.
            Counters.AddComponentIDs(ref ids);
            //armyA says its units have no ids 
            //armyB says its units have no ids 
        }

        public List<BcUnitState> GetEmbeddableUnits(BcUnitState unitState)
        {
            // Army A returns null unless the state belongs to it, so army B is asked only then;
            // the result is null when neither owns it.
            List<BcUnitState> embeddable = armyA.GetEmbeddableUnits(unitState);
            if (embeddable == null)
            {
                embeddable = armyB.GetEmbeddableUnits(unitState);
            }
            return embeddable;                  // only one of the two armies will return a list in any case
        }
        
        //
        // to XML
        public void SaveXML(XElement elparent)
	    {
		    XElement elstate = new XElement("gameState",
			    new XAttribute("round", round.ToString()));
            // The lock flag is written as an attribute, and each text only when non-null. The
            // armies follow, A then B, and the counters come last.
            elstate.SetAttributeValue("lock", XMLUtil.XMLString(isLocked));
            //
            // TextReport etc
            if (textReport != null)
            {
                XMLUtil.AddElementValue(elstate, "textReport", textReport);
            }
            if (textNotes != null)
            {
                XMLUtil.AddElementValue(elstate, "textNotes", textNotes);
            }
            if (textLog != null)
            {
                XMLUtil.AddElementValue(elstate, "textLog", textLog);
            }
            //
            // armies
            XElement elarmies = new XElement("armies");
            armyA.SaveXML(elarmies);
            armyB.SaveXML(elarmies);
            elstate.Add(elarmies);
            //
            // save counters along with everything else
            counters.SaveXML(elstate);
            //
		    elparent.Add(elstate);
	    }

	    //
	    // from XML
        // the game state does know its id when it loads, so it
        // can distribute
	    public void LoadXML(XElement elparent)
	    {
            // elparent here is the gameState element itself, whose attributes are read directly;
            // lock defaults to false when absent.
            round = XMLUtil.getMandatoryIntegerAttribute(elparent, "round");
            isLocked = XMLUtil.getBoolAttribute(elparent, "lock", false);
            // Text goes through the setters, so an empty element becomes null.
            TextReport = XMLUtil.getElementTextValue(elparent, "textReport");
            TextNotes = XMLUtil.getElementTextValue(elparent, "textNotes");
            TextLog = XMLUtil.getElementTextValue(elparent, "textLog");
            XElement elarmies = XMLUtil.getMandatoryElement(elparent, "armies");
            // Each army state finds its own element by the id it was given at construction, so
            // both must already exist. RelinkStates runs at the end because the army states do not
            // relink while loading.
            armyA.LoadXML(elarmies);
            armyB.LoadXML(elarmies);
            //
            // load counters after everything else
            counters.LoadXML(elparent, game);
            //
            RelinkStates();
	    }
    }
}
