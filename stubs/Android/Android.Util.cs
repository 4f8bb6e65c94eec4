// Stand-in for Xamarin.Android's Android.Util surface that this project calls (Log, DisplayMetrics):
// the log goes to the console, the metrics are settings the host may change (default: a 4.6-inch 1280x720 phone).
using System;
using System.Text;

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			string line = tag + ": " + msg;
			// Prints to the console, where Android writes to logcat.
			Console.WriteLine(line);
			return Encoding.UTF8.GetByteCount(line);
		}
	}

	public class DisplayMetrics
	{
		public int WidthPixels { get; set; } = 1280;

		public int HeightPixels { get; set; } = 720;

		public float Xdpi { get; set; } = 320f;

		public float Ydpi { get; set; } = 320f;
	}
}
