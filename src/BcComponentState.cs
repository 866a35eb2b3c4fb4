using System;
using System.Xml.Linq;

namespace lanbevo
{
    /// <summary>
    /// A library component placed in a game: a terrain piece or a counter. Position and dimension
    /// are in inches; Width and Length are shown in the component's measurment unit.
    /// </summary>
    public class BcComponentState : BcState, ICloneable
    {
        private BcComponent component;
        private string text;

        public override bool IsComponent()
        {
            return true;
        }

        public BcComponent Component
        {
            get { return component; }
        }

        public BcComponent.eType Type
        {
            get { return component.Type; }
        }

        public BcComponent.eFillType FillType
        {
            get { return component.FillType; }
        }

        public MeasurmentUnits.eMeasurmentUnits MeasurmentUnit
        {
            get { return component.MeasurmentUnit; }
        }

        /// <summary>
        /// A background covers the whole table, sits at its centre and cannot be selected.
        /// </summary>
        public bool IsBackground
        {
            get { return component.Level == BcPosition.eLevel.Background; }
        }

        public string IndexedLabel
        {
            get { return component.Name; }
        }

        /// <summary>
        /// In inches.
        /// </summary>
        public double BorderWidth
        {
            get { return MeasurmentUnits.ConvertUnits(component.BorderWidth, component.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches); }
        }

        /// <summary>
        /// This piece's own text; until it is given one, the component's.
        /// </summary>
        public string Text
        {
            get { return text ?? component.Text; }
            set
            {
                text = value;
                NotifyPropertyChanged("Text");
                NotifyPropertyChanged("DisplayText");
                Changed();
            }
        }

        /// <summary>
        /// The text with its {…} labels replaced by the game's values, e.g. "{turn}" by the turn.
        /// </summary>
        public string DisplayText
        {
            get { return BCLabelParameterSubstitutionEvaluator.Replace(Text, game) ?? String.Empty; }
        }

        public double Width
        {
            get { return MeasurmentUnits.ConvertUnits(dimension.X, MeasurmentUnits.eMeasurmentUnits.inches, component.MeasurmentUnit); }
            set
            {
                SetDimension(MeasurmentUnits.ConvertUnits(value, component.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches), dimension.Y);
                Changed();
            }
        }

        public double Length
        {
            get { return MeasurmentUnits.ConvertUnits(dimension.Y, MeasurmentUnits.eMeasurmentUnits.inches, component.MeasurmentUnit); }
            set
            {
                SetDimension(dimension.X, MeasurmentUnits.ConvertUnits(value, component.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches));
                Changed();
            }
        }

        /// <summary>
        /// A new piece, in the box, of the component's size. The game may be null (editor preview).
        /// </summary>
        public BcComponentState(BcComponent c, BcGame g) : base()
        {
            component = c;
            game = g;
            text = null;
            position = new BcPosition();
            SetDimension(
                MeasurmentUnits.ConvertUnits(c.Width, c.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches),
                MeasurmentUnits.ConvertUnits(c.Length, c.MeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches));
        }

        /// <summary>
        /// Width and length in inches; the piece turns about its centre.
        /// </summary>
        public void SetDimension(double width, double length)
        {
            dimension.X = width;
            dimension.Y = length;
            dimension.CX = width / 2.0;
            dimension.CY = length / 2.0;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Links the piece again to the library's component with its guid, when there is one.
        /// </summary>
        public void UpdateStates()
        {
            BcComponent c = BcComponentManager.Instance.Retrieve(component.CGuid);
            if (c != null && c != component)
            {
                component = c;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The component is shared, not copied.
        /// </summary>
        public object Clone()
        {
            BcComponentState s = new BcComponentState(component, game);
            CloneBase(s);
            s.text = text;
            return s;
        }

        public void SaveXML(XElement elparent)
        {
            XElement el = new XElement("component",
                new XAttribute("guid", component.CGuid.ToString()));
            el.SetAttributeValue("name", component.Name);
            position.SaveXML(el, "pos");
            dimension.SaveXML(el, "dim");
            if (text != null)
            {
                XMLUtil.AddMandatoryElementValue(el, "text", text);
            }
            elparent.Add(el);
        }

        /// <summary>
        /// The component itself is found by the list, from the guid attribute.
        /// </summary>
        public void LoadXML(XElement el)
        {
            position.LoadXML(el, "pos");
            dimension.LoadXML(el, "dim");
            text = XMLUtil.getElementTextValue(el, "text");
        }
    }
}
