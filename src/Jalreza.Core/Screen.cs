namespace Jalreza.Core
{
	//size of the screen in design pixels, and the scale of the assets chosen for it
	public class Screen
	{
		/// <summary>
		/// static, so one screen for the whole process; set before any ScreenUnit is converted
		/// </summary>
		public static float Width;
		public static float Height;
		public static float OriginalWidth;
		public static float OriginalHeight;
		public static float Scale = 1f;
		public static bool Fullscreen;
	}

	//a length in design pixels, converted to screen pixels by Screen.Scale
	public struct ScreenUnit
	{
		private readonly float _value;

		public ScreenUnit(float value)
		{
			_value = value;
		}

		public static implicit operator float(ScreenUnit unit)
		{
			// Screen.Scale is read at each conversion, not stored: 20 design pixels at Scale 1.5
			// give 30
			return unit._value * Screen.Scale;
		}
	}
}
