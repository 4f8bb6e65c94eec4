// Stand-in for Xamarin.Android's Android.Content surface that this project calls (Context, Intent, shared preferences,
// dialog interfaces); plain desktop behaviour: files under the output and data folders, this machine's network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";

		private static readonly string _packageName = ReadPackageName();

		// Where Assets.Open looks: the app's Assets/ folder is copied to the output root.
		public static string AssetsDirectory = AppContext.BaseDirectory;

		// The app's data folder: shared preferences, the cache and the external storage live under it.
		public static string DataDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), _packageName.Length > 0 ? _packageName : "app");

		private readonly List<Intent> _startedIntents = new List<Intent>();
		private AssetManager _assets;
		private Resources _resources;

		public AssetManager Assets
		{
			get { return _assets ?? (_assets = new AssetManager()); }
		}

		public Resources Resources
		{
			get { return _resources ?? (_resources = new Resources()); }
		}

		public string PackageName
		{
			get { return _packageName; }
		}

		public PackageManager PackageManager
		{
			get { return new PackageManager(); }
		}

		public Context ApplicationContext
		{
			get { return Android.App.Application.Context; }
		}

		public Java.IO.File CacheDir
		{
			get
			{
				string path = Path.Combine(DataDirectory, "cache");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}

		// Every intent given to StartActivity or StartActivityForResult, for the host or a test to answer or read.
		public List<Intent> StartedIntents
		{
			get { return _startedIntents; }
		}

		/// <summary>
		/// Any name but ConnectivityService gives null in this stub, unlike Android, which returns
		/// a service for each of its service names.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name)
		{
			if (name == ConnectivityService)
			{
				return new ConnectivityManager();
			}

			return null;
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".xml"));
		}

		/// <summary>
		/// The intent is only recorded and no activity starts, where Android would launch one or
		/// throw ActivityNotFoundException when none matches.
		/// </summary>
		public void StartActivity(Intent intent)
		{
			_startedIntents.Add(intent);
		}

		private static string ReadPackageName()
		{
			string manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
			if (!File.Exists(manifest))
			{
				return string.Empty;
			}

			XAttribute package = XDocument.Load(manifest).Root.Attribute("package");
			return package != null ? package.Value : string.Empty;
		}
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	public interface ISharedPreferences : IDisposable
	{
		ISharedPreferencesEditor Edit();
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
	}

	// One preferences file, kept in Android's own format: <map><string name="key">value</string></map>.
	internal class SharedPreferences : ISharedPreferences
	{
		private static readonly object _fileLock = new object();
		private readonly string _file;

		public SharedPreferences(string file)
		{
			_file = file;
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		/// <summary>
		/// The file is read again on every call, where Android loads it once and serves later reads
		/// from memory.
		/// </summary>
		public string GetString(string key, string defValue)
		{
			string value;
			return Load().TryGetValue(key, out value) ? value : defValue;
		}

		public void Dispose()
		{
		}

		private Dictionary<string, string> Load()
		{
			lock (_fileLock)
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				if (!File.Exists(_file))
				{
					return values;
				}

				using (XmlReader reader = XmlReader.Create(_file, new XmlReaderSettings { CheckCharacters = false }))
				{
					XDocument document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
					foreach (XElement element in document.Root.Elements("string"))
					{
						values[(string)element.Attribute("name")] = element.Value;
					}
				}

				return values;
			}
		}

		private void Apply(Dictionary<string, string> changes)
		{
			lock (_fileLock)
			{
				Dictionary<string, string> values = Load();
				foreach (KeyValuePair<string, string> change in changes)
				{
					if (change.Value == null)
					{
						values.Remove(change.Key);
					}
					else
					{
						values[change.Key] = change.Value;
					}
				}

				XElement map = new XElement("map");
				foreach (KeyValuePair<string, string> value in values)
				{
					map.Add(new XElement("string", new XAttribute("name", value.Key), value.Value));
				}

				Directory.CreateDirectory(Path.GetDirectoryName(_file));
				// Characters XML cannot hold (saved data may be any text) are written as character references.
				XmlWriterSettings settings = new XmlWriterSettings { CheckCharacters = false, Indent = true, NewLineHandling = NewLineHandling.Entitize };
				using (XmlWriter writer = XmlWriter.Create(_file, settings))
				{
					new XDocument(map).Save(writer);
				}
			}
		}

		private class Editor : ISharedPreferencesEditor
		{
			private readonly SharedPreferences _preferences;
			// The last change per key wins; null marks a removal.
			private readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

			public Editor(SharedPreferences preferences)
			{
				_preferences = preferences;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove(string key)
			{
				_changes[key] = null;
				return this;
			}

			/// <summary>
			/// Gives true whenever the write does not throw, whereas Android's commit returns false
			/// when writing the file fails.
			/// </summary>
			public bool Commit()
			{
				_preferences.Apply(_changes);
				_changes.Clear();
				return true;
			}

			public void Dispose()
			{
			}
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraStream = "android.intent.extra.STREAM";

		private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public string Action { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public string Type { get; private set; }

		// As on Android, setting the type clears the data.
		public Intent SetType(string type)
		{
			Type = type;
			Data = null;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, IParcelable value)
		{
			_extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			object value;
			return _extras.TryGetValue(name, out value) ? value as string : null;
		}

		public Java.Lang.Object GetParcelableExtra(string name)
		{
			object value;
			return _extras.TryGetValue(name, out value) ? value as Java.Lang.Object : null;
		}
	}

	public interface IDialogInterface
	{
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}
}
