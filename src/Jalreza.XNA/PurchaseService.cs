/*
 * Exposes in-app purchase operations as virtual task-returning methods; in this class each task
 * sleeps one second. Purchase completes without a result, GetPurchases yields an empty dictionary,
 * RestorePurchases yields an empty array, and Supported reports true. GetPurchase builds on
 * GetPurchases, so it inherits any override.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Util;
using System.Threading;

namespace Jalreza.XNA
{
  /// <summary>
  /// Implemenbts in-app purchases.
  /// </summary>
  public class PurchaseService : Java.Lang.Object
  {
    public PurchaseService(JalrezaGame game)
    {
    }

    public virtual bool Supported
    {
      get
      {
        return true;
      }
    }

    public virtual Task Purchase(string id)
    {
      return Task.Factory.StartNew(() =>
      {
        Thread.Sleep(1000);
      });
    }

    public virtual Task<Purchase> GetPurchase(String purchaseID)
    {
      // t.Result rethrows a failed lookup task wrapped in an AggregateException, and an id missing
      // from the dictionary throws, which faults the returned task.
      return GetPurchases(purchaseID).ContinueWith(t =>
      {
        Purchase purchase;
        if (t.Result.TryGetValue(purchaseID, out purchase))
        {
          return purchase;
        }

        throw new System.Exception("No products matching id: " + purchaseID);
      });
    }

    public virtual Task<Dictionary<string, Purchase>> GetPurchases(params string[] ids)
    {
      return Task.Factory.StartNew(() =>
      {
        Thread.Sleep(1000);
        return new Dictionary<string, Purchase>();
      });
    }

    public virtual Task<string[]> RestorePurchases()
    {
      return Task.Factory.StartNew(() =>
      {
        Thread.Sleep(1000);
        return new string[0];
      });
    }
  }
}
