// Stand-in for the game server's backend: players' wallets, progress, mailboxes and daily spins, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Ralriro;

namespace GameServer
{
	/// <summary>The parts of the game's ConfigData (GameConfig.cs) the server prices and rewards with.</summary>
	class ServerConfig
	{
		public int initialHardCoinsCount = 1000;
		public float[] discountLevels;
		public ShopProduct[] shopProducts;
		public IapProduct[] iapProducts;
		public WheelReward[] dailyWheelRewards;
		public Rank[] ranks;

		public class IapProduct
		{
			public string productId;
			public int coins;
		}

		public class ShopProduct
		{
			public string itemProductId;
			public int priceHardCoins;
			public bool cancelable;
		}

		public class WheelReward
		{
			public CoinRange coins;
			public float probability;
			public float firstTimeProbability;
		}

		public class CoinRange
		{
			public int min;
			public int max;
		}

		public class Rank
		{
			public int stars;
			public RankReward[] rewards;
			public int coins;
		}

		public class RankReward
		{
			public string itemType;
			public int count;
		}
	}

	class Message
	{
		public long Id;
		public string SenderId;
		public string ReceiverId;
		public string IdType;
		public string Type;
		public int Amount;
		public string Level;
		public int Score;
		public DateTime Date;

		public JsonObject ToJson()
		{
			return new JsonObject
			{
				["messageId"] = Id, ["senderId"] = SenderId, ["receiverId"] = ReceiverId, ["idType"] = IdType,
				["messageType"] = Type, ["amount"] = Amount, ["level"] = Level, ["score"] = Score, ["lastUpdateDate"] = Date,
			};
		}
	}

	class Player
	{
		public class LevelRecord
		{
			public int Score;
			public int Stars;
			public long BragMessageId;
		}

		public class Purchase
		{
			public ServerConfig.ShopProduct Product;
			public int Price;
			public bool Cancelled;
		}

		public string AccountId;
		public int Coins;
		public int LastLevelIndex;
		/// <summary>How many of the config's ranks the player's stars have reached, and the extra lives they gave.</summary>
		public int RanksReached;
		public int ExtraLives;
		public int Spins;
		public long NextDailyMillis;
		public readonly Dictionary<string, LevelRecord> Progress = new Dictionary<string, LevelRecord>();
		public readonly List<string> Flags = new List<string>();
		public readonly List<Message> Inbox = new List<Message>();
		public readonly List<Message> Sent = new List<Message>();
		/// <summary>Accepted brag challenges, settled by the level submit that names them.</summary>
		public readonly List<Message> AcceptedBrags = new List<Message>();
		public readonly Dictionary<string, Purchase> Purchases = new Dictionary<string, Purchase>();
		public readonly List<string> Feedback = new List<string>();
	}

	static class Backend
	{
		public static readonly object Lock = new object();
		public static ServerConfig Config = new ServerConfig();

		static readonly Dictionary<string, Player> s_players = new Dictionary<string, Player>();
		static readonly Random s_random = new Random();
		static long s_lastMessageId;

		public static ServerConfig LoadConfig(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return new ServerConfig();
			}
			JsonSerializerOptions options = new JsonSerializerOptions
			{
				IncludeFields = true,
				AllowTrailingCommas = true,
				ReadCommentHandling = JsonCommentHandling.Skip,
				NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
			};
			return JsonSerializer.Deserialize<ServerConfig>(File.ReadAllText(path), options) ?? new ServerConfig();
		}

		public static Reply Route(string method, string path, string token, string body)
		{
			string accountId;
			if (!StandInAccounts.TryResolveToken(token, out accountId))
			{
				return Reply.Error(401, "unknown or expired token");
			}
			Player p = GetPlayer(accountId);
			JsonElement json = string.IsNullOrWhiteSpace(body) ? default(JsonElement) : JsonDocument.Parse(body).RootElement;
			string arg;
			if (method == "GET")
			{
				if (path == "/status/player") return Reply.Ok(Status(p, null));
				if ((arg = Tail(path, "/currency/refresh/")) != null) return Refresh(p);
				if ((arg = Tail(path, "/gift/")) != null) return GiftCode(p, arg);
				if (path == "/internal/player/delete/all") return DeleteAll(p);
				if (path == "/internal/player/delete/progress") return DeleteProgress(p);
				if ((arg = Tail(path, "/internal/player/set/coins/")) != null) return SetCoins(p, arg);
			}
			else if (method == "POST")
			{
				if (path == "/status/level") return StatusLevel(p, json);
				if ((arg = Tail(path, "/currency/buy/")) != null) return Buy(p, arg, json);
				if ((arg = Tail(path, "/currency/cancel/")) != null) return Cancel(p, arg);
				if (path == "/message/send") return Send(p, json);
				if ((arg = Tail(path, "/message/accept/")) != null) return TakeFromInbox(p, arg, true);
				if ((arg = Tail(path, "/message/delete/")) != null) return TakeFromInbox(p, arg, false);
				if ((arg = Tail(path, "/reward/spinner/spin/")) != null) return Spin(p, arg);
				if (path == "/support") return Support(p, json);
			}
			return Reply.Error(404, "no such endpoint");
		}

