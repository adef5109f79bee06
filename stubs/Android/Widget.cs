// Stand-in for the Android API (Android.Widget, Android.Views): a layout only keeps its children.
using System;
using System.Collections.Generic;

namespace Android.Widget
{
	public class FrameLayout
	{
		public List<object> Children = new List<object>();

		public FrameLayout(Android.App.Activity _Context)
		{
		}

		public void AddView(object _Child)
		{
			Children.Add(_Child);
		}
	}
}

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		Center = 0x11, Bottom = 0x50
	}
}
