/*
 * Base class for the platform's language service. The constructor picks a Culture from the current
 * UI language and sets the text flags for it. Subclasses supply the localized strings through
 * GetString.
 */
using System.Globalization;

namespace Jalreza.Core
{
	//the player's language, the text rules that go with it, and the localized strings
	public abstract class LanguageService
	{
		protected object _game;

		public Culture Culture;
		public bool RomanCharacters;
		public bool OversizedLarge;
		public bool NeedRemoveSpaces;
		public bool NeverRemoveSpaces;
		public bool ToUpper;

		public LanguageService(object game)
		{
			_game = game;
			// DetectCulture is virtual and called here, so an override runs before the subclass's
			// constructor body.
			DetectCulture();
		}

		protected virtual void DetectCulture()
		{
			// For example, "pt-BR" gives "pt", which maps to Portuguese. An unlisted language such
			// as "nl" falls back to English.
			switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
			{
				case "de": Culture = Culture.German; break;
				case "es": Culture = Culture.Spanish; break;
				case "fr": Culture = Culture.French; break;
				case "it": Culture = Culture.Italian; break;
				case "pt": Culture = Culture.Portuguese; break;
				case "ru": Culture = Culture.Russian; break;
				case "ko": Culture = Culture.Korean; break;
				case "zh": Culture = Culture.Chinese; break;
				case "ja": Culture = Culture.Japanese; break;
				case "vi": Culture = Culture.Vietnamese; break;
				default: Culture = Culture.English; break;
			}

			// Russian and Vietnamese get none of the three flags.
			RomanCharacters = Culture == Culture.English || Culture == Culture.German || Culture == Culture.Spanish
				|| Culture == Culture.French || Culture == Culture.Italian || Culture == Culture.Portuguese;
			OversizedLarge = Culture == Culture.Chinese || Culture == Culture.Japanese || Culture == Culture.Korean;
			// Both flags are true only for Chinese and Japanese. Korean is oversized but keeps its
			// spaces.
			NeedRemoveSpaces = NeverRemoveSpaces = Culture == Culture.Chinese || Culture == Culture.Japanese;
		}

		public abstract string GetString(string key, bool ignoreCase);
	}
}
