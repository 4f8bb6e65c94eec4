/*
 * Adapts an IAdProvider to the AdService contract on Android. The constructor routes the
 * provider's reward callbacks into the AdRewarded event, and the Show methods forward to the
 * provider. A banner is attached to the game activity's window only when the provider reports it
 * has loaded, so ShowBanner sets the layout and load callback before asking the provider to show.
 */
namespace Jalreza.XNA
{
    public class AndroidAdService : AdService
	{
        private IAdProvider _adProvider;

        public AndroidAdService(IAdProvider adProvider)
		{
			_adProvider = adProvider;
            // Both callbacks raise the same AdRewarded event, true when the reward is granted and
            // false when it is declined; nothing is raised while no handler is attached.
            _adProvider.AdRewarded = () =>
            {
                if (AdRewarded != null)
                {
                    AdRewarded(true);
                }
            };
            _adProvider.AdRewardedDeclined = () =>
            {
                if (AdRewarded != null)
                {
                    AdRewarded(false);
                }
            };
		}

        public override bool FullscreenSupported { get { return true; } }

        public override float BannerHeight { get { return 0.0f; } }

        public override bool Supported
        {
            get
            {
                return true;
            }
            // The setter ignores its value, so Supported always reads true.
            set { }
        }

        public override bool HasRewardAd
        {
            get
            {
                return _adProvider.HasRewardAd;
            }
        }

        public override void ShowBanner(AdPlacement placement)
        {
            var layoutParams = new Android.Widget.FrameLayout.LayoutParams(-1, -1);
            // Top placement pins the banner to the top centre, and any other placement sends it to
            // the bottom centre.
            layoutParams.Gravity = placement == AdPlacement.Top ? Android.Views.GravityFlags.Top | Android.Views.GravityFlags.CenterHorizontal : Android.Views.GravityFlags.Bottom | Android.Views.GravityFlags.CenterHorizontal;
            _adProvider.LayoutParams = layoutParams;
            _adProvider.AdLoadedCallback = () =>
            {
                Microsoft.Xna.Framework.Game.Activity.Window.AddContentView(_adProvider.View, layoutParams);
            };
            _adProvider.ShowBanner(placement);
        }

        public override void ShowRewardAd()
        {
            _adProvider.ShowRewardedVideo();
        }

        public override void ShowFullscreen()
        {
            _adProvider.ShowFullscreen();
        }
			
		public override void Hide ()
		{
			if (_adProvider != null && _adProvider.View != null)
			{
                _adProvider.RemoveViews();
			}
		}
    }
}
