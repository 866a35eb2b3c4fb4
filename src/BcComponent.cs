/*
 * Holds one library component's definition and reads and writes it as a Battchron XML file.
 * Setters store a value and raise a change notification, while the absolute image path, the parsed
 * XAML drawing and the z-index are worked out from the stored fields each time they are read. Save
 * picks a file path if there is none, raises the revision (making a new guid on the first save or
 * after ClearRevision) and writes the XML. LoadFromFile reads the same element names back, with
 * fallbacks for most values. ValidityCheck, and IsValid built on it, hold the rules a usable
 * component must meet.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// One definition of the component library: a terrain piece, a counter or a unit symbol. Each
    /// lives in a file of its own and is known by its guid. Sizes are in MeasurmentUnit, the
    /// symbol offset in OffsetMeasurmentUnit.
    /// </summary>
    public class BcComponent : BcNotifyable
    {
        /// <summary>
        /// Terrain, Counter and Symbol are the kinds of component, and the library's trees and
        /// lists filter on this value.
        /// </summary>
        public enum eType { Terrain, Counter, Symbol };
        /// <summary>
        /// Selects which of the fill fields is used: the colour, the image path, the text and font,
        /// or the XAML drawing. ValidityCheck has extra rules for Image, Vector and Text, and none
        /// for SolidColor.
        /// </summary>
        public enum eFillType { SolidColor, Image, Text, Vector };
        public enum eImageFillOption { Fill, Uniform, UniformToFill, Tile };
        public enum eShape { Rectangle, Ellipse };

        /// <summary>
        /// A DrawingGroup of two red diagonal strokes across a 100 by 100 box, used only by
        /// DummyComponent.
        /// </summary>
        private const string DUMMYXAML =
            "<DrawingGroup xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
            "<GeometryDrawing Geometry=\"M 0,0 L 100,100 M 100,0 L 0,100\">" +
            "<GeometryDrawing.Pen><Pen Brush=\"Red\" Thickness=\"12\" /></GeometryDrawing.Pen>" +
            "</GeometryDrawing></DrawingGroup>";

        /// <summary>
        /// Guid.Empty until the component is first saved or loaded. Copies keep it, so a copy and
        /// its source share one library key.
        /// </summary>
        private Guid guid;
        /// <summary>
        /// 0 means never saved, or cleared by ClearRevision. Every save raises it by one, and the
        /// value is written to and read from the file's rev attribute.
        /// </summary>
        private int revision;
        /// <summary>
        /// True for a new component, and cleared only after a successful Save or a LoadFromFile.
        /// </summary>
        private bool isDirty;
        private string filePath;
        private string name;
        private string theme;
        private string category;
        private TagHolder tags;
        private eType type;
        private eShape shape;
        private BcPosition.eLevel level;
        private double width;
        private double length;
        private MeasurmentUnits.eMeasurmentUnits measurmentUnit;
        private double offsetX;
        private double offsetY;
        private MeasurmentUnits.eMeasurmentUnits offsetMeasurmentUnit;
        private eFillType fillType;
        private Color borderColor;
        private Color fillColor;
        private int opacity;
        private int borderOpacity;
        private double borderWidth;
        private string imageFilePath;
        private eImageFillOption imageFillOption;
        private string xamlCode;
        /// <summary>
        /// Cache for XamlCodeDrawingGroupObject, valid only while xamlCodeParsed is true. Setting
        /// XamlCode or copying clears both fields, so a stale drawing is never returned.
        /// </summary>
        private DrawingGroup xamlCodeDrawingGroup;
        private bool xamlCodeParsed;
        private double vectorFillPercent;
        private string text;
        private string fontName;
        private bool fontBold;
        private bool fontItalic;
        private bool recolor;
        private bool isRandomRotate;
        private bool isOneTurnOnly;
        /// <summary>
        /// Written to the file only when it is not empty, but always read back on load.
        /// </summary>
        private BCIPRights ipRights;

        public Guid CGuid
        {
            get { return guid; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }

        /// <summary>
        /// The component's own file; null until it is first saved. A relative image path is
        /// rewritten so that it still names the same image from the new folder.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                // The absolute path must be taken before filePath changes, because it is resolved
                // against the folder of the old file. For example, "img\a.png" beside an old file
                // becomes an absolute path first, and is then made relative to the new folder.
                string absImage = AbsImageFilePath;
                filePath = value;
                // A rooted path, or no image at all, is left as it is.
                if (absImage != null && !Path.IsPathRooted(imageFilePath))
                {
                    imageFilePath = BcCommonUtils.RemoveBasePath(absImage, componentDir());
                }
                NotifyPropertyChanged("FilePath");
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Theme
        {
            get { return theme; }
            set
            {
                theme = value;
                NotifyPropertyChanged("Theme");
            }
        }

        public string Category
        {
            get { return category; }
            set
            {
                category = value;
                NotifyPropertyChanged("Category");
            }
        }

        /// <summary>
        /// The tags as one comma-separated string.
        /// </summary>
        public string Tags
        {
            // Read and written through TagHolder, so what comes back is that class's string form
            // rather than the exact text that was set.
            get { return tags.ToString(); }
            set
            {
                tags.Set(value);
                NotifyPropertyChanged("Tags");
            }
        }

        public eType Type
        {
            get { return type; }
            set
            {
                type = value;
                NotifyPropertyChanged("Type");
            }
        }

        public eShape Shape
        {
            get { return shape; }
            set
            {
                shape = value;
                NotifyPropertyChanged("Shape");
            }
        }

        public BcPosition.eLevel Level
        {
            get { return level; }
            set
            {
                level = value;
                NotifyPropertyChanged("Level");
            }
        }

        public int ZLevel
        {
            // Not stored; it is derived from Level on every read, so it changes with Level but
            // raises no notification of its own.
            get { return BcPosition.LevelToZIndex(level); }
        }

        public double Width
        {
            get { return width; }
            set
            {
                width = value;
                NotifyPropertyChanged("Width");
            }
        }

        public double Length
        {
            get { return length; }
            set
            {
                length = value;
                NotifyPropertyChanged("Length");
            }
        }

        public MeasurmentUnits.eMeasurmentUnits MeasurmentUnit
        {
            get { return measurmentUnit; }
            set
            {
                measurmentUnit = value;
                NotifyPropertyChanged("MeasurmentUnit");
            }
        }

        public double OffsetX
        {
            get { return offsetX; }
            set
            {
                offsetX = value;
                NotifyPropertyChanged("OffsetX");
            }
        }

        public double OffsetY
        {
            get { return offsetY; }
            set
            {
                offsetY = value;
                NotifyPropertyChanged("OffsetY");
            }
        }

        public MeasurmentUnits.eMeasurmentUnits OffsetMeasurmentUnit
        {
            get { return offsetMeasurmentUnit; }
            set
            {
                offsetMeasurmentUnit = value;
                NotifyPropertyChanged("OffsetMeasurmentUnit");
            }
        }

        public eFillType FillType
        {
            get { return fillType; }
            set
            {
                fillType = value;
                NotifyPropertyChanged("FillType");
            }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                NotifyPropertyChanged("BorderColor");
            }
        }

        /// <summary>
        /// The fill, and the text colour of a text component.
        /// </summary>
        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                NotifyPropertyChanged("FillColor");
            }
        }

        /// <summary>
        /// Percent, 0 to 100.
        /// </summary>
        public int Opacity
        {
            get { return opacity; }
            set
            {
                opacity = value;
                NotifyPropertyChanged("Opacity");
            }
        }

        /// <summary>
        /// Percent, applied on top of Opacity for the border.
        /// </summary>
        public int BorderOpacity
        {
            get { return borderOpacity; }
            set
            {
                borderOpacity = value;
                NotifyPropertyChanged("BorderOpacity");
            }
        }

        /// <summary>
        /// In MeasurmentUnit; 0 draws no border.
        /// </summary>
        public double BorderWidth
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                NotifyPropertyChanged("BorderWidth");
            }
        }

        /// <summary>
        /// Relative to the folder of the component's file, or to the user components folder while
        /// the component has no file.
        /// </summary>
        public string ImageFilePath
        {
            get { return imageFilePath; }
            set
            {
                imageFilePath = value;
                NotifyPropertyChanged("ImageFilePath");
                // Image is derived from this path, so list bindings to it are told to refresh as
                // well.
                NotifyPropertyChanged("Image");
            }
        }

        public string AbsImageFilePath
        {
            get
            {
                // An empty or null path gives null, which FilePath's setter and ValidityCheck both
                // check for.
                if (String.IsNullOrEmpty(imageFilePath))
                {
                    return null;
                }
                if (Path.IsPathRooted(imageFilePath))
                {
                    return imageFilePath;
                }
                // A relative path is joined to componentDir(), so the result follows the component
                // when its file moves.
                return Path.Combine(componentDir(), imageFilePath);
            }
        }

        /// <summary>
        /// The folder a relative image path starts from.
        /// </summary>
        private string componentDir()
        {
            // Before the first save the user components folder is the base, which is the same
            // folder NewFilePath later saves into.
            return (filePath != null) ? Path.GetDirectoryName(filePath) : BcPathManager.Instance.UserComponentsDir;
        }

        /// <summary>
        /// The image's file name, as the component list shows it.
        /// </summary>
        public string Image
        {
            // Only the last segment of the stored path, relative or absolute.
            get { return String.IsNullOrEmpty(imageFilePath) ? null : Path.GetFileName(imageFilePath); }
        }

        public eImageFillOption ImageFillOption
        {
            get { return imageFillOption; }
            set
            {
                imageFillOption = value;
                NotifyPropertyChanged("ImageFillOption");
            }
        }

        /// <summary>
        /// The XAML text of the vector drawing, a DrawingGroup.
        /// </summary>
        public string XamlCode
        {
            get { return xamlCode; }
            set
            {
                xamlCode = value;
                // Clears the cache so that the next read of XamlCodeDrawingGroupObject parses the
                // new text.
                xamlCodeDrawingGroup = null;
                xamlCodeParsed = false;
                NotifyPropertyChanged("XamlCode");
            }
        }

        /// <summary>
        /// The drawing parsed from XamlCode, or null when there is none or it does not parse. It is
        /// parsed once; a failure is logged.
        /// </summary>
        public DrawingGroup XamlCodeDrawingGroupObject
        {
            get
            {
                if (!xamlCodeParsed)
                {
                    // The flag is set before parsing, so broken XAML is tried and logged once and
                    // not on every read. It is tried again only after XamlCode is set anew.
                    xamlCodeParsed = true;
                    if (!String.IsNullOrEmpty(xamlCode))
                    {
                        try
                        {
                            xamlCodeDrawingGroup = ParseXamlCode(xamlCode);
                        }
                        catch (Exception e)
                        {
                            BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e, "XAML code of component: " + name);
                        }
                    }
                }
                return xamlCodeDrawingGroup;
            }
        }

        /// <summary>
        /// Percent of the shape the vector drawing fills; below 9 or above 100 it fills it all.
        /// </summary>
        public double VectorFillPercent
        {
            get { return vectorFillPercent; }
            set
            {
                vectorFillPercent = value;
                NotifyPropertyChanged("VectorFillPercent");
            }
        }

        /// <summary>
        /// The text a newly placed text component shows; it may hold {…} game values.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                NotifyPropertyChanged("Text");
            }
        }

        public string FontName
        {
            get { return fontName; }
            set
            {
                fontName = value;
                NotifyPropertyChanged("FontName");
            }
        }

        public bool FontBold
        {
            get { return fontBold; }
            set
            {
                fontBold = value;
                NotifyPropertyChanged("FontBold");
            }
        }

        public bool FontItalic
        {
            get { return fontItalic; }
            set
            {
                fontItalic = value;
                NotifyPropertyChanged("FontItalic");
            }
        }

        /// <summary>
        /// Whether a vector symbol takes the unit's glyph colour by default.
        /// </summary>
        public bool Recolor
        {
            // Read-only here. It comes from the constructor default of true, from the file or from
            // a copy.
            get { return recolor; }
        }

        public bool IsRandomRotate
        {
            get { return isRandomRotate; }
            set
            {
                isRandomRotate = value;
                NotifyPropertyChanged("IsRandomRotate");
            }
        }

        /// <summary>
        /// A counter that is dropped when the next round is made from this one.
        /// </summary>
        public bool IsOneTurnOnly
        {
            get { return isOneTurnOnly; }
            set
            {
                isOneTurnOnly = value;
                NotifyPropertyChanged("IsOneTurnOnly");
            }
        }

        public BCIPRights IpRights
        {
            get { return ipRights; }
            set
            {
                ipRights = value;
                NotifyPropertyChanged("IpRights");
            }
        }

        public bool IsValid
        {
            // Checks the image file on disk and parses the XAML afresh on each read, so it is not
            // a cheap call for a large list.
            get
            {
                try
                {
                    ValidityCheck(false);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public BcComponent()
        {
            // A new component has no identity until UpdateRevision, on its first save, gives it a
            // guid with revision 1.
            guid = Guid.Empty;
            revision = 0;
            isDirty = true;
            filePath = null;
            tags = new TagHolder();
            type = eType.Terrain;
            shape = eShape.Rectangle;
            level = BcPosition.eLevel.Ground;
            // Defaults: a 2 by 2 inch green ground-level rectangle with no border, fully opaque.
            // LoadXML falls back to these for the values it reads with a default.
            width = 2;
            length = 2;
            measurmentUnit = MeasurmentUnits.eMeasurmentUnits.inches;
            offsetMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.inches;
            fillType = eFillType.SolidColor;
            borderColor = Colors.Black;
            fillColor = Colors.Green;
            opacity = 100;
            borderOpacity = 100;
            borderWidth = 0;
            imageFillOption = eImageFillOption.Fill;
            vectorFillPercent = 100;
            fontName = "Arial";
            recolor = true;
            ipRights = new BCIPRights();
        }

        /// <summary>
        /// A full copy, guid and revision included; the copy's tags and IP rights are its own.
        /// </summary>
        public BcComponent(BcComponent rhs)
        {
            // Uses copyFields and raises no notification, since no one can be bound to an object
            // that is still being built.
            copyFields(rhs);
        }

        public void CopyFrom(BcComponent rhs)
        {
            copyFields(rhs);
            // A single notification after all fields are replaced, rather than one per property.
            NotifyPropertyChanged();
        }

        private void copyFields(BcComponent rhs)
        {
            guid = rhs.guid;
            revision = rhs.revision;
            isDirty = rhs.isDirty;
            filePath = rhs.filePath;
            name = rhs.name;
            theme = rhs.theme;
            category = rhs.category;
            // Tags and IP rights are cloned so that edits to the copy leave the source's objects
            // unchanged. The parsed drawing is not shared either; the copy parses its own.
            tags = (TagHolder)rhs.tags.Clone();
            type = rhs.type;
            shape = rhs.shape;
            level = rhs.level;
            width = rhs.width;
            length = rhs.length;
            measurmentUnit = rhs.measurmentUnit;
            offsetX = rhs.offsetX;
            offsetY = rhs.offsetY;
            offsetMeasurmentUnit = rhs.offsetMeasurmentUnit;
            fillType = rhs.fillType;
            borderColor = rhs.borderColor;
            fillColor = rhs.fillColor;
            opacity = rhs.opacity;
            borderOpacity = rhs.borderOpacity;
            borderWidth = rhs.borderWidth;
            imageFilePath = rhs.imageFilePath;
            imageFillOption = rhs.imageFillOption;
            xamlCode = rhs.xamlCode;
            // The copy parses its own drawing when it is first read.
            xamlCodeDrawingGroup = null;
            xamlCodeParsed = false;
            vectorFillPercent = rhs.vectorFillPercent;
            text = rhs.text;
            fontName = rhs.fontName;
            fontBold = rhs.fontBold;
            fontItalic = rhs.fontItalic;
            recolor = rhs.recolor;
            isRandomRotate = rhs.isRandomRotate;
            isOneTurnOnly = rhs.isOneTurnOnly;
            ipRights = (BCIPRights)rhs.ipRights.Clone();
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Turns this into a red cross symbol, shown in place of a symbol that cannot be found.
        /// </summary>
        public void DummyComponent()
        {
            name = "Missing symbol";
            type = eType.Symbol;
            shape = eShape.Rectangle;
            width = 0.5;
            length = 0.5;
            measurmentUnit = MeasurmentUnits.eMeasurmentUnits.inches;
            offsetX = 0;
            offsetY = 0;
            fillType = eFillType.Vector;
            opacity = 100;
            // Set through the property, not the field, so the drawing cache is cleared and the
            // cross is parsed fresh.
            XamlCode = DUMMYXAML;
            vectorFillPercent = 100;
            imageFillOption = eImageFillOption.Uniform;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Throws an Exception whose message tells the user what is wrong. An image component
        /// needs its image file on disk unless ignoreImageFile is set.
        /// </summary>
        public void ValidityCheck(bool ignoreImageFile)
        {
            // A name of only spaces is rejected the same as a missing one.
            if (name == null || name.Trim().Length == 0)
            {
                throw new Exception("The component must have a name");
            }
            // Zero counts as invalid, so a 0 by 2 component fails here.
            if (width <= 0 || length <= 0)
            {
                throw new Exception("The width and length of the component must be greater than zero");
            }
            switch (fillType)
            {
                case eFillType.Image:
                    if (String.IsNullOrEmpty(imageFilePath))
                    {
                        throw new Exception("An image component needs an image file");
                    }
                    // With ignoreImageFile only the presence of a path is checked. This allows
                    // checking a component whose image is not on disk yet.
                    if (!ignoreImageFile && !File.Exists(AbsImageFilePath))
                    {
                        throw new Exception("The image file cannot be found: " + AbsImageFilePath);
                    }
                    break;
                case eFillType.Vector:
                    if (String.IsNullOrEmpty(xamlCode))
                    {
                        throw new Exception("A vector component needs XAML code");
                    }
                    try
                    {
                        // Parses again rather than using the cached drawing, so a stale or failed
                        // cache never hides the current result. The cause's message is added to
                        // the one shown to the user.
                        ParseXamlCode(xamlCode);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("The XAML code is not a valid drawing: " + e.Message);
                    }
                    break;
                case eFillType.Text:
                    if (String.IsNullOrEmpty(fontName))
                    {
                        throw new Exception("A text component needs a font");
                    }
                    break;
            }
        }

        private static DrawingGroup ParseXamlCode(string code)
        {
            // XamlReader.Parse throws on malformed XAML, and the as-cast gives null when the root
            // is some other element, which is then turned into an exception too.
            DrawingGroup drawing = XamlReader.Parse(code) as DrawingGroup;
            if (drawing == null)
            {
                throw new Exception("The XAML code must hold a DrawingGroup");
            }
            return drawing;
        }

        private void UpdateRevision(bool newGuid)
        {
            // A revision of 0 or less means the component is new or was cleared, so it restarts at
            // 1 and gets a fresh guid. Example: a new component saves as revision 1 with a new
            // guid, a loaded revision 3 saves as 4 with the same guid, and after ClearRevision it
            // saves as 1 with a new guid.
            if ((revision <= 0) || newGuid)
            {
                revision = 1;
                newGuid = true;
            }
            else
            {
                revision++;
            }

            if (newGuid)
            {
                guid = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Clear the revision so that the next save gives the component a new guid
        /// </summary>
        public void ClearRevision()
        {
            revision = 0;
        }

        #region *** FILE HANDLING ***

        /// <summary>
        /// Writes the component to its file, or to a new file in the user components folder when it
        /// has none. Throws on failure.
        /// </summary>
        public void Save()
        {
            if (filePath == null)
            {
                // Goes through the FilePath setter, not the field, so a relative image path is
                // rewritten against the new folder before the XML is built.
                FilePath = NewFilePath();
            }
            // SaveXML raises the revision, so each call to Save writes the next revision number.
            XDocument doc = SaveXML();
            doc.Save(filePath);
            // Reached only when the write did not throw, so a failed save leaves the component
            // dirty.
            isDirty = false;
            BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Saved component: " + filePath);
        }

        /// <summary>
        /// Tries "name.xml", then "name2.xml" up to "name999.xml" in the user components folder.
        /// </summary>
        private string NewFilePath()
        {
            string path = null;
            // i = 1 tries "name.xml", i = 2 tries "name2.xml", and so on up to "name999.xml". The
            // first name not on disk is used.
            for (int i = 1; i < 1000; i++)
            {
                string filename = BcCommonUtils.CleanPathString(name);
                if (i > 1)
                {
                    filename += i.ToString();
                }
                filename += ".xml";
                path = Path.Combine(BcPathManager.Instance.UserComponentsDir, filename);
                if (!File.Exists(path))
                {
                    return path;
                }
            }
            throw new Exception("Could not generate file name for: " + name);
        }

        public void LoadFromFile(string path)
        {
            // filePath is set only after LoadXML succeeds, so a failed load keeps the old path. It
            // is set on the field, not the property, because the loaded image path is already
            // relative to this file.
            XDocument doc = XDocument.Load(path);
            LoadXML(doc);
            filePath = path;
            isDirty = false;
        }

        private XDocument SaveXML()
        {
            UpdateRevision(false);

            XDocument doc = new XDocument(
                new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement("battchron",
                    new XAttribute("creator", BcPathManager.BCPROGNAME),
                    new XAttribute("version", BcPathManager.ProgramVersion()),
                    new XElement("metadata",
                        new XElement("link", new XAttribute("href", BcPathManager.BCWEBADDRESS),
                        new XElement("text", BcPathManager.BCPROGNAME + " Home"))),
                    new XAttribute("purpose", "component"),
                    new XAttribute("guid", guid.ToString()),
                    new XAttribute("rev", revision.ToString())
                )
            );

            XElement el = new XElement("component");
            XMLUtil.AddElementValue(el, "name", name);
            XMLUtil.AddElementValue(el, "theme", theme);
            XMLUtil.AddElementValue(el, "category", category);
            tags.SaveXML(el);
            // Enums are written by name ("g"), which parseEnum reads back ignoring case. Renaming
            // an enum member makes older files fail to load.
            XMLUtil.AddMandatoryElementCleanValue(el, "type", type.ToString("g"));
            XMLUtil.AddMandatoryElementCleanValue(el, "shape", shape.ToString("g"));
            XMLUtil.AddMandatoryElementCleanValue(el, "level", level.ToString("g"));
            XMLUtil.AddElementValue(el, "width", width);
            XMLUtil.AddElementValue(el, "length", length);
            XMLUtil.AddMandatoryElementCleanValue(el, "measurmentUnit", MeasurmentUnits.unitsToString(measurmentUnit));
            XMLUtil.AddElementValue(el, "offsetX", offsetX);
            XMLUtil.AddElementValue(el, "offsetY", offsetY);
            XMLUtil.AddMandatoryElementCleanValue(el, "offsetMeasurmentUnit", MeasurmentUnits.unitsToString(offsetMeasurmentUnit));
            XMLUtil.AddMandatoryElementCleanValue(el, "fillType", fillType.ToString("g"));
            XMLUtil.AddElementValue(el, "fillColor", fillColor);
            XMLUtil.AddElementValue(el, "borderColor", borderColor);
            XMLUtil.AddElementValue(el, "opacity", opacity);
            XMLUtil.AddElementValue(el, "borderOpacity", borderOpacity);
            XMLUtil.AddElementValue(el, "borderWidth", borderWidth);
            // The element names written here, such as "image", "xaml", "randomRotate" and
            // "oneTurnOnly", must match the ones LoadXML reads.
            XMLUtil.AddElementValue(el, "image", imageFilePath);
            XMLUtil.AddMandatoryElementCleanValue(el, "imageFillOption", imageFillOption.ToString("g"));
            XMLUtil.AddElementValue(el, "xaml", xamlCode);
            XMLUtil.AddElementValue(el, "vectorFillPercent", vectorFillPercent);
            XMLUtil.AddElementValue(el, "text", text);
            XMLUtil.AddElementValue(el, "fontName", fontName);
            XMLUtil.AddElementValue(el, "fontBold", fontBold);
            XMLUtil.AddElementValue(el, "fontItalic", fontItalic);
            XMLUtil.AddElementValue(el, "recolor", recolor);
            XMLUtil.AddElementValue(el, "randomRotate", isRandomRotate);
            XMLUtil.AddElementValue(el, "oneTurnOnly", isOneTurnOnly);
            if (!ipRights.IsEmpty)
            {
                ipRights.SaveXML(el);
            }
            doc.Root.Add(el);
            return doc;
        }

        /// <summary>
        /// Values missing from the file keep the defaults of a new component.
        /// </summary>
        private void LoadXML(XDocument doc)
        {
            // Checks run in order: root name, then purpose, then version. A file from a newer
            // program version is refused before any field is changed.
            if (doc.Root.Name.LocalName != "battchron")
            {
                throw new XmlException("not a valid Battchron file");
            }
            string purpose = XMLUtil.getMandatoryAttribute(doc.Root, "purpose");
            if (purpose != "component")
            {
                throw new XmlException("The file is a " + purpose + " file and not a component file");
            }
            string ver = XMLUtil.getMandatoryAttribute(doc.Root, "version");
            if (BcPathManager.IsNewVersion(ver))
            {
                throw new XmlException("The component file was created by a newer version: " + ver);
            }

            // A missing rev reads as 0, so the next save of such a component gives it a new guid.
            revision = XMLUtil.getIntegerAttribute(doc.Root, "rev", 0);
            // A missing guid keeps the current one, which is Guid.Empty for a component just built
            // by the constructor.
            guid = XMLUtil.getGuidAttribute(doc.Root, "guid", guid);

            XElement el = XMLUtil.getMandatoryElement(doc.Root, "component");
            name = XMLUtil.getElementTextValue(el, "name");
            theme = XMLUtil.getElementTextValue(el, "theme");
            category = XMLUtil.getElementTextValue(el, "category");
            tags.LoadXML(el);
            type = parseEnum(el, "type", type);
            shape = parseEnum(el, "shape", shape);
            level = parseEnum(el, "level", level);
            width = XMLUtil.getElementDoubleValue(el, "width", width);
            length = XMLUtil.getElementDoubleValue(el, "length", length);
            measurmentUnit = MeasurmentUnits.stringToUnits(XMLUtil.getElementTextValue(el, "measurmentUnit"));
            offsetX = XMLUtil.getElementDoubleValue(el, "offsetX", offsetX);
            offsetY = XMLUtil.getElementDoubleValue(el, "offsetY", offsetY);
            offsetMeasurmentUnit = MeasurmentUnits.stringToUnits(XMLUtil.getElementTextValue(el, "offsetMeasurmentUnit"));
            fillType = parseEnum(el, "fillType", fillType);
            // The colour helper returns null when the element is missing, and the ?? then keeps
            // the current colour.
            fillColor = XMLUtil.getElementColorValue(el, "fillColor") ?? fillColor;
            borderColor = XMLUtil.getElementColorValue(el, "borderColor") ?? borderColor;
            opacity = XMLUtil.getElementIntValue(el, "opacity", opacity);
            borderOpacity = XMLUtil.getElementIntValue(el, "borderOpacity", borderOpacity);
            borderWidth = XMLUtil.getElementDoubleValue(el, "borderWidth", borderWidth);
            imageFilePath = XMLUtil.getElementTextValue(el, "image");
            imageFillOption = parseEnum(el, "imageFillOption", imageFillOption);
            // Set through the property so that the drawing cache of an earlier definition is
            // cleared.
            XamlCode = XMLUtil.getElementTextValue(el, "xaml");
            vectorFillPercent = XMLUtil.getElementDoubleValue(el, "vectorFillPercent", vectorFillPercent);
            text = XMLUtil.getElementTextValue(el, "text");
            fontName = XMLUtil.getElementTextValue(el, "fontName") ?? fontName;
            fontBold = XMLUtil.getElementBoolValue(el, "fontBold", fontBold);
            fontItalic = XMLUtil.getElementBoolValue(el, "fontItalic", fontItalic);
            recolor = XMLUtil.getElementBoolValue(el, "recolor", recolor);
            isRandomRotate = XMLUtil.getElementBoolValue(el, "randomRotate", isRandomRotate);
            isOneTurnOnly = XMLUtil.getElementBoolValue(el, "oneTurnOnly", isOneTurnOnly);
            ipRights.LoadXML(el);
        }

        /// <summary>
        /// A missing element gives the caller's current value. Enum.Parse throws on text that names
        /// no member, which makes the whole load fail.
        /// </summary>
        private static T parseEnum<T>(XElement el, string elname, T defaultValue) where T : struct
        {
            string s = XMLUtil.getElementTextValue(el, elname);
            if (s == null)
            {
                return defaultValue;
            }
            return (T)Enum.Parse(typeof(T), s, true);
        }

        #endregion
    }
}
