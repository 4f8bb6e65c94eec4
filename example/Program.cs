using System.Reflection;
using Android.OS;
using FuelAndFury;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Example
{
	//On a phone the game's Run returns at once and the game loops on its own thread, so Android calls
	//OnStart and OnResume after OnCreate. Here Run returns only when the window closes, so the host
	//starts and resumes the activity as soon as it has set its content view, just before the game runs.
	class HostActivity : MainActivity
	{
		public override void OnContentChanged()
		{
			base.OnContentChanged();
			var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			game.Components.Add(new MouseTouch(game));
			PerformStart();
			PerformResume();
		}
	}

	//the mouse stands in for the touchscreen: its left button is touch 0
	//(DesktopGL feeds no touches to the TouchPanel, so they go in as Android's touch events do)
	class MouseTouch : GameComponent
	{
		private static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
			new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });
		private bool _down;

		public MouseTouch(Game game) : base(game)
		{
			UpdateOrder = -1;
		}

		public override void Update(GameTime gameTime)
		{
			var mouse = Mouse.GetState();
			var down = mouse.LeftButton == ButtonState.Pressed;
			if (down || _down)
			{
				var state = !down ? TouchLocationState.Released : _down ? TouchLocationState.Moved : TouchLocationState.Pressed;
				AddEvent.Invoke(null, new object[] { 0, state, new Vector2(mouse.X, mouse.Y) });
			}
			_down = down;
		}
	}

	static class Program
	{
		static void Main()
		{
			var activity = new HostActivity();
			activity.PerformCreate(null);
			activity.PerformPause();
			activity.PerformSaveInstanceState(new Bundle());
			activity.PerformStop();
			activity.PerformDestroy();
		}
	}
}
