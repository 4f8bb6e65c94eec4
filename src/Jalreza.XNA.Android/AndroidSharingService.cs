/*
 * Shares a bundled image with text through Android's send intent. Share copies shareimage.png from
 * the assets to a cache file, starts the send activity for a result, and returns a task that
 * completes when any activity result arrives through AndroidEvents.
 */
using System;
using Jalreza.Core;
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using System.IO;
using Android.Net;
using Android.OS;
using System.Text;
using System.Threading.Tasks;

namespace Jalreza.XNA
{
	public class AndroidSharingService : SharingService
	{
		/// <summary>
		/// Only the latest Share's source is kept, and each new share replaces it.
		/// </summary>
		private TaskCompletionSource<bool> _source;
	
		public AndroidSharingService(JalrezaGame game) : base(game)
		{
			AndroidEvents.OnActivityResult += OnActivityResult;
		}

		private string GetPath()
		{
			var fpath = new StringBuilder();
			// With external storage mounted, the file goes to the app's folder on it, e.g.
			// .../Android/data/<package>/cache/share.png; otherwise it goes to the internal cache
			// directory.
			if (Android.OS.Environment.ExternalStorageState.Equals("mounted"))
			{
				fpath.Append(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
				fpath.Append("/Android/data");
				if (!string.IsNullOrEmpty(Microsoft.Xna.Framework.Game.Activity.ApplicationContext.PackageName))
                {
					fpath.Append("/");
                    fpath.Append(Microsoft.Xna.Framework.Game.Activity.ApplicationContext.PackageName);
				}
				fpath.Append("/cache/");
			}
			else
			{
				fpath.Append(Microsoft.Xna.Framework.Game.Activity.ApplicationContext.CacheDir.AbsolutePath);
			
			}
			string path = fpath.ToString();
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			fpath.Append("/share.png");

			return fpath.ToString();
		}

		public override System.Threading.Tasks.Task Share(string url, string text)
		{
			_source = new TaskCompletionSource<bool>();
			string path = GetPath();

			using (FileStream target = File.Create(path))
			{
				using (Stream source = Microsoft.Xna.Framework.Game.Activity.Assets.Open("shareimage.png"))
				{
					source.CopyTo(target);
				}
			}


			Intent share = new Intent(Intent.ActionSend);
			share.SetType("image/*");

			share.PutExtra(Intent.ExtraText, text);
			share.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse ("file://" + path));
			Microsoft.Xna.Framework.Game.Activity.StartActivityForResult(share, 0);

			return _source.Task;


		}

		private void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent intent)
		{
			if (_source != null)
			{
				// Any request code completes the task with true; TrySetResult ignores later
				// results once the task has completed.
				_source.TrySetResult(true);
			}
		}
	}
}
