/*
 * Sizes the game's logical screen for the device. It reads the back-buffer size, picks an asset
 * Scale tier of 2, 1 or 0.5, and corrects the size for some devices and SDK levels. It then
 * shrinks Screen.Width and Height by a stretch ratio that caps the logical width. The
 * original-to-shrunken ratio becomes AdjustedCameraScale and AdjustedMatrix, which other code uses
 * to map between the two sizes, as AndroidInputManager does for touches.
 */
using Jalreza.Core;
using System;
using Android.OS;
using Android.Content;

namespace Jalreza.XNA
{
	public class AndroidScreenManager : ScreenManager
	{
		public AndroidScreenManager(JalrezaGame game) : base(game)
		{
		}

		public override void Setup()
		{
			var graphics = _game.Services.GetService<Microsoft.Xna.Framework.GraphicsDeviceManager>();

			Screen.OriginalHeight = Screen.Height = graphics.PreferredBackBufferHeight;
			Screen.OriginalWidth = Screen.Width = graphics.PreferredBackBufferWidth;

            float stretchRatio = 1;
            // The large tier needs at least 1820x1170 and a GraphicsLevel above 0; a level of 0
            // always drops to the small tier.
            if (Jalreza.Core.Screen.Width >= 1820f && Jalreza.Core.Screen.Height >= 1170f &&_game.GraphicsLevel > 0) // Large
            {
                Jalreza.Core.Screen.Scale = 2.0f;
            }
            else if(Jalreza.Core.Screen.Width >= 910f && Jalreza.Core.Screen.Height >= 540f && _game.GraphicsLevel > 0) // Medium
            {
                if (Jalreza.Core.Screen.Width > 1366f) // Quality hack to avoid too large assets
                {
                    // Medium screens wider than 1366 are reduced to 1366 logical pixels wide; for
                    // example, 1920 gives 1366/1920 ≈ 0.711.
                    stretchRatio = 1366f / Jalreza.Core.Screen.Width;
                }
                Jalreza.Core.Screen.Scale = 1.0f;
            }
            else // Small
            {
                if (Jalreza.Core.Screen.Width > 640)
                {
                    // Small screens are capped at 640 wide; for example, 800 gives 0.8.
                    stretchRatio = 640f / Jalreza.Core.Screen.Width;
                }
                Jalreza.Core.Screen.Scale = 0.5f;
            }
            Console.WriteLine("StretchRatio: " + stretchRatio);

		
            // One device model loses 10 pixels of height and SDK 11 to 13 lose 48, applied to both
            // Screen and the back buffer.
            if (global::Android.OS.Build.Model == "Kindle Fire")
            {
                Jalreza.Core.Screen.OriginalHeight = Jalreza.Core.Screen.Height = Jalreza.Core.Screen.Height - 10;
                graphics.PreferredBackBufferHeight -= 10;
            }
            else if ((int)global::Android.OS.Build.VERSION.SdkInt >= 11 && (int)global::Android.OS.Build.VERSION.SdkInt <= 13) // Honeycomb
            {
                Jalreza.Core.Screen.OriginalHeight = Jalreza.Core.Screen.Height = Jalreza.Core.Screen.Height - 48;
                graphics.PreferredBackBufferHeight -= 48;
            }
            else if ((int)global::Android.OS.Build.VERSION.SdkInt >= 19)
            {
                // On SDK 19 and later, the full display size from GetRealSize replaces the earlier
                // values. The tier chosen from the earlier size is kept, and the stretch ratio is
                // worked out again for the new width.
                global::Android.Graphics.Point point = new global::Android.Graphics.Point();
                Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay.GetRealSize(point);
                Jalreza.Core.Screen.Width = Jalreza.Core.Screen.OriginalWidth = graphics.PreferredBackBufferWidth = point.X;
                Jalreza.Core.Screen.Height = Jalreza.Core.Screen.OriginalHeight = graphics.PreferredBackBufferHeight = point.Y;

                 if (Jalreza.Core.Screen.Scale == 1)
                {
                    if (Jalreza.Core.Screen.Width > 1366f) // Quality hack to avoid too large assets
                    {
                        stretchRatio = 1366f / Jalreza.Core.Screen.Width;
                    }
                }
                else if (Jalreza.Core.Screen.Scale == 0.5f)
                {
                    if (Jalreza.Core.Screen.Width > 640)
                    {
                        stretchRatio = 640f / Jalreza.Core.Screen.Width;
                    }
                }
            }

            Jalreza.Core.Screen.Width *= stretchRatio;
            Jalreza.Core.Screen.Height *= stretchRatio;


			// Both axes were shrunk by the same ratio, so either axis gives the same factor; for
			// example, 1920 reduced to 1366 gives 1920/1366 ≈ 1.406.
			if (Math.Abs(Screen.OriginalHeight - Screen.Height) < Math.Abs(Screen.OriginalWidth - Screen.Width))
			{
				AdjustedCameraScale = Screen.OriginalHeight / Screen.Height;
			}
			else
			{
				AdjustedCameraScale = Screen.OriginalWidth / Screen.Width;
			}

            AdjustedMatrix = Microsoft.Xna.Framework.Matrix.CreateScale(AdjustedCameraScale, AdjustedCameraScale, 1.0f);

            // ExtraSmallRatio is set only below 480x272 and takes the tighter axis; for example,
            // 400x300 gives min(0.833, 1.103) = 0.833.
            if (Screen.Width < 480 || Screen.Height < 272)
            {
                ExtraSmallRatio = Math.Min(Screen.Width / 480, Screen.Height / 272);
            }
		}
	}
}
