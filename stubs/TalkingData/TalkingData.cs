// Stand-in for the TalkingData game analytics SDK (TalkingGame: TalkingDataGA, TDGAAccount, TDGAVirtualCurrency,
// TDGAItem, TDGAMission) as this project calls it: nothing is sent anywhere; every call is recorded in static lists
// that a test may read and clear.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;

namespace TalkingGame
{
	public static class TalkingDataGA
	{
		private static readonly object _lock = new object();
		private static int _resumeCount;
		private static int _pauseCount;

		public static string AppId { get; private set; }

		public static string PartnerId { get; private set; }

		public static int ResumeCount
		{
			get { return _resumeCount; }
		}

		public static int PauseCount
		{
			get { return _pauseCount; }
		}

		// The event ids sent, in order.
		public static readonly List<string> Events = new List<string>();

		public static void Init(Context context, string appId, string partnerId)
		{
			AppId = appId;
			PartnerId = partnerId;
		}

		// A stable id for this machine: a hash of its name.
		public static string GetDeviceId(Context context)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
			return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
		}

		public static void OnResume(Activity activity)
		{
			lock (_lock)
			{
				_resumeCount++;
			}
		}

		public static void OnPause(Activity activity)
		{
			lock (_lock)
			{
				_pauseCount++;
			}
		}

		public static void OnEvent(string eventId, IDictionary<string, Java.Lang.Object> eventData)
		{
			lock (Events)
			{
				Events.Add(eventId);
			}
		}

		// Forgets Init, the counts and the events.
		public static void Reset()
		{
			lock (_lock)
			{
				AppId = null;
				PartnerId = null;
				_resumeCount = 0;
				_pauseCount = 0;
			}

			lock (Events)
			{
				Events.Clear();
			}
		}
	}

	public class TDGAAccount
	{
		// Every account SetAccount returned, in order.
		public static readonly List<TDGAAccount> Accounts = new List<TDGAAccount>();

		private readonly string _accountId;

		private TDGAAccount(string accountId)
		{
			_accountId = accountId;
		}

		public enum AccountType
		{
			Anonymous,
		}

		public string AccountId
		{
			get { return _accountId; }
		}

		// Null until SetAccountType is called.
		public AccountType? Type { get; private set; }

		public static TDGAAccount SetAccount(string accountId)
		{
			TDGAAccount account = new TDGAAccount(accountId);
			lock (Accounts)
			{
				Accounts.Add(account);
			}

			return account;
		}

		public void SetAccountType(AccountType type)
		{
			Type = type;
		}
	}

	public static class TDGAVirtualCurrency
	{
		public static readonly List<(string OrderId, string IapId, double CurrencyAmount, string CurrencyType, double VirtualCurrencyAmount, string PaymentType)> ChargeRequests = new List<(string OrderId, string IapId, double CurrencyAmount, string CurrencyType, double VirtualCurrencyAmount, string PaymentType)>();

		// The order ids of the charges that succeeded.
		public static readonly List<string> ChargeSuccesses = new List<string>();

		public static readonly List<(double Amount, string Reason)> Rewards = new List<(double Amount, string Reason)>();

		public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
		{
			lock (ChargeRequests)
			{
				ChargeRequests.Add((orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType));
			}
		}

		public static void OnChargeSuccess(string orderId)
		{
			lock (ChargeSuccesses)
			{
				ChargeSuccesses.Add(orderId);
			}
		}

		public static void OnReward(double amount, string reason)
		{
			lock (Rewards)
			{
				Rewards.Add((amount, reason));
			}
		}
	}

	public static class TDGAItem
	{
		public static readonly List<(string ItemId, int Count, double Price)> Purchases = new List<(string ItemId, int Count, double Price)>();

		public static readonly List<(string ItemId, int Count)> Uses = new List<(string ItemId, int Count)>();

		public static void OnPurchase(string item, int count, double price)
		{
			lock (Purchases)
			{
				Purchases.Add((item, count, price));
			}
		}

		public static void OnUse(string item, int count)
		{
			lock (Uses)
			{
				Uses.Add((item, count));
			}
		}
	}

	public static class TDGAMission
	{
		public static readonly List<string> Begun = new List<string>();

		public static readonly List<string> Completed = new List<string>();

		public static readonly List<(string Mission, string Cause)> Failed = new List<(string Mission, string Cause)>();

		public static void OnBegin(string mission)
		{
			lock (Begun)
			{
				Begun.Add(mission);
			}
		}

		public static void OnCompleted(string mission)
		{
			lock (Completed)
			{
				Completed.Add(mission);
			}
		}

		public static void OnFailed(string mission, string cause)
		{
			lock (Failed)
			{
				Failed.Add((mission, cause));
			}
		}
	}
}
