/*
 * Feeds touch input from the XNA touch panel into InputManager using only the first touch.
 * Dividing by AdjustedCameraScale undoes the screen scaling before the camera maps the point to
 * world space.
 */
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;

namespace Jalreza.XNA
{
	public class AndroidInputManager : InputManager
	{
		public AndroidInputManager(JalrezaGame game) : base(game)
		{
		}

		protected override bool GetTouches()
		{
			TouchCollection = TouchPanel.GetState();
            if (TouchCollection.Count > 0)
            {
                ScreenPosition = TouchCollection[0].Position / _screenManager.AdjustedCameraScale;
                WorldPosition = _camera.ScreenToPoint(ScreenPosition);
				return true;
			}
			return false;
		}
    }
}
