/*
 * Holds one logging option, a public flag that defaults to true.
 */
namespace lanbevo
{
	public class LogOptions
	{
		public bool WheelMovesEnabled = true;


	}
}
