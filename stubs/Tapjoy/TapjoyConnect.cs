// Stand-in for the Tapjoy Android SDK's TapjoyConnect and notifier interfaces as this project calls them.
// The account's point balance lives here, like a server account: offers the host or a test completes
// (AwardTapPoints) add to it; answers come back synchronously.
using Android.Content;
using Java.Util;

namespace Tapjoy
{
	public interface ITapjoyNotifier
	{
		void GetUpdatePoints(string currencyName, int pointTotal);
		void GetUpdatePointsFailed(string error);
	}

	public interface ITapjoySpendPointsNotifier
	{
		void GetSpendPointsResponse(string currencyName, int pointTotal);
		void GetSpendPointsResponseFailed(string error);
	}

	public interface ITapjoyConnectNotifier
	{
		void ConnectSuccess();
		void ConnectFail();
	}

	public class TapjoyConnect
	{
		private static readonly object _lock = new object();
		private static TapjoyConnect _instance;
		private static int _balance;
		private static int _offersShown;
		private static int _shutDownEventsSent;

		// The name of the account's currency, as the Tapjoy dashboard would set it.
		public static string CurrencyName = "coins";

		private readonly string _appId;
		private readonly string _secretKey;

		private TapjoyConnect(string appId, string secretKey)
		{
			_appId = appId;
			_secretKey = secretKey;
		}

		public static TapjoyConnect TapjoyConnectInstance
		{
			get { return _instance; }
		}

		public string AppId
		{
			get { return _appId; }
		}

		public string SecretKey
		{
			get { return _secretKey; }
		}

		// The account's point balance.
		public static int Balance
		{
			get
			{
				lock (_lock)
				{
					return _balance;
				}
			}
		}

		// How many times the offerwall was opened.
		public static int OffersShown
		{
			get { return _offersShown; }
		}

		// How many shut-down events were sent.
		public static int ShutDownEventsSent
		{
			get { return _shutDownEventsSent; }
		}

		public static void RequestTapjoyConnect(Context context, string appId, string secretKey, Hashtable flags, ITapjoyConnectNotifier notifier)
		{
			if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(secretKey))
			{
				_instance = null;
				notifier.ConnectFail();
				return;
			}

			_instance = new TapjoyConnect(appId, secretKey);
			notifier.ConnectSuccess();
		}

		// An offer completed: the host or a test gives the account its points.
		public static void AwardTapPoints(int amount)
		{
			lock (_lock)
			{
				_balance += amount;
			}
		}

		// Back to a new account with no connection.
		public static void Reset()
		{
			lock (_lock)
			{
				_instance = null;
				_balance = 0;
				_offersShown = 0;
				_shutDownEventsSent = 0;
				CurrencyName = "coins";
			}
		}

		public void GetTapPoints(ITapjoyNotifier notifier)
		{
			notifier.GetUpdatePoints(CurrencyName, Balance);
		}

		public void SpendTapPoints(int amount, ITapjoySpendPointsNotifier notifier)
		{
			int balance;
			string error = null;
			lock (_lock)
			{
				if (amount <= 0)
				{
					error = "Amount must be a positive number";
				}
				else if (amount > _balance)
				{
					error = "Balance too low";
				}
				else
				{
					_balance -= amount;
				}

				balance = _balance;
			}

			if (error != null)
			{
				notifier.GetSpendPointsResponseFailed(error);
			}
			else
			{
				notifier.GetSpendPointsResponse(CurrencyName, balance);
			}
		}

		public void ShowOffers()
		{
			lock (_lock)
			{
				_offersShown++;
			}
		}

		public void SendShutDownEvent()
		{
			lock (_lock)
			{
				_shutDownEventsSent++;
			}
		}
	}
}
