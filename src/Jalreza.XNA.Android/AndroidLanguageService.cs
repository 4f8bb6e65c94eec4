/*
 * Localises text on Android. It maps the device language code to a .NET culture and sets it on the
 * current thread before the base detection runs. It looks up strings in the app's Android string
 * resources, after rewriting the key into a valid resource name.
 */
using System;
using Jalreza.Core;
using System.Threading;
using System.Globalization;
using Android.Content.Res;
using System.Linq;

namespace Jalreza.XNA
{
    public class AndroidLanguageService : LanguageService
    {
        /// <summary>
        /// A key equal to one of these words is looked up with a leading underscore, so int is
        /// fetched as _int.
        /// </summary>
        private string[] _reserved = new string[] { "short", "long", "int", "string", "float", "bool" };

        public AndroidLanguageService(Object game) : base(game)
        {
        }

        protected override void DetectCulture()
        {
            var ci = Java.Util.Locale.Default.Language;
            switch (ci)
            {
                case "de":
                    ci = "de-DE";
                    break;
                case "en":
                    ci = "en-US";
                    break;
                case "es":
                    ci = "es-ES";
                    break;
                case "fr":
                    ci = "fr-FR";
                    break;
                case "ru":
                    ci = "ru-RU";
                    break;
                case "ko":
                    ci = "ko-KR";
                    break;
                case "it":
                    ci = "it-IT";
                    break;
                case "zh":
                    ci = "zh-CN";
                    break;
                case "ja":
                    ci = "ja-JP";
                    break;
                case "pt":
                    ci = "pt-PT";
                    break;
                // Any language not listed, such as nl, falls back to en-US, so ci is never empty
                // after the switch.
                default:
                    ci = "en-US";
                    break;
            }

            if (!string.IsNullOrEmpty(ci))
            {
                var culture = new CultureInfo(ci);
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
            }

            base.DetectCulture();
        }

        public override string GetString(string key, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            // Dashes and dots are not valid in resource names, so menu.play-now is looked up as
            // menu_play_now.
            key = key.Replace('-', '_').Replace('.', '_');

            if (_reserved.Contains(key))
            {
                key = "_" + key;
            }

            var activity = Microsoft.Xna.Framework.Game.Activity;
            int id = activity.Resources.GetIdentifier(key, "string", activity.PackageName);
            // GetIdentifier returns 0 for an unknown name, and the method then returns an empty
            // string rather than the key.
            if (id == 0)
            {
                return string.Empty;
            }
            var value = activity.Resources.GetString(id);
            // The value is upper-cased only when ToUpper is set, the value is non-empty, and the
            // caller did not pass ignoreCase.
            if (!ToUpper || String.IsNullOrEmpty(value) || ignoreCase)
            {
                return value;
            }

            return value.ToUpperInvariant();
        }
    }
}
