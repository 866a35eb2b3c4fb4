using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// One entry of an imported roster. The same type holds a whole squad and, in Units, the
    /// members found in its link elements. Convert folds both into one BcUnit.
    /// </summary>
    class ABUnit
    {
        /// <summary>
        /// Defaults to WarhammerFantasy. Callers copy the game type onto each new instance before
        /// Parse, because Parse, ParseLink and CompleteDef all branch on it.
        /// </summary>
        private BcArmyBuilder.eGameType _gameType = BcArmyBuilder.eGameType.WarhammerFantasy;

        public BcArmyBuilder.eGameType GameType
        {
            get { return _gameType; }
            set { _gameType = value; }
        }

        /// <summary>
        /// Holds members built by ParseLink. Each keeps its own TroopType, Points and model count,
        /// and Convert turns each into special models.
        /// </summary>
        private List<ABUnit> units = new List<ABUnit>();

        public string SquadName { get; set; }
        public int SquadNumModels { get; set; }
        public int SquadPoints { get; set; }
        public string SquadCategory { get; set; }
        public string AbrevName { get; set; }

        public string Name { get; set; }
        public string TroopType { get; set; }
        public int NumModels { get; set; }
        public int MinModels { get; set; }
        public int MaxModels { get; set; }
        public int Points { get; set; }
        public string Description { get; set; }
        public BcUnit.eBaseSize BaseSize { get; set; }
        public BcUnit.eFormation Formation { get; set; }
        public string Category { get; set; }


        public List<ABUnit> Units { get { return units; } }

        /// <summary>
        /// Set only for Musician and Standard members built from an Equip link that has no unit
        /// element. Convert adds their special models but keeps them out of the model total.
        /// </summary>
        public bool IsConstructedFromEquip { get; set; }

        //attempts to create a unit from the individual unit
        //if this is part of a squad, it will return false
        public bool Parse(XElement unitEl)
        {
            // Returns false only for a null element. Any other element is parsed and returns true,
            // with missing attributes falling back to 0 or null.
            if (unitEl == null)
                return false;

            // These defaults are set before the columns are read so that a TType column can still
            // replace the base size. Formation is set only here: WH40K gets round 25mm loose
            // staggered, anything else gets square 20mm tight.
            switch(GameType)
            {
                case BcArmyBuilder.eGameType.WH40K:
                    BaseSize = BcUnit.eBaseSize.Round_25mm;
                    Formation = BcUnit.eFormation.Loose_Staggered;
                    break;
                default:
                    BaseSize = BcUnit.eBaseSize.Square_20mm;
                    Formation = BcUnit.eFormation.Tight;
                    break;
            }
            //<unit count="29" sizemin="29" sizemax="29" costvalue="85.0" extra="false" cost="85.0" name="Empire General on Warhorse with Barding and Shield">
            //  <status type="cp" status="normal" />
            //  <info>
            //
            //Unit Options:
            //    Shield
            //    Barding
            //    Sword (included)
            //    Lance (included)
            //    Heavy Armour (included)
            //    Warhorse (included)
            //Favoured Target(character only)
            //Champion
            //Flanker
            //Ogre Bane
            //Component: Empire General
            //Component: Warhorse
            //  </info>
            //  <columnval id="MinMaxSize" value="29" />
            //  <columnval id="Keyword2" value="L,S,M,B,C,W" />
            //  <columnval id="TType" value="Ca" />
            //  <columnval id="Rnd" value="i" />
            //  <columnval id="CurMinSize" value="29" />
            //  <columnval id="Keyword1" value="L,S,M,I,F,M,H" />
            //  <columnval id="Group" value="HQ" />
            //  <columnval id="Comp" value="1" />
            //  <columnval id="CurMaxSize" value="29" />
            //  <columnval id="UpgCost" value="0" />
            //  <columnval id="UpgGrp" value="U" />
            //  <columnval id="CurCost" value="85.0" />
            //  <tag group="Comp" tag="HQ" />
            //  <tag group="Comp" tag="1" />
            //  <link itemid="68C03F87-313E-4E71-4764-82BC993A146E" name="Empire General on Warhorse with Barding and Shield" costvalue="135.0" extra="false" shared="false" category="General" increment="1">
            //    <unit count="29" sizemin="29" sizemax="29" costvalue="85.0" extra="false" cost="85.0" name="Empire General on Warhorse with Barding and Shield">
            //      <status type="cp" status="normal" />
            //      <info>Empire General with his Barding body armour, shield, Sword of Heroism, Lance, and Heavy Armour</info>
            //      <columnval id="MinMaxSize" value="29" />
            //      <columnval id="Keyword2" value="L,S,M,B,C,W" />
            //      <columnval id="TType" value="Ca" />
            //      <columnval id="Rnd" value="i" />
            //      <columnval id="CurMinSize" value="29" />
            //      <columnval id="Keyword1" value="L,S,M,I,F,M,H" />
            //      <columnval id="Group" value="HQ" />
            //      <columnval id="Comp" value="1" />
            //      <columnval id="CurMaxSize" value="29" />
            //      <columnval id="UpgCost" value="0" />
            //      <columnval id="UpgGrp" value="U" />
            //      <columnval id="CurCost" value="85.0" />
            //      <tag group="Comp" tag="HQ" />
            //      <tag group="Comp" tag="1" />
            //    </unit>
            //  </link>
            //  <link name="Battlestandard Bearer" costvalue="35.0">
            //    <unit name="Standard Bearer" count="1" sizemin="1" sizemax="1" costvalue="35.0" extra="false" cost="35.0">
            //      <status type="cp" status="normal" />
            //      <info>Equipped with hand weapon and originator.</info>
            //      <columnval id="MinMaxSize" value="1" />
            //      <columnval id="Keyword2" value="S,M,B,C,W,I" />
            //      <columnval id="TType" value="WM" />
            //      <columnval id="Rnd" value="i" />
            //      <columnval id="CurMinSize" value="1" />
            //      <columnval id="Keyword1" value="L,S,M,I,F,M,H" />
            //      <columnval id="Group" value="Fast" />
            //      <columnval id="Comp" value="0" />
            //      <columnval id="CurMaxSize" value="1" />
            //      <columnval id="UpgCost" value="0" />
            //      <columnval id="UpgGrp" value="U" />
            //      <columnval id="CurCost" value="35.0" />
            //      <tag group="Comp" tag="0" />
            //    </unit>
            //  </link>
            //  <footnote name="WARHORSE" />
            //  <wargearOption name="BARDING BODY ARMOUR" id="WGBODY" suffix="characters only will reduce their Movement characteristic to 6&quot;etc">
            //    <hilit>⁎✹</hilit>
            //    <allow resultId="MOV:6" incatn="null" count="29" auto="true" />
            //  </wargearOption>
            //  <wargearOption name="GREAT WEAPON, HALBERD, FLAIL, MORNINGSTAR " id="WGSPECIAL" suffix="">
            //    <hilit>⁎</hilit>
            //    <allow resultId="SPECIAL1" incatn="null" count="29" auto="true" />
            //  </wargearOption>
            //  <wargearOption name="LANCE" id="WGLANCE" suffix="">
            //    <hilit>⁎</hilit>
            //    <allow resultId="LANCE1" incatn="null" count="29" auto="true" />
            //  </wargearOption>
            //  <wargearOption name="HAND WEAPON" id="WGUNICORN" suffix="">
            //    <hilit>⁎✹</hilit>
            //    <allow resultId="UNIHORN:UNIHORN" incatn="null" count="29" auto="true" />
            //  </wargearOption>
            //</unit>

            //<squad name="Equipment" models="The Wedge, consisting of: 41 Imperial Guard Infantry, 1 Infantry Command Squad, and 2 Infantry Heavy Weapons Squads" costvalue="799.0">
            //  <unit name="The Wedge" modelname="The Wedge" count="44" sizemin="44" sizemax="44" costvalue="799.0" extra="false" cost="799.0">
            //    <status type="cp" status="normal" />
            //    <info>Infantry Platoon Command Squad, Infantry Squad, and Foot Artillery
            //Squads of Feral Warriors
            //The Squad was taken using the Command squad from the Infantry Platoon Squad.
            //Command Squad Wargear:
            //Camouflage fatigues, close combat weapon, lasgun and hellgun with red eye
            //protectors
            //Command Squad Options:
            //A Platoon Sergeant accompanied by:
            //A Chimera armed with storm bolter and heavy flamer
            //Command Squad Crew Wareage
            //Each Chimera crew is equipped with a close combat weapon and lasgun
            //Infantry Squads Wargear:
            //Camouflage fatigues, close combat weapon, lasgun and hellgun with red eye
            //protectors
            //Infantry Platoon Options:
            //-Squad Sergeant accompanied by:
            //-•Grenade launcher (included)
            //-Two Heavy Weapon Teams armed with a Heavy Bolters
            //Heavy Weapon Squad, as part of an Imperial Guard Infantry Platoon (heavy
            //bolter) Equipment: Heavy bolter. Unit Composition: gunner and two
            //assistants
            //Heavy Weapon Squad, as part of an Imperial Guard Infantry Platoon (heavy
            //bolter) Equipment: Gunner has a heavy bolter and two assistants are Equipped
            //with lasguns.</info>
            //    <columnval id="UpgGrp" value="U" />
            //    <columnval id="TType" value="MP" />
            //    <columnval id="Comp" value="0" />
            //    <columnval id="CurCost" value="54.0" />
            //    <columnval id="CurMinSize" value="41" />
            //    <columnval id="Group" value="" />
            //    <columnval id="CurMaxSize" value="41" />
            //    <columnval id="UpgCost" value="4.0" />
            //    <columnval id="MinMaxSize" value="44" />
            //    <tag group="Comp" tag="0" />
            //  </unit>
            //  <columnval id="Group" value="" />
            //  <columnval id="CostEach" value="18.2" />
            //  <link itemid="6668CC95-647A-4D8D-EABA-5B15AA618CFD" name="Equipment" count="44" category="Equip" costvalue="799.0" shared="false" repeat="0">
            //    <unit name="The Wedge" modelname="The Wedge" count="44" sizemin="44" sizemax="44" costvalue="799.0" extra="false" cost="799.0">
            //      <status type="cp" status="normal" />
            //      <info>Infantry Platoon Command Squad, Infantry Squad, and Foot Artillery
            //Squads of Feral Warriors
            //The Squad was taken using the Command squad from the Infantry Platoon Squad.
            //Command Squad Wargear:
            //Camouflage fatigues, close combat weapon, lasgun and hellgun with red eye
            //protectors
            //Command Squad Options:
            //A Platoon Sergeant accompanied by:
            //A Chimera armed with storm bolter and heavy flamer
            //Command Squad Crew Wareage
            //Each Chimera crew is equipped with a close combat weapon and lasgun
            //Infantry Squads Wargear:
            //Camouflage fatigues, close combat weapon, lasgun and hellgun with red eye
            //protectors
            //Infantry Platoon Options:
            //-Squad Sergeant accompanied by:
            //-•Grenade launcher (included)
            //-Two Heavy Weapon Teams armed with a Heavy Bolters
            //Heavy Weapon Squad, as part of an Imperial Guard Infantry Platoon (heavy
            //bolter) Equipment: Heavy bolter. Unit Composition: gunner and two
            //assistants
            //Heavy Weapon Squad, as part of an Imperial Guard Infantry Platoon (heavy
            //bolter) Equipment: Gunner has a heavy bolter and two assistants are Equipped
            //with lasguns.</info>
            //      <columnval id="UpgGrp" value="U" />
            //      <columnval id="TType" value="MP" />
            //      <columnval id="Comp" value="0" />
            //      <columnval id="CurCost" value="54.0" />
            //      <columnval id="CurMinSize" value="41" />
            //      <columnval id="Group" value="" />
            //      <columnval id="CurMaxSize" value="41" />
            //      <columnval id="UpgCost" value="4.0" />
            //      <columnval id="MinMaxSize" value="44" />
            //      <tag group="Comp" tag="0" />
            //    </unit>
            //  </link>
            //  <wargearOption name="HAND WEAPON" id="none" suffix="" />
            //</squad>
            NumModels = XMLUtil.getIntegerAttribute(unitEl, "count", 0);
            MinModels = XMLUtil.getIntegerAttribute(unitEl, "sizemin", 0);
            MaxModels = XMLUtil.getIntegerAttribute(unitEl, "sizemax", 0);
            Points = (int)XMLUtil.getDoubleAttribute(unitEl, "costvalue", 0);
            // TroopType comes from the unit's own name, while SquadName comes from the enclosing
            // squad or link. Convert compares the two.
            TroopType = XMLUtil.getStringAttribute(unitEl, "name", null);
            Description = XMLUtil.getElementTextValue(unitEl, "info");

            //<columnval id="TType" value="Ca" />
            //<columnval id="Group" value="HQ" />
            var columnVals = unitEl.Elements("columnval");
            // Columns without an id, or with an id other than Group or TType, are ignored. When a
            // column repeats, the later one wins.
            foreach(var columnVal in columnVals)
            {
                string colId = XMLUtil.getStringAttribute(columnVal, "id", null);
                string value = XMLUtil.getStringAttribute(columnVal, "value", null);
                if(colId != null)
                {
                    switch(colId)
                    {
                        // Known codes are expanded, so "Fast" becomes "Fast Attack". Any other
                        // value, including an empty one, is copied as it stands, and a missing
                        // value attribute sets Category to null.
                        case "Group": //only applies to WH40K
                            if(GameType != BcArmyBuilder.eGameType.WH40K)
                                break;
                            switch(value)
                            {
                                case "HQ": Category = "HQ"; break;
                                case "Fast": Category = "Fast Attack"; break;
                                case "Heavy": Category = "Heavy Support"; break;
                                default:
                                    Category = value; //something else?
                                    break;
                            }
                            break;
                        // Only Ca (25x50 rectangle) and WM (50x100 rectangle) change the base
                        // size. Any other code keeps the default set by the game-type switch
                        // above.
                        case "TType": //only applies to Whf
                            if(GameType != BcArmyBuilder.eGameType.WarhammerFantasy)
                                break;
                            switch(value)
                            {
                                case "Ca": BaseSize = BcUnit.eBaseSize.Rectangle_25mm_By_50mm; break;
                                case "WM": BaseSize = BcUnit.eBaseSize.Rectangle_50mm_By_100mm; break;
                            }
                            break;
                    }

                }
            }

            //<tag group="Comp" tag="0" />
            var tags = unitEl.Elements("tag");
            // For WarhammerFantasy the Comp tag becomes the category, and the last such tag wins.
            // For WH40K these tags are skipped and the Group column sets the category instead.
            foreach(var tag in tags)
            {
                string grp = XMLUtil.getStringAttribute(tag, "group", null);
                string val = XMLUtil.getStringAttribute(tag, "tag", null);
                if(grp != null)
                {
                    switch(grp)
                    {
                        case "Comp": //only applies to WFB
                            if(GameType == BcArmyBuilder.eGameType.WarhammerFantasy)
                                Category = val;
                            break;
                    }
                }
            }

            // Each link is parsed into a child in Units. Children whose points read as 0 are
            // dropped inside ParseLink.
            var links = unitEl.Elements("link");
            foreach(var link in links)
            {
                //link may contain the "option" such as Standard or Champion or Musician
                ParseLink(link);
            }

            //also do some tidy ups
            CompleteDef();


            return true;
        }

        /// <summary>
        /// For WH40K, strips a leading "Category:" from SquadName, ignoring case. For example,
        /// Category "Heavy Support" with SquadName "Heavy Support: Leman Russ" leaves "Leman Russ".
        /// </summary>
        void CompleteDef()
        {
            //game specific fixtures

            try
            {
                // Any exception thrown while trimming is swallowed, and SquadName is left as it
                // was.
                switch(GameType)
                {
                    case BcArmyBuilder.eGameType.WH40K:
                        //Helped by "Heavy Support: "
                        string categoryPrefix = Category + ":";
                        // This is a prefix test only: the category must appear at the very start
                        // of the name to be removed.
                        if(0 == String.Compare(categoryPrefix, 0, SquadName, 0, categoryPrefix.Length, true))
                        {
                            SquadName = SquadName.Substring(categoryPrefix.Length).Trim();
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds one child from a link, storing the link's name, category and cost in the child's
        /// Squad fields. A child with a nested unit element is kept only if it has positive points.
        /// Without a unit element, only a WarhammerFantasy Equip link with positive cost and a
        /// Musician or Standard option becomes a one-model member.
        /// </summary>
        public void ParseLink(XElement el)
        {
            ABUnit unit = new ABUnit();
            unit.GameType = GameType;

            //rememeber this detail if this is bundled in a SQUAD object
            unit.SquadName = XMLUtil.getStringAttribute(el, "name", null);
            unit.SquadCategory = XMLUtil.getStringAttribute(el, "category", null);
            unit.SquadPoints = (int)XMLUtil.getDoubleAttribute(el, "costvalue", 0);
            // Defaults to an empty string rather than null. Convert matches it against Sarge, Mus
            // and Std to set labels.
            unit.AbrevName = XMLUtil.getStringAttribute(el, "abbrev", String.Empty);
            //CHAMPION does not always have an "option" but can be identified by an abbreviation of "Chn"
            //Battlestandard Bearer is confusingly identified as "Standard"
            string linkOption = XMLUtil.getStringAttribute(el, "option", null);


            XElement unitEl = XMLUtil.getElement(el, "unit");
            if(unitEl != null)
            {
                // Parse always succeeds for a non-null element, so the points test alone decides
                // whether the child is kept. Zero-cost entries never become special models.
                if(unit.Parse(unitEl) && unit.Points > 0)
                    units.Add(unit);
            }
            else
            {
                //SQUAD-style parsing has found a "Link" within a "Link".
                //only "Equip" category attempts to use this
                //applies mostly to champion, standards,musicians etc
                if(GameType == BcArmyBuilder.eGameType.WarhammerFantasy && unit.SquadPoints > 0)
                {
                    switch(unit.SquadCategory)
                    {
                        case "Equip":
                            switch(linkOption)
                            {
                                case "Musician":
                                case "Standard":
                                    unit.TroopType = linkOption;
                                    // The member is one model carrying the whole link cost.
                                    // IsConstructedFromEquip keeps it out of the unit's model
                                    // count in Convert.
                                    unit.NumModels = 1;
                                    unit.Points = unit.SquadPoints;
                                    unit.IsConstructedFromEquip = true;
                                    units.Add(unit); //convert requires more info
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The name is cleared when it equals the troop type or the troop type starts with it,
        /// ignoring case. For example, SquadName "Empire General" with TroopType "Empire General on
        /// Warhorse" gives a null Name.
        /// </summary>
        public BcUnit Convert()
        {
            BcUnit ogUnit = new BcUnit();

            ogUnit.TroopType = TroopType;
            ogUnit.Name = SquadName;

            if(SquadName == TroopType)
                ogUnit.Name = null;
            else if(ogUnit.TroopType.Length > ogUnit.Name.Length)
            {
                // This branch is reached only when TroopType is longer than Name, so the compared
                // length never exceeds either string.
                if(0 == String.Compare(ogUnit.TroopType, 0, ogUnit.Name, 0, ogUnit.Name.Length, true))
                    ogUnit.Name = null;
            }

            ogUnit.NumModels = NumModels;
            ogUnit.Points = Points;
            ogUnit.Description = Description;
            ogUnit.BaseSize = BaseSize;
            ogUnit.Formation = Formation;
            ogUnit.Category = Category;

            // Each child adds one special model per NumModels, and every one carries the child's
            // full Points. For example, a child with count 3 and cost 30 yields three special
            // models, each at 30.
            foreach(ABUnit individualUnit in Units)
            {
                // For example, a 20-model unit with a one-model Equip Standard keeps NumModels 20
                // but gains one Standard special model.
                if(!individualUnit.IsConstructedFromEquip)
                    ogUnit.NumModels += individualUnit.NumModels;
                for(int i = 0; i < individualUnit.NumModels; i++)
                {
                    BcSpecialModel sm = new BcSpecialModel();
                    sm.Name = individualUnit.TroopType; //SquadMember
                    sm.Points = individualUnit.Points;
                    sm.Description = individualUnit.Description;
                    // AutoLabel runs first so the abbreviation switch below can replace its label.
                    // Any other abbreviation keeps the automatic label.
                    sm.AutoLabel();

                    switch(individualUnit.AbrevName)
                    {
                        case "Sarge":
                            sm.Label = "Sgt";
                            break;
                        case "Mus":
                            sm.Label = "Mus";
                            break;
                        case "Std":
                            sm.Label = "Std";
                            break;
                    }

                    ogUnit.AddSpecial(sm);
                }
            }

            return ogUnit;
        }

    }
}
