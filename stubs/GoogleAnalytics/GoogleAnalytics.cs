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

		private GoogleAnalytics()
		{
		}

		public static GoogleAnalytics GetInstance(Context context)
		{
			return _instance;
		}

		// One tracker per tracking id, as in the SDK.
		public Tracker GetTracker(string trackingId)
		{
			lock (_trackers)
			{
				Tracker tracker;
				if (!_trackers.TryGetValue(trackingId, out tracker))
				{
					tracker = new Tracker(trackingId);
					_trackers[trackingId] = tracker;
				}

				return tracker;
			}
		}
	}

	public class Tracker
	{
		private readonly string _trackingId;
		private readonly List<string> _views = new List<string>();
		private readonly List<(string Category, string Action, string Label, long? Value)> _events = new List<(string Category, string Action, string Label, long? Value)>();
		private readonly List<Transaction> _transactions = new List<Transaction>();

		internal Tracker(string trackingId)
		{
			_trackingId = trackingId;
		}

		public string TrackingId
		{
			get { return _trackingId; }
		}

		public string AppName { get; private set; }

		// The hits sent, in order; a test may read and clear them.
		public List<string> Views
		{
			get { return _views; }
		}

		public List<(string Category, string Action, string Label, long? Value)> Events
		{
			get { return _events; }
		}

		public List<Transaction> Transactions
		{
			get { return _transactions; }
		}

		public void SetAppName(string appName)
		{
			AppName = appName;
		}

		public void SendView(string appScreen)
		{
			lock (_views)
			{
				_views.Add(appScreen);
			}
		}

		public void SendEvent(string category, string action, string label, Java.Lang.Long value)
		{
			lock (_events)
			{
				_events.Add((category, action, label, value != null ? value.LongValue() : (long?)null));
			}
		}

		public void TrackTransaction(Transaction transaction)
		{
			lock (_transactions)
			{
				_transactions.Add(transaction);
			}
		}
	}

	public class Transaction
	{
		private readonly List<Item> _items = new List<Item>();

		private Transaction(Builder builder)
		{
			TransactionId = builder.TransactionId;
			TotalCostInMicros = builder.TotalCostInMicros;
			CurrencyCode = builder.CurrencyCode;
			Affiliation = builder.Affiliation;
			TotalTaxInMicros = builder.TotalTaxInMicros;
			ShippingCostInMicros = builder.ShippingCostInMicros;
		}

		public string TransactionId { get; private set; }

		public long TotalCostInMicros { get; private set; }

		public string CurrencyCode { get; private set; }

		public string Affiliation { get; private set; }

		public long TotalTaxInMicros { get; private set; }

		public long ShippingCostInMicros { get; private set; }

		public List<Item> Items
		{
			get { return _items; }
		}

		public void AddItem(Item item)
		{
			_items.Add(item);
		}

		public class Builder
		{
			internal string TransactionId;
			internal long TotalCostInMicros;
			internal string CurrencyCode;
			internal string Affiliation;
			internal long TotalTaxInMicros;
			internal long ShippingCostInMicros;

			public Builder(string transactionId, long totalCostInMicros)
			{
				TransactionId = transactionId;
				TotalCostInMicros = totalCostInMicros;
			}

			public Builder SetCurrencyCode(string currencyCode)
			{
				CurrencyCode = currencyCode;
				return this;
			}

			public Builder SetAffiliation(string affiliation)
			{
				Affiliation = affiliation;
				return this;
			}

			public Builder SetTotalTaxInMicros(long totalTaxInMicros)
			{
				TotalTaxInMicros = totalTaxInMicros;
				return this;
			}

			public Builder SetShippingCostInMicros(long shippingCostInMicros)
			{
				ShippingCostInMicros = shippingCostInMicros;
				return this;
			}

			public Transaction Build()
			{
				return new Transaction(this);
			}
		}

		public class Item
		{
			private Item(Builder builder)
			{
				Sku = builder.Sku;
				Name = builder.Name;
				PriceInMicros = builder.PriceInMicros;
				Quantity = builder.Quantity;
				ProductCategory = builder.ProductCategory;
			}

			public string Sku { get; private set; }

			public string Name { get; private set; }

			public long PriceInMicros { get; private set; }

			public long Quantity { get; private set; }

			public string ProductCategory { get; private set; }

			public class Builder
			{
				internal string Sku;
				internal string Name;
				internal long PriceInMicros;
				internal long Quantity;
				internal string ProductCategory;

				public Builder(string sku, string name, long priceInMicros, long quantity)
				{
					Sku = sku;
					Name = name;
					PriceInMicros = priceInMicros;
					Quantity = quantity;
				}

				public Builder SetProductCategory(string productCategory)
				{
					ProductCategory = productCategory;
					return this;
				}

				public Item Build()
				{
					return new Item(this);
				}
			}
		}
	}
}
