/*
 * Holds one army's part of a turn: a list of unit states, one per army unit, plus links to the
 * army and the game. UpdateStates rebuilds that list in the army's unit order, reusing states
 * matched by unit UniqueID and creating states for new units. RelinkStates then turns each stored
 * embedded-in id into a reference within this army. Clone deep-copies the unit states but shares
 * the army and game, and relinks so embedding points at the copies. TrackFromPrev and RefreshLog
 * pair states by the unit object they hold, and LoadXML keeps only saved states whose unit still
 * exists in the army.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media;

namespace lanbevo
{
    /*
     * CLASS BcArmyState
     *
     */
    public class BcArmyState : ICloneable
    {
        private BcArmy                  army;
        private List<BcUnitState>       units;

        /// <summary>
        /// Set only from the army at construction; assigning Army later does not change it, and
        /// LoadXML matches saved elements by this value.
        /// </summary>
        private int                     armyId;
        protected BcGame game;

        public List<BcUnitState> Units
        {
            get { return units; }
        }

        public BcGame Game
        {
            get { return game; }
            set {game = value; }
        }

        public BcArmy Army 
        { 
            get { return army; }
            set 
            {
                // The army must be non-null, since UpdateStates walks its units; existing states
                // are kept, but their properties are not refreshed.
                army = value;
                UpdateStates(false);
            }
        }

        public Color GetLabelColor() 
        { 
            return army.GetLabelColor(); 
        }

        public BcArmyState()
	    {
            // Used by Clone: with no army the list starts empty and the id is 0.
            game = null;
		    army = null;
		    defaultState();
	    }

	    public BcArmyState(BcArmy a, BcGame g)
	    {
            army = a;
            game = g;
		    defaultState();
	    }
        private void defaultState()     // initialisation shared by constructor
	    {
		    // One fresh state per army unit, in roster order; with no army the list stays empty.
		    units = new List<BcUnitState>();

            armyId = 0;
		    if (army != null) 
		    {
                armyId = army.ArmyId;
                BcUnitState unitState;
			    foreach(BcUnit unit in army.Units) 
			    {
                    unitState = new BcUnitState(unit, this, game);
                    units.Add(unitState);
			    }
		    }
	    }

        /// <summary>
        /// this synchronises the states in this state array with the army units, which may have been added
        /// and removed between various turn states, and so on
        /// </summary>
	    public void UpdateStates(bool updateProperties)
	    {
		    // Example: old states for unit ids 5 and 7, with army units now 7 then 9, give a new
		    // list holding the reused state for 7 (game reset and updated) and a new state for 9;
		    // the state for 5 is dropped. The nested search costs the old count times the unit
		    // count.
		    List<BcUnitState> oldUnitStates = units;
            units = new List<BcUnitState>();
		    foreach(BcUnit unit in army.Units) 
		    {
			    // does this unit have a state in the old list?
                BcUnitState unitState = null;
			    foreach(BcUnitState oldUnitState in oldUnitStates) 
			    {
                    if (oldUnitState.UnitUniqueID == unit.UniqueID)
				    {
                        unitState = oldUnitState;
                        unitState.Game = game;
                        unitState.UpdateStates(unit, updateProperties);
                        break;
				    }
			    }

			    if (unitState == null)
			    {
                    unitState = new BcUnitState(unit, this, game);
			    }
                units.Add(unitState);       // the new list
		    }

            // Relinking must follow the rebuild, because embedded-in ids are resolved only against
            // states in the new list.
            RelinkStates();             // similar to UpdateStates() but doesnt call UpdateStates on the states
	    }

	    //
	    // track movement from one BcArmyState to another
        public void TrackFromPrev(BcArmyState prev)
	    {
            if (prev == null) { return; }
            BcState match;
            foreach (BcUnitState unit in units)
            {
                // Pairing is by unit object reference; a unit with no state in prev receives null.
                match = prev.GetStateWithUnit(unit.Unit);
                unit.TrackFromPrev(match as BcUnitState);
            }
	    }

        //
        // change log 
        public string RefreshLog(LogOptions options, BcArmyState prev)
        {
            // Returns null when there is no previous state or when no unit contributed text,
            // because the army-name line alone leaves the length at titleLength.
            // StringBuilder.Append ignores a null string, so units with nothing to report add
            // nothing.
            if (prev == null) { return null; }
            StringBuilder newLog = new StringBuilder();
            newLog.Append(army.Name);
            newLog.AppendLine();
            int titleLength = newLog.Length;
            BcState match;
            foreach (BcUnitState unit in units)
            {
                match = prev.GetStateWithUnit(unit.Unit);
                newLog.Append(unit.RefreshLog(options, match as BcUnitState));
            }
            if (newLog.Length == titleLength)
            {
                return null;
            }
            return newLog.ToString();
        }

        //
        // once all units are updated, we need to restore 'embedded in' relations
	    public void RelinkStates() 
	    {
            bool needReset;
            BcUnitState embeddedIn;
            // An id of -1 or below means the unit is not embedded. An id not found in this army,
            // including one that belongs to the other army, also clears the link.
            foreach (BcUnitState unit in units) 
	        {
                needReset = true;
                if (unit.EmbeddedInUnitUniqueID > -1)
                {
                    embeddedIn = (BcUnitState) GetUnitStateWithUniqueID(unit.EmbeddedInUnitUniqueID);
                    if (embeddedIn != null)
                    {
                        needReset = false;
                        unit.SetEmbeddedInUnitState(embeddedIn);
                    }
                }
                if (needReset)
                {
                    unit.SetEmbeddedInUnitState(null);
                }
            }
        }

        public void UpdateEmbeddedUnits(BcUnitState embeddedIn)
        {
            // Calls UpdateFromEmbeddedIn on every state whose container is the given state by
            // reference; passing null matches every state that has no container.
            foreach (BcUnitState unit in units)
            {
                if (embeddedIn == unit.EmbeddedInUnitState)
                {
                    unit.UpdateFromEmbeddedIn();
                }
            }
        }

	    public void ValidityCheck()
	    {
            foreach (BcUnitState unit in units)
            {
                unit.ValidityCheck();
            }
	    }

        /// <summary>
        /// Forms the union of the west and east bounds of the units that report one, and returns
        /// false with both bounds 0 when none do. Example: bounds (10, 14) and (3, 6) give west 3
        /// and east 14.
        /// </summary>
        public bool getExtent(out double west, out double east)
        {
            bool foundIt = false;
            west = 0;
            east = 0;
            double w;
            double e;
            foreach (BcUnitState unit in units)
            {
                if (unit.getExtent(out w, out e))
                {
                    if (!foundIt) 
                    { 
                        west = w;
                        east = e;
                        foundIt = true;
                    }
                    else
                    {
                        if (west > w) { west = w; }
                        if (east < e) { east = e; }
                    }
                }
            }
            return foundIt;
        }

	    //
	    // clones
	    public object Clone()
	    {
            BcArmyState clone = new BcArmyState();
            //
            // this relationship isn't cloned
            clone.army = army;      // warning: bclog has pointers to up the states (you can see this happening in Debug) - the kruft of one log can persist! 
            clone.game = game;
            clone.armyId = armyId;
            //
            // units are cloned
		    clone.units = new List<BcUnitState>();
            BcUnitState unitStateClone;
		    foreach(BcUnitState unit in units) 
		    {
                // Each copy is re-owned by the clone, and RelinkStates afterwards points embedding
                // at the copies instead of the originals.
                unitStateClone = (BcUnitState)unit.Clone();
                unitStateClone.ArmyState = clone;
                clone.units.Add(unitStateClone);
		    }
            clone.RelinkStates();
		    return clone;
	    }

        //
        // next selection please
        //
        public void SelectGameItem(BcState item)
        {
            foreach (BcUnitState unit in units)
            {
                // Each unit state decides for itself whether the item concerns it.
                unit.SelectGameItem(item);
            }
        }

        public BcState GetSelectedGameItem()
        {
            // The first selected item in list order wins.
            BcState selected = null;
            foreach (BcUnitState unit in units)
            {
                selected = unit.GetSelectedGameItem();
                if (selected != null)
                {
                    break;
                }
            }
            return selected;
        }

        public BcState GetStateWithUnit(BcUnit unit)
        {
            foreach (BcUnitState unitState in units)
            {
                // Matches by reference, not by id.
                if (unitState.Unit == unit)
                {
                    return unitState;
                }
            }
            return null;
        }

        //
        // NOTE: this returns the state with the unit, and units may have unknown ids when loaded, 
        // since the id isn't kept in the file (but only the index, which is max over all armies
        // and therefore isn't unique here)
        public BcState GetUnitStateWithUniqueID(int id)
	    {
            // Linear search returning the first match, or null when there is none.
            foreach(BcUnitState unitState in units) 
		    {
			    if (unitState.UnitUniqueID == id)
			    {
				    return unitState;
			    }
		    }
		    return null;
	    }

        /// <summary>
        /// Returns null when unitState is not in this army, which lets BcGameState try the other
        /// army. Otherwise it returns a list, possibly empty, of this army's states for which
        /// CanEmbed(unitState, 0) holds.
        /// </summary>
        public List<BcUnitState> GetEmbeddableUnits(BcUnitState unitState)
        {
            List<BcUnitState> embeddable = null;
            foreach (BcUnitState ust in units)
            {
                if (ust == unitState)
                {
                    embeddable = new List<BcUnitState>();
                    break;
                }
            }
            if (embeddable != null)
            {
                foreach (BcUnitState us in units)
                {
                    if (us.CanEmbed(unitState, 0))
                    {
                        embeddable.Add(us);
                    }
                }
            }
            return embeddable;
        }

        //
        // to XML
        public void SaveXML(XElement elparent)
	    {
		    // The id comes from the army, not from the armyId field.
		    XElement elarmy = new XElement("army",
			     new XAttribute("id", army.ArmyId.ToString()));

            XElement elunits = new XElement("units", new XAttribute("count", units.Count.ToString()));
            elarmy.Add(elunits);
            foreach (BcUnitState unit in units)
            {
                unit.SaveXML(elunits);
            }
		    elparent.Add(elarmy);
	    }

        //
        // from XML
        // the army state doesn't know it's id in a game state (ie may not have been initialised
        // with an army)
        public void LoadXML(XElement elparent)
	    {
            // The list is emptied before the search, so it stays empty if no element matches and
            // an XmlException is thrown.
            units = new List<BcUnitState>();
            bool matched = false;
		    IEnumerable<XElement> elarmiesem = elparent.Elements("army");
		    foreach (XElement elarmy in elarmiesem) 
		    {
                int battleArmyId = XMLUtil.getMandatoryIntegerAttribute(elarmy, "id");
                if (armyId == battleArmyId)
 			    {
                    matched = true;
				    XElement elunits = XMLUtil.getMandatoryElement(elarmy, "units");
				    IEnumerable<XElement> elunitsem = elunits.Elements("unit");
                    BcUnit unit;
                    BcUnitState unitState;
				    foreach (XElement elunitstate in elunitsem) 
				    {
                        unitState = new BcUnitState();
                        // Game is set before loading so the state's LoadXML can use it; the unit
                        // is then found by the saved UnitUniqueID.
                        unitState.Game = game;
                        unitState.LoadXML(elunitstate);
                        unit = army.UnitFromUniqueID(unitState.UnitUniqueID);
                        if (unit != null)
                        {
                            unitState.ArmyState = this;
                            unitState.Unit = unit;
                            units.Add(unitState);
                        } 
                        else
                        {
                            // Unmatched states are logged as warnings and dropped rather than
                            // failing the load.
                            BcLogger.Instance.Log(BcLogger.LogEntryType.Warning, "UnitState without matching unit: " + unitState.UnitUniqueID.ToString());
                        }
				    }
				    // Only the first matching army element is read. No relinking happens here;
				    // BcGameState.LoadXML calls RelinkStates once both armies and the counters are
				    // loaded.
				    break;
			    }
		    }
		    if (!matched)
		    {
			    throw new XmlException("Army: " + armyId.ToString() + " element not found");
		    }
	    }
    }
}
