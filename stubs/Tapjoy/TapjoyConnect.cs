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
		private static TapjoyConnect _instance;

		// The name of the account's currency, as the Tapjoy dashboard would set it.
		public static string CurrencyName = "coins";

		private TapjoyConnect(string appId, string secretKey)
		{
			AppId = appId;
			SecretKey = secretKey;
		}

		public static TapjoyConnect TapjoyConnectInstance
		{
			get { return _instance; }
		}

		public string AppId { get; private set; }

		public string SecretKey { get; private set; }

		// The account's point balance.
		public static int Balance { get; private set; }

		// How many times the offerwall was opened.
		public static int OffersShown { get; private set; }

		// How many shut-down events were sent.
		public static int ShutDownEventsSent { get; private set; }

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
			Balance += amount;
		}

		// Back to a new account with no connection.
		public static void Reset()
		{
			_instance = null;
			Balance = 0;
			OffersShown = 0;
			ShutDownEventsSent = 0;
		}

		public void GetTapPoints(ITapjoyNotifier notifier)
		{
			notifier.GetUpdatePoints(CurrencyName, Balance);
		}

		public void SpendTapPoints(int amount, ITapjoySpendPointsNotifier notifier)
		{
			if (amount > Balance)
			{
				notifier.GetSpendPointsResponseFailed("Balance too low");
				return;
			}

			Balance -= amount;
			notifier.GetSpendPointsResponse(CurrencyName, Balance);
		}

		public void ShowOffers()
		{
			OffersShown++;
		}

		public void SendShutDownEvent()
		{
			ShutDownEventsSent++;
		}
	}
}
