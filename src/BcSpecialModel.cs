/*
 * Holds one named, point-costed special entry that can belong to a unit, can take that unit's
 * colours or its own, and is saved to and loaded from XML. A static counter shared by every
 * instance hands out unique IDs. Loading also pushes the counter up to each loaded ID, so IDs
 * assigned later do not repeat loaded ones. Property setters raise change notifications through
 * the base class, and the Clone and XML routines bypass some setters to copy or restore raw field
 * values.
 */
using System;
using System.Xml.Linq;

namespace lanbevo
{
    public class BcSpecialModel : BcNotifyable, ICloneable
    {
        string label = null;
        string name;
        string description;
        BcColors unitColors = null;
        int points = 1;
        int uniqueID;
        BcUnit unit;
        /// <summary>
        /// Shared by all instances and only ever raised, so a newly assigned ID is always above
        /// every ID handed out or loaded so far in this process.
        /// </summary>
        static int uniqueIDCounter;
        static int getNextUniqueID()
        {
            uniqueIDCounter++;
            return uniqueIDCounter;
        }
        /// <summary>
        /// Moves the counter up to a loaded ID and never down. For example, with the counter at 3,
        /// loading ID 7 sets it to 7 and the next AssignUniqueID returns 8, while loading ID 2
        /// changes nothing.
        /// </summary>
        static void ExternalUniqueID(int id)
        {
            if (id > uniqueIDCounter)
            {
                uniqueIDCounter = id;
            }
        }
        public void AssignUniqueID()
        {
            uniqueID = getNextUniqueID();
        }
        public int UniqueID
        {
            get { return uniqueID; }
        }
        public BcUnit Unit
        {
            get { return unit; }
            set { unit = value; }
        }
        public BcColors UnitColors
        {
            // With no colours of its own the model shows its unit's colours, so a unit-level
            // colour change shows through. Null comes back only when there are neither own colours
            // nor a unit.
            get
            {
                if (unitColors == null && unit != null)
                {
                    return unit.UnitColors;
                }
                return unitColors;
            }
            set
            {
                unitColors = value;
                NotifyPropertyChanged("UnitColors");
            }
        }
        // Can use this property to indicate when an individual unit has custom colour.
        public bool HasOwnColor
        {
            get
            {
                return (unitColors != null);
            }
            // Turning this on seeds the model's own colours from the colours currently shown,
            // which are usually the unit's, so the look does not change. Turning it off discards
            // them and goes back to the fallback. Setting the value it already has does nothing
            // and raises no notification.
            set
            {
                if (value != (unitColors != null))
                {
                    if (value == false)
                    {
                        unitColors = null;
                    }
                    else
                    {
                        unitColors = new BcColors(UnitColors);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public string Label
        {
            get { return label; }
            set
            {
                // An empty string clears the label to null, and longer text is cut to
                // BcUnit.MAXLABELLENGTH characters rather than rejected.
                if (value.Length == 0)
                {
                    label = null;
                }
                else if (value.Length <= BcUnit.MAXLABELLENGTH)
                {
                    label = value;
                }
                else
                {
                    label = value.Substring(0, BcUnit.MAXLABELLENGTH);
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Sets the label to the first character of the name and leaves it as it is when the name
        /// is null or whitespace.
        /// </summary>
        public void AutoLabel()
        {
            if (!String.IsNullOrWhiteSpace(Name))
            {
                Label = Name.Substring(0, 1);
            }
        }

        public bool LabelHardCoded
        {
            // True whenever a label value is stored, which includes one set by AutoLabel or read
            // from XML.
            get
            {
                return (label != null);
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // Null and empty text are both stored as null, which makes DisplayName fall back
                // to "Untitled".
                if (value == null || value.Length == 0)
                {
                    name = null;
                }
                else
                {
                    name = value;
                }
                NotifyPropertyChanged();
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged();
            }
        }
        public string DisplayName
        {
            get
            {
                if (name != null)
                {
                    return name;
                }
                return "Untitled";
            }
        }
        public string ShortDisplayName
        {
            get
            {
                return DisplayName;
            }
        }
        public int Points
        {
            get { return points; }
            set
            {
                // A negative value is ignored and the old points stay, but a change notification
                // is still raised.
                if (value >= 0)
                {
                    this.points = value;
                }
                NotifyPropertyChanged();
            }
        }
        public string PointsLabel
        {
            // Picks the singular form only for exactly one, so 1 gives "1 point" while 0 and 3
            // give "0 points" and "3 points".
            get
            {
                string fstr = "{0} points";
                if (Points == 1)
                {
                    fstr = "{0} point";
                }
                return String.Format(fstr, Points);
            }
        }

        public BcSpecialModel() { }


        /// <summary>
        /// The copy keeps the same unique ID and the same unit, and gets a new BcColors built from
        /// the own colours when there are any. Fields are written directly, so the copy raises no
        /// notifications.
        /// </summary>
        public object Clone()
        {
            BcSpecialModel rv = new BcSpecialModel();
            rv.uniqueID = uniqueID;
            rv.label = label;
            rv.name = name;
            rv.description = description;
            if (unitColors == null)
            {
                rv.unitColors = null;
            }
            else
            {
                rv.unitColors = new BcColors(unitColors);
            }
            rv.points = points;
            rv.unit = unit;


            return rv;
        }

        public void SaveXML(XElement elparent)
        {
            // Own colours are written only when the model has them, so a model that shows its
            // unit's colours reloads still following the unit.
            XElement el = new XElement("special",
                new XAttribute("id", UniqueID.ToString()),
                new XAttribute("points", Points.ToString()));
            XMLUtil.AddElementValue(el, "name", name);
            XMLUtil.AddElementValue(el, "label", label);
            XMLUtil.AddElementValue(el, "description", description);
            if (unitColors != null)
            {
                unitColors.SaveXML(el);
            }

            elparent.Add(el);
        }
        public void LoadXML(XElement el)
        {
            uniqueID = XMLUtil.getMandatoryIntegerAttribute(el, "id");
            // Goes through the Points setter, so a negative stored value leaves the current points
            // as they are.
            Points = XMLUtil.getMandatoryIntegerAttribute(el, "points");
            ExternalUniqueID(uniqueID);
            // Assigned to the field directly, which skips the empty-to-null rule, the length cut
            // and the notification that the Label setter applies.
            label = XMLUtil.getElementTextValue(el, "label");
            Name = XMLUtil.getElementTextValue(el, "name");
            description = XMLUtil.getElementTextValue(el, "description");
            BcColors colors = new BcColors();
            // The colours are taken only when the current colour format is found. Otherwise a
            // single legacy base colour, if one is present, is used.
            if (colors.LoadXML(el))
            {
                unitColors = colors;
            }
            else
            {
                // Support for old-format unit files.... since we no longer
                // use the strips, we have only base colors and no outline colors.
                Nullable<System.Windows.Media.Color> color = XMLUtil.getElementColorValue(el, "color");
                if (color != null)
                {
                    // This must come first, because it is what creates unitColors; the BaseColor
                    // write below needs that object to exist.
                    this.HasOwnColor = true;
                    this.unitColors.BaseColor = color.Value;
                }
            }
        }
    }
}