		/// <summary>The rest of the path after the prefix (unescaped); null when the path has another form.</summary>
		static string Tail(string path, string prefix)
		{
			if (!path.StartsWith(prefix, StringComparison.Ordinal) || path.Length == prefix.Length)
			{
				return null;
			}
			return Uri.UnescapeDataString(path.Substring(prefix.Length));
		}

		static Player GetPlayer(string accountId)
		{
			Player p;
			if (!s_players.TryGetValue(accountId, out p))
			{
				p = new Player { AccountId = accountId, Coins = Config.initialHardCoinsCount };
				s_players[accountId] = p;
			}
			return p;
		}

		/// <summary>The Facebook id the account is known by; accounts without one go by their account id.</summary>
		static string FacebookIdOf(string accountId)
		{
			StandInAccounts.Account friend = StandInAccounts.Friends.FirstOrDefault(a => a.AccountId == accountId);
			return friend != null ? friend.FacebookId : accountId;
		}

		/// <summary>The account behind a Facebook id: a stand-in friend or a player known here; null if none.</summary>
		static string AccountOfFacebookId(string facebookId)
		{
			StandInAccounts.Account friend = StandInAccounts.Friends.FirstOrDefault(a => a.FacebookId == facebookId);
			if (friend != null)
			{
				return friend.AccountId;
			}
			return s_players.ContainsKey(facebookId) ? facebookId : null;
		}

		static JsonObject Status(Player p, JsonObject reward)
		{
			JsonObject progress = new JsonObject();
			foreach (KeyValuePair<string, Player.LevelRecord> level in p.Progress)
			{
				progress[level.Key] = new JsonObject { ["score"] = level.Value.Score, ["stars"] = level.Value.Stars };
			}
			return new JsonObject
			{
				["rawCytavikAccountId"] = p.AccountId,
				["coins"] = p.Coins,
				["progress"] = progress,
				["lastLevelIndex"] = p.LastLevelIndex,
				["messages"] = Messages(p),
				["dailyReward"] = new JsonObject { ["nextTimeMillis"] = p.NextDailyMillis },
				["flags"] = new JsonArray(p.Flags.Select(f => (JsonNode)f).ToArray()),
				["reward"] = reward,
				["extraLives"] = p.ExtraLives,
				["supportId"] = "S" + Hash(p.AccountId).Substring(0, 8),
			};
		}

		static JsonObject Messages(Player p)
		{
			return new JsonObject
			{
				["inbox"] = new JsonArray(p.Inbox.Select(m => (JsonNode)m.ToJson()).ToArray()),
				["sent"] = new JsonArray(p.Sent.Select(m => (JsonNode)m.ToJson()).ToArray()),
			};
		}

		/// <summary>Merges submitted level results: best score and stars are kept; a won brag challenge pays its reward.</summary>
		/// <summary>Redeems the store purchases in the account's wallet for their coins.</summary>
		static Reply Refresh(Player p)
		{
			foreach (StandInAccounts.Voucher voucher in StandInAccounts.GetVouchers(p.AccountId))
			{
				ServerConfig.IapProduct product = (Config.iapProducts ?? new ServerConfig.IapProduct[0]).FirstOrDefault(x => x.productId == voucher.ProductId);
				if (product != null && voucher.Consumable && StandInAccounts.ConsumeVoucher(p.AccountId, voucher.VoucherId))
				{
					p.Coins += product.coins;
				}
			}
			return Reply.Ok(Status(p, null));
		}

