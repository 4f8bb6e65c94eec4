/*
 * Declares analytics hooks for screens, events, purchases, currency, items and levels. Every
 * method is virtual and has an empty body, so calling this class records nothing unless a derived
 * class overrides the methods.
 */
using System;
using Android.Util;

namespace Jalreza.XNA
{
  public class GoogleAnalyticsService
  {
    public virtual void Start(string analyticsId, string appName, string appId)
    {
      
    }

    public virtual void TrackScreen(string screenName)
    {
      
    }

    public virtual void TrackEvent(string category, string action, string label, int value)
    {
      
    }

    public virtual void StartPurchase(string purchaseId, string transactionId)
    {
      
    }

    public virtual void CompletePurchase(string purchaseId, string transactionId)
    {
     
    }

    public virtual void RewardCurrency(double amount, string reason)
    {
      
    }

    public virtual void PurchaseItem(string itemId, int count, double cost)
    {
      
    }

    public virtual void UseItem(string itemId, int count)
    {
      
    }

    public virtual void LevelStarted(String levelName)
    {
      
    }

    public virtual void LevelCompleted(string levelName)
    {
      
    }

    public virtual void LevelFailed(string levelName, string reason)
    {
      
    }
  }
}
