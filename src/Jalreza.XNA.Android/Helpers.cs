/*
 * Decides once whether the device is a tablet from its physical screen diagonal, and caches the
 * answer for the whole process.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Util;

namespace Jalreza.XNA
{
    public class Helpers
    {
        private static bool? _isTablet;

        public static bool IsTablet(Context context)
        { 
            try
            {
                if (_isTablet != null)
                {
                    return _isTablet.Value;
                }

				DisplayMetrics metrics = context.Resources.DisplayMetrics;

                float w = metrics.WidthPixels / metrics.Xdpi;
                float h = metrics.HeightPixels / metrics.Ydpi;


				// Width and height in inches are pixels divided by dpi, and a diagonal of 6 inches
				// or more counts as a tablet; for example, 3.0 by 5.4 inches gives about 6.18.
				Double z = Math.Sqrt(Math.Pow(w, 2.0) + Math.Pow(h,2.0));


				if (z >= 6.0)
				{
					return (_isTablet = true).Value;
				}

				return (_isTablet = false).Value;
            }
            catch (Exception)
            {
                return (_isTablet = false).Value;
            }
        }
    }
}
