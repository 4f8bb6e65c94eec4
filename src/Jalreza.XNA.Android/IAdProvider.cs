/*
 * The contract between AndroidAdService and an ad network: set-only callbacks for the rewarded and
 * loaded outcomes, the View that shows ads, and the layout given to it.
 */
using System;

namespace Jalreza.XNA
{
    //an ad network as AndroidAdService drives it
    public interface IAdProvider
    {
        Action AdRewarded { set; }
        Action AdRewardedDeclined { set; }
        Action AdLoadedCallback { set; }
        bool HasRewardAd { get; }
        Android.Widget.FrameLayout.LayoutParams LayoutParams { set; }
        Android.Views.View View { get; }

        void ShowBanner(AdPlacement placement);
        void ShowRewardedVideo();
        void ShowFullscreen();
        void RemoveViews();
    }
}
