using System.Linq;
using System.Xml.Linq;
using System.Xml;

namespace lanbevo
{
	/// <summary>
	/// A class for managing a size of an icon
	/// It also helps with the point at which its attached and the center of the icon
	/// </summary>
	public struct BcDimension
	{
		/// <summary>
		/// X and Y are the size. CX and CY locate the attachment point from the top-left corner, as
		/// BcRegion.Calc uses them. Example: X 20, Y 10, CX 10, CY 5 attaches at the centre.
		/// </summary>
		public double X;
		public double Y;
		public double CX;
		public double CY;

		/// <summary>
		/// Initialization
		/// </summary>
		public BcDimension(BcDimension rhs)
		{
			X = rhs.X;
			Y = rhs.Y;
			CX = rhs.CX;
			CY = rhs.CY;
		}

		public void CopyFrom(BcDimension rhs)
		{
			X = rhs.X;
			Y = rhs.Y;
			CX = rhs.CX;
			CY = rhs.CY;
		}
		
		public void Zero()
		{
			X = 0;
			Y = 0;
			CX = 0;
			CY = 0;
		}

		public void SaveXML(XElement elparent, string elname)
		{
			XElement thisElement = new XElement(elname);
			thisElement.SetAttributeValue("X", XMLUtil.XMLString(X));
			thisElement.SetAttributeValue("Y", XMLUtil.XMLString(Y));
			thisElement.SetAttributeValue("CX", XMLUtil.XMLString(CX));
			thisElement.SetAttributeValue("CY", XMLUtil.XMLString(CY));
			elparent.Add(thisElement);
		}

		public void LoadXML(XElement el, string elname)
		{
			XElement thisElement = XMLUtil.getMandatoryElement(el, elname);
			// If getMandatoryElement returns null, a missing element is reported here as an
			// XmlException.
			if (thisElement == null)
			{
				throw new XmlException("missing dimension element: " + elname + " from element: " + el.Name.LocalName.ToString());
			}

			X = XMLUtil.getMandatoryDoubleAttribute(thisElement, "X");
			Y = XMLUtil.getMandatoryDoubleAttribute(thisElement, "Y");
			CX = XMLUtil.getMandatoryDoubleAttribute(thisElement, "CX");
			CY = XMLUtil.getMandatoryDoubleAttribute(thisElement, "CY");
		}
	}
}
