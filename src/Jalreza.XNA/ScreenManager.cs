/*
 * Chooses Screen.Scale from the screen size and may shrink the logical screen by StretchRatio. It
 * then writes the result to the registered GraphicsDeviceManager as the back buffer size and
 * full-screen flag. Setup runs from the constructor, so Core.Screen dimensions and
 * GraphicsDeviceManager must already be set up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jalreza.XNA;

namespace Jalreza.XNA
{
	public class ScreenManager
	{
        protected readonly JalrezaGame _game;

        public Matrix AdjustedMatrix;
        public float AdjustedCameraScale = 1;
        public float? ExtraSmallRatio = null;
        public float StretchRatio = 1;

        public ScreenManager(JalrezaGame game)
        {
            _game = game;
            Setup();
        }

        public virtual void Setup()
        {
            // The largest tier leaves StretchRatio at 1, so those screens are never shrunk.
            if (Core.Screen.Width >= 1820 && Core.Screen.Height >= 1170)
            {
                Core.Screen.Scale = 2;
            }
            else if (Core.Screen.Width >= 910 && Core.Screen.Height >= 540)
            {
              if (Core.Screen.Width > 1366)
              {
                // For example, 1920 by 1080 falls in this tier and gives 1366 / 1920 ≈ 0.711, so
                // after the multiplication below the screen becomes 1366 by about 768.
                StretchRatio = 1366 / Core.Screen.Width;
              }
              Core.Screen.Scale = 1;
            }
            else
            {
              if (Core.Screen.Width > 640)
              {
                StretchRatio = 640 / Core.Screen.Width;
              }
              Core.Screen.Scale = 0.5f;
            }

        // Both dimensions use the same ratio, which preserves the aspect ratio before the sizes
        // are truncated for the back buffer.
        Core.Screen.Width *= StretchRatio;
        Core.Screen.Height *= StretchRatio;
        var graphics = _game.Services.GetService<GraphicsDeviceManager>();
        graphics.PreferredBackBufferWidth = (int)Core.Screen.Width;
        graphics.PreferredBackBufferHeight = (int)Core.Screen.Height;
        graphics.IsFullScreen = Core.Screen.Fullscreen;

            if (Core.Screen.Width < 480 || Core.Screen.Height < 272)
            {
                // The ratio is set only below 480 by 272 and otherwise stays null; for example,
                // 400 by 240 gives min(0.833, 0.882) = 0.833.
                ExtraSmallRatio = Math.Min(Core.Screen.Width / 480, Core.Screen.Height / 272);
            }
        }
	}
}
