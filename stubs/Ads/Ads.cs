// Stand-in for Google Mobile Ads (Com.Google.Ads): there is no ad service here, so a load
// fetches nothing and an interstitial is never ready.
using System;
using Android.Views;

namespace Com.Google.Ads
{
	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
	}

	public class AdView
	{
		public GravityFlags HorizontalGravity, VerticalGravity;

		public AdView(Android.App.Activity _Activity, AdSize _Size, string _AdUnitId)
		{
		}

		public void SetHorizontalGravity(GravityFlags _Gravity)
		{
			HorizontalGravity = _Gravity;
		}

		public void SetVerticalGravity(GravityFlags _Gravity)
		{
			VerticalGravity = _Gravity;
		}

		public void LoadAd(AdRequest _Request)
		{
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(Android.App.Activity _Activity, string _AdUnitId)
		{
		}

		public bool IsReady
		{
			get { return false; }
		}

		public void Show()
		{
		}

		public void LoadAd(AdRequest _Request)
		{
		}
	}

	public class DismissScreenEventArgs : EventArgs
	{
	}
}
