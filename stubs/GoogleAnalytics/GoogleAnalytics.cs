// Stand-in for the Google Analytics Android SDK v2 (GoogleAnalytics, Tracker, Transaction) as this project calls it:
// nothing is sent anywhere; each tracker records every hit where a test can read it.
using System.Collections.Generic;
using Android.Content;

namespace GoogleAnalyticsTracking
{
	public class GoogleAnalytics
	{
		private static readonly GoogleAnalytics _instance = new GoogleAnalytics();

		private readonly Dictionary<string, Tracker> _trackers = new Dictionary<string, Tracker>();

		public static GoogleAnalytics GetInstance(Context context)
		{
			return _instance;
		}

		// One tracker per tracking id, as in the SDK.
		public Tracker GetTracker(string trackingId)
		{
			Tracker tracker;
			if (!_trackers.TryGetValue(trackingId, out tracker))
			{
				tracker = _trackers[trackingId] = new Tracker();
			}

			return tracker;
		}
	}

	public class Tracker
	{
		// The hits sent, in order; a test may read and clear them.
		public readonly List<string> Views = new List<string>();
		public readonly List<(string Category, string Action, string Label, long Value)> Events = new List<(string Category, string Action, string Label, long Value)>();
		public readonly List<Transaction> Transactions = new List<Transaction>();

		public string AppName { get; private set; }

		public void SetAppName(string appName)
		{
			AppName = appName;
		}

		public void SendView(string appScreen)
		{
			Views.Add(appScreen);
		}

		/// <summary>
		/// A null value throws here, where the SDK takes null as no value.
		/// </summary>
		public void SendEvent(string category, string action, string label, Java.Lang.Long value)
		{
			Events.Add((category, action, label, value.LongValue()));
		}

		public void TrackTransaction(Transaction transaction)
		{
			Transactions.Add(transaction);
		}
	}

	public class Transaction
	{
		public readonly List<Item> Items = new List<Item>();

		public string TransactionId { get; private set; }
		public long TotalCostInMicros { get; private set; }
		public string CurrencyCode { get; private set; }

		public void AddItem(Item item)
		{
			Items.Add(item);
		}

		public class Builder
		{
			private readonly Transaction _transaction = new Transaction();

			public Builder(string transactionId, long totalCostInMicros)
			{
				_transaction.TransactionId = transactionId;
				_transaction.TotalCostInMicros = totalCostInMicros;
			}

			public Builder SetCurrencyCode(string currencyCode)
			{
				_transaction.CurrencyCode = currencyCode;
				return this;
			}

			/// <summary>
			/// Affiliation, tax and shipping are dropped in this stub; the SDK keeps them in the
			/// transaction.
			/// </summary>
			public Builder SetAffiliation(string affiliation)
			{
				return this;
			}

			public Builder SetTotalTaxInMicros(long totalTaxInMicros)
			{
				return this;
			}

			public Builder SetShippingCostInMicros(long shippingCostInMicros)
			{
				return this;
			}

			public Transaction Build()
			{
				return _transaction;
			}
		}

		public class Item
		{
			public string Sku { get; private set; }
			public long PriceInMicros { get; private set; }
			public long Quantity { get; private set; }

			public class Builder
			{
				private readonly Item _item = new Item();

				/// <summary>
				/// The name is dropped here, as is the category below; the SDK's item keeps both.
				/// </summary>
				public Builder(string sku, string name, long priceInMicros, long quantity)
				{
					_item.Sku = sku;
					_item.PriceInMicros = priceInMicros;
					_item.Quantity = quantity;
				}

				public Builder SetProductCategory(string productCategory)
				{
					return this;
				}

				public Item Build()
				{
					return _item;
				}
			}
		}
	}
}
