/*
 * Keeps one side's roster for a battle: name, general, colours, notes, label style and an ordered,
 * observable list of units, along with the side's table edge and first-turn flag. Every path that
 * adds or moves units (AddUnit, AddDuplicateUnit, ChangeUnitOrder, Clone, CopyFrom, loading) ends
 * in ReindexUnits, which keeps each unit's Index equal to its position and numbers units that
 * share a label. The FirstTurn and PlayingFrom setters hand the value to the owning game; the
 * fields change only through SetFirstTurn and SetPlayingFrom. SaveXML writes an army element
 * tagged with the id, and LoadXML picks the matching element back out by that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media;

/*
 * CLASS BCARMY
 *
 */

namespace lanbevo
{
    public class BcArmy : BcNotifyable, ICloneable
    {
        private BcColors    unitColors = null;
        private BcSecrets   notes = null;

	    //
	    // main contents
	    private BcUnit.eLabelType					labelType;
	    /// <summary>
	    /// Zero selects army A's defaults in the constructor (north edge, red base, first turn,
	    /// "Army A"); any other value gives army B's.
	    /// </summary>
	    private int									armyId;
        /// <summary>
        /// A unit's position in this collection equals its Index once ReindexUnits has run.
        /// </summary>
        private ObservableCollection<BcUnit>        units;
        public string                               Name { get; set; }
        public string                               General { get; set; }
        public string                               ActiveTemplate { get; set; }
        public string                               TemplateFilePath { get; set; }
        public bool                                 IsTemplate { get; set; }
	    
        public BcColors UnitColors 
        { 
            get { return unitColors;  }
            set 
            { 
                unitColors = value;
                NotifyPropertyChanged("UnitColors");
            }
        }

        public BcSecrets Notes
        {
            get { return notes; }
            set
            {
                notes = value;
                NotifyPropertyChanged("Notes");
            }
        } 

        public Color GetLabelColor() 
        { 
            return unitColors.LabelColor; 
        }
        
        // Different ways of labeling the chits
        public BcUnit.eLabelType LabelType
        {
            get { return labelType; }
            set
            {
                labelType = value;
                // A forced reindex reassigns every Index and reports a change even when positions
                // are unchanged; duplicate numbering is recomputed from the current labels.
                ReindexUnits(true);
                NotifyPropertyChanged("LabelType");
            }
        }

        //
        // various items that were previously global
        protected BcGame            game;
        private bool                firstTurn;
        private BcTable.ePlayingFrom playingFrom;

        public BcGame Game
        {
            get { return game; }
            set { game = value; }
        }

        public bool FirstTurn
        {
            get { return firstTurn; }
            set 
            {
                // The value is not stored here. With no game the assignment is dropped; otherwise
                // the game receives it, and the field changes only through SetFirstTurn.
                if (game != null)
                {
                    game.SetFirstTurn(this, value);
                }
            }
        }

        public void SetFirstTurn(bool v) 
        { 
            // Writes the field directly without consulting the game, unlike the FirstTurn setter.
            firstTurn = v;  
            NotifyPropertyChanged();
        }

        public BcTable.ePlayingFrom PlayingFrom
        {
            get { return playingFrom; }
            set 
            {
                // Same routing as FirstTurn: the game receives the value, and the field changes
                // only through SetPlayingFrom.
                if (game != null)
                {
                    game.SetPlayingFrom(this, value);
                }
            }
        }

        public void SetPlayingFrom(BcTable.ePlayingFrom v) 
        { 
            playingFrom = v; 
            NotifyPropertyChanged();
        }

        // these are gettable but not set
        //
        public int ArmyId
        {
            get { return armyId; }
        }

        public ObservableCollection<BcUnit> Units
        {
            get { return units; }
        }

        public int Points
        {
            get
            {
                // Recomputed on every read by summing the unit points; an empty army gives 0.
                int points = 0;
                foreach (BcUnit u in units)
                {
                    points += u.Points;
                }
                return points;
            }
        }

        public BcArmy(BcGame g, int id)
	    {
            game = g;
        	armyId = id;
            //
            // Colors
            unitColors = new BcColors();
            notes = new BcSecrets();
            //
            // start different!
            if (armyId == 0)
            {
                // Id 0 starts on the north edge in red and takes the first turn; the else branch
                // gives every other id the south edge in blue, moving second.
                playingFrom = BcTable.ePlayingFrom.North;
                unitColors.BaseColor = Color.FromRgb(158, 24, 24);
                firstTurn = true;
            }
            else
            {
                unitColors.BaseColor = Color.FromRgb(0, 64, 128);
                playingFrom = BcTable.ePlayingFrom.South;
                firstTurn = false;
            }
            Name = "Army " + (armyId == 0 ? "A" : "B");
            // General starts as null rather than empty, so CopyFromTemplate will fill it from a
            // template.
            General = null;
            IsTemplate = false;
		    units = new ObservableCollection<BcUnit>();
	    }

