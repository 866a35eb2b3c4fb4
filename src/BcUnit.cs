using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Linq;

namespace lanbevo {
    /// <summary>
    /// Represents a military unit
    /// Includes all the Troopers and specials as well as metadata information 
    /// for the unit size, name, etc.
    /// 
    /// This model manages the common properties of the unit and owns the list of troopers.
    /// 
    /// Translating the abstract concept in to actual code.
    /// </summary>
    public class BcUnit : BcNotifyable, ICloneable {

        #region Constants

        /// <summary>
        /// How big units are unless specified otherwise
        /// </summary>
        public const eBaseSize DEFAULT_BASE_SIZE = eBaseSize.Square_20mm;

        /// <summary>
        /// The label that's displayed on a single trooper units
        /// </summary>
        public const string DEFAULT_SINGLE_MODEL_NAME = "Trooper";

        /// <summary>
        /// The longest we'll allow a label to be
        /// </summary>
        public const int MAXLABELLENGTH = 5;

        #endregion

        #region Enums

        /// <summary>
        /// The available unit base sizes
        /// Following convention on width x length
        /// </summary>
        public enum eBaseSize { 
            //Standard size base, "square" bases (which may be rectangular)
            Square_20mm,//Some models use 20mm square bases for their single miniatures
            Square_25mm, 
            Square_40mm,
            Rectangle_25mm_By_50mm, 
            Rectangle_50mm_By_100mm, 
            Rectangle_32mm_By_25mm, 
            Rectangle_50mm_By_32mm, 
            Rectangle_32mm_By_50mm,
            Rectangle_50mm_By_65mm,
            //Round bases, mostly used for vehicles
            Round_25mm,
            Round_30mm,
            Round_40mm,
            Round_50mm,
            Round_60mm,
            //Metric equivalant of 25mm and 30mm "penny" bases.  A bit bigger, but I got sick of their sizes not being allowed
            Square_1_inch,
            Round_1_inch,
            Custom//Probably not used, but all bases are equivalant to custom dimensions
        };

        /// <summary>
        /// How we expect the models to arrange themselves
        /// Currently WARPS seems to prefer loose, but tight is how the older models made them
        /// </summary>
        public enum eFormation {
            /// <summary>
            /// Legacy
            /// Models were placed in a US Marine style 2 conga line with a 1" gap between the files
            /// Two models wide, as deep as possible
            /// </summary>
            Tight,
            /// <summary>
            /// Modern
            /// 5 files, no longer in line
            /// </summary>
            Loose_Files,
            /// <summary>
            /// Superset of "square" formation
            /// Models staggered, variable files width
            /// </summary>
            Loose_Staggered
        };

        /// <summary>
        /// How we make the labels on the set of bases
        /// </summary>
        public enum eLabelType {
            /// <summary>
            /// Based on the initials of the unit's name, or its model name if there is no name
            /// </summary>
            Initials,
            /// <summary>
            /// Base on the first letter of the unit's name, or its model name if there is no name
            /// </summary>
            First_Initial,
            /// <summary>
            /// Numerical, starting at 1
            /// </summary>
            Numeric
        };

        //The shape of the bases to use
        public enum eBaseShape {
            Rectangle,
            Ellipse
        };

        #endregion

        #region Members 

        /// <summary>
        /// IDs come from a pre-increment, so the first is 1. They only ever grow within a run and
        /// are never handed out twice.
        /// </summary>
        private static int uniqueIDCounter = 0; //how many units have been created       
        /// <summary>
        /// Generate a new unit ID, basically just based on the number of units created.
        /// They are never reused.
        /// </summary>
        /// <returns></returns>
        static int getNextUniqueID() {
            uniqueIDCounter++;
            return uniqueIDCounter;
        }

        /// <summary>
        /// Called after a new unit has been loaded in to the app.
        /// Make sure the external id doesn't clash with existing ones.
        /// </summary>
        /// <param name="id"></param>
        private static void ExternalUniqueID(int id) {
            // The counter only moves up. Loading ID 7 when the counter is 3 makes the next new ID
            // 8, while loading 2 changes nothing.
            if (id > uniqueIDCounter) {
                uniqueIDCounter = id;
            }
        }

