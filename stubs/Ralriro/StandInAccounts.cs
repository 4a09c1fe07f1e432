// Stand-in for the maker's account backend: the accounts, access tokens, stand-in friends and wallets that
// the SDK stand-in (Hatch) and the game server stand-in (GameServer) share in this process.
using System;
using System.Collections.Generic;

namespace Ralriro
{
	public static class StandInAccounts
	{
		public class Account
		{
			public string AccountId;
			public string Name;
			public string FacebookId;
		}

		/// <summary>The Facebook friends of the stand-in Facebook user.</summary>
		public static readonly Account[] Friends =
		{
			new Account { AccountId = "acc-friend-1", Name = "Anna", FacebookId = "fb-1001" },
			new Account { AccountId = "acc-friend-2", Name = "Boris", FacebookId = "fb-1002" },
			new Account { AccountId = "acc-friend-3", Name = "Clara", FacebookId = "fb-1003" },
		};

		static readonly Dictionary<string, string> s_tokens = new Dictionary<string, string>();
		static int s_issued;

		/// <summary>Makes up a new access token for the account; every login gets its own.</summary>
		public static string IssueToken(string accountId)
		{
			lock (s_tokens)
			{
				s_issued++;
				string token = "tok-" + s_issued + "-" + Guid.NewGuid().ToString("N");
				s_tokens[token] = accountId;
				return token;
			}
		}

		/// <summary>The account the token was issued for; false for an unknown or expired token.</summary>
		public static bool TryResolveToken(string token, out string accountId)
		{
			lock (s_tokens)
			{
				accountId = null;
				return token != null && s_tokens.TryGetValue(token, out accountId);
			}
		}

		/// <summary>A paid purchase in an account's wallet, there until it is consumed.</summary>
		public class Voucher
		{
			public string VoucherId;
			public string ProductId;
			public bool Consumable;
		}

		static readonly Dictionary<string, List<Voucher>> s_wallets = new Dictionary<string, List<Voucher>>();

		public static void AddVoucher(string accountId, Voucher voucher)
		{
			lock (s_wallets)
			{
				List<Voucher> wallet;
				if (!s_wallets.TryGetValue(accountId, out wallet))
				{
					s_wallets[accountId] = wallet = new List<Voucher>();
				}
				wallet.Add(voucher);
			}
		}

		/// <summary>A copy of the account's unconsumed vouchers, oldest first.</summary>
		public static List<Voucher> GetVouchers(string accountId)
		{
			lock (s_wallets)
			{
				List<Voucher> wallet;
				return accountId != null && s_wallets.TryGetValue(accountId, out wallet) ? new List<Voucher>(wallet) : new List<Voucher>();
			}
		}

		/// <summary>Takes the voucher out of the wallet; false when it is not there.</summary>
		public static bool ConsumeVoucher(string accountId, string voucherId)
		{
			lock (s_wallets)
			{
				List<Voucher> wallet;
				return accountId != null && s_wallets.TryGetValue(accountId, out wallet) && wallet.RemoveAll(v => v.VoucherId == voucherId) > 0;
			}
		}

		/// <summary>Every token issued so far expires; the next request with one is refused.</summary>
		public static void ExpireTokens()
		{
			lock (s_tokens)
			{
				s_tokens.Clear();
			}
		}
	}
}
