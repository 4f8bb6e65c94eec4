/*
 * Android's entry activity. OnCreate builds the game, raises the create event, sets the game's
 * view as content and runs the game. Each other lifecycle callback calls the base first and then
 * raises the matching AndroidEvents event, so engine code can follow the activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Jalreza.XNA;
using Microsoft.Xna.Framework;

namespace FuelAndFury
{
	//the start: Android creates this activity, which creates the game and passes its lifecycle on
	[Activity(Label = "@string/app_name", MainLauncher = true)]
	public class MainActivity : AndroidGameActivity
	{
		private FuelAndFuryGame _game;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The game has to exist before the content view is set, because that View is looked up
			// in the game's service container.
			_game = new FuelAndFuryGame();
			AndroidEvents.InvokeOnCreate(bundle);
			SetContentView((View)_game.Services.GetService(typeof(View)));
			_game.Run();
		}

		protected override void OnStart()
		{
			base.OnStart();
			AndroidEvents.InvokeOnStart();
		}

		protected override void OnResume()
		{
			base.OnResume();
			AndroidEvents.InvokeOnResume();
		}

		protected override void OnPause()
		{
			base.OnPause();
			AndroidEvents.InvokeOnPause();
		}

		protected override void OnStop()
		{
			base.OnStop();
			AndroidEvents.InvokeOnStop();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			AndroidEvents.InvokeOnDestroy();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			AndroidEvents.InvokeOnSaveInstanceState(outState);
		}

		/// <summary>
		/// Results of activities started for a result are passed on with their request code, so the
		/// code that started one can pick out its own.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			AndroidEvents.InvokeActivityResult(requestCode, resultCode, data);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			AndroidEvents.InvokeNewIntent(intent);
		}
	}
}