        public void Clear()
        {
            // General becomes an empty string, not null, so a later CopyFromTemplate no longer
            // replaces it. Name, colours and table settings are kept.
            General = "";
            units.Clear();
        }

        // warning: do not use BcArmy in a UICommand; it has a reference back
        // to game and that gets massively expensive and weird!!
        public object Clone()
        {
            // The constructor's id-based defaults are all overwritten below, so the clone matches
            // this army field for field and shares the same game object.
            BcArmy clone = new BcArmy(game, armyId);

            clone.Name = Name;
            clone.General = General;
            clone.ActiveTemplate = ActiveTemplate;
            clone.TemplateFilePath = TemplateFilePath;
            clone.IsTemplate = IsTemplate;

            clone.unitColors.CopyFrom(unitColors);
            clone.Notes.CopyFrom(Notes);
            clone.labelType = labelType;
            clone.armyId = armyId;
            clone.firstTurn = firstTurn;
            clone.game = game;
            clone.playingFrom = playingFrom;

            clone.units.Clear();
            BcUnit duplicate;
            foreach (BcUnit unit in units)
            {
                // Each unit is cloned and re-owned by the clone before it is added, so each copy
                // points back to the clone rather than to this army.
                duplicate = (BcUnit) unit.Clone();
                duplicate.Army = clone;
                clone.AddUnit(duplicate);
            }
            return clone;
        }

        public void CopyFrom(BcArmy rhs)
        {
            // Copies content only: armyId, game, FirstTurn and PlayingFrom stay as they were, so
            // the army keeps its slot and its table settings.
            Name = rhs.Name;
            General = rhs.General;
            ActiveTemplate = rhs.ActiveTemplate;
            TemplateFilePath = rhs.TemplateFilePath;
            IsTemplate = rhs.IsTemplate;

            unitColors.CopyFrom(rhs.unitColors);
            notes.CopyFrom(rhs.notes);
            labelType = rhs.labelType;

            // The old units are discarded and replaced with clones of rhs's units, each re-owned
            // by this army.
            units.Clear();
            BcUnit clone;
            foreach (BcUnit unit in rhs.units)
            {
                clone = (BcUnit) unit.Clone();
                clone.Army = this;
                AddUnit(clone);
            }
            // Lets the game react to the replaced unit list; this step is skipped when the army
            // has no game.
            if (game != null)
            {
                game.UpdateStates();
            }
            NotifyPropertyChanged();
        }

        public void CopyFromTemplate(BcArmy rhs, bool full)
        {
            // ActiveTemplate records the template's name. Name is taken only on a full copy.
            // General is taken only when this army's is null and the template has one, so an
            // empty-string General left by Clear is kept. Units are not copied.
            ActiveTemplate = rhs.Name;
            if (full)
            {
                Name = rhs.Name;
            }
            if (General == null && rhs.General != null)
            {
                General = rhs.General;
            }
            unitColors.CopyFrom(rhs.unitColors);
            // Writes the field rather than LabelType, so no reindex runs here.
            labelType = rhs.labelType;
            NotifyPropertyChanged();
        }

        public bool UntitledIfRequired()
        {
            // Guarantees the non-empty roster that ValidityCheck requires; returns true only when
            // it had to add a default unit.
            if (units.Count == 0)
            {
                AddUnit();      // this add an untitled one
                return true;
            }
            return false;
        }

        public void GetSpecialModelNames(ref List<string> specialNames)
        {
            // Collects into the caller's list. For a non-template army, the names required by its
            // active template come first, then each unit adds its own.
            if (!IsTemplate)
            {
                //
                // this checks the army template to list required special
                // models upfront (all of them need to be in a zip bundle
                // with this army when it is loaded, see readme.txt)
                BcArmy at = BcConfig.Instance.ArmyTemplate(ActiveTemplate);
                // When ArmyTemplate yields null, only the units' own names are gathered.
                if (at != null)
                {
                    at.GetSpecialModelNames(ref specialNames);
                }
            }
            foreach (BcUnit unit in units)
            {
                unit.GetSpecialModelNames(ref specialNames);
            }
        }

