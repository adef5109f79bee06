// Stand-in for the Android API (Android.Content, Android.Content.PM, Android.Net): intents and
// the manifest enums that Activity1 names.
using System;

namespace Android.Content
{
	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";

		public string Action;
		public Android.Net.Uri Data;

		public Intent(string _Action)
		{
			Action = _Action;
		}

		public Intent SetData(Android.Net.Uri _Data)
		{
			Data = _Data;
			return this;
		}
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Multiple, SingleTop, SingleTask, SingleInstance
	}

	/// <summary>
	/// Values run 0 to 3 here; Android gives Unspecified -1, Landscape 0, Portrait 1,
	/// SensorLandscape 6.
	/// </summary>
	public enum ScreenOrientation
	{
		Unspecified, Landscape, Portrait, SensorLandscape
	}

	[Flags]
	public enum ConfigChanges
	{
		Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80
	}
}

namespace Android.Net
{
	public class Uri
	{
		string Text;

		public static Uri Parse(string _UriString)
		{
			return new Uri { Text = _UriString };
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