        //data
        private BcArmy army;
        private int uniqueID;
        private bool labelHardCoded;
        private bool isSelected;
        private int index;
        private int duplicateIndex;
        private int numDesiredFiles = 5;//default to 5 files which is supported by both WAW and early WARPS
        private int numModels = 10;
        private string label;
        private string name;
        private BcSecrets notes;
        private string description;
        private string troopType;
        private string category;
        private BcUnit.eBaseSize baseSize = eBaseSize.Square_20mm;
        private double baseWidth;
        private double baseLength;
        private MeasurmentUnits.eMeasurmentUnits baseMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.mm;
        private BcUnit.eBaseShape baseShape;
        private BcUnit.eFormation formation;
        private double deploymentFormationGap = 1;
        private double maxFormationGap = 2;
        private MeasurmentUnits.eMeasurmentUnits formationGapMeasurmentUnit;
        private string singleModelName;
        private int points = 1;
        private BcColors unitColors;
        private ObservableCollection<BcSpecialModel> specials;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// The BaseSize setter gives a 20 mm by 20 mm rectangle in mm. With no army yet, the label
        /// is built from the Initials scheme.
        /// </summary>
        public BcUnit() {
            //Don't take default values from preferences, we will get them anyway when we add units
            this.BaseSize = eBaseSize.Square_20mm;//Drop through to the hard coded base size until we get an army
            specials = new ObservableCollection<BcSpecialModel>();
            index = -1;
            duplicateIndex = 0;
            GenerateLabel();
            uniqueID = getNextUniqueID();
            notes = new BcSecrets();
        }

        #endregion

        #region Ineritance Interface

        /// <summary>
        /// At the moment the only classes that can be inherited are ones that inherit from the master unit
        /// however this could easily be changed in future revisions if we had other non-unit types of 
        /// composite model that could be refered to as Generals or Leaders
        /// </summary>
        public object Clone() {
            // Constructing the copy takes a new ID from the counter, which is then overwritten
            // below. Every clone therefore still advances the counter.
            BcUnit other = new BcUnit();//could build in a clone option, but for now just do it by hand
            other.army = army;
            other.index = index;
            other.duplicateIndex = duplicateIndex;
            // The copy carries this unit's ID, and its specials keep their IDs too. Duplicate
            // replaces both, but a plain Clone leaves two units with the same ID.
            other.uniqueID = uniqueID;
            other.label = label;
            other.name = name;
            other.category = category;
            other.troopType = troopType;
            other.description = description;
            other.numDesiredFiles = numDesiredFiles;
            other.numModels = numModels;
            other.baseSize = baseSize;
            other.baseWidth = baseWidth;
            other.baseLength = baseLength;
            other.baseMeasurmentUnit = baseMeasurmentUnit;
            other.baseShape = baseShape;
            other.labelHardCoded = labelHardCoded;
            other.points = points;
            // The copy already has its own BcSecrets from its constructor, so the notes are copied
            // into it rather than shared.
            other.Notes.CopyFrom(Notes);
            //Can be null for inherited units
            if (unitColors == null) {
                other.unitColors = null;
            } else {
                // Null means the unit uses the army's colours. Otherwise the copy gets its own
                // BcColors, so recolouring one unit does not affect the other.
                other.unitColors = new BcColors(unitColors);
            }
            other.singleModelName = singleModelName;
            other.formation = formation;
            other.deploymentFormationGap = deploymentFormationGap;
            other.maxFormationGap = maxFormationGap;
            other.formationGapMeasurmentUnit = formationGapMeasurmentUnit;
            other.CopySpecialsFrom(this);

            return other;
        }

        /// <summary>
        /// When full is false the copy drops its name, so its display name falls back to the troop
        /// type or "Untitled".
        /// </summary>
        public BcUnit Duplicate(bool full) {
            //Local variables only
            BcUnit other = (BcUnit)Clone();

            //Unit indexes have to be assigned at the army level
            other.duplicateIndex = 0;

            other.uniqueID = getNextUniqueID();//Needs a unique ID to resolve the parentage reference

            if (!full) {
                other.name = null;
            }
            // A hard-coded label is copied unchanged. Only generated labels are rebuilt for the
            // copy.
            if (!other.LabelHardCoded) {
                other.GenerateLabel();//This generates numeric labels and initials
            }
            // The specials were cloned with their source IDs, so each one needs a fresh ID to keep
            // it distinct from the original.
            other.MakeSpecialsUnique();

            return other;
        }

        /// <summary>
        /// Clears this unit's specials first, then adds clones owned by this unit. The clones keep
        /// the source's IDs, since AssignUniqueID is not called here.
        /// </summary>
        public void CopySpecialsFrom(BcUnit rhs) {
            specials.Clear();
            foreach (BcSpecialModel special in rhs.specials) {
                BcSpecialModel LHSSpecial = (BcSpecialModel)special.Clone();
                LHSSpecial.Unit = this;
                specials.Add(LHSSpecial);
            }

        }
        #endregion

