/*
 * Keeps the drawing settings for an item: base, second, border, glyph and optional label colors, a
 * fill scheme with a field division for two-color fills, label placement options, and three symbol
 * slots. Each BcColorsSymbol refers to a component by guid and looks it up lazily, falling back to
 * a dummy, while caching its size in points and its bitmap until the component changes. BcColors
 * saves to and loads from a "colors" XML element, writing only attributes that differ from the
 * defaults. CopyFrom builds a deep copy, and property setters raise change notifications while XML
 * loading writes fields directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Xml.Linq;


namespace lanbevo
{
/// <summary>
/// One symbol slot. IsDefined controls whether the slot is saved, validated and linked to a
/// component.
/// </summary>
public class BcColorsSymbol : BcNotifyable
{
  public enum eFill
  {
    WithinUnit,
    AboveUnit,
    OriginalSize
  };


  public eFill Fill
  {
    get
    {
      return fill;
    }
    set
    {
      fill = value;
      NotifyPropertyChanged("Fill");
    }
  }
  private eFill fill;

  public Guid GuidID
  {
    get
    {
      return guid;
    }
    set
    {
      guid = value;
      NotifyPropertyChanged("GuidID");
    }
  }
  private Guid guid;

  public bool IsDefined
  {
    get
    {
      return isDefined;
    }
    set
    {
      isDefined = value;
      NotifyPropertyChanged("IsDefined");
    }
  }
  private bool isDefined;

  private bool recolor = true;

  public bool Recolor
  {
    get { return recolor; }
    set
    {
      recolor = value;
      NotifyPropertyChanged("Recolor");
    }
  }

  //
  // The symbol component is retrieved from the component collection the frist time it is used .
  // The guid is used to connect.
  //
  // If the component is not found, a dummy component is created.
  // 
  public BcComponent Component
  {
    get
    {
      // Only a defined symbol triggers the lookup, so an undefined one returns null. Once linked
      // the field is non-null, because LinkToComponent stores either the retrieved component or a
      // dummy, and the lookup is not repeated.
      if (isDefined && component == null)
      {
        LinkToComponent(false);
      }

      return component;
    }
    set
    {
      component = value;
      // Clearing the component also clears the guid, so a symbol that stays defined will then fail
      // ValidityCheck.
      if (component == null)
      {
        guid = Guid.Empty;
      }
      else if (guid != component.CGuid)
      {
        guid = component.CGuid;
        Recolor = component.Recolor;
        // the cached size and image belong to the old component
        sdimension.Zero();
        bitmapSetup = false;
        bitmapImage = null;
      }
      NotifyPropertyChanged("Component");
    }
  }

  private BcComponent component;


  public BcDimension Dimension
  {
    get {
      // X == 0 means "not yet measured". This reads the field and not the Component property, so
      // it never triggers linking. Example: a width of 40 points and a length of 20 give X=40,
      // Y=20, CX=20, CY=10. A component whose width converts to 0 is measured again on every read.
      if (sdimension.X == 0 && component != null) {
        sdimension.X = MeasurmentUnits.ConvertUnits(component.Width, component.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
        sdimension.Y = MeasurmentUnits.ConvertUnits(component.Length, component.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
        sdimension.CX = sdimension.X / 2;
        sdimension.CY = sdimension.Y / 2;
      }

      return sdimension;
    }
  }

  /// <summary>
  /// Cached size in points, zeroed whenever the component or the loaded data changes so that
  /// Dimension recomputes it.
  /// </summary>
  private BcDimension sdimension;

  private BitmapImage bitmapImage;
  /// <summary>
  /// Marks that a load was attempted, so a missing or failing image is not retried until the
  /// component changes.
  /// </summary>
  private bool bitmapSetup = false;

  /// <summary>
  /// Set only when LinkToComponent finds a valid component; with a dummy they keep their earlier
  /// values, which start at 0.
  /// </summary>
  private double offsetX;
  private double offsetY;

  public double OffsetX
  {
    get {
      return offsetX;
    }
  }
  public double OffsetY
  {
    get {
      return offsetY;
    }
  }

  public BcColorsSymbol()
  {
    component = null;
    sdimension.Zero();
  }


  /// <summary>
  /// Copies the settings and the cached size but not the component, bitmap or offsets. The copy
  /// links again by guid on its first Component access, and its offsets read 0 until then.
  /// </summary>
  public BcColorsSymbol(BcColorsSymbol rhs)
  {

    component = null;
    this.fill = rhs.fill;
    this.guid = rhs.guid;
    this.isDefined = rhs.isDefined;
    this.sdimension = rhs.sdimension;
    this.recolor = rhs.recolor;


  }

  public void SaveXML(XElement elparent)
  {
    // Undefined slots write nothing, so saved data holds only the defined symbols.
    if (isDefined)
    {
      XElement elsymbol = new XElement("symbol");

      elsymbol.SetAttributeValue("guid", guid.ToString());
      elsymbol.SetAttributeValue("fill", fill.ToString("g"));
      // True is the default and is left out; only false is written.
      if (!recolor)
      {
        elsymbol.SetAttributeValue("recolor", XMLUtil.XMLString(recolor));
      }

      elparent.Add(elsymbol);
    }

  }

  public void LoadXML(XElement el)
  {

    // Any loaded symbol element becomes defined. Fill is mandatory, while guid and recolor fall
    // back to the current field values. Fields are set directly, so no change notifications are
    // raised.
    isDefined = true;

    fill = (eFill)Enum.Parse(typeof(eFill), XMLUtil.getMandatoryAttribute(el, "fill"), true);
    guid = XMLUtil.getGuidAttribute(el, "guid", guid);
    recolor = XMLUtil.getBoolAttribute(el, "recolor", recolor);

    sdimension.Zero();

  }


  public void ValidityCheck()
  {
    //
    // If defined, component guid must not be Guid.Empty
    //
    if (isDefined && guid == Guid.Empty)
    {
      string message = string.Format("No component has been specified for the colors");
      throw new Exception(message);
    }
  }

  //
  // Given a guid for a component, find it in the collection
  //
  private void LinkToComponent(bool forceDummy)
  {
    // A missing or invalid component is replaced by a dummy, so after this call the component
    // field is never null.
    this.component = BcComponentManager.Instance.Retrieve(this.guid);
    if (this.component == null || !this.component.IsValid)
    {
      this.component = new BcComponent();
      this.component.DummyComponent();
    }
    else
    {
      //
      // Convert the offset to points for use later
      // (This assumes all points are in the same measurment unit...)
      //
      this.offsetX = MeasurmentUnits.ConvertUnits(this.component.OffsetX, this.component.OffsetMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
      this.offsetY = MeasurmentUnits.ConvertUnits(this.component.OffsetY, this.component.OffsetMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
    }
  }

  public BitmapImage ImageBitmap()
  {
    SetupImage();
    return bitmapImage;
  }

  private bool SetupImage()
  {
    // Once setup has run, the result only reflects whether a bitmap is cached.
    bool valid = (bitmapImage != null);

    if (!bitmapSetup)
    {
      try
      {
        // Set before the attempt so that an exception does not cause a retry on every call.
        bitmapSetup = true;
        // Reading Component links the component on first use; any exception raised here is logged
        // by the catch below and leaves the image null.
        string fullname = Component.AbsImageFilePath;
        if (fullname == null || fullname.Length == 0)
        {
          bitmapImage = null;
          valid = false;
        }
        else
        {
          // Uri needs an absolute path or URI here; a relative path throws and ends in the catch
          // block.
          Uri uri = new Uri(fullname);
          bitmapImage = new BitmapImage(uri);
          valid = true;
        }
      }
      catch (Exception e)
      {
        BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
        bitmapImage = null;
        valid = false;
      }
    }

    return valid;
  }
}  // end BcColorsSymbol


/// <summary>
/// A set of colors and label options plus a fixed array of symbol slots, with XML persistence and
/// deep copying.
/// </summary>
public class BcColors : BcNotifyable, ICloneable
{
  public enum eScheme
  {
    SolidColor,     // Solid color
    GraduatedColor,   // Graduated Color
    TwoColor,     // Solid 2 colors
  };

  //
  // Used for two color schemes
  //
  public enum eDivisionOfTheField
  {
    None,
    Fess,
    Pale,
    Bend,
    BendSinister,
    Saltire,
    Cross,
    Chevron
  };

  public enum eOutsideLabelOrientation
  {
    Horizontal,
    Vertical
  };

  public enum eInsideLabel
  {
    None,
    Big,
    Small,
    Outside
  }

  public enum eVerticalAlignment
  {
    Top,
    Centre,
    Bottom
  }

  public enum eHorizontalAlignment
  {
    Left,
    Centre,
    Right
  }


  //
  // Used for HighLighting
  //
  static Color gray = Color.FromRgb(128, 128, 128);

  /// <summary>
  /// Fixes the number of symbol slots; every loop over symbols uses this bound.
  /// </summary>
  const int MAXSYMBOLS = 3;

  private Color baseColor;
  private Color secondColor;
  private Color borderColor;
  private Color glyphColor;
  private Color labelColor;
  private bool hasLabelColor;
  private eScheme scheme;
  private eDivisionOfTheField divisionOfTheField;
  private eOutsideLabelOrientation outsideLabelOrientation;
  /// <summary>
  /// The default constructor fills every slot with an undefined symbol.
  /// </summary>
  private BcColorsSymbol[] symbols;

  public Color BaseColor
  {
    get
    {
      return baseColor;
    }
    set
    {
      baseColor = value;
      NotifyPropertyChanged("BaseColor");
    }
  }

  public Color SecondColor
  {
    get
    {
      return secondColor;
    }
    set
    {
      secondColor = value;
      NotifyPropertyChanged("SecondColor");
    }
  }

  public Color BorderColor
  {
    get
    {
      return borderColor;
    }
    set
    {
      borderColor = value;
      NotifyPropertyChanged("BorderColor");
    }
  }


  public Color GlyphColor
  {
    get
    {
      return glyphColor;
    }
    set
    {
      glyphColor = value;
      NotifyPropertyChanged("GlyphColor");
    }
  }

  public Color LabelColor
  {
    get
    {
      return labelColor;
    }
    set
    {
      labelColor = value;
      NotifyPropertyChanged("LabelColor");
      // Assigning a label color also sets HasLabelColor, which is what makes SaveXML write the
      // "label" attribute.
      HasLabelColor = true;
    }
  }

  public bool HasLabelColor
  {
    get
    {
      return hasLabelColor;
    }
    set
    {
      hasLabelColor = value;
      NotifyPropertyChanged("HasLabelColor");
    }
  }

  public eScheme Scheme
  {
    get
    {
      return scheme;
    }
    set
    {
      scheme = value;
      NotifyPropertyChanged("Scheme");
    }
  }

  public eDivisionOfTheField DivisionOfTheField
  {
    get
    {
      return divisionOfTheField;
    }
    set
    {
      divisionOfTheField = value;
      NotifyPropertyChanged("DivisionOfTheField");
    }
  }

  public eOutsideLabelOrientation OutsideLabelOrientation
  {
    get
    {
      return outsideLabelOrientation;
    }
    set
    {
      outsideLabelOrientation = value;
      NotifyPropertyChanged("OutsideLabelOrientation");
    }
  }

  public eInsideLabel InsideLabel
  {
    get
    {
      return insideLabel;
    }
    set
    {
      insideLabel = value;
      NotifyPropertyChanged("InsideLabel");
    }
  }

  public eVerticalAlignment InsideLabelVerticalAlignment
  {
    get
    {
      return insideLabelVerticalAlignment;
    }
    set
    {
      insideLabelVerticalAlignment = value;
      NotifyPropertyChanged("InsideLabelVerticalAlignment");
    }
  }
  public eHorizontalAlignment InsideLabelHorizontalAlignment
  {
    get
    {
      return insideLabelHorizontalAlignment;
    }
    set
    {
      insideLabelHorizontalAlignment = value;
      NotifyPropertyChanged("InsideLabelHorizontalAlignment");
    }
  }

  //
  // The base color highlighted when the mouse hovers over it
  //
  public Color SelectedBaseColor
  {
    get
    {
      // Brightened by adding the shared gray through Color.Add.
      return HighLightColor(BaseColor);
    }
  }

  //
  // The second color highlighted when the mouse hovers over it
  //
  public Color SelectedSecondColor
  {
    get
    {
      return HighLightColor(SecondColor);
    }
  }

  //
  // The border color highlighted when the mouse hovers over it
  //
  public Color SelectedBorderColor
  {
    get
    {
      // A fixed dark gray, whatever the border color is.
      return Color.FromRgb(32, 32, 32);
    }
  }

  //
  // The glyph color highlighted when the mouse hovers over it
  //
  public Color SelectedGlyphColor
  {
    get
    {
      return SelectedBorderColor;
    }
  }

  public BcColorsSymbol[] Symbols
  {
    get
    {
      return symbols;
    }
  }

  public bool ShowLabel
  {
    get
    {
      // True for Big, Small and Outside.
      return insideLabel != eInsideLabel.None;
    }
  }

  /// <summary>
  /// These defaults match the values SaveXML leaves out and LoadXML falls back to.
  /// </summary>
  private eInsideLabel insideLabel = eInsideLabel.Big;
  private eVerticalAlignment insideLabelVerticalAlignment = eVerticalAlignment.Centre;
  private eHorizontalAlignment insideLabelHorizontalAlignment = eHorizontalAlignment.Centre;


  public BcColors()
  {

    //
    // Set some default values
    //

    baseColor = Color.FromRgb(158, 24, 24);
    secondColor = Color.FromRgb(24, 158, 24);
    borderColor = Color.FromRgb(255, 255, 255);
    glyphColor = Color.FromRgb(255, 255, 255);
    labelColor = Color.FromRgb(255, 255, 255);
    scheme = eScheme.SolidColor;

    // The division only matters for the TwoColor scheme. outsideLabelOrientation is left at its
    // default, Horizontal.
    divisionOfTheField = eDivisionOfTheField.Pale;
    symbols = new BcColorsSymbol[MAXSYMBOLS];

    for (int i = 0; i < MAXSYMBOLS; ++i)
    {
      symbols[i] = new BcColorsSymbol();
    }
  }

  //
  // copy constructor
  //

  public BcColors(BcColors rhs)
  {
    // The array must exist before CopyFrom fills each slot; if rhs is null the slots stay null.
    symbols = new BcColorsSymbol[MAXSYMBOLS];
    CopyFrom(rhs);
  }

  //
  // copy values from another BcColors, performing a deep copy
  //

  public void CopyFrom(BcColors rhs)
  {
    if (rhs != null)
    {

      this.baseColor = rhs.baseColor;
      this.secondColor = rhs.secondColor;
      this.borderColor = rhs.borderColor;
      this.glyphColor = rhs.glyphColor;
      this.hasLabelColor = rhs.hasLabelColor;
      this.labelColor = rhs.labelColor;
      this.scheme = rhs.scheme;
      this.divisionOfTheField = rhs.divisionOfTheField;
      this.outsideLabelOrientation = rhs.outsideLabelOrientation;
      this.insideLabel = rhs.insideLabel;
      this.insideLabelVerticalAlignment = rhs.insideLabelVerticalAlignment;
      this.insideLabelHorizontalAlignment = rhs.insideLabelHorizontalAlignment;
      for (int i = 0; i < MAXSYMBOLS; ++i)
      {
        // Each slot gets a new symbol, so the two objects share no symbol instances.
        this.symbols[i] = new BcColorsSymbol(rhs.symbols[i]);
      }
      // Raised once after all fields are copied, because the fields are written directly and not
      // through the setters.
      NotifyPropertyChanged();
    }
  }

  public object Clone()
  {
    return new BcColors(this);
  }

  public static Color HighLightColor(Color value)
  {
    // The same fixed gray is added to whichever color is highlighted.
    return Color.Add(value, gray);
  }


  //
  // validity check. Throw exception on failure
  // 
  public void ValidityCheck()
  {

    // The first defined symbol without a guid throws, and the remaining slots are not checked.
    for (int i = 0; i < MAXSYMBOLS; ++i)
    {
      symbols[i].ValidityCheck();
    }
  }

  //
  // Save as an xml fragment
  //

  public void SaveXML(XElement elparent)
  {
    XElement elcolors = new XElement("colors");

    // SolidColor is the default and is omitted; LoadXML falls back to it when "s" is absent.
    if (scheme != eScheme.SolidColor)
    {
      elcolors.SetAttributeValue("s", scheme.ToString("g"));
    }
    // The division and second color are stored only for TwoColor; for other schemes LoadXML leaves
    // these fields unchanged.
    if (scheme == eScheme.TwoColor)
    {
      elcolors.SetAttributeValue("dotf", divisionOfTheField.ToString("g"));
      elcolors.SetAttributeValue("second", secondColor.ToString());
    }

    elcolors.SetAttributeValue("base", baseColor.ToString());
    elcolors.SetAttributeValue("border", borderColor.ToString());
    elcolors.SetAttributeValue("glyph", glyphColor.ToString());
    if (hasLabelColor)
    {
      elcolors.SetAttributeValue("label", labelColor.ToString());
    }

    // 0 is Horizontal, the first enum member, so only Vertical is written.
    if (outsideLabelOrientation != 0)
    {
      elcolors.SetAttributeValue("oLO", outsideLabelOrientation.ToString("g"));
    }

    if (insideLabel != eInsideLabel.Big)
    {
      elcolors.SetAttributeValue("iL", insideLabel.ToString("g"));
    }

    if (insideLabelVerticalAlignment != eVerticalAlignment.Centre)
    {
      elcolors.SetAttributeValue("iLVA", insideLabelVerticalAlignment.ToString("g"));
    }

    if (insideLabelHorizontalAlignment != eHorizontalAlignment.Centre)
    {
      elcolors.SetAttributeValue("iLHA", insideLabelHorizontalAlignment.ToString("g"));
    }


    for (int i = 0; i < MAXSYMBOLS; ++i)
    {
      symbols[i].SaveXML(elcolors);
    }

    elparent.Add(elcolors);
  }

  //
  // Load from an XML fragment
  // return false on faliure to find data
  // 
  public bool LoadXML(XElement el)
  {

    // With no "colors" child, false is returned and the object is left untouched.
    XElement elcolors = XMLUtil.getElement(el, "colors");
    if (elcolors == null)
    {
      return false;
    }

    scheme = (eScheme)Enum.Parse(typeof(eScheme), XMLUtil.getStringAttribute(elcolors, "s", "SolidColor"), true);

    // Mirrors SaveXML: these attributes are required only for the two-color scheme.
    if (scheme == eScheme.TwoColor)
    {
      divisionOfTheField = (eDivisionOfTheField)Enum.Parse(typeof(eDivisionOfTheField), XMLUtil.getMandatoryAttribute(elcolors, "dotf"), true);
      secondColor = XMLUtil.getMandatoryColorAttribute(elcolors, "second");
    }

    baseColor = XMLUtil.getMandatoryColorAttribute(elcolors, "base");
    borderColor = XMLUtil.getMandatoryColorAttribute(elcolors, "border");
    glyphColor = XMLUtil.getMandatoryColorAttribute(elcolors, "glyph");
    // When "label" is absent, hasLabelColor becomes false and labelColor keeps its previous value.
    Color? lc = XMLUtil.getColorAttribute(elcolors, "label");
    if (lc != null)
    {
      hasLabelColor = true;
      labelColor = lc.GetValueOrDefault();
    }
    else
    {
      hasLabelColor = false;
    }

    // Names are matched ignoring case; an unknown name makes Enum.Parse throw.
    outsideLabelOrientation = (eOutsideLabelOrientation)Enum.Parse(typeof(eOutsideLabelOrientation), XMLUtil.getStringAttribute(elcolors, "oLO", "Horizontal"), true);

    insideLabel = (eInsideLabel)Enum.Parse(typeof(eInsideLabel), XMLUtil.getStringAttribute(elcolors, "iL", "Big"), true);

    insideLabelVerticalAlignment = (eVerticalAlignment)Enum.Parse(typeof(eVerticalAlignment), XMLUtil.getStringAttribute(elcolors, "iLVA", "Centre"), true);

    insideLabelHorizontalAlignment = (eHorizontalAlignment)Enum.Parse(typeof(eHorizontalAlignment), XMLUtil.getStringAttribute(elcolors, "iLHA", "Centre"), true);



    // Symbol elements fill the slots in document order, elements beyond three are ignored, and
    // slots with no element keep their current objects. Example: SaveXML skips undefined slots, so
    // a symbol saved from slot 2 while slots 0 and 1 were undefined reloads into slot 0.
    IEnumerable<XElement> els = elcolors.Elements("symbol");
    int i = 0;
    foreach (XElement elsymbol in els)
    {
      if (i < MAXSYMBOLS)
      {
        BcColorsSymbol tcs = new BcColorsSymbol();
        tcs.LoadXML(elsymbol);
        symbols[i] = tcs;
      }
      ++i;
    }

    return true;
  }
} // end class BcColors

} // end namespace
