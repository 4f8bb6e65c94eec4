// Stand-in for Xamarin.Android's Android.Content.Res surface that this project calls (Resources, AssetManager):
// string resources from the output's Resources/values(-lang)/*.xml, assets from Context.AssetsDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		// Android gives the strings of an app ids of the form 0x7fTT0000 + index.
		private const int FirstStringId = 0x7f0b0000;

		private static readonly DisplayMetrics _displayMetrics = new DisplayMetrics();
		private static readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

		// One shared instance: the host changes its fields to play another screen.
		public DisplayMetrics DisplayMetrics
		{
			get { return _displayMetrics; }
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (defType != "string" || string.IsNullOrEmpty(name))
			{
				return 0;
			}

			int index = LoadTable("values").Names.IndexOf(name);
			return index < 0 ? 0 : FirstStringId + index;
		}

		public string GetString(int id)
		{
			StringTable defaults = LoadTable("values");
			int index = id - FirstStringId;
			if (index < 0 || index >= defaults.Names.Count)
			{
				throw new Java.Lang.Exception("String resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
			}

			string name = defaults.Names[index];
			string language = Java.Util.Locale.Default.Language;
			string value;
			if (language.Length > 0 && LoadTable("values-" + language).Values.TryGetValue(name, out value))
			{
				return value;
			}

			return defaults.Values[name];
		}

		private static StringTable LoadTable(string folder)
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", folder);
			StringTable table;
			if (!_tables.TryGetValue(path, out table))
			{
				table = new StringTable();
				if (Directory.Exists(path))
				{
					string[] files = Directory.GetFiles(path, "*.xml");
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						foreach (XElement element in XDocument.Load(file).Root.Elements("string"))
						{
							string name = (string)element.Attribute("name");
							if (!table.Values.ContainsKey(name))
							{
								table.Names.Add(name);
							}

							table.Values[name] = Unescape(element.Value);
						}
					}
				}

				_tables[path] = table;
			}

			return table;
		}

		// Android's rules for string resources: runs of whitespace become one space, the ends are trimmed,
		// and \' \" \n are escapes.
		private static string Unescape(string raw)
		{
			return Regex.Replace(raw.Trim(), @"\s+", " ").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
		}

		private class StringTable
		{
			public readonly List<string> Names = new List<string>();
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		}
	}

	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Context.AssetsDirectory, fileName));
		}
	}
}
