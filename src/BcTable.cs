/*
 * Describes the playing table: its size in a chosen unit, its grid spacing, tone and overlay, its
 * base colour, and a region given in inches. Width and length are stored in the table's unit and
 * converted to inches on demand. Each width or length assignment rebuilds the region from those
 * inch values. Clear, Clone and LoadXML reset, copy or restore this state. GetBaseLine derives
 * deployment lines from the length in inches.
 */
using System;
using System.Windows.Media;
using System.Xml.Linq;

namespace lanbevo
{
    public class BcTable : ICloneable
    {
        /// <summary>
        /// Selects which deployment line GetBaseLine returns.
        /// </summary>
        public enum ePlayingFrom
        {
            North,
            South,
            Center
        };

        public enum eTone
        {
            Lightest,
            Lighter,
            Light,
            Dark,
            Darker,
            Darkest
        }

        public enum eOverlay
        {
            Lightest,
            Lighter,
            Slightly_Lighter,
            None,
            Slightly_Darker,
            Darker,
            Darkest
        }


        Color baseColor;
        double width;
        double length;
        double gridMajor;
        double gridMinor;
        double gridWidth;
        eTone gridTone = eTone.Dark;
        eOverlay overlay = eOverlay.None;
        MeasurmentUnits.eMeasurmentUnits tableMeasurmentUnit;
        MeasurmentUnits.eMeasurmentUnits gridMeasurmentUnit;
        /// <summary>
        /// Changing this alone converts nothing: the stored width and length are read in the new
        /// unit, and the region keeps its old bounds until Width or Length is next set.
        /// </summary>
        public MeasurmentUnits.eMeasurmentUnits TableMeasurmentUnit
        {
            get
            {
                return tableMeasurmentUnit;
            }
            set
            {
                tableMeasurmentUnit = value;
            }
        }
        public MeasurmentUnits.eMeasurmentUnits GridMeasurmentUnit
        {
            get
            {
                return gridMeasurmentUnit;
            }
            set
            {
                gridMeasurmentUnit = value;
            }
        }

        /// <summary>
        /// Replaced, not mutated, on each rebuild, so a reference taken earlier from Region keeps
        /// the old bounds.
        /// </summary>
        BcRegion region = new BcRegion();
        public BcRegion Region
        {
            get
            {
                return region;
            }
        }

        /// <summary>
        /// Clear supplies all the defaults, including a region built from the 6 by 4 feet size.
        /// </summary>
        public BcTable()
        {
            Clear();
        }

        /// <summary>
        /// Resets the table to 6 by 4 feet, a grid of 12 major and 1 minor in inches with width
        /// 100, dark tone, no overlay and the default colour.
        /// </summary>
        public void Clear()
        {
            SetDimensions(6.0, 4.0, MeasurmentUnits.eMeasurmentUnits.feet);
            // Grid
            gridMajor = 12.0;
            gridMinor = 1.0;
            gridWidth = 100.0;
            gridTone = eTone.Dark;
            overlay = eOverlay.None;
            GridMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.inches;
            baseColor = DefaultTableColor();
        }
        public static Color DefaultTableColor()
        {
            return Color.FromRgb(104, 127, 91);
        }

        /// <summary>
        /// The constructor's Clear runs first and its values are then overwritten field by field.
        /// Field writes skip the setters, so the region has to be rebuilt explicitly at the end.
        /// </summary>
        public object Clone()
        {
            BcTable rv = new BcTable();
            rv.baseColor = baseColor;
            rv.width = width;
            rv.length = length;
            rv.gridMajor = gridMajor;
            rv.gridMinor = gridMinor;
            rv.gridWidth = gridWidth;
            rv.gridTone = gridTone;
            rv.overlay = overlay;
            rv.tableMeasurmentUnit = tableMeasurmentUnit;
            rv.gridMeasurmentUnit = gridMeasurmentUnit;
            rv.updateRegion();
            return rv;
        }

