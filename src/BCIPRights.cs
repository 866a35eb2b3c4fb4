/*
 * Holds an ordered list of IP rights and a list of licenses, and supports deep copying, merging,
 * lookup and reordering. Both lists are read and written under one "iprights" XML element. Append
 * merges another set: it clones each incoming item and replaces any existing item with the same
 * TemplateName, otherwise it appends the clone. AddDefaultIPRights seeds an empty set from user
 * settings by cloning entries found in the shared BcConfig.Instance.IpRights. GameSystems and
 * LicensesHuman build fresh name lists for display, each headed by a "none" sentinel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Xml.Linq;
namespace lanbevo
{
    public class BCIPRights : ICloneable
    {
        private ObservableCollection<BCIPRight> rights;
        private ObservableCollection<BCIPLicense> licenses;

        public ObservableCollection<BCIPRight> Rights { get { return rights; } }
        public ObservableCollection<BCIPLicense> Licenses { get { return licenses; } }

        /// <summary>
        /// Only rights are counted. A set that holds licenses but no rights reports empty.
        /// </summary>
        public Boolean IsEmpty { get { return rights.Count == 0; } }

        public BCIPRights() 
        {
            rights = new ObservableCollection<BCIPRight>();
            licenses = new ObservableCollection<BCIPLicense>();
        }

        /// <summary>
        /// Deep copy: every right and license is cloned, so editing the copy leaves this instance
        /// unchanged.
        /// </summary>
        public object Clone() 
        {
            BCIPRights r = new BCIPRights();
            foreach (BCIPRight x in rights)
            {
                r.rights.Add((BCIPRight)x.Clone());
            }
            foreach (BCIPLicense x in licenses)
            {
                r.licenses.Add((BCIPLicense)x.Clone());
            }

            return r;
        }

        public void Add(BCIPRight v) { rights.Add(v); }

        public string AsText()
        {
            StringBuilder sb = new StringBuilder();

            foreach (BCIPRight x in rights)
            {
                // The separator goes before every entry but the first, so two rights give "A\r\nB"
                // with no trailing line break.
                if (sb.Length > 0) { sb.Append("\r\n"); }
                sb.Append(x.AsText());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds each right's HTML to a list shared across calls. It skips any string already
        /// present under a case-insensitive, invariant-culture comparison: for example,
        /// "&lt;b&gt;X&lt;/b&gt;" is skipped when "&lt;B&gt;x&lt;/B&gt;" is already in the list.
        /// </summary>
        public void AddHTMLRights(ref List<string> htmlRightsStrings)
        {
            Boolean found;
            string s;
            foreach (BCIPRight r in rights)
	        {
                found = false;
                s = r.AsHTML();
                foreach (string x in htmlRightsStrings)
                {
                    if (String.Compare(x, s, true, System.Globalization.CultureInfo.InvariantCulture) == 0 )
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    htmlRightsStrings.Add(s);
                }
	        }
        }

        public override string ToString() { return AsText(); }

        /// <summary>
        /// Stores a clone of v in place of the first license with the same TemplateName, or appends
        /// the clone when none matches. The caller's object is never stored itself.
        /// </summary>
        void AddOrReplaceTemplate(BCIPLicense v)
        {
            BCIPLicense copy = (BCIPLicense)v.Clone();

            for (int i = 0; i < licenses.Count; i++)
			{
                if (v.TemplateName == licenses[i].TemplateName)
                {
                    licenses[i] = copy;
                    return;
                }
			}
            licenses.Add(copy);
            return;
        }
        /// <summary>
        /// Same replace-or-append rule as the license overload, applied to rights. Replacing in
        /// place keeps the matched right's position in the list.
        /// </summary>
        void AddOrReplaceTemplate(BCIPRight v)
        {
            BCIPRight copy = (BCIPRight)v.Clone();

            for (int i = 0; i < rights.Count; i++)
			{
                if (v.TemplateName == rights[i].TemplateName)
                {
                    rights[i] = copy;
                    return;
                }
			}
            rights.Add(copy);
            return;
        }

        /// <summary>
        /// Merges rhs into this set. With templatesOnly true, only items whose IsTemplate is set
        /// are taken. Returns true if any item was added or replaced, and false for a null rhs or
        /// when nothing qualified.
        /// </summary>
        public Boolean Append(BCIPRights rhs, Boolean templatesOnly)
        {
            Boolean added = false;
            if (rhs == null) { return false; }

            foreach (BCIPRight x in rhs.rights)
            {
                if (templatesOnly == false || x.IsTemplate)
                {
                    AddOrReplaceTemplate(x);
                    added = true;
                }
            }
            foreach (BCIPLicense x in rhs.licenses)
            {
                if (templatesOnly == false || x.IsTemplate)
                {
                    AddOrReplaceTemplate(x);
                    added = true;
                }
            }
           
            return added;
        }

        /// <summary>
        /// This lookup and the three below compare names exactly, so case matters. Each returns the
        /// first match, or null when none matches.
        /// </summary>
        public BCIPRight FindRight(String name)
        {
            foreach (BCIPRight r in rights)
            {
                if (r.TemplateName == name) { return r; }
            }
            return null;
        }

        public BCIPRight FindRightBySystemName(String name)
        {
            foreach (BCIPRight r in rights)
            {
                if (r.SystemName == name) { return r; }
            }
            return null;
        }

        public BCIPLicense FindLicense(String name)
        {
            foreach (BCIPLicense r in licenses)
            {
                if (r.TemplateName == name) { return r; }
            }
            return null;
        }

        public BCIPLicense FindLicenseBySystemName(String name)
        {
            foreach (BCIPLicense r in licenses)
            {
                if (r.SystemName == name) { return r; }
            }
            return null;
        }

        /// <summary>
        /// Moves the right at index one step up (direction &lt; 0) or down (direction &gt; 0) and
        /// returns its new index, or -1 when no move happens. With 3 rights: index 2 and direction
        /// -1 give 1; index 2 and direction +1 give -1 because it is already last; direction 0 or
        /// index -1 also give -1.
        /// </summary>
        public int ChangeRightOrder(int index, int direction)
        {
            int newIndex = -1;

            if (direction < 0)
            {
                if (index > 0 && index < rights.Count)
                {
                    newIndex = index - 1;
                }
            }
            else if (direction > 0)
            {
                if (index >= 0 && index < rights.Count - 1)
                {
                    newIndex = index + 1;
                }
            }
            if (newIndex != -1)
            {
                BCIPRight r = rights[index];
                // Removing before inserting means newIndex applies to the shortened list, and the
                // item still lands one step away. With 3 items, index 1 moving down is removed,
                // then inserted at 2, the new end.
                rights.RemoveAt(index);
                rights.Insert(newIndex, r);
            }
            return newIndex;
        }

        /// <summary>
        /// Built anew on every read, so changes to the returned collection do not touch this set.
        /// The NO_STANDARD_GAME sentinel comes first, followed by each game-system right that has a
        /// SystemName.
        /// </summary>
        public ObservableCollection<string> GameSystems
        {
            get
            {
                ObservableCollection<string> systems = new ObservableCollection<string>();
                systems.Add(BCIPRight.NO_STANDARD_GAME);
                foreach (BCIPRight r in rights)
                {
                    if (r.Item == BCIPRight.ItemType.GameSystem && r.SystemName != null) { systems.Add(r.SystemName); }
                }
                return systems;
            }
        }

        public ObservableCollection<string> LicensesHuman
        {
            get
            {
                ObservableCollection<string> ret = new ObservableCollection<string>();
                // The sentinel comes first, then each license's SystemName; null names are
                // skipped.
                ret.Add(BCIPLicense.NO_LICENSE_SPECIFIED);
                foreach (BCIPLicense r in licenses)
                {
                    if (r.SystemName != null) { ret.Add(r.SystemName); }
                }
                return ret;
            }
        }

        /// <summary>
        /// Only fills an empty rights list. When a name is set, the right found under
        /// BASIC_REPORT_ATTRIBUTION is cloned and given the owner name and URL. Its license is
        /// copied from the license matching the YourLicense setting, or cleared if none matches. A
        /// right whose SystemName matches the YourGameSystem setting is then cloned in too.
        /// </summary>
        public void AddDefaultIPRights()
        {
            if (this.rights.Count > 0) { return; }

            string name = Properties.Settings.Default.YourName;
            string url = Properties.Settings.Default.YourURL;
            string licenseName = Properties.Settings.Default.YourLicense;
            if (name != null && name.Length > 0)
            {
                BCIPRight r = BcConfig.Instance.IpRights.FindRight(BCIPRight.BASIC_REPORT_ATTRIBUTION);
                if (r != null)   // should not need to test
                {
                    // Cloned so that setting the owner details does not change the shared entry in
                    // BcConfig.
                    BCIPRight right = (BCIPRight)r.Clone();
                    right.IpOwner = name;
                    right.OwnerURL = url;
                    BCIPLicense license = BcConfig.Instance.IpRights.FindLicenseBySystemName(licenseName);
                    if (license != null)
                    {
                        right.License.Copy(license);
                    }
                    else
                    {
                        right.License.Clear();
                    }
                    this.Add(right);
                }
            }
            String sys = Properties.Settings.Default.YourGameSystem;
            if (sys != null && sys.Length > 0)
            {
                BCIPRight r = BcConfig.Instance.IpRights.FindRightBySystemName(sys);
                if (r != null)
                {
                    this.Add((BCIPRight)r.Clone());
                }
            }
        }
        #region data File Reading and Writing
        // Note: While xml elements CAN contain spaces in the element name, the names of the elements in this file internally do NOT.
        public void SaveXML(XElement elparent)
        {
            // The count attribute records rights only; licenses follow the rights as sibling
            // children.
            XElement el = new XElement("iprights", (new XAttribute("count", rights.Count.ToString())));
            foreach (BCIPRight r in rights)
            {
                r.SaveXML(el);
            }
            foreach ( BCIPLicense l in licenses)
            {
                l.SaveXML(el);
            }
            elparent.Add(el);
        }

        public void LoadXML(XElement elparent)
        {
            // Rights and licences are cleared first. Items whose LoadXML returns false are skipped.
            rights.Clear();
            licenses.Clear();
            XElement el = XMLUtil.getElement(elparent, "iprights");
            // With no "iprights" element, both lists are left empty.
            if (el != null)
            {
                IEnumerable<XElement> rs = el.Elements("ipright");
                foreach (XElement elright in rs)
                {
                    BCIPRight right = new BCIPRight();
                    if (right.LoadXML(elright) == true)
                    {
                        this.rights.Add(right);
                    }
                }
                IEnumerable<XElement> ls = el.Elements("license");
                foreach (XElement ellicense in ls)
                {
                    BCIPLicense lic = new BCIPLicense();
                    if (lic.LoadXML(ellicense) == true)
                    {
                        this.licenses.Add(lic);
                    }
                }
            }
        }
        #endregion

    }


}