		static Reply StatusLevel(Player p, JsonElement json)
		{
			p.LastLevelIndex = Math.Max(p.LastLevelIndex, Int(json, "lastLevelIndex"));
			string flag = Str(json, "flag");
			if (!string.IsNullOrEmpty(flag) && !p.Flags.Contains(flag))
			{
				p.Flags.Add(flag);
			}
			JsonObject reward = null;
			JsonElement progress;
			if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty("progress", out progress) && progress.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty level in progress.EnumerateObject())
				{
					Player.LevelRecord record;
					if (!p.Progress.TryGetValue(level.Name, out record))
					{
						record = new Player.LevelRecord();
						p.Progress[level.Name] = record;
					}
					int score = Int(level.Value, "score");
					record.Score = Math.Max(record.Score, score);
					record.Stars = Math.Max(record.Stars, Int(level.Value, "stars"));
					long bragId;
					long.TryParse(Str(level.Value, "bragMessageId"), out bragId);
					Message brag = p.AcceptedBrags.FirstOrDefault(m => m.Id == bragId && m.Level == level.Name);
					if (brag != null)
					{
						record.BragMessageId = bragId;
						p.AcceptedBrags.Remove(brag);
						// The challenge is won by beating the sender's score (LevelManager.OpenDialogLevelComplete).
						if (score > brag.Score)
						{
							p.Coins += brag.Amount;
							reward = new JsonObject { ["coin"] = brag.Amount, ["star"] = 0 };
						}
					}
				}
			}
			GrantRanks(p);
			return Reply.Ok(Status(p, reward));
		}

		/// <summary>A rank's coins and extra lives, once, when the stars of all levels first reach the rank's stars.</summary>
		static void GrantRanks(Player p)
		{
			ServerConfig.Rank[] ranks = Config.ranks ?? new ServerConfig.Rank[0];
			int stars = p.Progress.Values.Sum(r => r.Stars);
			for (; p.RanksReached < ranks.Length && stars >= ranks[p.RanksReached].stars; p.RanksReached++)
			{
				ServerConfig.Rank rank = ranks[p.RanksReached];
				p.Coins += rank.coins;
				p.ExtraLives += (rank.rewards ?? new ServerConfig.RankReward[0]).Where(r => r.itemType == "ExtraLife").Sum(r => r.count);
			}
		}

		static Reply Buy(Player p, string itemProductId, JsonElement json)
		{
			string uuid = Str(json, "uuid");
			if (string.IsNullOrEmpty(uuid))
			{
				return Reply.Error(400, "uuid missing");
			}
			if (p.Purchases.ContainsKey(uuid))
			{
				return Reply.Ok(Status(p, null)); // a repeated uuid is the same purchase
			}
			ServerConfig.ShopProduct product = Config.shopProducts == null ? null : Config.shopProducts.FirstOrDefault(x => x.itemProductId == itemProductId);
			if (product == null)
			{
				return Reply.Error(404, "unknown item " + itemProductId);
			}
			int price = product.priceHardCoins;
			float[] levels = Config.discountLevels;
			if (levels != null && levels.Length > 0)
			{
				// Same rounding and clamping as the game's own price (GameConfig.DiscountValueByDiscountLevelIndex).
				int index = Math.Clamp(Int(json, "discountLevel"), 0, levels.Length - 1);
				price = (int)(price * (1.0f - levels[index]));
			}
			if (p.Coins < price)
			{
				return Reply.Error(409, "not enough coins");
			}
			p.Coins -= price;
			p.Purchases[uuid] = new Player.Purchase { Product = product, Price = price };
			return Reply.Ok(Status(p, null));
		}

		static Reply Cancel(Player p, string uuid)
		{
			Player.Purchase purchase;
			if (!p.Purchases.TryGetValue(uuid, out purchase) || purchase.Cancelled || !purchase.Product.cancelable)
			{
				return Reply.Error(409, "nothing to cancel");
			}
			purchase.Cancelled = true;
			p.Coins += purchase.Price;
			return Reply.Ok(Status(p, null));
		}

		static Reply Send(Player p, JsonElement json)
		{
			string type = Str(json, "messageType");
			JsonElement receivers;
			if (string.IsNullOrEmpty(type) || json.ValueKind != JsonValueKind.Object || !json.TryGetProperty("userId", out receivers) || receivers.ValueKind != JsonValueKind.Array)
			{
				return Reply.Error(400, "userId and messageType wanted");
			}
			string level = Str(json, "levelDataName");
			Player.LevelRecord record;
			int score = type == "LEVEL_BRAGGING" && level != null && p.Progress.TryGetValue(level, out record) ? record.Score : 0;
			foreach (JsonElement receiver in receivers.EnumerateArray())
			{
				Message message = new Message
				{
					Id = ++s_lastMessageId, SenderId = FacebookIdOf(p.AccountId), ReceiverId = receiver.ToString(),
					IdType = Str(json, "idType"), Type = type, Amount = Int(json, "amount"), Level = level, Score = score,
					Date = DateTime.UtcNow,
				};
				p.Sent.Add(message);
				string receiverAccount = AccountOfFacebookId(message.ReceiverId);
				if (receiverAccount != null)
				{
					GetPlayer(receiverAccount).Inbox.Add(message);
				}
			}
			return Reply.Ok(Messages(p));
		}

		/// <summary>Accept or delete: either takes the message out of the inbox; an accepted brag waits for its level result.</summary>
		static Reply TakeFromInbox(Player p, string id, bool accept)
		{
			long messageId;
			long.TryParse(id, out messageId);
			Message message = p.Inbox.FirstOrDefault(m => m.Id == messageId);
			if (message == null)
			{
				return Reply.Error(404, "no message " + id);
			}
			p.Inbox.Remove(message);
			if (accept && message.Type == "LEVEL_BRAGGING")
			{
				p.AcceptedBrags.Add(message);
			}
			return Reply.Ok(Messages(p));
		}

		static Reply Spin(Player p, string kind)
		{
			if (kind != "DAILYREWARD" && kind != "VIDEO")
			{
				return Reply.Error(404, "no spinner " + kind);
			}
			ServerConfig.WheelReward[] slots = Config.dailyWheelRewards;
			if (slots == null || slots.Length == 0)
			{
				return Reply.Error(404, "no wheel rewards configured");
			}
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			if (kind == "DAILYREWARD" && now < p.NextDailyMillis)
			{
				return Reply.Error(409, "daily spin not available yet");
			}
			// A player's first spin is weighted by firstTimeProbability (unless the config gives none).
			bool first = p.Spins == 0 && slots.Any(s => s.firstTimeProbability > 0);
			Func<ServerConfig.WheelReward, double> weight = s => first ? s.firstTimeProbability : s.probability;
			int index = slots.Length - 1;
			double pick = s_random.NextDouble() * slots.Sum(weight);
			for (int i = 0; i < slots.Length; i++)
			{
				pick -= weight(slots[i]);
				if (pick < 0)
				{
					index = i;
					break;
				}
			}
			ServerConfig.CoinRange range = slots[index].coins ?? new ServerConfig.CoinRange();
			int amount = s_random.Next(range.min, Math.Max(range.min, range.max) + 1);
			p.Coins += amount;
			p.Spins++;
			if (kind == "DAILYREWARD")
			{
				p.NextDailyMillis = now + (long)TimeSpan.FromDays(1).TotalMilliseconds;
			}
			return Reply.Ok(new JsonObject { ["spinnerIndex"] = index, ["winAmount"] = amount, ["winType"] = "COINS" });
		}

		/// <summary>The path is {type}/{hex}; the hex is the game's ciphertext, only its form is checked here.</summary>
		static Reply GiftCode(Player p, string arg)
		{
			string[] parts = arg.Split('/');
			int type;
			if (parts.Length != 2 || !int.TryParse(parts[0], out type) || parts[1].Length == 0 || parts[1].Length % 2 != 0 || !parts[1].All(Uri.IsHexDigit))
			{
				return Reply.Error(400, "gift path must be {type}/{hex}");
			}
			return Reply.Ok(new JsonObject { ["type"] = type, ["code"] = Hash(p.AccountId + "/gift/" + type).Substring(0, 10) });
		}

		static Reply Support(Player p, JsonElement json)
		{
			string feedback = Str(json, "feedback");
			if (feedback == null)
			{
				return Reply.Error(400, "feedback missing");
			}
			p.Feedback.Add(feedback);
			return Reply.Ok(new JsonObject());
		}

		static Reply DeleteAll(Player p)
		{
			s_players.Remove(p.AccountId);
			return Reply.Ok(Status(GetPlayer(p.AccountId), null));
		}

		static Reply DeleteProgress(Player p)
		{
			p.Progress.Clear();
			p.AcceptedBrags.Clear();
			p.LastLevelIndex = 0;
			return Reply.Ok(Status(p, null));
		}

		static Reply SetCoins(Player p, string arg)
		{
			int coins;
			if (!int.TryParse(arg, out coins))
			{
				return Reply.Error(400, "coins must be a number");
			}
			p.Coins = coins;
			return Reply.Ok(Status(p, null));
		}

		/// <summary>A string or number member of a JSON object, as text; null when absent.</summary>
		static string Str(JsonElement json, string name)
		{
			JsonElement value;
			if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty(name, out value) || value.ValueKind == JsonValueKind.Null)
			{
				return null;
			}
			return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
		}

		/// <summary>The game sends some numbers as strings ("amount", "discountLevel"); both forms read here, 0 when absent.</summary>
		static int Int(JsonElement json, string name)
		{
			int n;
			int.TryParse(Str(json, name), out n);
			return n;
		}

		static string Hash(string text)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
		}
	}
}
