/*
 * Implements FileService read, write and delete on Android shared preferences, using each path as
 * both the preferences file name and the single key inside it. Each operation runs on a task-pool
 * thread and holds the base class's _lock, so these calls do not overlap one another. Content
 * passes through a MemoryStream and is stored as a UTF-8 string. OpenUrl hands a link to whichever
 * activity can view it.
 */
using System;
using Android.Content;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using Android.App;
using Android.Net;

namespace Jalreza.XNA
{
	public class AndroidFileService : FileService
	{
		public AndroidFileService(JalrezaGame game) : base(game)
		{
		}

        public override Task Write(string path, Action<Stream> callback)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    using (var prefs = Application.Context.GetSharedPreferences(path, FileCreationMode.Private))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // The callback writes the whole payload into memory first, so
                            // preferences are touched only after it returns; if it throws, nothing
                            // is saved and the task faults.
                            callback(stream);
                            stream.Seek(0, SeekOrigin.Begin);
                            using (var editor = prefs.Edit())
                            {
                                editor.PutString(path, Encoding.UTF8.GetString(stream.ToArray()));
                                // Commit writes synchronously, and its boolean result is ignored.
                                editor.Commit();
                            }
                        }
                    }
                }
            });
        }

        public override Task Read(string path, Action<Stream> callback)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (_lock)
                {
                    using (var prefs = Application.Context.GetSharedPreferences(path, FileCreationMode.Private))
                    {
                        string text = prefs.GetString(path, string.Empty);
                        // A missing key and an empty stored string both count as absent, and the
                        // returned task faults with an exception instead of calling the callback.
                        if (!string.IsNullOrEmpty(text))
                        {
                            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                                callback(stream);
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("Failed to load {0} does not exist!", path));
                        }
                    }
                }
            });
        }
			
        public override Task Delete(string path)
        {
            return Task.Factory.StartNew(() => 
            {
                lock (_lock)
                {
                    using (var prefs = Application.Context.GetSharedPreferences(path, FileCreationMode.Private))
                    {
                        using (var editor = prefs.Edit())
                        {
                            // Removing a key that does not exist is not an error.
                            editor.Remove(path);
                            editor.Commit();
                        }
                    }
                }
            });
        }

        public override void OpenUrl(string url)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                // Any failure, such as no activity being able to handle the URL, is swallowed, so
                // the caller gets no feedback.
                Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
            }
            catch (Exception)
            {
            }
        }
    }
}
