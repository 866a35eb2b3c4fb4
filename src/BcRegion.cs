using System.Linq;
using System.Windows;

namespace lanbevo
{
	/// <summary>
	/// A class for managing a rectangle
	/// </summary>
	public struct BcRegion
	{
		public double Left;
		public double Right;
		public double Top;
		public double Bottom;

		public BcRegion(BcRegion rhs)
		{
			Left = rhs.Left;
			Right = rhs.Right;
			Top = rhs.Top;
			Bottom = rhs.Bottom;
		}
		public BcRegion(double left, double top, double right, double bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}

		/// <summary>
		/// Zero width or height counts as zero wherever the region lies, so a region from
		/// SetPosition is zero.
		/// </summary>
		public bool IsZero
		{
			get
			{
				return Left == Right || Top == Bottom;
			}
		}

		public double Width
		{
			get
			{
				return Right - Left;
			}
		}
		public double Height
		{
			get
			{
				return Bottom - Top;
			}
		}
		public void Zero()
		{
			Left = 0;
			Right = 0;
			Top = 0;
			Bottom = 0;
		}


		public void ZeroSize()
		{
			Right = Left;
			Bottom = Top;
		}


		// Dump this region to text for debugging
		public override string ToString()
		{
			return string.Format("L:{0:0.00},T:{1:0.00},R:{2:0.00},B:{3:0.00}", Left, Top, Right, Bottom);
		}

		/// <summary>
		/// Example: pos (100, 50) with X 20, Y 10, CX 10, CY 5 gives L 90, R 110, T 45, B 55.
		/// </summary>
		public void Calc(BcPosition pos, BcDimension d)
		{
			// Get the position screen rectangle that belong to the icon
			// .. The icons screen rectanle is given by calucalting the rectangle between the centre and the size
			Left = pos.X - d.CX;
			Right = Left + d.X;
			Top = pos.Y - d.CY;
			Bottom = Top + d.Y;
		}

		public void Union(BcRegion rhs)
		{
			// A zero region takes rhs whole, even when rhs is zero too. Otherwise a zero rhs is
			// ignored.
			if (IsZero)
			{
				Left = rhs.Left;
				Right = rhs.Right;
				Top = rhs.Top;
				Bottom = rhs.Bottom;
			}
			else
			{
				if (!rhs.IsZero)
				{
					if (Left > rhs.Left)
					{
						Left = rhs.Left;
					}
					if (Right < rhs.Right)
					{
						Right = rhs.Right;
					}
					if (Top > rhs.Top)
					{
						Top = rhs.Top;
					}
					if (Bottom < rhs.Bottom)
					{
						Bottom = rhs.Bottom;
					}
				}
			}
		}

		/// <summary>
		/// Set the Region to a position
		/// </summary>
		/// <param name="p">the position</param>
		public void SetPosition(BcPosition p)
		{
			Left = p.X;
			Top = p.Y;
			Right = p.X;
			Bottom = p.Y;
		}

		/// <summary>
		/// Expand this region from a point in the center
		/// </summary>
		/// <param name="p">a centre point region to exand from</param>
		public void UnionPosition(BcPosition p)
		{
			// Grows the region to include p. It expects Left ≤ Right and Top ≤ Bottom, as
			// SetPosition gives.
			if (p.X < Left)
			{
				Left = p.X;
			}
			if (p.Y < Top)
			{
				Top = p.Y;
			}
			if (p.X > Right)
			{
				Right = p.X;
			}
			if (p.Y > Bottom)
			{
				Bottom = p.Y;
			}
		}

		public bool Intersects(BcRegion rhs)
		{
			// The comparisons are strict, so regions that only share an edge count as
			// intersecting.
			if (rhs.Right < Left || rhs.Left > Right || rhs.Bottom < Top || rhs.Top > Bottom)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
