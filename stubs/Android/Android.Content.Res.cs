// Stand-in for Xamarin.Android's Android.Content.Res surface that this project calls (Resources, AssetManager):
// string resources from the output's Resources/values(-lang)/*.xml, assets from Context.AssetsDirectory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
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
			lock (_tables)
			{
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
		}

		// Android's rules for string resources: backslash escapes, double quotes keep their whitespace,
		// elsewhere runs of whitespace become one space and the ends are trimmed.
		private static string Unescape(string raw)
		{
			StringBuilder result = new StringBuilder();
			bool quoted = false;
			bool space = false;
			for (int i = 0; i < raw.Length; i++)
			{
				char c = raw[i];
				if (!quoted && char.IsWhiteSpace(c))
				{
					space = true;
					continue;
				}

				if (space && result.Length > 0)
				{
					result.Append(' ');
				}

				space = false;
				if (c == '"')
				{
					quoted = !quoted;
				}
				else if (c == '\\' && i + 1 < raw.Length)
				{
					char next = raw[++i];
					int code;
					if (next == 'n')
					{
						result.Append('\n');
					}
					else if (next == 't')
					{
						result.Append('\t');
					}
					else if (next == 'u' && i + 4 < raw.Length && int.TryParse(raw.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
					{
						result.Append((char)code);
						i += 4;
					}
					else
					{
						result.Append(next);
					}
				}
				else
				{
					result.Append(c);
				}
			}

			return result.ToString();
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
			string path = Path.Combine(Context.AssetsDirectory, fileName);
			if (!File.Exists(path))
			{
				// Android throws Java.IO.FileNotFoundException with the asset's name.
				throw new FileNotFoundException(fileName, path);
			}

			return File.OpenRead(path);
		}
	}
}