        #region Operations
        /// <summary>
        /// Empty settings fall back to Tight and DEFAULT_BASE_SIZE. Any other text must name an
        /// enum member regardless of case, or Enum.Parse throws.
        /// </summary>
        public void DefaultUsingPrefs() {
            if (Properties.Settings.Default.Formation == null || Properties.Settings.Default.Formation.Length == 0) {
                Formation = eFormation.Tight;
            } else {
                //n.b. the final bool ignore case is really important
                Formation = (eFormation)Enum.Parse(typeof(eFormation), Properties.Settings.Default.Formation, true);
            }
            DeploymentFormationGap = Properties.Settings.Default.DeploymentFormationGap;
            MaxFormationGap = Properties.Settings.Default.MaxFormationGap;
            FormationGapMeasurmentUnit = MeasurmentUnits.stringToUnits(Properties.Settings.Default.FormationGapMeasurmentUnit);
            SingleModelName = Properties.Settings.Default.SingleModelName;

            if (Properties.Settings.Default.BaseSize == null || Properties.Settings.Default.BaseSize.Length == 0) {
                BaseSize = DEFAULT_BASE_SIZE;
            } else {
                BaseSize = (eBaseSize)Enum.Parse(typeof(eBaseSize), Properties.Settings.Default.BaseSize, true);
            }
        }

        /// <summary>
        /// Spread the load on the unique ID counter between the data model and the view
        /// </summary>
        private void MakeSpecialsUnique() {
            // Each special gets a new ID; cloned specials arrive with their source's IDs.
            foreach (BcSpecialModel special in specials) {
                special.AssignUniqueID();
            }
        }
        #endregion

        #region Specials functions

        /// <summary>
        /// Add a new special and return its index in the array
        /// </summary>
        /// <returns></returns>
        public int AddSpecial() {
            return AddSpecial(new BcSpecialModel());
        }

        /// <summary>
        /// The special gets a fresh ID and this unit as its owner. The returned index is its
        /// position at the end of the list.
        /// </summary>
        public int AddSpecial(BcSpecialModel value) {
            value.AssignUniqueID();
            value.Unit = this;
            specials.Add(value);
            return specials.Count - 1;
        }

        public int AddDuplicateSpecial(BcSpecialModel value) {
            // The copy gets its own ID and this unit as owner, even when the source belongs to
            // another unit.
            return AddSpecial((BcSpecialModel)value.Clone());
        }

        /// <summary>
        /// Move this special up or down the list
        /// </summary>
        /// <param name="index">Existing index in the list</param>
        /// <param name="direction">+1 for up, -1 for down</param>
        /// <returns>The new index for the special, or -1 if the move could not be carried out</returns>
        public int ChangeSpecialOrder(int index, int direction) {
            // Only the sign of direction matters, and 0 never moves anything. With 3 specials,
            // index 2 with +1 returns -1, and index 1 with -1 returns 0.
            int newIndex = -1;
            if (direction < 0) {
                //move soldiers towards the lower base of the list
                if (index > 0 && index < specials.Count) {
                    newIndex = index - 1;
                }
            } else if (direction > 0) {
                if (index >= 0 && index < (specials.Count - 1)) {
                    newIndex = index + 1;
                }
            }
            if (newIndex != -1) {
                // Removing then inserting at the neighbouring index swaps the two adjacent
                // entries.
                BcSpecialModel spec = specials[index];
                specials.RemoveAt(index);
                specials.Insert(newIndex, spec);
            }

            return newIndex;
        }

        /// <summary>
        /// Returns null when no special has the ID.
        /// </summary>
        public BcSpecialModel FindSpecial(int id) {
            foreach (BcSpecialModel trooper in specials) {
                if (id == trooper.UniqueID) {
                    return trooper;
                }
            }
            return null;
        }

        /// <summary>
        /// Get all the special names used by the unit's troopers.
        /// May be duplicated
        /// </summary>
        /// <returns></returns>
        public void GetSpecialModelNames(ref List<string> specialNames) {
            // The list must not be null. Null names are skipped, and names already present,
            // including ones from earlier calls, are not added again; the match is case-sensitive.
            foreach (BcSpecialModel special in specials) {
                string name = special.Name;
                if (name != null) {
                    if (specialNames.IndexOf(name) < 0) {
                        //Avoid duplicates
                        specialNames.Add(name);
                    }
                }
            }
        }

        #endregion

        #region Widget control

