/*
 * These static helpers read and write values in XElement trees. They use invariant-culture text
 * forms, with bools as "0" or "1" and dates in the "u" pattern. The parse methods turn malformed
 * text into XmlException naming the element. Mandatory getters throw when an element or attribute
 * is missing, while optional getters return a default or null. The writers produce the same text
 * forms the readers accept. convertStringToXML is the one entry point that swallows errors: it
 * logs them and returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;
using System.Windows.Media;

namespace lanbevo
{
    class XMLUtil
    {
        /// <summary>
        /// DTDs are prohibited and no resolver is set, so no external content is fetched. Any
        /// failure, from parsing or from a null input, is logged together with the input text, and
        /// null is returned. Callers must check for null.
        /// </summary>
        public static XElement convertStringToXML(string value)
        {
            XElement root = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XDocument doc;
                using (XmlReader reader = XmlReader.Create(new StringReader(value), settings))
                {
                    doc = XDocument.Load(reader);
                }
                root = doc.Root;
            }
            catch (Exception e)
            {
                root = null;
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, "Converting string to XML: " + e);
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "XML Conversion error: " + value);
            }
            return root;
        }

        /// <summary>
        /// Replacing "&amp;" first keeps the "&amp;" in the later "&amp;lt;" and "&amp;gt;" from
        /// being escaped again. Example: "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c". Quotes are
        /// left as they are.
        /// </summary>
        public static string htmlEntityEncode(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// The invariant culture keeps the decimal point a dot on machines whose culture uses a
        /// comma, so 1.5 is always written "1.5".
        /// </summary>
        public static string XMLString(double value)
        {
            return value.ToString("G", CultureInfo.InvariantCulture);
        }

        public static string XMLString(int value)
        {
            return value.ToString("G", CultureInfo.InvariantCulture);
        }

        public static string XMLString(bool value)
        {
            return convertBool(value);
        }

        /// <summary>
        /// The name argument only appears in the exception message. Null or non-numeric text both
        /// produce XmlException.
        /// </summary>
        public static double parseDouble(string s, string name)
        {
            double d;
            if (!Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                throw new XmlException("invalid number element: " + name);
            }
            return d;
        }

        public static int parseInt(string s, string name)
        {
            int n;
            if (!Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                throw new XmlException("invalid int number element: " + name);
            }
            return n;
        }

        /// <summary>
        /// Accepts only the "u" pattern that AddElementValue(DateTime) writes, with surrounding
        /// whitespace tolerated; any other layout throws.
        /// </summary>
        public static DateTime parseDateTime(string s, string name)
        {
            DateTime dt;
            if (!DateTime.TryParseExact(s, "u", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out dt))
            {
                throw new XmlException("invalid date element: " + name);
            }
            return dt;
        }

        /// <summary>
        /// ColorConverter accepts the forms it knows, such as named colors and # hex strings. Only
        /// its FormatException is turned into XmlException.
        /// </summary>
        public static Color parseColor(string s, string name)
        {
            Color c;
            try
            {
                ColorConverter conv = new ColorConverter();
                c = (Color)conv.ConvertFromInvariantString(s);
            }
            catch (System.FormatException)
            {
                throw new XmlException("invalid color element: " + name);
            }
            return c;
        }

        /// <summary>
        /// Bools are stored as integers, and any nonzero value counts as true, so "2" reads as
        /// true. Text such as "true" is not an integer and throws.
        /// </summary>
        public static bool parseBool(string s, string name)
        {
            int n;
            if (!Int32.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                throw new XmlException("invalid bool element: " + name);
            }
            return n == 0 ? false : true;
        }

        public static string convertBool(bool value)
        {
            return value == false ? "0" : "1";
        }

        /// <summary>
        /// Only the Guid constructor's FormatException is turned into XmlException.
        /// </summary>
        public static Guid parseGuid(string s, string name)
        {
            Guid g;
            try
            {
                g = new Guid(s);
            }
            catch (System.FormatException)
            {
                throw new XmlException("invalid guid element: " + name);
            }
            return g;
        }

        public static string getValue(XElement f)
        {
            return f.Value;
        }

        public static DateTime getDateTimeValue(XElement f)
        {
            return parseDateTime(f.Value, f.Name.LocalName);
        }

        public static int getIntegerValue(XElement f)
        {
            return parseInt(f.Value, f.Name.LocalName);
        }

        public static double getDoubleValue(XElement f)
        {
            return parseDouble(f.Value, f.Name.LocalName);
        }

        public static bool getBoolValue(XElement f)
        {
            return parseBool(f.Value, f.Name.LocalName);
        }

        public static Color getColorValue(XElement f)
        {
            return parseColor(f.Value, f.Name.LocalName);
        }

        /// <summary>
        /// The message names both the missing attribute and the element it was expected on.
        /// </summary>
        public static string getMandatoryAttribute(XElement f, string attName)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                throw new XmlException("missing attribute: " + attName + " from element: " + f.Name.LocalName.ToString());
            }
            return a.Value;
        }

        /// <summary>
        /// The typed mandatory getters share one pattern: a missing attribute throws with the
        /// attribute's name, but a malformed value throws naming only the element.
        /// </summary>
        public static int getMandatoryIntegerAttribute(XElement f, string attName)
        {
            string s = getMandatoryAttribute(f, attName);
            return parseInt(s, f.Name.LocalName);
        }

        public static DateTime getMandatoryDateTimeAttribute(XElement f, string attName)
        {
            string s = getMandatoryAttribute(f, attName);
            return parseDateTime(s, f.Name.LocalName);
        }

        public static double getMandatoryDoubleAttribute(XElement f, string attName)
        {
            string s = getMandatoryAttribute(f, attName);
            return parseDouble(s, f.Name.LocalName);
        }

        public static Color getMandatoryColorAttribute(XElement f, string attName)
        {
            string s = getMandatoryAttribute(f, attName);
            return parseColor(s, f.Name.LocalName);
        }

        public static bool getMandatoryBoolAttribute(XElement f, string attName)
        {
            string s = getMandatoryAttribute(f, attName);
            return parseBool(s, f.Name.LocalName);
        }

        /// <summary>
        /// Returns null when the attribute is absent, but still throws when it is present and
        /// malformed.
        /// </summary>
        public static Color? getColorAttribute(XElement f, string attName)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return null;
            }
            return parseColor(a.Value, f.Name.LocalName);
        }

        /// <summary>
        /// The optional attribute getters fall back to defaultValue only when the attribute is
        /// absent. A present attribute with bad text still throws.
        /// </summary>
        public static string getStringAttribute(XElement f, string attName, string defaultValue)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return defaultValue;
            }
            return a.Value;
        }

        public static bool getBoolAttribute(XElement f, string attName, bool defaultValue)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return defaultValue;
            }
            return parseBool(a.Value, f.Name.LocalName);
        }

        public static int getIntegerAttribute(XElement f, string attName, int defaultValue)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return defaultValue;
            }
            return parseInt(a.Value, f.Name.LocalName);
        }

        public static double getDoubleAttribute(XElement f, string attName, double defaultValue)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return defaultValue;
            }
            return parseDouble(a.Value, f.Name.LocalName);
        }

        public static Guid getGuidAttribute(XElement f, string attName, Guid defaultValue)
        {
            XAttribute a = f.Attribute(attName);
            if (a == null)
            {
                return defaultValue;
            }
            return parseGuid(a.Value, f.Name.LocalName);
        }

        public static string getMandatoryElementTextValue(XElement f, string name)
        {
            XElement e = getMandatoryElement(f, name);
            return getValue(e);
        }

        /// <summary>
        /// Returns null for a missing element, which is distinct from "" for an element that is
        /// present but empty.
        /// </summary>
        public static string getElementTextValue(XElement f, string name)
        {
            XElement e = f.Element(name);
            if (e != null)
            {
                return getValue(e);
            }
            return null;
        }

        /// <summary>
        /// A missing element yields default(DateTime), the same value as DateTime.MinValue, rather
        /// than an error.
        /// </summary>
        public static DateTime getElementDateTimeValue(XElement f, string name)
        {
            XElement e = f.Element(name);
            if (e != null)
            {
                return getDateTimeValue(e);
            }
            return new DateTime();
        }

        public static bool getElementBoolValue(XElement f, string name, bool defaultValue)
        {
            XElement e = getElement(f, name);
            if (e == null)
            {
                return defaultValue;
            }
            return getBoolValue(e);
        }

        public static int getElementIntValue(XElement f, string name, int defaultValue)
        {
            XElement e = getElement(f, name);
            if (e == null)
            {
                return defaultValue;
            }
            return getIntegerValue(e);
        }

        public static double getElementDoubleValue(XElement f, string name, double defaultValue)
        {
            XElement e = getElement(f, name);
            if (e == null)
            {
                return defaultValue;
            }
            return getDoubleValue(e);
        }

        public static int getMandatoryElementIntValue(XElement f, string name)
        {
            XElement e = getMandatoryElement(f, name);
            return getIntegerValue(e);
        }

        public static double getMandatoryElementDoubleValue(XElement f, string name)
        {
            XElement e = getMandatoryElement(f, name);
            return getDoubleValue(e);
        }

        public static bool getMandatoryElementBoolValue(XElement f, string name)
        {
            XElement e = getMandatoryElement(f, name);
            return getBoolValue(e);
        }

        public static Color getMandatoryElementColorValue(XElement f, string name)
        {
            XElement e = getMandatoryElement(f, name);
            return getColorValue(e);
        }

        public static Color? getElementColorValue(XElement f, string name)
        {
            XElement e = getElement(f, name);
            if (e == null)
            {
                return null;
            }
            return getColorValue(e);
        }

        /// <summary>
        /// XElement.Element returns the first child with that name, so duplicate children after the
        /// first are ignored.
        /// </summary>
        public static XElement getMandatoryElement(XElement f, string name)
        {
            XElement e = f.Element(name);
            if (e == null)
            {
                throw new XmlException("missing element: " + name);
            }
            return e;
        }

        public static XElement getElement(XElement f, string name)
        {
            return f.Element(name);
        }

        /// <summary>
        /// Null or empty text writes no element at all. getElementTextValue then reads it back as
        /// null rather than "".
        /// </summary>
        public static void AddElementTextValue(XElement f, XName name, string value)
        {
            if (value != null && value.Length > 0)
            {
                // XElement escapes the text when it is written.
                f.Add(new XElement(name, value));
            }
        }

        /// <summary>
        /// The text is wrapped in a CDATA section. Null or empty values are skipped, as with
        /// AddElementTextValue.
        /// </summary>
        public static void AddElementValue(XElement f, XName name, string value)
        {
            if (value != null && value.Length > 0)
            {
                f.Add(new XElement(name, new XCData(value)));
            }
        }

        /// <summary>
        /// Null throws, but an empty string is written as an empty CDATA element, unlike
        /// AddElementValue.
        /// </summary>
        public static void AddMandatoryElementValue(XElement f, string name, string value)
        {
            if (value == null)
            {
                throw new XmlException("missing element value: " + name);
            }
            f.Add(new XElement(name, new XCData(value)));
        }

        /// <summary>
        /// Same null rule as AddMandatoryElementValue, but the text is written as ordinary escaped
        /// content instead of CDATA.
        /// </summary>
        public static void AddMandatoryElementCleanValue(XElement f, string name, string value)
        {
            if (value == null)
            {
                throw new XmlException("missing element value: " + name);
            }
            f.Add(new XElement(name, value));
        }

        public static void AddElementValue(XElement f, string name, int value)
        {
            f.Add(new XElement(name, XMLString(value)));
        }

        public static void AddElementValue(XElement f, string name, double value)
        {
            f.Add(new XElement(name, XMLString(value)));
        }

        public static void AddElementValue(XElement f, string name, bool value)
        {
            f.Add(new XElement(name, convertBool(value)));
        }

        /// <summary>
        /// The "u" pattern written here is the one parseDateTime requires when the value is read
        /// back.
        /// </summary>
        public static void AddElementValue(XElement f, string name, DateTime value)
        {
            f.Add(new XElement(name, value.ToString("u")));
        }

        /// <summary>
        /// Color.ToString produces text that ColorConverter in parseColor can read back.
        /// </summary>
        public static void AddElementValue(XElement f, string name, Color value)
        {
            f.Add(new XElement(name, value.ToString()));
        }
    }
}