        public void SetDimensions(double width, double length, MeasurmentUnits.eMeasurmentUnits units)
        {
            // The unit is set before the sizes so that the Width and Length setters store and
            // check the values in that unit. Each setter rebuilds the region.
            TableMeasurmentUnit = units;
            Width = width;
            Length = length;
        }

        /// <summary>
        /// Each side may come in its own unit. Each side is converted to feet only to check that it
        /// is from 1 to 100 feet, and then converted into the current table unit for storing, so
        /// the table unit itself does not change. Both sides are checked before either one is
        /// stored.
        /// </summary>
        public void SetDimensionsOtherUnit(double width, MeasurmentUnits.eMeasurmentUnits wunits, double length, MeasurmentUnits.eMeasurmentUnits lunits)
        {

            double twidth = MeasurmentUnits.ConvertUnits(width, wunits, MeasurmentUnits.eMeasurmentUnits.feet);
            if (twidth < 1.0) throw new ArgumentException("Width must be at least one foot");
            if (twidth > 100.0) throw new ArgumentException("Width must be less than 100 feet");

            double tlength = MeasurmentUnits.ConvertUnits(length, lunits, MeasurmentUnits.eMeasurmentUnits.feet);
            if (tlength < 1.0) throw new ArgumentException("Length must be at least one foot");
            if (tlength > 100.0) throw new ArgumentException("Length must be less than 100 feet");

            Width = MeasurmentUnits.ConvertUnits(width, wunits, TableMeasurmentUnit);
            Length = MeasurmentUnits.ConvertUnits(length, lunits, TableMeasurmentUnit);
        }

        public void ValidityCheck()
        {
        }