	    /// <summary>
	    /// Sets each unit's Index to its position (always, when force is set) and gives units
	    /// sharing a Label increasing DuplicateIndex values in list order. Example with labels X,
	    /// Y, X, X: at position 2 the earlier X gets 1 and unit 2 gets 2; at position 3 units 0 and
	    /// 2 are renumbered 1 and 2, and unit 3 gets 3. A unit with a unique label keeps whatever
	    /// DuplicateIndex it had. Returns true when an Index changed, force was set, or the current
	    /// unit's own duplicate number changed. Cost grows with the square of the unit count.
	    /// </summary>
	    private bool ReindexUnits(bool force)
	    {
            bool changed = false;
		    int c2;
		    for (int c1 = 0; c1 < units.Count; ++c1) 
		    {
                if (units[c1].Index != c1 || force)
			    {
                    units[c1].Index = c1;
                    changed = true;
			    }
                string l1 = units[c1].Label;
			    int duplicates = 0;
			    for (c2 = 0; c2 < c1; ++c2) 
			    {
                    if (l1 == units[c2].Label)
				    {
                        duplicates++;
                        units[c2].DuplicateIndex = duplicates;
				    }
			    }
			    if (duplicates > 0)
			    {
                    ++duplicates;
				    if (units[c1].DuplicateIndex != duplicates) 
				    { 
                        changed = true;
				    }
                    units[c1].DuplicateIndex = duplicates;
			    }
		    }
            return changed;
	    }

        public void ClearSelected()
        {
            foreach (BcUnit unit in units)
            {
                unit.IsSelected = false;
            }
        }

        public void SelectAllUnits()
        {
            foreach (BcUnit unit in units)
            {
                unit.IsSelected = true;
            }
        }

        public BcUnit UnitFromUniqueID(int id)
        {
            // Linear search returning the first unit with that id, or null.
            foreach(BcUnit unit in units)
            {
                if (unit.UniqueID == id)
                {
                    return unit;
                }
            }
            return null;
        }

        public void ValidityCheck()
        {
            // Throws a plain Exception when the name is null or empty or the roster is empty; the
            // message names the army as A or B from its id.
            if (Name == null || Name.Length == 0)
            {
                string err = String.Format("Army {0} has an invalid name", armyId == 0 ? "A" : "B");
                throw new Exception(err);
            }
            if (units.Count == 0)
            {
                string err = String.Format("Army '{0}' has no units", Name);
                throw new Exception(err);
            }
        }

	    /// <summary>
	    /// Adds a unit initialised from preferences and returns its position, which is always the
	    /// last index.
	    /// </summary>
	    public int AddUnit()
	    {
            BcUnit unit = new BcUnit();
            unit.DefaultUsingPrefs();
            AddUnit(unit);
            return units.Count - 1;
	    }

        public void AddUnit(BcUnit unit)
        {
            // Ownership is set before insertion, so the unit already knows its army when
            // reindexing runs.
            unit.Army = this;
            units.Add(unit);
            ReindexUnits(false);
        }

	    public int AddDuplicateUnit(BcUnit unit, bool full)
	    {
            // With a null unit nothing is added, yet the result is still Count - 1: the last
            // existing position, or -1 for an empty army.
            if (unit != null)
            {
                BcUnit duplicate = unit.Duplicate(full);
                duplicate.Army = this;
                units.Add(duplicate);
                ReindexUnits(false);
            }
		    return units.Count - 1;
	    }

	    /// <summary>
	    /// Moves a unit one place towards the front (negative direction) or the back (positive) and
	    /// returns its new position. Returns -1 when the unit is already at that end, the index is
	    /// out of range, or direction is 0. Example with three units: index 2 and direction +1
	    /// gives -1; index 2 and direction -1 gives 1.
	    /// </summary>
	    public int ChangeUnitOrder(int index, int direction) 
	    {
		    int newIndex = -1;
		    if (direction < 0) 
		    {
			    if (index > 0 && index < units.Count) 
			    {
				    newIndex = index - 1;
			    }
		    }
		    else if (direction > 0) 
		    {
			    if (index >= 0 && index < units.Count - 1) 
			    {
                    newIndex = index + 1;
                }
		    }
		    if (newIndex != -1) 
		    {
                BcUnit unit = units[index];
                // Removing and then inserting swaps the unit with its neighbour; the collection
                // raises a remove and an add notification.
                units.RemoveAt(index);
                units.Insert(newIndex, unit);
                ReindexUnits(false);
            }
            return newIndex;
	    }
        
