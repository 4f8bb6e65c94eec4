// Stand-in for the ad network's SDK, seen through the engine's IAdProvider; plain desktop behaviour, no ads are fetched.
using System;
using Android.Views;
using Android.Widget;
using Jalreza.XNA;

namespace AdNetwork
{
	public class AdNetworkProvider : IAdProvider
	{
		private Action _adRewarded;
		private Action _adRewardedDeclined;
		private Action _adLoadedCallback;
		private FrameLayout.LayoutParams _layoutParams;

		//set by the host or a test: the next rewarded video is watched to its end
		public bool VideoWatched;
		public int FullscreenShown;

		public Action AdRewarded { set { _adRewarded = value; } }
		public Action AdRewardedDeclined { set { _adRewardedDeclined = value; } }
		public Action AdLoadedCallback { set { _adLoadedCallback = value; } }
		public FrameLayout.LayoutParams LayoutParams { set { _layoutParams = value; } }

		public bool HasRewardAd
		{
			get { return true; }
		}

		public View View { get; private set; }

		public void ShowBanner(AdPlacement placement)
		{
			View = new View { LayoutParameters = _layoutParams };
			if (_adLoadedCallback != null)
				_adLoadedCallback();
		}

		public void ShowRewardedVideo()
		{
			var callback = VideoWatched ? _adRewarded : _adRewardedDeclined;
			VideoWatched = false;
			if (callback != null)
				callback();
		}

		public void ShowFullscreen()
		{
			FullscreenShown++;
		}

		public void RemoveViews()
		{
			Microsoft.Xna.Framework.Game.Activity.Window.ContentViews.Remove(View);
		}
	}
}