        public void CenterOfTable(out double x, out double y)
        {
            // The result is in inches, half of the converted width and length, and measured from
            // the region's origin.
            x = WidthInternal / 2.0;
            y = LengthInternal / 2.0;
        }

        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                // The limit of 1.0 applies in whatever unit the table currently uses, and smaller
                // values throw without changing anything.
                if (value < 1.0)
                {
                    throw new ArgumentException("Width must be greater than zero");
                }
                this.width = value;
                updateRegion();
            }
        }

        public double Length
        {
            get
            {
                return length;
            }
            set
            {
                if (value < 1.0)
                {
                    throw new ArgumentException("Length must be greater than zero");
                }
                this.length = value;
                updateRegion();
            }
        }

        public double WidthInternal
        {
            get
            {
                // This inch value is the one the region, CenterOfTable and GetBaseLine all use,
                // whatever unit the table is shown in.
                return MeasurmentUnits.ConvertUnits(Width, TableMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            }
        }

        public double LengthInternal
        {
            get
            {
                return MeasurmentUnits.ConvertUnits(Length, TableMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            }
        }

        public double GridMajor
        {
            get
            {
                return gridMajor;
            }
            set
            {
                // Negative values are dropped silently with no exception, which leaves the
                // previous spacing in place. The same holds for GridMinor and GridWidth.
                if (value >= 0.0)
                {
                    this.gridMajor = value;
                }
            }
        }

        public double GridMinor
        {
            get
            {
                return gridMinor;
            }
            set
            {
                if (value >= 0.0)
                {
                    this.gridMinor = value;
                }
            }
        }
        public double GridWidth
        {
            get
            {
                return gridWidth;
            }
            set
            {
                if (value >= 0.0)
                {
                    this.gridWidth = value;
                }
            }
        }

        public eTone GridTone
        {
            get
            {
                return gridTone;
            }
            set
            {
                this.gridTone = value;
            }
        }
        public eOverlay Overlay
        {
            get
            {
                return overlay;
            }
            set
            {
                this.overlay = value;
            }
        }

        /// <summary>
        /// Works in inches from half the table length. On a 48 inch table the half is 24, which
        /// gives North 12, South 36 and Center 24.
        /// </summary>
        public double GetBaseLine(ePlayingFrom from)
        {
            double rv = 0.0;
            double baseyinternal = LengthInternal / 2.0;
            switch (from)
            {
                case ePlayingFrom.North:
                    if (baseyinternal >= 18.0)
                    {
                        rv = baseyinternal - 12.0;
                    }
                    else
                    {
                        rv = baseyinternal / 2.0;
                    }
                    break;
                case ePlayingFrom.South:
                    if (baseyinternal >= 18.0)
                    {
                        rv = baseyinternal + 12.0;
                    }
                    else
                    {
                        rv = baseyinternal + (baseyinternal / 2.0);
                    }
                    break;
                case ePlayingFrom.Center:
                    rv = baseyinternal;
                    break;
                // A value outside the enum returns 0.0.
                default:
                    break;
            }
            return rv;
        }

        public Color BaseColor
        {
            get
            {
                return baseColor;
            }
            set
            {
                baseColor = value;
            }
        }

        /// <summary>
        /// Built from the inch values, starting at 0,0, so the region always spans the whole table
        /// in inches.
        /// </summary>
        void updateRegion()
        {
            region = new BcRegion(0.0, 0.0, WidthInternal, LengthInternal);
        }

        public void SaveXML(XElement elparent)
        {
            // Width and length are both tagged with the single table unit. Tone and overlay are
            // written by enum name, which LoadXML parses back.
            XElement el = new XElement("table");
            el.Add(new XElement("color", baseColor.ToString()));
            el.Add(new XElement("width",
                new XAttribute("value", XMLUtil.XMLString(width)),
                new XAttribute("unit", MeasurmentUnits.unitsToString(TableMeasurmentUnit))));
            el.Add(new XElement("length",
                new XAttribute("value", XMLUtil.XMLString(length)),
                new XAttribute("unit", MeasurmentUnits.unitsToString(TableMeasurmentUnit))));
            el.Add(new XElement("grid",
                new XAttribute("major", XMLUtil.XMLString(gridMajor)),
                new XAttribute("minor", XMLUtil.XMLString(gridMinor)),
                new XAttribute("unit", MeasurmentUnits.unitsToString(GridMeasurmentUnit)),
                new XAttribute("width", XMLUtil.XMLString(gridWidth)),
                new XAttribute("tone", gridTone.ToString("g")),
                new XAttribute("overlay", overlay.ToString("g"))));
            elparent.Add(el);
        }

        public void LoadXML(XElement elparent)
        {
            // Width is assigned before the unit is read, so the first region rebuild can use the
            // previous unit. Length is assigned after the unit has changed, and that second
            // rebuild leaves the region matching the loaded unit. The unit attribute on the length
            // element is not read.
            XElement el = XMLUtil.getMandatoryElement(elparent, "table");
            baseColor = XMLUtil.getMandatoryElementColorValue(el, "color");
            XElement tw = XMLUtil.getMandatoryElement(el, "width");
            this.Width = XMLUtil.getMandatoryDoubleAttribute(tw, "value");
            TableMeasurmentUnit = MeasurmentUnits.stringToUnits(XMLUtil.getMandatoryAttribute(tw, "unit"));
            XElement tl = XMLUtil.getMandatoryElement(el, "length");
            this.Length = XMLUtil.getMandatoryDoubleAttribute(tl, "value");
            XElement tg = XMLUtil.getMandatoryElement(el, "grid");
            // Goes through the setters, so negative grid values leave the current ones in place
            // without an error.
            this.GridMajor = XMLUtil.getMandatoryDoubleAttribute(tg, "major");
            this.GridMinor = XMLUtil.getMandatoryDoubleAttribute(tg, "minor");
            GridMeasurmentUnit = MeasurmentUnits.stringToUnits(XMLUtil.getMandatoryAttribute(tg, "unit"));
            this.GridWidth = XMLUtil.getMandatoryDoubleAttribute(tg, "width");
            // Tone is required and overlay may be missing, in which case it defaults to None. Both
            // are matched by name without regard to case, and a name that is not in the enum makes
            // Enum.Parse throw.
            this.GridTone = (eTone)Enum.Parse(typeof(eTone), XMLUtil.getMandatoryAttribute(tg, "tone"), true);
            this.Overlay = (eOverlay)Enum.Parse(typeof(eOverlay), XMLUtil.getStringAttribute(tg, "overlay", "None"), true);
        }

    }
}