        /// <summary>
        /// Both helpers always reset the unit to mm and set the shape, writing fields directly
        /// without change notification. The BaseSize setter raises its own notification afterwards.
        /// </summary>
        public void setBaseDim(double w, double l) {
            baseShape = BcUnit.eBaseShape.Rectangle;
            baseWidth = w;
            baseLength = l;
            baseMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.mm;
        }

        public void setRoundBaseDim(double d) {
            baseShape = BcUnit.eBaseShape.Ellipse;
            baseWidth = d;
            baseLength = d;
            baseMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.mm;
        }
        #endregion

        #region Heavy lifting

        /// <summary>
        /// Check UI triggered updates for validity
        /// </summary>
        public void ValidityCheck() {
            //Could check valid base size...
            //Could check the name doesn't overflow line limits for fixed length troopers...
        }

        /// <summary>
        /// Generate a new label based on the current labelling scheme and the unit's data fields
        /// </summary>
        public void GenerateLabel() {

            // With no army the scheme is always Initials, so labels built before the unit joins an
            // army ignore the army's scheme.
            switch (LabelType) {

                case eLabelType.Initials://intentional fall through
                case eLabelType.First_Initial:
                    // DisplayName falls back to the troop type and then to "Untitled". With no
                    // name, the label becomes the initials of one of those.
                    if (DisplayName.Length > 0) {
                        if (name != null && name.Length > 0) {
                            Label = LabaliseName(name);
                        } else {
                            Label = LabaliseName(DisplayName);
                        }
                        // This must come after the Label assignment. The Label setter marks every
                        // non-empty value as hard-coded, and this line clears that flag again for
                        // a generated label.
                        LabelHardCoded = false;
                        duplicateIndex = 0;
                    }
                    break;

                case eLabelType.Numeric:
                    // The label is the one-based position, so Index 4 gives "5". An unplaced unit
                    // with Index -1 gives "0".
                    Label = String.Format("{0}", (Index + 1));
                    LabelHardCoded = false;
                    duplicateIndex = 0;
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Turn a name in to a short label
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        string LabaliseName(string n) {
            // Returns null for a null or empty name. First_Initial gives one upper-case letter,
            // and Initials is capped at MAXLABELLENGTH characters.
            if (n == null || n.Length == 0) {
                return null;
            }
            if (LabelType == eLabelType.First_Initial) {
                return n.ToUpper().Substring(0, 1);
            } else {
                return BcCommonUtils.Initials(n, MAXLABELLENGTH);
            }
        }
        #endregion

        #region Persistance

        public void SaveXML(XElement elparent) {
            XElement el = new XElement("unit", new XAttribute("id", UniqueID.ToString()));
            XMLUtil.AddElementValue(el, "name", name);
            if (troopType != null) {
                XMLUtil.AddElementValue(el, "troopType", troopType);
            }
            if (category != null) {
                XMLUtil.AddElementValue(el, "category", category);
            }
            // Writing the label only when hard-coded lets LoadXML rebuild the flag from whether
            // the element exists. Generated labels are rebuilt rather than stored.
            if (labelHardCoded) {
                XMLUtil.AddElementValue(el, "label", label);
            }
            XMLUtil.AddElementValue(el, "description", description);
            if (singleModelName != null) {
                //assert if hard coded
                XMLUtil.AddElementValue(el, "singleModelName", singleModelName);
            }
            // LoadXML does not read this element back; it is rebuilt from the label and the
            // duplicate index.
            XMLUtil.AddElementValue(el, "IndexedLabel", IndexedLabel);
            XMLUtil.AddElementValue(el, "numModels", numModels);
            XMLUtil.AddElementValue(el, "numFiles", numDesiredFiles);
            XMLUtil.AddElementValue(el, "points", Points);
            XMLUtil.AddMandatoryElementCleanValue(el, "baseSize", baseSize.ToString("g"));
            // Only Custom bases store their dimensions. Every other size rebuilds width, length,
            // unit and shape through the BaseSize setter on load.
            if (baseSize == eBaseSize.Custom) {
                XMLUtil.AddElementValue(el, "baseWidth", baseWidth);
                XMLUtil.AddElementValue(el, "baseLength", baseLength);
                XMLUtil.AddMandatoryElementCleanValue(el, "baseMeasurmentUnit", MeasurmentUnits.unitsToString(BaseMeasurmentUnit));
                XMLUtil.AddMandatoryElementCleanValue(el, "baseShape", baseShape.ToString("g"));
            }
            // Tight is the default when the formation element is missing on load. A Tight unit
            // therefore writes none of the gap fields.
            if (formation != eFormation.Tight) {
                //Backwards compatible, so only output as required
                XMLUtil.AddMandatoryElementCleanValue(el, "formation", formation.ToString("g"));
                XMLUtil.AddElementValue(el, "deploymentFormationGap", deploymentFormationGap);
                XMLUtil.AddElementValue(el, "maxFormationGap", maxFormationGap);
                XMLUtil.AddMandatoryElementCleanValue(el, "formationGapMeasurmentUnit", MeasurmentUnits.unitsToString(formationGapMeasurmentUnit));
            }
            //Could be empty, but try to optimise by not outputting anything
            notes.SaveXML(el);
            //Null ok
            if (unitColors != null) {
                unitColors.SaveXML(el);
            }
            XElement elSpecials;
            // No specials element is written for an empty list, and LoadXML treats a missing
            // element as no specials.
            if (specials.Count > 0) {
                elSpecials = new XElement("specials");
                el.Add(elSpecials);
                foreach (BcSpecialModel special in specials) {
                    special.SaveXML(elSpecials);
                }
            }
            elparent.Add(el);
        }

        /// <summary>
        /// Load a save file entry from the XML DOM
        /// </summary>
        public void LoadXML(XElement el) {
            // Read the saved ID before anything else and raise the counter to it. IDs issued later
            // in this run then never clash with a loaded one.
            uniqueID = XMLUtil.getMandatoryIntegerAttribute(el, "id");
            ExternalUniqueID(uniqueID);
            // The label element is written only for hard-coded labels, so its presence on load is
            // what marks the label as hard-coded again.
            label = XMLUtil.getElementTextValue(el, "label");
            labelHardCoded = (label != null);
            // This must follow the two lines above. The Name setter regenerates the label unless
            // LabelHardCoded is already true, which would overwrite a loaded hard-coded label.
            Name = XMLUtil.getElementTextValue(el, "name");
            TroopType = XMLUtil.getElementTextValue(el, "troopType");
            Category = XMLUtil.getElementTextValue(el, "category");
            description = XMLUtil.getElementTextValue(el, "description");
            singleModelName = XMLUtil.getElementTextValue(el, "singleModelName");
            numModels = XMLUtil.getMandatoryElementIntValue(el, "numModels");
            numDesiredFiles = XMLUtil.getMandatoryElementIntValue(el, "numFiles");
            Points = XMLUtil.getMandatoryElementIntValue(el, "points");
            // The setter fills in standard dimensions. For Custom it leaves them alone, and they
            // are read just below.
            BaseSize =
              (eBaseSize)Enum.Parse(typeof(eBaseSize), XMLUtil.getMandatoryElementTextValue(el, "baseSize"), true);
            if (BaseSize == eBaseSize.Custom) {
                baseWidth = XMLUtil.getMandatoryElementDoubleValue(el, "baseWidth");
                baseLength = XMLUtil.getMandatoryElementDoubleValue(el, "baseLength");
                BaseMeasurmentUnit =
                  (MeasurmentUnits.eMeasurmentUnits)Enum.Parse(typeof(MeasurmentUnits.eMeasurmentUnits), XMLUtil.getMandatoryElementTextValue(el, "baseMeasurmentUnit"), true);
                // Shape is optional for Custom bases. When it is absent, the shape stays as it was
                // before loading.
                string xmlbaseshape = XMLUtil.getElementTextValue(el, "baseShape");
                if (xmlbaseshape != null) {
                    BaseShape =
                      (eBaseShape)Enum.Parse(typeof(eBaseShape), xmlbaseshape, true);
                }
            }
            string xmlformation = XMLUtil.getElementTextValue(el, "formation");
            if (xmlformation == null) {
                Formation = eFormation.Tight;
            } else {
                Formation =
                  (eFormation)Enum.Parse(typeof(eFormation), xmlformation, true);
            }
            // For Tight units the gap fields are not read, so they keep their current values: 1
            // and 2 on a new unit, or the values from preferences.
            if (formation != eFormation.Tight) {
                //Backwards compatible, so optional values
                deploymentFormationGap = XMLUtil.getMandatoryElementDoubleValue(el, "deploymentFormationGap");
                maxFormationGap = XMLUtil.getMandatoryElementDoubleValue(el, "maxFormationGap");
                FormationGapMeasurmentUnit =
                  (MeasurmentUnits.eMeasurmentUnits)Enum.Parse(typeof(MeasurmentUnits.eMeasurmentUnits), XMLUtil.getMandatoryElementTextValue(el, "formationGapMeasurmentUnit"), true);
            }
            notes.LoadXML(el);
            // If the newer colour format is absent, the older single "color" element is tried. If
            // neither is present, unitColors keeps its current value, which is null for a fresh
            // unit, so it follows the army's colours.
            BcColors ownColors = new BcColors();
            if (!ownColors.LoadXML(el)) {
                //backwards compatible - for older unit colour formats, just see if we have a color and assume that's what we should be using
                Color? ownColor = XMLUtil.getElementColorValue(el, "color");
                if (ownColor != null) {
                    // Turning HasOwnColor on gives the unit its own BcColors, copied from the
                    // currently effective colours. BaseColor is then set on that copy, not on the
                    // army's shared colours.
                    HasOwnColor = true;//Enforce consistency
                    unitColors.BaseColor = ownColor.Value;
                }
            } else {
                unitColors = ownColors;
            }

            //Could have no specials in a unit
            specials.Clear();
            XElement elspecials = XMLUtil.getElement(el, "specials");
            if (elspecials != null) {
                // Loaded specials keep the IDs stored in the file; no new ID is assigned here.
                IEnumerable<XElement> specialsel = elspecials.Elements("special");
                foreach (XElement specialel in specialsel) {
                    BcSpecialModel special = new BcSpecialModel();
                    special.Unit = this;
                    special.LoadXML(specialel);
                    specials.Add(special);
                }
            }

        }
        #endregion

        #region Getters and Setters for data binding
        public BcSecrets Notes {
            get {
                return notes;
            }
            set {
                notes = value;
                NotifyPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// Because the formation doesn't have wheels always/specifically
        /// </summary>
        public bool IsWheelMover {
            get {
                // Only a Tight formation on rectangular bases counts; round bases never do.
                return (formation == eFormation.Tight && baseShape == BcUnit.eBaseShape.Rectangle);
            }
        }

        public ObservableCollection<BcSpecialModel> Specials {
            get {
                return specials;
            }
        }

        public bool IsSelected {
            get {
                return isSelected;
            }
            set {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public int UniqueID {
            get {
                return uniqueID;
            }
        }
        public bool LabelHardCoded {
            get {
                return labelHardCoded;
            }
            set {
                labelHardCoded = value;
                NotifyPropertyChanged("LabelHardCoded");
            }
        }
        public BcArmy Army {
            get {
                return army;
            }
            set {
                army = value;
                //someone please let me know if I've forged something that needs to be disposed
            }
        }

        public int Index {
            get {
                return index;
            }
            set {
                //probably want to also assert uniqueness against other indexes
                index = value;
                if (!LabelHardCoded) {
                    //may need to update dynamically based on label type
                    GenerateLabel();
                }
                NotifyPropertyChanged();
            }
        }

        public int DuplicateIndex {
            get {
                return duplicateIndex;
            }
            set {
                duplicateIndex = value;
                // Only IndexedLabel is announced, because that is what bindings show for this
                // value.
                NotifyPropertyChanged("IndexedLabel");
            }
        }
        public eLabelType LabelType {
            get {
                // Without an army the scheme is always Initials.
                if (army != null) {
                    return army.LabelType;
                }
                return eLabelType.Initials;
            }
        }
        public BcColors UnitColors {
            get {
                // Null own colours mean the army's colours are used. With no army either, this
                // returns null.
                if (unitColors == null) {
                    if (army != null) {
                        return army.UnitColors;
                    }
                }
                return unitColors;
            }
            set {
                unitColors = value;
                NotifyPropertyChanged("UnitColors");
            }
        }
        /// <summary>
        /// Returns whether the unit is painted in colours independent to the army
        /// </summary>
        public bool HasOwnColor {
            get {
                return unitColors != null;
            }
            set {
                // This only acts on a real change. Turning it off drops the own colours. Turning
                // it on copies the currently effective colours, so the unit looks the same until
                // edited.
                if (value != (unitColors != null)) {
                    if (!value) {
                        unitColors = null;
                    } else {
                        unitColors = new BcColors(UnitColors);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Get the colour we want to use when visualising the unit
        /// </summary>
        public Color UnitColor {
            get {
                return UnitColors.BaseColor;
            }
        }

        public Color UnitBorderColor {
            get {
                return UnitColors.BorderColor;
            }
        }

        public Color UnitGlyphColor {
            get {
                return UnitColors.GlyphColor;
            }
        }
        public string Label {
            get {
                return label;
            }
            set {
                if (label != value) {
                    if (value == null || value.Length == 0) {
                        //if blanked out, remove the hard coded flag
                        //GenerateLabel will always attempt to update to a proper label
                        GenerateLabel();
                    } else {
                        // Longer values are cut to MAXLABELLENGTH, so "Hammerdown" is stored as
                        // "Hamme".
                        if (value.Length > MAXLABELLENGTH) {
                            label = value.Substring(0, MAXLABELLENGTH);
                        } else {
                            label = value;
                        }
                        // Any non-empty value set here counts as hard-coded. Later changes to
                        // name, troop type or index will not regenerate it.
                        LabelHardCoded = true;
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public string IndexedLabel {
            get {
                // A non-zero suffix is appended directly, so label "HD" with DuplicateIndex 2
                // shows "HD2".
                if (DuplicateIndex == 0) {
                    return Label;
                } else {
                    return String.Format("{0}{1}", Label, DuplicateIndex);
                }
            }
        }

        /// <summary>
        /// The name of the unit
        /// Usually renders as a leg slip
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                // Empty strings are stored as null, so DisplayName and the label code only need to
                // test for null. TroopType does the same below.
                if (value == null || value.Length == 0) {
                    name = null;
                } else {
                    name = value;
                }
                if (!LabelHardCoded) {
                    //may need to update dynamically based on label type
                    GenerateLabel();
                }
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// The troop type
        /// Usually renders as a leg slip
        /// </summary>
        public string TroopType {
            get {
                return troopType;
            }
            set {
                if (value == null || value.Length == 0) {
                    troopType = null;
                } else {
                    troopType = value;
                }
                if (!LabelHardCoded) {
                    //may need to update dynamically based on label type
                    GenerateLabel();
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// i.e. irregulars, legionnaires, mercs...
        /// </summary>
        public string Category {
            get {
                return category;
            }
            set {
                category = value;
                NotifyPropertyChanged("Category");
            }
        }

        /// <summary>
        /// Description of the unit
        /// Usually renders as a leg slip
        /// </summary>
        public string DisplayName {
            get {
                // Troop type "Rangers" and name "Alpha" give "Rangers, Alpha".
                if (name != null && troopType != null) {
                    return troopType + ", " + name;
                } else if (name != null) {
                    return name;
                } else if (troopType != null) {
                    return troopType;
                }
                return "Untitled";
            }
        }

        /// <summary>
        /// The short name of the unit
        /// Usually renders as a leg slip
        /// </summary>
        public string ShortDisplayName {
            get {
                if (name != null) {
                    return name;
                } else if (troopType != null) {
                    return troopType;
                }
                return "Untitled";
            }
        }

        /// <summary>
        /// Display Name prefixed with the number of models, if there's more than one
        /// e.g. 1 vs 10 Hammerdown
        /// </summary>
        public string NumberOfDisplayName {
            get {
                // Ten models of "Rangers" give "10 Rangers". One or zero models show no count.
                if (numModels > 1) {
                    return string.Format("{0} {1}", numModels, DisplayName);
                } else {
                    return DisplayName;
                }
            }
        }

        /// <summary>
        /// Any handy notes about the unit
        /// </summary>
        public string Description {
            get {
                return description;
            }
            set {
                description = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The official value of the unit (not used in print out yet)
        /// </summary>
        public int Points {
            get {
                return points;
            }
            set {
                // Negative values are ignored, but the change notification is still raised.
                if (value >= 0) {//Maybe need lower limit mechanism?
                    points = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Internationalisation for pluralisation...
        /// 
        /// </summary>
        public string PointsLabel {
            get {
                string template = "{0} points";
                // 1 gives "1 point", and 0 or 2 give "0 points" and "2 points".
                if (Points == 1) {
                    template = "{0} point";
                }
                return String.Format(template, Points);
            }
        }

        /// <summary>
        /// Troopers per base (insert size)
        /// </summary>
        public int NumDesiredFiles {
            get {
                return numDesiredFiles;
            }
            // Zero and negative values are ignored without notification.
            set {
                //Maybe need to assert no more than TroopersPerFile?
                if (value > 0) {
                    numDesiredFiles = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Size of the unit when in combat
        /// </summary>
        public int NumModels {
            get {
                return numModels;
            }
            set {
                // Zero is accepted, but negative values are ignored without notification.
                if (value >= 0) {
                    numModels = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// What size bases are necessary - in the standard WAW/MI case, size is used to look up template dimensions
        /// </summary>
        public eBaseSize BaseSize {
            get {
                return baseSize;
            }
            set {
                baseSize = value;
                // Custom has no case here, so width, length, unit and shape keep their previous
                // values. The inch sizes are stored converted to mm.
                switch (baseSize) {

                    case eBaseSize.Square_20mm:
                        setBaseDim(20, 20);
                        break;

                    case eBaseSize.Square_25mm:
                        setBaseDim(25, 25);
                        break;

                    case eBaseSize.Square_40mm:
                        setBaseDim(40, 40);
                        break;

                    case eBaseSize.Rectangle_25mm_By_50mm:
                        setBaseDim(25, 50);
                        break;

                    case eBaseSize.Rectangle_50mm_By_100mm:
                        setBaseDim(50, 100);
                        break;

                    case eBaseSize.Rectangle_32mm_By_25mm:
                        setBaseDim(32, 25);
                        break;

                    case eBaseSize.Rectangle_50mm_By_32mm:
                        setBaseDim(50, 32);
                        break;

                    case eBaseSize.Rectangle_32mm_By_50mm:
                        setBaseDim(32, 50);
                        break;

                    case eBaseSize.Rectangle_50mm_By_65mm:
                        setBaseDim(50, 65);
                        break;
                    case eBaseSize.Round_25mm:
                        setRoundBaseDim(25);
                        break;
                    case eBaseSize.Round_30mm:
                        setRoundBaseDim(30);
                        break;
                    case eBaseSize.Round_40mm:
                        setRoundBaseDim(40);
                        break;
                    case eBaseSize.Round_50mm:
                        setRoundBaseDim(50);
                        break;
                    case eBaseSize.Round_60mm:
                        setRoundBaseDim(60);
                        break;
                    case BcUnit.eBaseSize.Square_1_inch:
                        setBaseDim(MeasurmentUnits.ConvertUnits(1, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.mm), MeasurmentUnits.ConvertUnits(1, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.mm));
                        break;
                    case BcUnit.eBaseSize.Round_1_inch:
                        setRoundBaseDim(MeasurmentUnits.ConvertUnits(1, MeasurmentUnits.eMeasurmentUnits.inches, MeasurmentUnits.eMeasurmentUnits.mm));
                        break;
                }
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// With notional unit of measurement
        /// Used with Custom bases size to create a fixed footprint...
        /// </summary>
        public double BaseWidth {
            get {
                return baseWidth;
            }
            set {
                baseWidth = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// With notional unit of measurement
        /// Aka height
        /// </summary>
        public double BaseLength {
            get {
                return baseLength;
            }
            set {
                baseLength = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// NOTE bases use the same notional unit as the rule book for now
        /// </summary>
        public MeasurmentUnits.eMeasurmentUnits BaseMeasurmentUnit {
            get {
                return baseMeasurmentUnit;
            }
            set {
                baseMeasurmentUnit = value;
                NotifyPropertyChanged();
            }
        }
        public eBaseShape BaseShape {
            get {
                return baseShape;
            }
            set {
                baseShape = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// What the single model in the unit is called if it isn't a trooper - mostly for readability but will affect the icon writing
        /// </summary>
        public string SingleModelName {
            get {
                if (singleModelName == null) {
                    return DEFAULT_SINGLE_MODEL_NAME;
                } else {
                    return singleModelName;
                }
            }
            set {
                // The default name is stored as null, so SaveXML leaves it out of the file.
                if (value == DEFAULT_SINGLE_MODEL_NAME) {
                    singleModelName = null;
                } else {
                    singleModelName = value;
                }
                NotifyPropertyChanged("SingleModelName");
            }
        }
        /// <summary>
        /// Create a tight formation appropriate for this unit
        /// Mostly for reference at the moment...
        /// </summary>
        public bool IsTightFormation {
            get {
                return formation == eFormation.Tight;
            }
        }

        public eFormation Formation {
            get {
                return formation;
            }
            set {
                formation = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// The distance models should move apart by when "deployed" in a variable formation
        /// This must be less than the MaxFormationGap
        /// </summary>
        public double DeploymentFormationGap {
            get {
                return deploymentFormationGap;
            }
            set {
                deploymentFormationGap = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// The greatest distance models are permitted to move apart in a variable formation
        /// The "Forced Formation" rule requires models to move towards each other until they are within this distance, or as
        /// close as maneuvring will allow in any event.
        /// </summary>
        public double MaxFormationGap {
            get {
                return maxFormationGap;
            }
            set {
                maxFormationGap = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Required for units using variable distance base to base formations
        /// </summary>
        public MeasurmentUnits.eMeasurmentUnits FormationGapMeasurmentUnit {
            get {
                return formationGapMeasurmentUnit;
            }
            set {
                formationGapMeasurmentUnit = value;
                NotifyPropertyChanged();
            }
        }

        #endregion

    }
}
