/*
 * Groups callbacks waiting for images by normalised URL. LoadImage adds the callback and requests
 * the image from ImageLoader, with this cache as the notifier. UpdatedImage then passes the result
 * of a fresh request to every waiting callback and drops the entry.
 */
using Android.Graphics.Drawables;
using System;
using System.Collections.Generic;

namespace Jalreza.XNA
{
    public class ImageCache : IImageUpdated
    {
        class Lookup
        {
            public Action<Drawable> CallBack { get; set; }
            public string UrlPath { get; set; }
        }

        private Dictionary<string, Lookup> _lookup = new Dictionary<string, Lookup>();

        public Drawable LoadImage(string url, Action<Drawable> callback)
        {
            Lookup lookup;
            // Keys go through Uri.ToString, so different spellings of the same URL share one entry
            // that matches the key UpdatedImage builds.
            if (!_lookup.TryGetValue(new Uri(url).ToString(), out lookup))
            {
                _lookup[new Uri(url).ToString()] = lookup = new Lookup();
            }
            lookup.CallBack += callback;
            return ImageLoader.DefaultRequestImage(new Uri(url), this);
        }

        public void UpdatedImage(Uri uri)
        {
            Lookup lookup;
            if (_lookup.TryGetValue(uri.ToString(), out lookup))
            {
                if (lookup.CallBack != null)
                {
                    lookup.CallBack(ImageLoader.DefaultRequestImage(uri, this));
                }

            }
            _lookup.Remove(uri.ToString());
        }
    }
}
