using System;

namespace Jalreza.XNA
{
  public enum AdPlacement
  {
    Top,
    Bottom
  }

  /// <summary>
  /// Shows banner, fullscreen and rewarded ads.
  /// </summary>
  public abstract class AdService
  {
    /// <summary>
    /// Called with true when a rewarded ad was watched, false when it was not.
    /// </summary>
    public Action<bool> AdRewarded;

    public abstract bool FullscreenSupported { get; }

    public abstract float BannerHeight { get; }

    /// <summary>
    /// unlike the other capabilities, this one can also be set from outside
    /// </summary>
    public abstract bool Supported { get; set; }

    public abstract bool HasRewardAd { get; }

    public abstract void ShowBanner(AdPlacement placement);

    public abstract void ShowRewardAd();

    public abstract void ShowFullscreen();

    public abstract void Hide();
  }
}
