/*
 * Base Tapjoy service whose members do nothing and report no support, for platform subclasses to
 * override. Subclasses report currency rewards through OnCurrencyEarned, which fires
 * CurrencyEarned. The empty default handler means raising the event needs no null check.
 */
using System;

namespace Jalreza.XNA
{
	public class TapjoyService : Java.Lang.Object, IDisposable
	{
		public event EventHandler<TapjoyEventArgs> CurrencyEarned = delegate {};
		public string TapjoyId { get; set; }
		public string TapjoyKey { get; set; }

		public virtual bool Supported { get { return false; } }

		public virtual bool OpenWebsiteSupported { get { return false; } }

		public virtual void Start()
		{
		}

		public virtual void CheckForCurrency()
		{
		}

		public virtual void OpenWebsite()
		{
		}

		public virtual void OpenOfferwall()
		{
		}

		public virtual new void Dispose()
		{
			base.Dispose();
		}

		protected virtual void OnCurrencyEarned(int amount)
		{
			CurrencyEarned(this, new TapjoyEventArgs { Amount = amount });
		}
	}
}
