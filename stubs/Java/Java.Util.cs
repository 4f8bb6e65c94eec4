// Stand-in for Xamarin.Android's Java.Util surface that this project calls (Hashtable, Locale);
// Locale.Default follows the current UI culture of this process.
using System.Globalization;

namespace Java.Util
{
	/// <summary>
	/// Empty here, while Java's Hashtable has the map methods.
	/// </summary>
	public class Hashtable : Java.Lang.Object
	{
	}

	public class Locale : Java.Lang.Object
	{
		private readonly string _language;

		private Locale(string language)
		{
			_language = language;
		}

		public static Locale Default
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				// The invariant culture is Java's root locale, whose language is empty.
				return new Locale(culture.Equals(CultureInfo.InvariantCulture) ? string.Empty : culture.TwoLetterISOLanguageName);
			}
		}

		public string Language
		{
			get { return _language; }
		}
	}
}
