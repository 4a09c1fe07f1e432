/*
 * Request types for the game server, each set up fully in its constructor. It sets UrlWithoutToken
 * to GameClient.GameServerUrl plus a service path and picks GET or POST. A POST also gets a JSON
 * body, encoded as UTF-8 bytes into PostData. The generic argument of GameRequest names the
 * response type tied to each request. Values such as a coin count or the spin mode go into the
 * path rather than the body.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using srv;


/// <summary>
/// Game service request. Deletes all data of the Player.
/// </summary>
public class RequestResetPlayer : GameRequest<PlayerStatusResponse>
{
	private readonly string serviceUrl = "/internal/player/delete/all";
	
	public RequestResetPlayer()
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
		Type = HttpRequestType.GET;
	}
}

public class RequestResetPlayerLevelProgress : GameRequest<PlayerStatusResponse>
{
    private readonly string serviceUrl = "/internal/player/delete/progress";

    public RequestResetPlayerLevelProgress()
    {
        UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
        Type = HttpRequestType.GET;
    }
}

public class RequestDebugSetCoins : GameRequest<PlayerStatusResponse>
{
    private readonly string serviceUrl = "/internal/player/set/coins/";

    public RequestDebugSetCoins(int coins)
    {
        // The count is appended as decimal text, so 500 gives the path
        // /internal/player/set/coins/500.
        UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + coins;
        Type = HttpRequestType.GET;    
    }
}


public class RequestSendFeedback : GameRequest<ResponseBase>
{
    private readonly string serviceUrl = "/support";

    public RequestSendFeedback(string feedback)
    {
        UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
        Type = HttpRequestType.POST;

        Dictionary<string, object> postDataObj = new Dictionary<string, object>();
        postDataObj.Add("feedback", feedback);

        // The body is a one-key JSON object holding the text under "feedback".
        var jsonPostData = JsonFx.Json.JsonWriter.Serialize(postDataObj);
        PostData = System.Text.Encoding.UTF8.GetBytes(jsonPostData);
    }
}

public class RequestSpinDailyReward : GameRequest<SpinDailyResponse>
{
    private readonly string serviceUrl = "/reward/spinner/spin/";

    public RequestSpinDailyReward(bool isVideo = false)
    {
        // isVideo picks the last path segment: VIDEO when true, DAILYREWARD for the default false.
        UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + (isVideo ? "VIDEO" : "DAILYREWARD");
        Type = HttpRequestType.POST;

        // A missing payment service and an empty provider name both fall back to "iOSStore".
        string payment = Hatch.ServicePayment != null ? Hatch.ServicePayment.GetProviderName() : null;        
        payment = string.IsNullOrEmpty(payment) ? "iOSStore" : payment;
        
        string payload = "{\"provider\": \"" + payment + "\" }";
        PostData = System.Text.Encoding.UTF8.GetBytes(payload);
    }
}


public class RequestStatusLevel : GameRequest<PlayerStatusResponse>
{
    private readonly string serviceUrl = "/status/level";

    /// <summary>
    /// One entry in the progress map; the JSON keys are its public fields score, stars and
    /// bragMessageId.
    /// </summary>
    public class LevelProgressUpdate
    {
        public int score;
        public int stars;
        public string bragMessageId;
    }

    /// <summary>
    /// Private shape of the POST body, serialized with keys lastLevelIndex, flag and progress.
    /// </summary>
    private class StatusLevelData
    {
        public int lastLevelIndex;
        public string flag;
        public Dictionary<string, LevelProgressUpdate> progress;
    }

    public RequestStatusLevel(int lastLevelIndex, string flag, Dictionary<string, LevelProgressUpdate> levelProgressUpdates)
    {
        UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
        Type = HttpRequestType.POST;

        var requestData = new StatusLevelData();
        // The caller's dictionary goes into the body as is, keyed by whatever strings the caller
        // used.
        requestData.progress = levelProgressUpdates;
        requestData.flag = flag;
        requestData.lastLevelIndex = lastLevelIndex;

        var jsonPostData = JsonFx.Json.JsonWriter.Serialize(requestData);
        PostData = System.Text.Encoding.UTF8.GetBytes(jsonPostData);
    }
}