        //
        // to XML
	    public void SaveXML(XElement elparent)
	    {
		    XElement elarmy = new XElement("army", new XAttribute("id", armyId.ToString()));
            // PlayingFrom and FirstTurn are read through their getters; the "g" format writes the
            // enum name.
            elarmy.SetAttributeValue("PlayingFrom", PlayingFrom.ToString("g"));
            elarmy.SetAttributeValue("FirstTurn", XMLUtil.convertBool(FirstTurn));
		    XMLUtil.AddMandatoryElementValue(elarmy, "name", Name);
            XMLUtil.AddElementValue(elarmy, "general", General);
            // duplicated from BcGame on purpose
            if (ActiveTemplate != null)
            {
                XMLUtil.AddElementValue(elarmy, "activeTemplate", ActiveTemplate);
            }
            // Initials is the default label type and is not written; on load a missing element leaves
            // labelType unchanged.
            if (labelType != BcUnit.eLabelType.Initials)
            {
                XMLUtil.AddMandatoryElementCleanValue(elarmy, "labelType", labelType.ToString("g"));
            }
            unitColors.SaveXML(elarmy);
            notes.SaveXML(elarmy);
		    // Points and count are derived at save time. LoadXMLElement does not read these
		    // attributes; the unit list is rebuilt from the unit elements.
		    XElement elunits = new XElement("units",
			    new XAttribute("points", Points.ToString()),
			    new XAttribute("count", units.Count.ToString()));
		    elarmy.Add(elunits);
            foreach (BcUnit unit in units)
            {
                unit.SaveXML(elunits);
            }
		    elparent.Add(elarmy);
	    }

        //
        // from XML
	    public void LoadXML(XElement elparent)
	    {
		    // Takes the first army element whose id equals this army's id; non-matching elements
		    // are skipped, and an XmlException is thrown when none matches.
		    bool matched = false;
		    IEnumerable<XElement> elarmiesem = elparent.Elements("army");
		    foreach (XElement elarmy in elarmiesem) 
		    {
                int battleArmyId = XMLUtil.getMandatoryIntegerAttribute(elarmy, "id");
                if (armyId == battleArmyId)
 			    {
				    matched = true;
				    LoadXMLElement(elarmy);
				    break;
			    }
		    }
		    if (!matched)
		    {
			    throw new XmlException("Army: " + armyId.ToString() + " element not found");
		    }
	    }

        public void LoadXMLElement(XElement x)
        {
            // Both values go through the property setters, so they reach this army only via the
            // game and are dropped when there is none. Enum.Parse here ignores case and throws for
            // an unknown name.
            PlayingFrom = (BcTable.ePlayingFrom) Enum.Parse(typeof(BcTable.ePlayingFrom), XMLUtil.getMandatoryAttribute(x, "PlayingFrom"), true);
            FirstTurn = XMLUtil.getMandatoryBoolAttribute(x, "FirstTurn");

            Name = XMLUtil.getMandatoryElementTextValue(x, "name");
            General = XMLUtil.getElementTextValue(x, "general");
            ActiveTemplate = XMLUtil.getElementTextValue(x, "activeTemplate");

            string labelTypeText = XMLUtil.getElementTextValue(x, "labelType");
            if (labelTypeText != null)
            {
                // Assigned to the field, so no forced reindex happens; the AddUnit calls below
                // still reindex.
                labelType = (BcUnit.eLabelType)Enum.Parse(typeof(BcUnit.eLabelType), labelTypeText, true);
            }
            Color? clr;
            // When unitColors.LoadXML returns false, older single-colour elements are tried
            // instead; each absent one leaves that colour at its current value.
            if (!unitColors.LoadXML(x))
            {
                //
                // fallbacks in case this is an old file
                clr = XMLUtil.getElementColorValue(x, "color");
                if (clr != null)
                {
                    unitColors.BaseColor = (Color)clr;
                }
                clr =  XMLUtil.getElementColorValue(x, "colorBorder");
                if (clr != null)
                {
                    unitColors.BorderColor = (Color)clr;
                }
                clr = XMLUtil.getElementColorValue(x, "colorGlyph");
                if (clr != null)
                {
                    unitColors.GlyphColor = (Color)clr;
                }
            }
            notes.LoadXML(x);

            XElement elunits = XMLUtil.getMandatoryElement(x, "units");
            IEnumerable<XElement> elunitsem = elunits.Elements("unit");
            BcUnit unit;
            foreach (XElement elunit in elunitsem)
            {
                // Army is set before the unit loads, so loading can refer to its army; AddUnit
                // then sets it again and reindexes. Units are appended to whatever the roster
                // already holds.
                unit = new BcUnit();
                unit.Army = this;
                unit.LoadXML(elunit);
                AddUnit(unit);
            }
        }
    }
}
