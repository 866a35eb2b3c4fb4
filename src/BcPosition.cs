/*
 * Holds a point on the table as X and Y with a heading A in degrees, plus an onTable flag, and
 * does the frame arithmetic between a parent position and positions given relative to it. AddA,
 * AddAngles and RotateAroundOrigin keep angles in [0, 360) through NormalizeAngle.
 * RotateAndTransFormRelative maps a local offset into the parent's frame, and CalcRelativePosition
 * maps it back. The XML methods write X and Y rounded to five places and leave out A and T at
 * their defaults, which the load methods restore.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace lanbevo
{
	/// <summary>
	/// A class for managing a 2D point
	/// </summary>
	public struct BcPosition
	{
		public double X;
		public double Y;
		public double A;
		/// <summary>
		/// Every constructor except the copy constructor sets this to true, but a
		/// default-constructed value has false and so does Zero; IsZero and IsZeroCoords ignore it.
		/// </summary>
		public bool onTable;

		public enum eLevel { Background, Ground, Road, River, Shrub, Man, Building, Tree, Tower, Bird, Cloud };

		public BcPosition(BcPosition rhs)
		{
			X = rhs.X;
			Y = rhs.Y;
			A = rhs.A;
			onTable = rhs.onTable;
		}
		public BcPosition(double x, double y)
		{
			X = x;
			Y = y;
			A = 0;
			onTable = true;
		}
		public BcPosition(double x, double y, double a)
		{
			X = x;
			Y = y;
			A = a;
			onTable = true;
		}
		public BcPosition(Point value)
		{
			X = value.X;
			Y = value.Y;
			A = 0;
			onTable = true;
		}


		public double XValue
		{
			get
			{
				return X;
			}
			set
			{
				X = value;
			}
		}
		public double YValue
		{
			get
			{
				return Y;
			}
			set
			{
				Y = value;
			}
		}

		public double AValue
		{
			get
			{
				return A;
			}
			set
			{
				A = value;
			}
		}

		public double NormalizedA
		{
			get
			{
				return NormalizeAngle(A);
			}
			set
			{
				A = NormalizeAngle(value);
			}
		}

		public double DirectionalA
		{
			get
			{
				return DirectionalAngle(A);
			}
		}

		/// <summary>
		/// Levels are spaced ten apart starting at 1, so Background gives 1, Ground 11 and Cloud
		/// 101.
		/// </summary>
		public static int LevelToZIndex(eLevel lev)
		{
			return ((int)lev * 10) + 1;
		}

		public void Zero()
		{
			X = 0;
			Y = 0;
			A = 0;
			onTable = false;
		}

		public bool IsZero
		{
			get
			{
				return X == 0 && Y == 0 && A == 0;
			}
		}

		public bool IsZeroCoords
		{
			get
			{
				return X == 0 && Y == 0;
			}
		}

		public Point AsPoint()
		{
			return new Point(X, Y);
		}

		/// <summary>
		/// Distance of (X, Y) from the origin, e.g. (3, 4) gives 5; A is ignored.
		/// </summary>
		public double Pythag()
		{
			return Math.Sqrt(X * X + Y * Y);
		}

		public void AddA(double value)
		{
			A = AddAngles(A, value);
		}

		public void RandomAngle()
		{
			A = BcRandom.Instance.randInt(0, 360);
		}

		public static double AddAngles(double angle1, double angle2)
		{
			return NormalizeAngle(angle1 + angle2);
		}

		public static double RoundValue(double v)
		{
			return Math.Round(v, 6, MidpointRounding.ToEven);
		}

		/// <summary>
		/// The result lies in [0, 360) because C# % keeps the dividend's sign: -90 stays -90 and
		/// becomes 270, while 370 gives 10.
		/// </summary>
		public static double NormalizeAngle(double angle)
		{
			double rc = angle % 360;
			if (rc < 0)
			{
				rc += 360;
			}
			return rc;
		}

		/// <summary>
		/// Maps into [-180, 180] so a heading reads as a signed turn: 270 gives -90, -270 gives 90
		/// and 180 stays 180.
		/// </summary>
		public static double DirectionalAngle(double angle)
		{
			double rc = angle % 360;
			if (rc < -180)
			{
				rc += 360;
			}
			else if (rc > 180)
			{
				rc -= 360;
			}
			if (rc >=360)
			{
				rc = angle - 360;
			}
			else if (rc <=-360)
			{
				rc = angle +360;
			}
			return rc;
		}

		/// <summary>
		/// Rotates pos about this point by this.A and adds the two headings. With this at (0,0)
		/// facing 90 and pos at (1,0) facing 0, the offset turns to (0,1) and the result faces 90.
		/// </summary>
		public BcPosition RotatePointAroundThis(BcPosition pos)
		{
			BcPosition offsetBase = new BcPosition();
			offsetBase.X = pos.X - X;
			offsetBase.Y = pos.Y - Y;

			BcPosition newOffsets = offsetBase.RotateAroundOrigin(A);

			BcPosition newPos = new BcPosition(pos);
			newPos.X = newOffsets.X + X;
			newPos.Y = newOffsets.Y + Y;
			newPos.A = BcPosition.AddAngles(A, pos.A);
			return newPos;
		}

		/// <summary>
		/// Treats this as an offset from pos: pos plus this offset is rotated about pos by pos.A,
		/// and the result is given the heading pos.A + this.A.
		/// </summary>
		public BcPosition FlipPointAroundThisRelativePoint(BcPosition pos)
		{
			BcPosition RelativePos = new BcPosition(pos);
			RelativePos.X = RelativePos.X + X;
			RelativePos.Y = RelativePos.Y + Y;
			RelativePos.A = 0;

			BcPosition NewPos = pos.RotatePointAroundThis(RelativePos);
			NewPos.AddA(A);
			return NewPos;
		}

		/// <summary>
		/// Makes the same first rotation, then gives that point the heading this.A and rotates pos
		/// about it, so the result faces this.A + pos.A.
		/// </summary>
		public BcPosition RotatePointAroundThisRelativePoint(BcPosition pos)
		{
			BcPosition RelativePos = new BcPosition(pos);
			RelativePos.X = RelativePos.X + X;
			RelativePos.Y = RelativePos.Y + Y;
			RelativePos.A = 0;

			BcPosition NewPos = pos.RotatePointAroundThis(RelativePos);
			NewPos.A = A;
			return NewPos.RotatePointAroundThis(pos);
		}

		/// <summary>
		/// Rotate from the origin
		/// </summary>
		/// <param name="angle">The angle to rotate to</param>
		/// <returns>the new position</returns>
		public BcPosition RotateAroundOrigin(double angle)
		{
			BcPosition NewPos = new BcPosition(this);

			angle = NormalizeAngle(angle);

			// After normalizing, only an angle of exactly 0 skips the rotation, and the copy keeps
			// X, Y and A.
			if (angle > 0)
			{
				double a = (angle * BcUtil.DEG_TO_RAD);

				double cos = Math.Cos(a);
				double sin = Math.Sin(a);

				NewPos.X = (cos * X) - (sin * Y);
				NewPos.Y = (sin * X) + (cos * Y);
				NewPos.A = BcPosition.AddAngles(A, angle);
			}
			return NewPos;
		}

		/// <summary>
		/// Treats this as an offset in pos's frame: it is rotated by pos.A and moved by pos, its
		/// heading becomes this.A + pos.A and onTable comes from pos.
		/// </summary>
		public BcPosition RotateAndTransFormRelative(BcPosition pos)
		{
			BcPosition NewPos = RotateAroundOrigin(pos.A);
			NewPos.X = NewPos.X + pos.X;
			NewPos.Y = NewPos.Y + pos.Y;
			NewPos.onTable = pos.onTable;
			return NewPos;
		}

		public BcPosition TransFormRelative(BcPosition pos)
		{
			BcPosition NewPos = new BcPosition(pos);
			NewPos.X = NewPos.X + X;
			NewPos.Y = NewPos.Y + Y;
			return NewPos;
		}


		public BcPosition InvTransFormRelative(BcPosition pos)
		{
			BcPosition NewPos = new BcPosition(pos);
			NewPos.X = NewPos.X - X;
			NewPos.Y = NewPos.Y - Y;
			return NewPos;
		}


		/// <summary>
		/// Undoes RotateAndTransFormRelative by subtracting pos and rotating by -pos.A, which is
		/// normalized to 360 - pos.A. With this at (0,1) and pos at (0,0) facing 90, the result is
		/// about (1,0) with heading this.A - 90, normalized.
		/// </summary>
		public BcPosition CalcRelativePosition(BcPosition pos)
		{
			BcPosition NewPos = new BcPosition(this);

			NewPos.X = NewPos.X - pos.X;
			NewPos.Y = NewPos.Y - pos.Y;

			NewPos = NewPos.RotateAroundOrigin(-1 * pos.A);
			NewPos.onTable = pos.onTable;

			return NewPos;
		}


		public double calcAngle(BcPosition pos)
		{
			double Xdif = pos.X - X;
			double Ydif = pos.Y - Y;

			double rc = 0;
			// Coincident points have no bearing and return 0.
			if (Xdif != 0 || Ydif != 0)
			{
				rc = Math.Atan2(Ydif, Xdif);
				if (rc < 0)
				{
					rc += BcUtil.PI_MUL_2;
				}

				// add 90 degrees so that North = 0
				rc += BcUtil.PI_DIV_2;
				// After the 90-degree shift the value can reach 2π, so it wraps. The result is in
				// [0, 360): a target toward smaller Y gives 0, toward larger X 90 and toward
				// larger Y 180.
				if (rc >= BcUtil.PI_MUL_2)
				{
					rc -= BcUtil.PI_MUL_2;
				}

				rc *= BcUtil.RAD_TO_DEG;
			}

			return rc;
		}

		/// <summary>
		/// Gives pos in this frame, then replaces the heading that CalcRelativePosition set with
		/// the bearing from this to pos measured from this.A.
		/// </summary>
		public BcPosition CalcRelativeToThisPositionAndAngle(BcPosition pos)
		{
			BcPosition NewPos = pos.CalcRelativePosition(this);
			NewPos.A = calcAngle(pos);
			NewPos.AddA(-1 * A);
			return NewPos;
		}

		public BcPosition CalcRelativeToThisAngle(double relativeTo)
		{
			BcPosition NewPos = new BcPosition(this);
			NewPos.AddA(-1 * relativeTo);
			return NewPos;
		}

		/// <summary>
		/// Compares every field exactly, onTable included, with no tolerance for rounding.
		/// </summary>
		public bool Equal(ref BcPosition rhs)
		{
			if (X != rhs.X || Y != rhs.Y || A != rhs.A || onTable != rhs.onTable)
			{
				return false;
			}
			return true;
		}

		public override string ToString()
		{
			return string.Format("X:{0:0.00},Y:{1:0.00},A:{2:0.00},T:{3:0.00}", X, Y, A, onTable ? "1" : "0");
		}

		/// <summary>
		/// Acos converted to degrees
		/// </summary>
		public static double Acos(double v)
		{
			double rc = Math.Acos(v);
			return rc * BcUtil.RAD_TO_DEG;
		}

		public static double RoundDistance(double value)
		{
			return Math.Round(value, 5, MidpointRounding.ToEven);
		}

		public void SaveXML(XElement elparent, string elname)
		{
			if (elparent == null)
			{
				throw new ArgumentNullException();
			}


			XElement thisElement = new XElement(elname);
			thisElement.SetAttributeValue("X", XMLUtil.XMLString(RoundDistance(X)));
			thisElement.SetAttributeValue("Y", XMLUtil.XMLString(RoundDistance(Y)));
			// A and T are left out at 0 and true, the same defaults LoadXML and LoadXMLInline fall
			// back to, so a save and load keeps both values.
			if (A != 0)
			{
				thisElement.SetAttributeValue("A", XMLUtil.XMLString(A));
			}
			if (!onTable)
			{
				thisElement.SetAttributeValue("T", XMLUtil.convertBool(onTable));
			}
			elparent.Add(thisElement);
		}

		// Load the Xml Parse Tree from the 'position' element tag
		public void LoadXML(XElement el, string elname)
		{
			LoadXML(el, elname, false);
		}

		// Load the Xml Parse Tree from the 'position' element tag
		public void LoadXML(XElement el, string elname, bool isOptional)
		{
			if (el == null || elname == null)
			{
				throw new ArgumentNullException();
			}

			XElement thisElement = XMLUtil.getElement(el, elname);
			if (thisElement == null)
			{
				if (isOptional)
				{
					return;
				}

				throw new XmlException("missing position element: " + elname + " from element: " + el.Name.LocalName.ToString());
			}

			X = XMLUtil.getMandatoryDoubleAttribute(thisElement, "X");
			Y = XMLUtil.getMandatoryDoubleAttribute(thisElement, "Y");
			A = XMLUtil.getDoubleAttribute(thisElement, "A", 0);
			onTable = XMLUtil.getBoolAttribute(thisElement, "T", true);
		}

		public void SaveXMLInline(XElement el)
		{
			if (el == null)
			{
				throw new ArgumentNullException();
			}

			el.SetAttributeValue("X", XMLUtil.XMLString(RoundDistance(X)));
			el.SetAttributeValue("Y", XMLUtil.XMLString(RoundDistance(Y)));
			if (A != 0)
			{
				el.SetAttributeValue("A", XMLUtil.XMLString(A));
			}
			if (!onTable)
			{
				el.SetAttributeValue("T", XMLUtil.convertBool(onTable));
			}
		}

		public void LoadXMLInline(XElement el)
		{
			if (el == null)
			{
				throw new ArgumentNullException();
			}

			X = XMLUtil.getMandatoryDoubleAttribute(el, "X");
			Y = XMLUtil.getMandatoryDoubleAttribute(el, "Y");
			A = XMLUtil.getDoubleAttribute(el, "A", 0);
			onTable = XMLUtil.getBoolAttribute(el, "T", true);
		}
	}
}
