/*
 * Holds the program's configuration as one shared object: army templates, IP rights, unit
 * categories, scenarios and hint states, plus a display profile set that is only created here.
 * Load empties the lists, lists .xml files through the path manager from the user config
 * directory, sorts them, lets each file add what it holds, then calls Recalc to rebuild the name
 * list and the edit-item copies that the UI binds to. Each army template is written to its own
 * path, which the file rewrite shares with any other template from that path. SaveDefault writes
 * the remaining settings to the default config file. Most public methods log errors and then
 * either swallow them or rethrow them with a short message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;

namespace lanbevo
{
    #region BcConfig

    /// <summary>
    /// Config sinlgeton
    /// </summary>
    internal class BcConfig
    {
        /// <summary>
        /// Created once by the static field initializer. Every caller shares this object and its
        /// collections, so bindings to the collections see every change.
        /// </summary>
        public static BcConfig Instance { get { return instance; } }
        private static readonly BcConfig instance = new BcConfig();

        /// <summary>
        /// Holds names only and is rebuilt from the template list by Recalc. There is no setter, so
        /// bindings keep the same collection.
        /// </summary>
        public ObservableCollection<String> ArmyTemplateNames { get { return armyTemplateNames; } }
        public BCIPRights IpRights { get { return ipRights; } set { ipRights = value; } }
        /// <summary>
        /// The setter replaces the collection. The WithEditItem copy only follows it after Recalc
        /// runs.
        /// </summary>
        public ObservableCollection<string> UnitCategories { get { return unitCategories; } set { unitCategories = value; } }
        public ObservableCollection<string> UnitCategoriesWithEditItem { get { return unitCategoriesWithEditItem; } }
        public ObservableCollection<string> Scenarios { get { return scenarios; } set { scenarios = value; } }
        public ObservableCollection<string> ScenariosWithEditItem { get { return scenariosWithEditItem; } }
        public BcDisplayProfileSet VisualDisplayProfile { get { return visualDisplayProfile; } }

        private BCIPRights ipRights;
        private ObservableCollection<String> armyTemplateNames;
        /// <summary>
        /// The templates themselves. Each one carries the file path it was loaded from or saved to,
        /// and that path decides which file it is written back to.
        /// </summary>
        private List<BcArmy> armyTemplates;
        private ObservableCollection<string> unitCategories;
        private ObservableCollection<string> unitCategoriesWithEditItem;
        private ObservableCollection<string> scenarios;
        private ObservableCollection<string> scenariosWithEditItem;
        private BcDisplayProfileSet visualDisplayProfile;

        /// <summary>
        /// CompareConfigFilesRename sorts paths containing these names after all other paths.
        /// SaveDefault writes to the first name.
        /// </summary>
        const string DEFAULTCONFIGFILE = "battchronconf.xml";
        const string DEFAULTSTDCONFIGFILE = "battchronstdconf.xml";

        public static void Init()
        {
        }

        /// <summary>
        /// If an allocation throws, the error is only logged, and the shared instance keeps
        /// whichever fields were set before the failure.
        /// </summary>
        private BcConfig()
        {
            try
            {
                this.ipRights = new BCIPRights();
                this.armyTemplateNames = new ObservableCollection<String>();
                this.armyTemplates = new List<BcArmy>();
                this.unitCategories = new ObservableCollection<string>();
                this.unitCategoriesWithEditItem = new ObservableCollection<string>();
                this.scenarios = new ObservableCollection<string>();
                this.scenariosWithEditItem = new ObservableCollection<string>();
                this.visualDisplayProfile = new BcDisplayProfileSet();
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
            }
        }

        public void Load()
        {
            try
            {
                // Clear resets templates, names, categories and scenarios only. IP rights and hint
                // states keep their current values, and the files then add to them or overwrite
                // them.
                Clear();
                // this is ordered but not required
                List<string> configFiles = BcPathManager.ListFilesInLocations(BcPathManager.Instance.UserConfDir, true, ".xml", false);
                // Sorting puts the two default files last. LoadArmyTemplates and LoadStringList
                // skip entries that are already present, so a template name in a user file wins
                // over the same name in a default file.
                configFiles.Sort(CompareConfigFiles);

                foreach (string configFile in configFiles)
                {
                    // LoadConfigFile catches its own errors, so a bad file is logged and the loop
                    // goes on with the next one.
                    LoadConfigFile(configFile);
                }
                // Without this step the name list and the edit-item copies would still show the
                // data from before the load.
                Recalc();
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
            }
        }

        /// <summary>
        /// This function gives the sort key used for sorting Config files in such a way that
        /// the default config files get sorted behind all others.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static String CompareConfigFilesRename(String a)
        {
            // A path ending in battchronconf.xml becomes "ZZZZZZZZZZA" plus the path, and one
            // ending in battchronstdconf.xml gets the B prefix. Both then sort after ordinary
            // paths, with the A file ahead of the B file.
            if (a.IndexOf(DEFAULTCONFIGFILE) > 0)
            {
                return "ZZZZZZZZZZA" + a;
            }
            else if (a.IndexOf(DEFAULTSTDCONFIGFILE) > 0)
            {
                return "ZZZZZZZZZZB" + a;
            }
            // good enough
            return a;
        }

        /// <summary>
        /// Comparison used by List.Sort. It maps both paths to their sort keys and compares them
        /// with String.CompareTo, which is culture-sensitive.
        /// </summary>
        public static int CompareConfigFiles(String a, String b)
        {
            a = CompareConfigFilesRename(a);
            b = CompareConfigFilesRename(b);
            return a.CompareTo(b);
        }

        /// <summary>
        /// Save the default config values
        /// </summary>
        public void SaveDefault()
        {
            try
            {
                // Refreshes the derived lists first. The saved content comes from SaveCoreXML,
                // which does not include army templates.
                Recalc();
                string path = Path.Combine(BcPathManager.Instance.UserConfDir, DEFAULTCONFIGFILE);
                XDocument doc = this.SaveCoreXML();
                doc.Save(path);
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
                // The original exception is kept only in the log, and callers get this generic
                // message.
                throw new Exception("An error occured saving the config file, see the log file for details");
            }
        }

        /// <summary>
        /// The WithEditItem copies are not touched here; Recalc brings them back in line with the
        /// lists.
        /// </summary>
        private void Clear()
        {
            this.armyTemplates.Clear();
            this.armyTemplateNames.Clear();
            this.unitCategories.Clear();
            this.scenarios.Clear();
        }

        public void Recalc()
        {
            this.armyTemplateNames.Clear();
            foreach (BcArmy army in this.armyTemplates)
            {
                this.armyTemplateNames.Add(army.Name);
            }
            // The edit entry always comes last and exists only in the ...WithEditItem copies, so
            // saving unitCategories or scenarios never writes it. Call Recalc after changing
            // UnitCategories or Scenarios. A copy is refilled only when its list changed, as
            // clearing it empties the selection of the combos bound to it.
            RefillWithEditItem(this.unitCategoriesWithEditItem, this.unitCategories, "<Edit Categories>");
            RefillWithEditItem(this.scenariosWithEditItem, this.scenarios, "<Edit Scenarios>");
        }

        private static void RefillWithEditItem(ObservableCollection<string> withEditItem, ObservableCollection<string> list, string editItem)
        {
            // Example: for the list [A, B], a copy holding [A, B, <Edit Categories>] matches, so
            // nothing is cleared. Any difference rebuilds the whole copy.
            if (!withEditItem.SequenceEqual(list.Append(editItem)))
            {
                withEditItem.Clear();
                foreach (string s in list)
                {
                    withEditItem.Add(s);
                }
                withEditItem.Add(editItem);
            }
        }

        #region army templates

        /// <summary>
        /// A linear search by exact, case-sensitive name that returns the first match. It returns
        /// null for a null name or an unknown name.
        /// </summary>
        public BcArmy ArmyTemplate(string name)
        {
            if (name != null)
            {
                foreach (BcArmy army in this.armyTemplates)
                {
                    if (army.Name == name)
                    {
                        return army;
                    }
                }
            }
            return null;
        }

        public void DeleteArmyTemplate(string name)
        {
            try
            {
                BcArmy army = this.ArmyTemplate(name);
                if (army == null)
                {
                    throw new Exception("Could not find army template: " + name);
                }
                // The file is changed before the list entry is removed, so if that throws, the
                // template stays listed. The other templates and sections of the file are kept.
                XDocument xdoc = File.Exists(army.TemplateFilePath) ? XDocument.Load(army.TemplateFilePath) : new XDocument(new XElement("battchron"));
                xdoc.Root.Elements("armytemplates").Elements("army").Where(el => XMLUtil.getElementTextValue(el, "name") == name).Remove();
                // The file is kept if it still holds any section other than metadata, counting
                // armytemplates only while it has children. Example: a file holding only metadata
                // and an now-empty armytemplates is deleted, but a file that also holds scenarios
                // is saved.
                if (xdoc.Root.Elements().Any(el => el.Name != "metadata" && (el.Name != "armytemplates" || el.HasElements)))
                {
                    xdoc.Save(army.TemplateFilePath);
                }
                else
                {
                    File.Delete(army.TemplateFilePath);
                }
                this.armyTemplates.Remove(army);

                String msg = "Deleted army template: " + name;
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, msg);
                this.Recalc();
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
                // Rethrown with the inner message appended, so the caller can show the reason.
                throw new Exception("Error occured deleting the army template.\n" + exc.Message.ToString());
            }
        }

        public void SaveArmyTemplate(BcArmy army)
        {
            try
            {
                // check nulls
                if (army == null)
                    throw new Exception("null army");

                // force it to be a template
                army.IsTemplate = true;

                // check if valid
                army.ValidityCheck();

                // determine if this is an edit or an add, this affects the checks we do.
                bool isEdit = false;
                // An edit means this very object is already in the list; the test compares
                // references, not names.
                foreach (BcArmy a in this.armyTemplates)
                {
                    if (a == army)
                    {
                        isEdit = true;
                        break;
                    }
                }

                // see if there is a template with this name already
                BcArmy existing = this.ArmyTemplate(army.Name);
                if (existing != null)
                {
                    // if this is an add then we always have a problem
                    // if it is an edit then we check that this is the edited object
                    if (existing != army || (!isEdit))
                    {
                        throw new Exception("There is already an army template with the name: " + army.Name);
                    }
                }

                // determine the path to save to
                if (army.TemplateFilePath == null)
                {
                    String filepath = "";
                    // The file name is tried as the cleaned name plus .xml, then with 2, 3 and so
                    // on appended. Example: if Foo.xml exists but Foo2.xml does not, Foo2.xml is
                    // used.
                    for (int i = 1; i < 1000; i++)
                    {
                        String filename = BcCommonUtils.CleanPathString(army.Name);
                        if (i > 1)
                        {
                            filename += i.ToString();
                        }
                        filename += ".xml";
                        filepath = Path.Combine(BcPathManager.Instance.UserConfDir, filename);
                        if (File.Exists(filepath) == false)
                        {
                            break;
                        }
                        // Reached only when the file for i = 999 also exists.
                        if (i == 999)
                        {
                            throw new Exception("Could not generate file name for: " + army.Name);
                        }
                    }
                    // The path stays with the army, so later saves of it write to the same file.
                    army.TemplateFilePath = filepath;
                }

                // save to file in user area
                this.SaveArmyTemplateFile(army);

                // add to list of known files if necessary
                if (isEdit == false)
                {
                    // The army is added only after the file write succeeds, so a failed save
                    // leaves the list unchanged.
                    this.armyTemplates.Add(army);
                }

                String msg = "Saved army template: " + army.Name;
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, msg);
                this.Recalc();
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
                throw new Exception("Error occured saving the army template.\n" + exc.Message.ToString());
            }
        }

        private void SaveArmyTemplateFile(BcArmy army)
        {
            XDeclaration xDeclaration = new XDeclaration("1.0", "UTF-8", "yes");
            XDocument xdoc = new XDocument(xDeclaration, new object[]
            {
                new XElement("battchron",
                    new XAttribute("creator",BcPathManager.BCPROGNAME),
                    new XAttribute("version",BcPathManager.ProgramVersion()),
                    new XElement("metadata",
                        new XElement("link",
                            new XAttribute("href",BcPathManager.BCWEBADDRESS),
                            new XElement("text",BcPathManager.BCPROGNAME + " Home"))),
                    new XAttribute("purpose","config"))
            });

            // parent element for the army and the other templates loaded from the same file
            XElement elroot = new XElement("armytemplates");
            // The file is rebuilt from memory: every other template that shares this path is
            // written first, so the saved army ends up last in the file.
            foreach (BcArmy other in this.armyTemplates)
            {
                if (other != army && other.TemplateFilePath == army.TemplateFilePath)
                {
                    other.SaveXML(elroot);
                }
            }
            // army
            army.SaveXML(elroot);
            // save the root element to the xdoc, with the file's other sections
            xdoc.Root.Add(elroot);
            if (File.Exists(army.TemplateFilePath))
            {
                // Sections other than metadata and armytemplates are copied from the file on disk,
                // so settings kept in the same file survive. The old metadata and templates are
                // dropped because they were written fresh above.
                xdoc.Root.Add(XDocument.Load(army.TemplateFilePath).Root.Elements().Where(el => el.Name != "metadata" && el.Name != "armytemplates"));
            }

            // save the xdoc to file
            xdoc.Save(army.TemplateFilePath);
        }

        private XDocument SaveCoreXML()
        {
            XDeclaration xDeclaration = new XDeclaration("1.0", "UTF-8", "yes");
            XDocument xdoc = new XDocument(xDeclaration, new object[]
            {
                new XElement("battchron",
                    new XAttribute("creator",BcPathManager.BCPROGNAME),
                    new XAttribute("version",BcPathManager.ProgramVersion()),
                    new XElement("metadata",
                        new XElement("link",
                            new XAttribute("href",BcPathManager.BCWEBADDRESS),
                            new XElement("text",BcPathManager.BCPROGNAME + " Home"))),
                    new XAttribute("purpose","config"))
            });

            // Army templates are not written here, since they are saved through SaveArmyTemplate
            // to their own paths.
            this.ipRights.SaveXML(xdoc.Root);
            this.SaveStringList(xdoc.Root, ref this.unitCategories, "unitCategories", "unitCategory");
            this.SaveStringList(xdoc.Root, ref this.scenarios, "scenarios", "scenario");
            this.SaveHints(xdoc.Root);

            return xdoc;
        }


        #endregion

        private void LoadConfigFile(string path)
        {
            try
            {
                XDocument xdoc = XDocument.Load(path);
                // LocalName ignores any namespace on the root element.
                if (xdoc.Root.Name.LocalName != "battchron")
                {
                    throw new XmlException("not a valid Battchron file");
                }
                String purpose = XMLUtil.getMandatoryAttribute(xdoc.Root, "purpose");
                if (purpose != "config")
                {
                    // Files with any other purpose reach the catch below and are logged as errors
                    // too.
                    throw new XmlException("ignore, not a config file");
                }

                LoadIPRights(xdoc.Root);
                LoadArmyTemplates(xdoc.Root, path);
                LoadStringList(xdoc.Root, ref this.unitCategories, "unitCategories", "unitCategory");
                LoadStringList(xdoc.Root, ref this.scenarios, "scenarios", "scenario");
                LoadHints(xdoc.Root);
            }
            catch (Exception exc)
            {
                String msg = "Error loading file: '" + path + "'";
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc, msg);
            }
        }

        private void LoadIPRights(XElement elparent)
        {
            BCIPRights rights = new BCIPRights();
            rights.LoadXML(elparent);
            if (rights.IsEmpty == false)
            {
                // Empty rights are skipped, so a file without rights adds nothing to the shared
                // rights.
                this.ipRights.Append(rights, true);
            }
        }
        private void LoadArmyTemplates(XElement elparent, string path)
        {
            XElement eltop = XMLUtil.getElement(elparent, "armytemplates");
            if (eltop != null)
            {
                foreach (XElement el in eltop.Elements("army"))
                {
                    BcArmy army = new BcArmy(null, 0);
                    army.LoadXMLElement(el);

                    // template name is not a mandatory attribute and is not saved within army
                    //  so we always set it
                    army.TemplateFilePath = path;
                    army.IsTemplate = true;
                    // A failing check throws out of this method. Later armies in the same file are
                    // then not loaded, while those already added stay.
                    army.ValidityCheck();

                    // The first loaded template wins. A later one with the same name is dropped
                    // without a message.
                    if (this.ArmyTemplate(army.Name) == null)
                    {
                        this.armyTemplates.Add(army);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each non-empty item text that is not already in the list, keeping file order.
        /// Example: items A, B, A read into a list that already holds B add only A.
        /// </summary>
        private void LoadStringList(XElement elparent, ref ObservableCollection<string> list, string groupName, string itemName)
        {
            XElement eltop = XMLUtil.getElement(elparent, groupName);
            if (eltop != null)
            {
                foreach (XElement el in eltop.Elements(itemName))
                {
                    String s = el.Value.ToString();
                    if (s != null && s.Length > 0)
                    {
                        bool bfound = false;
                        foreach (string s1 in list)
                        {
                            if (s1 == s)
                            {
                                bfound = true;
                            }
                        }
                        if (bfound == false)
                        {
                            list.Add(s);
                        }
                    }
                }
            }
        }

        private void SaveStringList(XElement elparent, ref ObservableCollection<string> list, string groupName, string itemName)
        {
            // An empty list writes no group element at all.
            if (list.Count > 0)
            {
                XElement groupel = new XElement(groupName);
                foreach (string s in list)
                {
                    XMLUtil.AddElementValue(groupel, itemName, s);
                }
                elparent.Add(groupel);
            }
        }

        private void LoadHints(XElement elparent)
        {
            try
            {
                XElement eltop = XMLUtil.getElement(elparent, "hints");
                if (eltop != null)
                {
                    foreach (XElement el in eltop.Elements("hint"))
                    {
                        // A missing or malformed attribute throws into the catch. The catch shows
                        // all hints again, undoing any hints set earlier in this loop.
                        int id = XMLUtil.getMandatoryIntegerAttribute(el, "id");
                        bool state = XMLUtil.getMandatoryBoolAttribute(el, "s");
                        BcHints.SetShowHint((BcHints.eHints)id, state);
                    }
                }
            }
            catch
            {
                BcHints.ReShowAllHints();
            }
        }



        private void SaveHints(XElement elparent)
        {
            XElement eltop = new XElement("hints");
            // Only suppressed hints are written, so every "s" attribute holds the false state.
            // Hints that are absent from a file keep their current state when it is loaded.
            foreach (BcHints.eHints hint in Enum.GetValues(typeof(BcHints.eHints)))
            {
                // save only those hints that the user has suppressed
                if (BcHints.IsShowHint(hint) == false)
                {
                    eltop.Add(new XElement("hint",
                               new XAttribute("id", (int)hint),
                               new XAttribute("s", XMLUtil.convertBool(BcHints.IsShowHint(hint)))));
                }
            }
            // The hints element is added even when it is empty.
            elparent.Add(eltop);
        }
    }


    #endregion
}
