// Stand-in for Xamarin.Android's Android.OS surface that this project calls (Bundle, Build, Environment,
// IParcelable); Build's values are settings the host may change, external storage is a folder under the data folder.
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.OS
{
	public class Bundle
	{
		private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

		public void PutString(string key, string value)
		{
			_strings[key] = value;
		}

		public string GetString(string key)
		{
			string value;
			return _strings.TryGetValue(key, out value) ? value : null;
		}
	}

	public static class Build
	{
		/// <summary>
		/// Defaults to Desktop here. On Android this names the device's model.
		/// </summary>
		public static string Model = "Desktop";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt = BuildVersionCodes.Lollipop;
		}
	}

	public enum BuildVersionCodes
	{
		HoneycombMr1 = 12,
		Lollipop = 21,
	}

	public static class Environment
	{
		// Android's MEDIA_MOUNTED; the host may set another state to play a phone without external storage.
		public static string ExternalStorageState = "mounted";

		public static Java.IO.File ExternalStorageDirectory
		{
			get
			{
				string path = Path.Combine(Context.DataDirectory, "sdcard");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}
	}

	public interface IParcelable
	{
	}
}
