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
		// The event ids sent, in order.
		public static readonly List<string> Events = new List<string>();

		public static int ResumeCount { get; private set; }
		public static int PauseCount { get; private set; }

		public static void Init(Context context, string appId, string partnerId)
		{
		}

		// A stable id for this machine: a hash of its name.
		public static string GetDeviceId(Context context)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 16).ToLowerInvariant();
		}

		public static void OnResume(Activity activity)
		{
			ResumeCount++;
		}

		public static void OnPause(Activity activity)
		{
			PauseCount++;
		}

		public static void OnEvent(string eventId, IDictionary<string, Java.Lang.Object> eventData)
		{
			Events.Add(eventId);
		}
	}

	public class TDGAAccount
	{
		// Every account SetAccount returned, in order.
		public static readonly List<TDGAAccount> Accounts = new List<TDGAAccount>();

		public enum AccountType
		{
			Anonymous,
		}

		public string AccountId { get; private set; }

		// Null until SetAccountType is called.
		public AccountType? Type { get; private set; }

		public static TDGAAccount SetAccount(string accountId)
		{
			TDGAAccount account = new TDGAAccount { AccountId = accountId };
			Accounts.Add(account);
			return account;
		}

		public void SetAccountType(AccountType type)
		{
			Type = type;
		}
	}

	public static class TDGAVirtualCurrency
	{
		public static readonly List<(string OrderId, string IapId, double CurrencyAmount, string CurrencyType, double VirtualCurrencyAmount, string PaymentType)> ChargeRequests = new List<(string, string, double, string, double, string)>();

		// The order ids of the charges that succeeded.
		public static readonly List<string> ChargeSuccesses = new List<string>();

		public static readonly List<(double Amount, string Reason)> Rewards = new List<(double, string)>();

		public static void OnChargeRequest(string orderId, string iapId, double currencyAmount, string currencyType, double virtualCurrencyAmount, string paymentType)
		{
			ChargeRequests.Add((orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType));
		}

		public static void OnChargeSuccess(string orderId)
		{
			ChargeSuccesses.Add(orderId);
		}

		public static void OnReward(double amount, string reason)
		{
			Rewards.Add((amount, reason));
		}
	}

	public static class TDGAItem
	{
		public static readonly List<(string ItemId, int Count, double Price)> Purchases = new List<(string, int, double)>();

		public static readonly List<(string ItemId, int Count)> Uses = new List<(string, int)>();

		public static void OnPurchase(string item, int count, double price)
		{
			Purchases.Add((item, count, price));
		}

		public static void OnUse(string item, int count)
		{
			Uses.Add((item, count));
		}
	}

	public static class TDGAMission
	{
		public static readonly List<string> Begun = new List<string>();

		public static readonly List<string> Completed = new List<string>();

		public static readonly List<(string Mission, string Cause)> Failed = new List<(string, string)>();

		public static void OnBegin(string mission)
		{
			Begun.Add(mission);
		}

		public static void OnCompleted(string mission)
		{
			Completed.Add(mission);
		}

		public static void OnFailed(string mission, string cause)
		{
			Failed.Add((mission, cause));
		}
	}
}
