// Stand-in for MonoGame for Android's AndroidGameActivity: it becomes Game.Activity when created, and, as there,
// pausing it deactivates the running game and resuming it activates the game again.
using System;
using System.Reflection;
using Android.App;

namespace Microsoft.Xna.Framework
{
	public class AndroidGameActivity : Activity
	{
		// DesktopGL 3.8.3 keeps the running game in the internal static Game.Instance, and its platform in the
		// internal field Game.Platform, whose IsActive setter raises Game.Activated or Game.Deactivated.
		private static readonly PropertyInfo GameInstance = typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
		private static readonly FieldInfo GamePlatform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly PropertyInfo PlatformIsActive = GamePlatform == null ? null : GamePlatform.FieldType.GetProperty("IsActive", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

		public AndroidGameActivity()
		{
			Game.Activity = this;
		}

		protected override void OnPause()
		{
			base.OnPause();
			SetGameActive(false);
		}

		protected override void OnResume()
		{
			base.OnResume();
			SetGameActive(true);
		}

		private static void SetGameActive(bool active)
		{
			// Throws when these internals are missing, which MonoGame for Android's own activity
			// never does.
			if (GameInstance == null || PlatformIsActive == null)
			{
				throw new MissingMemberException("Game.Instance or Game.Platform.IsActive is not in this MonoGame version.");
			}

			Game game = (Game)GameInstance.GetValue(null);
			if (game == null)
			{
				return;
			}

			object platform = GamePlatform.GetValue(game);
			if (platform == null)
			{
				return;
			}

			PlatformIsActive.GetSetMethod(true).Invoke(platform, new object[] { active });
		}
	}
}
