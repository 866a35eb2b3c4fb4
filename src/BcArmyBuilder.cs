using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// Reads an exported roster file into a BcArmy. The roster title becomes the army name, each
    /// squad becomes a unit, and category footnotes become the army's secret notes.
    /// </summary>
    class BcArmyBuilder
    {
        public enum eGameType
        {
            WarhammerFantasy,
            WH40K
        }

        private BcArmy abArmy;
        /// <summary>
        /// Starts as WarhammerFantasy, the first enum value, and only WorkOutGameType changes it.
        /// It must be set before squads are parsed, because each ABUnit copies it when created.
        /// </summary>
        private eGameType _gameType;

        /// <summary>
        /// Works on a clone, so the caller's army changes only through CopyFrom after the whole
        /// file has parsed. Any exception before that point leaves it untouched.
        /// </summary>
        public void Import(string fileName, BcArmy army)
        {
            // "as" yields null if Clone returns some other type, which the check turns into an
            // exception.
            abArmy = army.Clone() as BcArmy;
            if (abArmy == null)
                throw new Exception("unexpected error");

            //wargear (upgrades)
            //category (Characters,Special,Rare,Core etc)
            //column val 
            //MinMaxSize:5
            //Keyword2:Gld,Inf
            //TType:MC => base size
            //Rnd:i //unknown yet
            //CurMinSize:5
            //Keyword1:M,I,F,M,Z
            //Group:HQ => battleforged category
            //Comp:0
            //CurMaxSize:5
            //UpgCost:15.0
            //UpgGrp:U
            //CurCost:150.0
            //tag group:Comp tag:0

            //<?xml version="1.0" encoding="UTF-8"?>
            //- <document signature="Army Builder Roster - Regiment">
            //- <roster appversion="2.4.2605" title="Regiment">
            //- <game name="Warhammer Fantasy Battles - 7th Ed">
            //+ <element rect="10.00,10.00,640.00,386.00" zorder="0" anchorL="L" anchorT="T" anchorR="L" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="AppReport" initname="AppReport" name="custom character">
            //  <ruleset name="7th Edition General's Compendium v2.0" />
            //  <element rect="0,0,0,0" zorder="1" anchorL="R" anchorT="B" anchorR="R" anchorB="B" scale="1-1" ratio="0.00" visible="true" clientname="Sum" initname="Static0">0.00</element>
            //  <element rect="89.00,31.00,540.00,46.00" zorder="2" anchorL="L" anchorT="T" anchorR="R" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="RosterName" initname="Static2">Army Regiment</element>
            //  <element rect="7.00,154.00,405.00,180.00" zorder="3" anchorL="L" anchorT="B" anchorR="L" anchorB="B" scale="1-1" ratio="1.00" visible="true" clientname="AppLink" initname="Static3">Created with Army Builder (2.4.2605)</element>
            //  <element rect="117.00,194.00,405.00,321.00" zorder="4" anchorL="L" anchorT="T" anchorR="L" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="Comment" initname="Static4" multiline="true">Test army build</element>
            //  <element rect="7.00,51.00,175.00,193.00" zorder="5" anchorL="L" anchorT="T" anchorR="C" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="ListView1" initname="List1">
            //   <ftype adjust="false">
            //    <column id="Name" label="Name" />
            //    <column id="Size" label="Points" />
            //   </ftype>
            //  </element>
            //  <element rect="179.00,51.00,823.00,123.00" zorder="6" anchorL="L" anchorT="T" anchorR="R" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="ListView2" initname="List2">
            //   <ftype adjust="true">
            //    <column id="Name" label="Name" />
            //    <column id="Description" label="Description" />
            //    <column id="points" label="Points" />
            //   </ftype>
            //  </element>
            //  <element rect="11.00,135.00,421.00,151.00" zorder="8" anchorL="L" anchorT="B" anchorR="L" anchorB="B" scale="1-1" ratio="1.00" visible="true" clientname="DynTextAppLink" initname="DynamicStatic1" dyntext="true">[build.external]</element>
            //  <element rect="85.00,11.00,555.00,25.00" zorder="9" anchorL="L" anchorT="T" anchorR="R" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="RosterEntry" initname="Static5">Regiment: 1500 of 1500</element>
            //  <element rect="193.00,125.00,495.00,138.00" zorder="13" anchorL="L" anchorT="T" anchorR="C" anchorB="T" scale="1-1" ratio="1.00" visible="true" clientname="TextInfo" initname="Info" />
            // </roster>
            //- <categories>
            //- <category name="Characters" sort="1">
            //  <footnote name="*">Core units in All Regiment of Renown are Special units in Missions and Battles.</footnote>
            //  </category>
            //- <category name="Core" sort="4">
            //  <footnote name="*">Core units in All Regiment of Renown are Special units in Missions and Battles.</footnote>
            //  </category>
            //  </categories>
            //  <unitGroups />
            //- <squads>
            //- <squad name="Lord Kroak" models="Lord Kroak mounted on the Skink Prince" costvalue="225.0">
            //- <unit name="Lord Kroak" count="1" sizemin="1" sizemax="1" costvalue="225.0" extra="false" cost="225.00">
            //- <info>
            //  Mounted on the Skink Prince, Lord Kroak, armed with:
            //  -Staff of the Old Ones
            //  -Pendant of Itzl
            //  </info>
            //  <columnval id="MinMaxSize" value="1" />
            //  <columnval id="Keyword2" value="S,L,I" />
            //  <columnval id="TType" value="MC" />
            //  <columnval id="Rnd" value="i" />
            //  <columnval id="CurMinSize" value="1" />
            //  <columnval id="Keyword1" value="M,L,C,M,H" />
            //  <columnval id="Group" value="HQ" />
            //  <columnval id="Comp" value="0" />
            //  <columnval id="CurMaxSize" value="1" />
            //- <columnval id="UpgCost" value="0">
            //  <tag group="Comp" tag="0" />
            //  </unit>
            //- <link itemid="1FE31B66-861A-447B-E657-858699DBF4C2" name="Lord Kroak" costvalue="1" extra="true" shared="false" category="Characters" increment="1">
            //- <unit name="Skink Prince" modelname="Lord Kroak" count="1" sizemin="1" sizemax="1" costvalue="1" extra="true" cost="1.00">
            //- <info>
            //  Mounted on the Skink Prince, Lord Kroak, armed with:
            //  -Staff of the Old Ones
            //  -Pendant of Itzl
            //  </info>
            //  <columnval id="MinMaxSize" value="1" />
            //  <columnval id="Keyword2" value="S,M,L,C,Z" />
            //  <columnval id="TType" value="MC" />
            //  <columnval id="Rnd" value="i" />
            //  <columnval id="CurMinSize" value="1" />
            //  <columnval id="Keyword1" value="M,L,C,M,H" />
            //  <columnval id="Group" value="Characters" />
            //  <columnval id="Comp" value="0" />
            //  <columnval id="CurMaxSize" value="1" />
            //  <columnval id="UpgCost" value="-0.36" />
            //  <columnval id="UpgGrp" value="U" />
            //  <columnval id="CostEach" value="0.64" />
            //  <columnval id="CurCost" value="0.64" />
            //  <tag group="Comp" tag="0" />
            //  </unit>
            //  </link>
            //  <link itemid="BA7374D9-6F8F-41D2-F251-04C5E24DF9D5" name="Pendant of Itzl" costvalue="100.0" extra="false" shared="false" category="Peculiar" increment="1">
            //- <unit name="Pendant of Itzl" count="250" sizemin="250" sizemax="250" costvalue="100.0" extra="false" cost="100.00">
            //- <info>
            //  The Pendant of Itzl was presented to Lord Kroak by Itzl, the Oracle of the
            //  Light Kings, the rulers and protectors of Tor Elyr over two thousand years
            //  ago. This powerful amulet can manipulate time, placing Lord Kroak in
            //  instants where it is best that he be, and giving him ample reaction time. It
            //  gives Lord Kroak a +2 Initiative bonus.
            //  </info>
            //  <columnval id="MinMaxSize" value="250" />
            //  <columnval id="Keyword2" value="" />
            //  <columnval id="TType" value="" />
            //  <columnval id="Rnd" value="i" />
            //  <columnval id="CurMinSize" value="1" />
            //  <columnval id="Keyword1" value="" />
            //  <columnval id="Group" value="" />
            //  <columnval id="Comp" value="0" />
            //  <columnval id="CurMaxSize" value="1" />
            //  <columnval id="UpgCost" value="0.40" />
            //  <columnval id="UpgGrp" value="U" />
            //  <columnval id="CostEach" value="0.40" />
            //  <columnval id="CurCost" value="0.40" />
            //  <tag group="Comp" tag="0" />
            //  </unit>
            //  </link>
            //- <link itemid="937F851C-F3FB-48C9-B330-286806A96779" name="Sceptre of Sotek" costvalue="50.0" extra="false" shared="false" category="Peculiar" increment="1">
            //- <unit name="Sceptre of Sotek" count="250" sizemin="250" sizemax="250" costvalue="50.0" extra="false" cost="50.00">
            //- <info>
            //  This object is a staff carved from jungle wood by the Slann of old. It is
            //  used by the general of army (e.g. Lord Kroak) and in battle it has a virtue
            //  of being a magical two-handed weapon with Strength 5 and armour piercing.
            //  </info>
            //  <columnval id="MinMaxSize" value="250" />
            //  <columnval id="Keyword2" value="" />
            //  <columnval id="TType" value="" />
            //  <columnval id="Rnd" value="i" />
            //  <columnval id="CurMinSize" value="1" />
            //  <columnval id="Keyword1" value="" />
            //  <columnval id="Group" value="" />
            //  <columnval id="Comp" value="0" />
            //  <columnval id="CurMaxSize" value="1" />
            //  <columnval id="UpgCost" value="0.20" />
            //  <columnval id="UpgGrp" value="U" />
            //  <columnval id="CostEach" value="0.20" />
            //  <columnval id="CurCost" value="0.20" />
            //  <tag group="Comp" tag="0" />
            //  </unit>
            //  </link>
            //  </squad>
            //

            //army
            // rosterName
            // points
            // categories
            // squads = units
            // signature


            System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
            // DTDs are ignored and there is no resolver, so loading never fetches external
            // entities or other files named in the document.
            readerSettings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            // IgnoreWhitespace drops only the formatting whitespace between elements; the text
            // inside info and footnote elements is still read.
            readerSettings.IgnoreWhitespace = true;
            XDocument abDoc;
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fileName, readerSettings))
                abDoc = XDocument.Load(reader);
            // Both the root element name and its signature attribute must match exactly, or the
            // file is rejected as XmlException.
            if (abDoc.Root.Name.LocalName != "document")
                throw new System.Xml.XmlException("Not a valid Army Builder Roster file");
            string signature = XMLUtil.getMandatoryAttribute(abDoc.Root, "signature");
            if (signature != "Army Builder Simple XML Roster")
                throw new System.Xml.XmlException("Not a valid Army Builder Roster file");

            // Errors from ParseABDom are rewrapped as XmlException with the inner message kept.
            // Errors from opening or loading the file propagate unchanged.
            try
            {
            ParseABDom(abDoc);
            }
            catch(Exception ex)
            {
                throw new System.Xml.XmlException("An error occured reading the Army Builder Roster file [" + ex.Message + "]");
            }

            army.CopyFrom(abArmy);
        }

        /// <summary>
        /// Can only switch to WH40K, never back, and a null or blank name leaves the type as it is.
        /// Any name with "Warhammer" followed anywhere later by "40" matches, ignoring case.
        /// </summary>
        void WorkOutGameType(string value)
        {
            if(String.IsNullOrWhiteSpace(value))
                return;
            Match m = Regex.Match(value, @"Warhammer.*40", RegexOptions.IgnoreCase);
            if (m.Success)
                _gameType = eGameType.WH40K;
        }

        /// <summary>
        /// The game type is worked out before any squad is parsed, because ParseSquad hands
        /// _gameType to each ABUnit. Roster, game, squads and categories must all be direct
        /// children of the root.
        /// </summary>
        void ParseABDom(XDocument doc)
        {
            //get roster name, add as notes
            XElement rosterEl = XMLUtil.getMandatoryElement(doc.Root, "roster");
            abArmy.Name = XMLUtil.getStringAttribute(rosterEl, "title", abArmy.Name);

            XElement gameEl = XMLUtil.getMandatoryElement(doc.Root, "game");
            WorkOutGameType(XMLUtil.getStringAttribute(gameEl, "name", null));

            //squads are units
            XElement squads = XMLUtil.getMandatoryElement(doc.Root, "squads");

            var squadElements = squads.Elements("squad");
            foreach(var squad in squadElements)
            {
                ParseSquad(squad);
            }

            //categories are footnotes
            {
                // Layout example: category "Core" with footnote "*" and text X gives a line "Core"
                // followed by "*: X". A blank line separates categories.
                StringBuilder categoryNotes = new StringBuilder();
                {
                    XElement categories = XMLUtil.getMandatoryElement(doc.Root, "categories");
                    var categoryElements = categories.Elements("category");
                    foreach (var category in categoryElements)
                    {
                        string name = XMLUtil.getStringAttribute(category, "name", null);
                        // A category without a name is skipped together with its footnotes.
                        if (String.IsNullOrEmpty(name))
                            continue; //will also give category sort
                        if (categoryNotes.Length > 0)
                            categoryNotes.AppendLine();
                        categoryNotes.AppendLine(name);
                        var footnotes = category.Elements("footnote");
                        foreach (var footnote in footnotes)
                        {
                            name = XMLUtil.getStringAttribute(footnote, "name", null);
                            string value = footnote.Value;

                            // A footnote with no name appends nothing here, so its line starts
                            // with ": ".
                            categoryNotes.Append(name);
                            categoryNotes.Append(": ");
                            categoryNotes.AppendLine(value);
                        }
                    }

                    // Notes are replaced only when at least one named category exists. Otherwise
                    // the secret notes copied from the cloned army stay as they were.
                    if (categoryNotes.Length > 0)
                    {
                        abArmy.Notes.MainSecret.Secret = categoryNotes.ToString();
                    }
                }
            }
            
        }

        //squad name="Lord Kroak" models="Lord Kroak mounted on the Skink Prince" costvalue="225.0"
        void ParseSquad(XElement squad)
        {
            // Each squad yields at most one unit, named "Untitled" if it has no name. A squad with
            // no unit element fails Parse and is skipped.
            ABUnit unit = new ABUnit();
            unit.GameType = _gameType;
            unit.SquadName = XMLUtil.getStringAttribute(squad, "name", "Untitled");
            // "models" describes the squad in words, so it holds a count only sometimes
            int numModels;
            unit.SquadNumModels = Int32.TryParse(XMLUtil.getStringAttribute(squad, "models", null), out numModels) ? numModels : 0;
            unit.SquadPoints = (int)XMLUtil.getDoubleAttribute(squad, "costvalue", 0);


            XElement unitEl = XMLUtil.getElement(squad, "unit");
            if(unit.Parse(unitEl))
            {
                BcUnit ogUnit = unit.Convert();
                if(ogUnit != null)
                {
                    // The unit is tied to the working clone, whose contents reach the caller's
                    // army through CopyFrom.
                    ogUnit.Army = abArmy;
                    abArmy.AddUnit(ogUnit);
                }
            }
        }


    }
}
