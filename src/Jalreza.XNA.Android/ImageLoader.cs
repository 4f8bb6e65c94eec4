/*
 * Keeps remote images by Uri for the whole process. A request returns the stored Drawable.
 * Otherwise, the first request starts one background download, and later requests for that Uri
 * join its waiting list. Both dictionaries are read and changed only while holding the lock on
 * _images.
 */
using Android.Graphics.Drawables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Jalreza.XNA
{
    public interface IImageUpdated
    {
        void UpdatedImage(Uri uri);
    }

    //downloads remote images once and keeps them
    public static class ImageLoader
    {
        private static readonly Dictionary<Uri, Drawable> _images = new Dictionary<Uri, Drawable>();
        /// <summary>
        /// A Uri is present here while its download is running, mapped to the listeners to notify
        /// when it finishes.
        /// </summary>
        private static readonly Dictionary<Uri, List<IImageUpdated>> _loading = new Dictionary<Uri, List<IImageUpdated>>();
        private static readonly HttpClient _client = new HttpClient();

        //the image when it is loaded; else starts its download (once), returns null and calls notify when it has it
        public static Drawable DefaultRequestImage(Uri uri, IImageUpdated notify)
        {
            lock (_images)
            {
                Drawable image;
                if (_images.TryGetValue(uri, out image))
                {
                    return image;
                }
                List<IImageUpdated> waiting;
                if (_loading.TryGetValue(uri, out waiting))
                {
                    waiting.Add(notify);
                    return null;
                }
                // The download starts after the lock is released, so the lock is never held across
                // network I/O.
                _loading[uri] = new List<IImageUpdated> { notify };
            }

            Task.Run(async () =>
            {
                Drawable image = null;
                try
                {
                    // Any failure in the download or the decode leaves image null. The Uri is
                    // still removed from _loading, so a later request tries again, and no listener
                    // is called.
                    var data = await _client.GetByteArrayAsync(uri);
                    image = Drawable.CreateFromStream(new MemoryStream(data), uri.ToString());
                }
                catch (Exception)
                {
                }

                List<IImageUpdated> waiting;
                lock (_images)
                {
                    waiting = _loading[uri];
                    _loading.Remove(uri);
                    if (image != null)
                    {
                        _images[uri] = image;
                    }
                }
                if (image != null)
                {
                    // Listeners are called on a thread-pool thread outside the lock. Asking again
                    // for the Uri then returns the stored image.
                    waiting.ForEach(w => w.UpdatedImage(uri));
                }
            });
            // The request that starts the download also gets null.
            return null;
        }
    }
}
