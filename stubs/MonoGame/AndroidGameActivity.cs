// Stand-in for MonoGame for Android: the activity that hosts the game, and the static
// Game.Activity that the game's view is attached to.
using Android.App;

namespace Microsoft.Xna.Framework
{
	public class AndroidGameActivity : Activity
	{
	}

	public static class GameActivityExtension
	{
		static Activity activity;

		extension(Game)
		{
			public static Activity Activity
			{
				get { return activity; }
				set { activity = value; }
			}
		}
	}
}
