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
        private static readonly HashSet<Uri> _loading = new HashSet<Uri>();
        private static readonly HttpClient _client = new HttpClient();

        //the image when it is loaded; else starts its download, returns null and calls notify when it has it
        public static Drawable DefaultRequestImage(Uri uri, IImageUpdated notify)
        {
            lock (_images)
            {
                Drawable image;
                if (_images.TryGetValue(uri, out image))
                {
                    return image;
                }
                if (!_loading.Add(uri))
                {
                    return null;
                }
            }

            Task.Run(async () =>
            {
                Drawable image = null;
                try
                {
                    var data = await _client.GetByteArrayAsync(uri);
                    image = Drawable.CreateFromStream(new MemoryStream(data), uri.ToString());
                }
                catch (Exception)
                {
                }

                lock (_images)
                {
                    _loading.Remove(uri);
                    if (image != null)
                    {
                        _images[uri] = image;
                    }
                }
                if (image != null)
                {
                    notify.UpdatedImage(uri);
                }
            });
            return null;
        }
    }
}
