/*
 * Converts lengths between inches, feet, centimetres, millimetres and points, and maps each unit
 * to and from its display strings. ConvertUnits turns points and feet into inches and millimetres
 * into centimetres, then converts directly from inches or centimetres.
 */
using System;
using System.Linq;

namespace lanbevo
{
	/// <summary>
	/// A class for managing the unit conversions
	/// </summary>
	public class MeasurmentUnits
	{
		/// <summary>
		/// The possible measurment units
		/// </summary>
		public enum eMeasurmentUnits { inches, feet, cm, mm, points };

		/// <summary>
		/// All the direction that a token can move
		/// </summary>
		public enum eDirection { Forwards, Backwards, Left, Right, Clockwise, AntiClockwise, WheelClockwise, WheelAntiClockwise, Flip };

		/// <summary>
		/// A CM in Inch
		/// </summary>
		public const double CMtoINCH = 2.54;

		/// <summary>
		/// A Point in Inch
		/// </summary>
		public const double POINTSperINCH = 96.0;

		public const eMeasurmentUnits INTERNAL_MEASUREMENT_UNITS = eMeasurmentUnits.inches;

		public static string unitsToString(eMeasurmentUnits u)
		{
			switch (u)
			{
				case eMeasurmentUnits.cm: return "cm";
				case eMeasurmentUnits.feet: return "feet";
				case eMeasurmentUnits.inches: return "inches";
				case eMeasurmentUnits.mm: return "mm";
				case eMeasurmentUnits.points: return "points";
			}
			// An undefined enum value gives an empty string.
			return "";
		}

		public static string unitShortToString(eMeasurmentUnits u)
		{
			switch (u)
			{
				case eMeasurmentUnits.cm: return "cm";
				case eMeasurmentUnits.feet: return "'";
				case eMeasurmentUnits.inches: return "\"";
				case eMeasurmentUnits.mm: return "mm";
				case eMeasurmentUnits.points: return "pts";
			}
			return "";
		}

		/// <summary>
		/// Centimetres, millimetres and points get a trailing space; the foot and inch marks do
		/// not.
		/// </summary>
		public static string unitShortWithGapToString(eMeasurmentUnits u)
		{
			switch (u)
			{
				case eMeasurmentUnits.cm: return "cm ";
				case eMeasurmentUnits.feet: return "'";
				case eMeasurmentUnits.inches: return "\"";
				case eMeasurmentUnits.mm: return "mm ";
				case eMeasurmentUnits.points: return "pts ";
			}
			return "";
		}

		/// <summary>
		/// Reverses unitsToString; any other string, null included, falls back to inches.
		/// </summary>
		public static eMeasurmentUnits stringToUnits(string u)
		{
			switch (u)
			{
				case "mm": return eMeasurmentUnits.mm;
				case "cm": return eMeasurmentUnits.cm;
				case "feet": return eMeasurmentUnits.feet;
				case "inches": return eMeasurmentUnits.inches;
				case "points": return eMeasurmentUnits.points;

			}
			return eMeasurmentUnits.inches;
		}

		/// <summary>
		/// Convert one measurement from one unit to another
		/// </summary>
		/// <param name="from">The value to conver from</param>
		/// <param name="fromUnit">The from unit</param>
		/// <param name="toUnit">The to unit</param>
		public static double ConvertUnits(double from, eMeasurmentUnits fromUnit, eMeasurmentUnits toUnit)
		{
			// rc starts as the input, so inches to inches and cm to cm reach a default case and
			// return the value unchanged.
			double rc = from;

			switch (fromUnit)
			{
				case eMeasurmentUnits.points:
					// 96 points become 1 inch before the recursive call, so 96 points to mm gives
					// 1 * 2.54 * 10 = 25.4.
					rc = ConvertUnits(from / POINTSperINCH, eMeasurmentUnits.inches, toUnit);
					break;

				case eMeasurmentUnits.mm:
					// Millimetres go through centimetres, so mm to mm divides by 10 and then
					// multiplies by 10.
					rc = ConvertUnits(from / 10.0, eMeasurmentUnits.cm, toUnit);
					break;

				case eMeasurmentUnits.cm:
					switch (toUnit)
					{
						case eMeasurmentUnits.mm:
							rc = from * 10.0;
							break;
						case eMeasurmentUnits.feet:
							// 30.48 is centimetres per foot, 12 * 2.54.
							rc = from / 30.48;
							break;
						case eMeasurmentUnits.inches:
							// CMtoINCH holds centimetres per inch, so centimetres are divided by
							// it and inches are multiplied by it.
							rc = from / CMtoINCH;
							break;
						case eMeasurmentUnits.points:
							rc = from * POINTSperINCH / CMtoINCH;
							break;
						default:
							break;
					}
					break;

				case eMeasurmentUnits.feet:
					// Feet become inches first, so 1 foot to cm gives 12 * 2.54 = 30.48.
					rc = ConvertUnits(from * 12.0, eMeasurmentUnits.inches, toUnit);
					break;

				case eMeasurmentUnits.inches:
					switch (toUnit)
					{
						case eMeasurmentUnits.points:
							rc = from * POINTSperINCH;
							break;
						case eMeasurmentUnits.mm:
							rc = from * CMtoINCH * 10.0;
							break;
						case eMeasurmentUnits.cm:
							rc = from * CMtoINCH;
							break;
						case eMeasurmentUnits.feet:
							rc = from / 12.0;
							break;
						default:
							break;
					}
					break;

			}

			return rc;
		}
	}
}
