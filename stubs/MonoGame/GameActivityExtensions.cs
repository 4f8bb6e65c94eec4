// Stand-in for MonoGame for Android's static Game.Activity, which DesktopGL lacks: a C# 14 static extension
// property in the global namespace, so Game.Activity and Microsoft.Xna.Framework.Game.Activity both resolve.
using Microsoft.Xna.Framework;

public static class GameActivityExtensions
{
	static AndroidGameActivity _activity;

	extension(Microsoft.Xna.Framework.Game)
	{
		public static AndroidGameActivity Activity
		{
			get { return _activity; }
			set { _activity = value; }
		}
	}
}
