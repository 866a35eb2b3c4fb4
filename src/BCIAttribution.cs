using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Net;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// Does subsitution for parameters in a license
    /// {owner} with the name of the owner
    /// {ownerurl} with <a> tag and link for owner url
    /// {licenseurl} with <a> tag and link for license url
    /// {endlink} with </a>
    /// {itemtype} with a description of the item type
    /// </summary>
    public class BCIParameterSubstitutionEvaluator
    {
        const string pOWNER = "{OWNER}";
        const string pOWNERURL = "{OWNERURL}";
        const string pLICENSEURL = "{LICENSEURL}";
        const string pENDLINK = "{ENDLINK}";
        const string pITEMTYPE = "{ITEMTYPE}";
        public enum eType { Text, HTML };
        private eType type;
        private BCIPRight ipRight;
        private bool lastLinkValid = false;

        public BCIParameterSubstitutionEvaluator(BCIPRight ipRightParam, eType t)
        {
            ipRight = ipRightParam;
            type = t;
        }

        public static string Replace(string text, BCIPRight ipRightParam, eType type)
        {
            // A null right or null text comes back as is, so callers such as AsText may append
            // null, which StringBuilder treats as nothing.
            if (ipRightParam == null || text == null)
                return text;
            // A fresh evaluator is made for each call because ReplaceCC keeps state in
            // lastLinkValid; sharing one across strings would let an open link from one notice
            // control {ENDLINK} in the next.
            BCIParameterSubstitutionEvaluator evaluator = new BCIParameterSubstitutionEvaluator(ipRightParam, type);
            MatchEvaluator m = new MatchEvaluator(evaluator.ReplaceCC);
            // Placeholders are any word characters in braces, so an unknown name such as {foo}
            // also matches and ReplaceCC hands it back unchanged.
            return Regex.Replace(text, @"\{\w+\}", m);
        }

        public string ReplaceCC(Match m)
        {
            // Matching ignores case under the invariant culture, so {owner}, {Owner} and {OWNER}
            // all resolve the same way.
            if (String.Compare(pOWNER, m.Value, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                // owner is plain text, so it is only encoded when producing HTML
                if (type == eType.HTML)
                    return WebUtility.HtmlEncode(ipRight.IpOwner);
                // In text mode the owner is returned raw, and a null owner yields null, which
                // Regex.Replace writes as an empty string.
                return ipRight.IpOwner;
            }
            else if (String.Compare(pOWNERURL, m.Value, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                // Links are only emitted for HTML; a missing URL gives an empty string and leaves
                // lastLinkValid untouched, so the matching {ENDLINK} is dropped too.
                if (type == eType.Text || ipRight.OwnerURL == null)
                    return "";
                else
                {
                    lastLinkValid = true;
                    return "<a href=\"" + WebUtility.HtmlEncode(ipRight.OwnerURL) + "\">";
                }

            }
            else if (String.Compare(pLICENSEURL, m.Value, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                // License is checked for null as well as its URL, since a right's license could be
                // absent in other paths.
                if (type == eType.Text || ipRight.License == null || ipRight.License.LicenseURL == null)
                    return "";
                else
                {
                    lastLinkValid = true;
                    return "<a href=\"" + WebUtility.HtmlEncode(ipRight.License.LicenseURL) + "\">";
                }
            }
            else if (String.Compare(pENDLINK, m.Value, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                // {ENDLINK} only closes a tag when an {OWNERURL} or {LICENSEURL} opened one, which
                // keeps the HTML balanced. For "{OWNERURL}x{ENDLINK}" with no owner URL the result
                // is just "x".
                if (type == eType.Text || !lastLinkValid)
                    return "";
                else
                {
                    // The flag resets after closing, so a second {ENDLINK} without a new opening
                    // link gives nothing. Two openings in a row followed by one {ENDLINK} close
                    // only one tag.
                    lastLinkValid = false;
                    return "</a>";
                }
            }
            else if (String.Compare(pITEMTYPE, m.Value, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                return ItemTypeToDesc(ipRight.Item);
            }
            // Unrecognised placeholders are left in the output as written.
            return m.Value;

        }

        public static String ItemTypeToDesc(BCIPRight.ItemType itemtype)
        {
            switch (itemtype)
            {
                case BCIPRight.ItemType.Report:
                    return "The Report";
                case BCIPRight.ItemType.Component:
                    return "Component";
                case BCIPRight.ItemType.GameSystem:
                    return "Game System";
                case BCIPRight.ItemType.Text:
                    return "Text";
                case BCIPRight.ItemType.Image:
                    return "Image";
                case BCIPRight.ItemType.ItemInImage:
                    return "An Item in an image";
                default:
                    // An ItemType value outside the enum gives an empty description rather than
                    // throwing.
                    return "";
            }
        }

    }

    /// <summary>
    /// License for an IP Right, which can be filled in on a case by case basis, or can be pulled from a database.
    /// </summary>
    public class BCIPLicense : BcNotifyable, ICloneable
    {
        String title;
        String licenseURL;
        public const String NO_TEMPLATE = "None";
        public const String NO_LICENSE_SPECIFIED = "No License Specified";
        String templateName;
        String systemName;

        /// <summary>
        /// Null is stored in place of NO_TEMPLATE so that IsTemplate and SaveXML treat "None" as
        /// having no template. The getter reports NO_TEMPLATE for null.
        /// </summary>
        public string TemplateName
        {
            get { if (templateName == null) return NO_TEMPLATE; return templateName; }
            set
            {
                if (value == NO_TEMPLATE)
                    templateName = null;
                else
                    templateName = value;
            }
        }

        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        public String LicenseURL
        {
            get { return licenseURL; }
            set { licenseURL = value; }
        }

        /// <summary>
        /// A license counts as empty when it has no title; BCIPRight then neither shows nor saves
        /// it, even if a URL or system name is set.
        /// </summary>
        public bool IsEmpty
        {
            get { return title == null || title.Length == 0; }
        }

        public bool IsTemplate
        {
            get { return templateName != null && templateName.Length > 0; }
        }

        public String SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        public object Clone()
        {
            // All fields are strings, so a shallow field copy gives an independent license.
            BCIPLicense newobj = new BCIPLicense();
            newobj.title = this.title;
            newobj.systemName = this.systemName;
            newobj.licenseURL = this.licenseURL;
            newobj.templateName = this.templateName;
            // nothing on template string, since just a reference.
            return newobj;
        }

        public void Copy(BCIPLicense rhs)
        {
            // The backing field is copied directly, so a null template stays null instead of
            // passing through the setter.
            templateName = rhs.templateName;
            title = rhs.title;
            licenseURL = rhs.licenseURL;
            systemName = rhs.systemName;
            NotifyPropertyChanged();
        }

        public void Clear()
        {
            title = null;
            licenseURL = null;
            systemName = null;
            templateName = null;
            NotifyPropertyChanged();
        }

        public String AsText(BCIPRight ipRightParam)
        {
            StringBuilder ret = new StringBuilder();
            if (title != null)
                ret.Append(BCIParameterSubstitutionEvaluator.Replace(title, ipRightParam, BCIParameterSubstitutionEvaluator.eType.Text));
            if (licenseURL != null)
            {
                ret.Append(" [");
                ret.Append(licenseURL);
                ret.Append("]");
            }
            return ret.ToString();
        }

        /// <summary>
        /// Unlike AsText, the URL is not appended here; in HTML any link has to come from
        /// {LICENSEURL} in the title.
        /// </summary>
        public String AsHTML(BCIPRight ipRightParam)
        {
            StringBuilder ret = new StringBuilder();
            if (title != null)
                ret.Append(BCIParameterSubstitutionEvaluator.Replace(title, ipRightParam, BCIParameterSubstitutionEvaluator.eType.HTML));
            return ret.ToString();
        }

        public void SaveXML(XElement elparent)
        {
            XElement el = new XElement("license");
            if (templateName != null)
                XMLUtil.AddElementValue(el, "templateName", templateName);
            // The title is always written, even when null, while the other fields are written only
            // when set.
            XMLUtil.AddElementValue(el, "title", title);
            if (licenseURL != null)
                XMLUtil.AddElementValue(el, "licenseURL", licenseURL);
            if (systemName != null)
                XMLUtil.AddElementValue(el, "systemName", systemName);
            elparent.Add(el);
        }

        public bool LoadXMLParent(XElement elparent)
        {
            XElement el = XMLUtil.getElement(elparent, "license");
            return LoadXML(el);
        }

        public bool LoadXML(XElement el)
        {
            if (el != null)
            {
                // The setter is used here, so a stored "None" becomes null again.
                TemplateName = XMLUtil.getElementTextValue(el, "templateName");
                Title = XMLUtil.getElementTextValue(el, "title");
                LicenseURL = XMLUtil.getElementTextValue(el, "licenseURL");
                SystemName = XMLUtil.getElementTextValue(el, "systemName");
            }
            else
                Clear();
            return true;
        }

    }

    /// <summary>
    /// IP Right associated with a document, sling, artwork, or just about anything.  The IP right can include the
    /// owner of the item of which the right pertains (which need not be the creator,) 
    /// the ML/Eclipse system of which the ip belongs (since an ip might belong to a specific version of a game, like Dragon Warriors 1st
    /// edition) as well as an item type.  Although there is no validation here on the 
    /// item type (since this also looks at all the other stuff,) the restriction should be checked when adding IP to an item.  The 
    /// readme item should probably only have report, component, or game system in there.  This currently is unchecked
    /// 
    /// The IP Right also contains the license, which is either standard (such as CC-BY-SA) or a template definition with a custom license
    /// The templates are assumed to be in the BCTOR files (or if not standards, can be defined in BCTOR files or the License.xml file for the game.
    /// 
    /// The IP Rights handles parsing the rights notice into owner, if they are there, so the attribution or licence can be broken up a little bit better
    /// </summary>
    public class BCIPRight : BcNotifyable, ICloneable
    {
        public enum ItemType { Report, Component, GameSystem, Text, Image, ItemInImage };

        ItemType item = ItemType.Component;

        String ipOwner;

        String attribution;

        String notes;

        public const String NO_STANDARD_GAME = "No Standard Game";

        public const String BASIC_REPORT_ATTRIBUTION = "Basic Report Attribution";

        String templateName;
        String systemName;

        String ownerURL;

        BCIPLicense license;

        public BCIPRight()
        {
            // A right always owns a license object, and Clone and Copy rely on it never being
            // null.
            license = new BCIPLicense();
        }

        public ItemType Item
        {
            get { return item; }
            set { item = value; }
        }

        public String TemplateName
        {
            get { return templateName; }
            set { templateName = value; }
        }

        public String IpOwner
        {
            get { return ipOwner; }
            set { ipOwner = value; }
        }

        // url for the owner, if there is one
        public String OwnerURL
        {
            get { return ownerURL; }
            set { ownerURL = value; }
        }

        public String Attribution
        {
            get { return attribution; }
            set { attribution = value; }
        }

        public String Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public String SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }

        public BCIPLicense License
        {
            get { return license; }
        }

        public bool IsTemplate
        {
            get { return templateName != null && templateName.Length > 0; }
        }

        public object Clone()
        {
            BCIPRight newobj = new BCIPRight();
            newobj.templateName = this.templateName;
            newobj.item = this.item;
            newobj.ipOwner = this.ipOwner;
            newobj.attribution = this.attribution;
            newobj.notes = this.notes;
            newobj.systemName = this.systemName;
            newobj.ownerURL = this.ownerURL;
            // The license is cloned instead of shared, so editing the copy's license leaves the
            // original alone.
            newobj.license = (BCIPLicense)this.license.Clone();
            return newobj;
        }

        public void Copy(BCIPRight rhs)
        {
            templateName = rhs.templateName;
            item = rhs.item;
            ipOwner = rhs.ipOwner;
            attribution = rhs.attribution;
            notes = rhs.notes;
            systemName = rhs.systemName;
            ownerURL = rhs.ownerURL;
            // The license is copied into the existing object rather than replaced, so anything
            // holding this right's License keeps seeing the current values.
            license.Copy(rhs.license);
            NotifyPropertyChanged();
        }

        public void ValidityCheck()
        {
            // right now no way of doing this.
        }

        public String AsText()
        {
            StringBuilder ret = new StringBuilder();
            // If attribution is null, Replace returns null and nothing is appended, so the text
            // may begin with the line break before the license.
            ret.Append(BCIParameterSubstitutionEvaluator.Replace(attribution, this, BCIParameterSubstitutionEvaluator.eType.Text));
            if (license != null && !license.IsEmpty)
            {
                ret.Append("\r\n");
                ret.Append(license.AsText(this));
            }
            return ret.ToString();
        }

        public String AsHTML()
        {
            StringBuilder ret = new StringBuilder();
            ret.Append("<p>");
            // The attribution is treated as HTML and not encoded; only the owner and URLs that are
            // substituted into it get encoded.
            ret.Append(BCIParameterSubstitutionEvaluator.Replace(attribution, this, BCIParameterSubstitutionEvaluator.eType.HTML));
            if (license != null && !license.IsEmpty)
            {
                ret.Append("<br />\r\n");
                ret.Append(license.AsHTML(this));
            }
            ret.Append("</p>");
            return ret.ToString();
        }

        public String TextValue
        {
            get
            {
                return AsText();
            }
        }

        public override String ToString()
        {
            return AsText();
        }

        public void SaveXML(XElement elparent)
        {
            XElement el = new XElement("ipright");
            if (templateName != null)
                XMLUtil.AddElementValue(el, "templateName", templateName);
            // The item type is saved by its enum name. LoadXML parses it back without regard to
            // case and throws if the name is unknown.
            XMLUtil.AddMandatoryElementCleanValue(el, "item", item.ToString("g"));
            if (systemName != null)
                XMLUtil.AddElementValue(el, "systemName", systemName);
            XMLUtil.AddElementValue(el, "ipOwner", ipOwner);
            XMLUtil.AddElementValue(el, "ownerURL", ownerURL);
            // An empty license is left out of the file; when loaded, the missing element clears
            // the license.
            if (!license.IsEmpty)
                license.SaveXML(el);
            XMLUtil.AddElementValue(el, "attribution", attribution);
            XMLUtil.AddElementValue(el, "notes", notes);
            elparent.Add(el);
        }

        public bool LoadXML(XElement el)
        {
            // Properties are assigned from the file even when elements are absent, so fields not
            // in the file replace the current values rather than keeping them.
            TemplateName = XMLUtil.getElementTextValue(el, "templateName");
            Item = (ItemType)Enum.Parse(typeof(ItemType), XMLUtil.getMandatoryElementTextValue(el, "item"), true);
            SystemName = XMLUtil.getElementTextValue(el, "systemName");
            IpOwner = XMLUtil.getElementTextValue(el, "ipOwner");
            OwnerURL = XMLUtil.getElementTextValue(el, "ownerURL");
            license.LoadXMLParent(el);
            Attribution = XMLUtil.getElementTextValue(el, "attribution");
            Notes = XMLUtil.getElementTextValue(el, "notes");
            return true;
        }
    }
}
