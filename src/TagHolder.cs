using System.Collections.Generic;
using System;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Text;
using System.Linq;

namespace lanbevo
{
    // a TagHolder class is responsible creating a single instance from a string that can be set as Tags for a Unit, ModelSet or a Model
    // it can also to a string that is displayed in the Edit Unit, Edit Model Set and Edit Model dialog boxes
    // finally can also provide the tags in a form to be saved as Xml
    public class TagHolder : ICloneable
    {
        List<string> tags;
        public TagHolder()
        {
            // Tags are kept in order; duplicates are not removed.
            tags = new List<string>();
        }

        // is this holder empty
        public bool IsEmpty
        {
            get { return tags.Count == 0; }
        }

        // clone this holder
        public object Clone()
        {
            TagHolder t = new TagHolder();
            foreach (string s in tags)
            {
                t.tags.Add(s);
            }

            return t;
        }

        // turn into a string to display in the Edit Unit, Edit Model Set and Edit Model dialog boxes
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in tags)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(s);
            }

            return sb.ToString();

        }

        // setg the tags from a ',' separated string - this is the legacy interface to the tags
        public void Set(string v)
        {
            // Every tag is stored lower case and trimmed; pieces that are blank after trimming are
            // dropped, so "A, ,b" gives "a" and "b".
            tags.Clear();
            if (v != null)
            {
                char[] c = { ',' };
                string[] list = v.Split(c, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in list)
                {
                    string ls = s.ToLower().Trim();
                    if (ls != null && ls.Length > 0)
                    {
                        tags.Add(ls);
                    }
                }

            }

        }

        // save in an Xml file as a set of tag elements
        public void SaveXML(XElement elparent)
        {
            // An empty holder writes no tags element at all, which LoadXML reads back as empty.
            if (IsEmpty == false)
            {
                XElement el = new XElement("tags");
                foreach (string val in tags)
                {
                    XMLUtil.AddElementValue(el, "tag", val);
                }

                elparent.Add(el);
            }
        }

        // load from an XML file tag elements
        public void LoadXML(XElement elparent)
        {
            // Cleared first, so a missing tags element leaves the holder empty rather than keeping
            // old values.
            tags.Clear();
            XElement el = XMLUtil.getElement(elparent, "tags");
            if (el != null)
            {
                IEnumerable<XElement> tagElements = el.Elements("tag");
                foreach (XElement tagElement in tagElements)
                {
                    string v = tagElement.Value.ToString();
                    if (v != null && v.Length > 0)
                    {
                        // Tags from XML are kept as stored, without lower casing or trimming.
                        tags.Add(v);
                    }
                }
            }
        }
    }

}
