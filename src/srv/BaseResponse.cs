/*
 * Data classes that hold game server replies in public fields. Every response type except Message,
 * DailyRewardInfo and LevelProgress inherits errorMessage and additionalMessage from ResponseBase.
 * The nested types PlayerStatusResponse carries through its fields, such as progress, messages,
 * dailyReward and reward, are declared alongside it.
 */
using System;
using System.Collections.Generic;


public class ResponseBase
{
    public string errorMessage;
    public string additionalMessage;
}

namespace srv
{
    public class PlayerStatusResponse : ResponseBase
    {
        public string rawCytavikAccountId;
        public int coins;
        /// <summary>
        /// Per-level score and stars, keyed by string.
        /// </summary>
        public Dictionary<string, LevelProgress> progress;
        public int lastLevelIndex;
        public Messages messages;
        public DailyRewardInfo dailyReward;
        public string[] flags;
        public Rewards reward;
        public int extraLives;
        public string supportId;
    }

    public class GiftCodeResponse : ResponseBase
    {
        public int type;
        public string code;
    }

    public class Rewards : ResponseBase
    {
        public int coin;
        public int star;
    }

    public class Messages : ResponseBase
    {
        public Message[] inbox;
        public Message[] sent;
    }

    public class Message
    {
        public long messageId;
        public string senderId;
        public string receiverId;
        public string idType;
        public string messageType;
        public int amount;
        public string level;
        public int score;
        /// <summary>
        /// DateTime field, unlike the long millisecond count in DailyRewardInfo.
        /// </summary>
        public DateTime lastUpdateDate;
    }

    public class DailyRewardInfo
    {
        /// <summary>
        /// The next reward time, held as a millisecond count in a long.
        /// </summary>
        public long nextTimeMillis;
    }

    public class LevelProgress
    {
        public int score;
        public int stars;
    }

    public class SpinDailyResponse : ResponseBase
    {
        public int spinnerIndex;
        public int winAmount;
        public string winType;
    }

    public class ClaimAllGiftsResponse : ResponseBase
    {
        public string type;
        public int amount;
    }
}
