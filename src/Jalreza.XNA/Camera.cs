using Microsoft.Xna.Framework;

namespace Jalreza.XNA
{
	//the view on the world; nothing moves it, so the world is the screen
	public class Camera
	{
		/// <summary>
		/// both come straight from Screen, so they follow any change of screen size
		/// </summary>
		public Rectangle Bounds
		{
			get { return Screen.Bounds; }
		}

		public Vector2 Center
		{
			get { return Screen.Center; }
		}

		public Vector2 ScreenToPoint(Vector2 point)
		{
			return point;
		}
	}
}
