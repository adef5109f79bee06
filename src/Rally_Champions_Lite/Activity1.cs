/*
 * Launches the game in a full-screen Android activity, with a banner ad centred along the bottom
 * and a full-screen ad preloaded for later. The game view is added to the frame layout before the
 * banner, so the banner is drawn on top of it. The layout becomes the content view before the game
 * loop starts.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android;
using Microsoft.Xna.Framework;
using Com.Google.Ads;
using XNA_Car_Game;

namespace Rally_Champions_Lite
{
	[Activity(Label = "Rally Champions Lite", 
		MainLauncher = true, 
		Icon = "@drawable/icon", 
		Theme="@style/Theme.Splash",
		AlwaysRetainTaskState = true,
		LaunchMode = Android.Content.PM.LaunchMode.SingleInstance,
		ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)] 
	public class Activity1 : Microsoft.Xna.Framework.AndroidGameActivity
	{
		private AdView adView;
		private InterstitialAd interstitial;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			// Game.Activity is assigned before Game1 is constructed.
			Game.Activity = this;
			Game1 g = new Game1 ();

			var layout = new Android.Widget.FrameLayout (this);
			
			layout.AddView(g.Window);
			
			adView = new AdView(this, Com.Google.Ads.AdSize.Banner, "YOUR_AD_UNIT_ID");
			adView.SetHorizontalGravity(GravityFlags.Center);
			adView.SetVerticalGravity(GravityFlags.Bottom);
			
            layout.AddView(adView);
  
            // Initiate a generic request to load it with an ad
            AdRequest adRequest = new AdRequest();
            adView.LoadAd(adRequest);

            interstitial = new InterstitialAd(this, "YOUR_AD_UNIT_ID");
            interstitial.LoadAd(new AdRequest());

			this.SetContentView (layout);
			g.Run ();
		}
		
		private void ShowAds()
        {

            // The ad is shown only once loaded, and a new one is requested right after showing, so
            // the next call can find one ready.
            if (interstitial.IsReady)
            {
                interstitial.Show();
                interstitial.LoadAd(new AdRequest());
            }
        }
		
		private void BannerClose (object sender, Com.Google.Ads.DismissScreenEventArgs _e)
		{
		}
	}
}
