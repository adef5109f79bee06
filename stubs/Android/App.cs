// Stand-in for the Android API (Android.App): no Android here, so an Activity is a plain object
// that Program.cs creates and starts as Android would.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label;
		public bool MainLauncher;
		public string Icon;
		public string Theme;
		public bool AlwaysRetainTaskState;
		public Android.Content.PM.LaunchMode LaunchMode;
		public Android.Content.PM.ScreenOrientation ScreenOrientation;
		public Android.Content.PM.ConfigChanges ConfigurationChanges;
	}

	public class Activity
	{
		public object ContentView;
		// There is no store app to open: the intents are kept here.
		public List<Intent> StartedIntents = new List<Intent>();

		/// <summary>
		/// Android's part of starting an activity: it calls OnCreate.
		/// </summary>
		public void Create(Bundle _SavedInstanceState)
		{
			OnCreate(_SavedInstanceState);
		}

		protected virtual void OnCreate(Bundle _SavedInstanceState)
		{
		}

		public void SetContentView(object _View)
		{
			ContentView = _View;
		}

		public void StartActivity(Intent _Intent)
		{
			StartedIntents.Add(_Intent);
			Console.WriteLine("StartActivity: " + _Intent.Action + " " + _Intent.Data);
		}
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}
}
