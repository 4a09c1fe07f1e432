using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;

using Ralriro;
using srv;

#region /// --- GameClient ---

/// <summary>
/// Central game client - Handles login state and routing requests
/// </summary>
public class GameClient : MonoBehaviour
{

#region /// --- Public static methods ---

	/// <summary>
	/// Gets the singleton GameClient instance 
	/// </summary>
	public static GameClient Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// Delegate for login response
	/// </summary>
	/// <param name="err">
	/// null on success
	/// </param>
	public static event Action<GameRequestError> OnLogin = delegate {};
	
	/// <summary>
	/// Delegate for request completion notification
	/// </summary>
	/// <param name="err">
	///  null on success
	/// </param>
	public static event Action<GameRequestError> OnRequest = delegate {};

	/// <summary>
	/// Delegate for long running request notification
	/// </summary>
	public static event Action OnLongrunningRequest = delegate {};

	/// <summary>
	/// Delegate for notification of changes to user items etc. 
	/// </summary>
	public static event Action<PlayerStatusResponse> OnPlayerStatusUpdate = delegate {};
	
	/// <summary>
	/// Delegate for notification of changes to user messages 
	/// </summary>
	public static event Action<Messages> OnMessagesStatusUpdate = delegate {};

	/// <summary>
	/// Base URL of the remote service
	/// </summary>
	public static string BaseUrl
	{
		get
		{
			return baseUrl;
		}
	}
	
	/// <summary>
	/// Game server URL from build config
	/// </summary>
	public static string GameServerUrl
	{
		get
		{
			return BuildConfig.GameServerUrl;
		}
	}

	/// <summary>
	/// Current local time zone offset in hours
	/// </summary>
	public static int LocalTimeZoneOffset
	{
		get
		{
			// Takes only the whole hours of the offset, so a zone at UTC+5:30 returns 5.
			return TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
		}
	}
	
	/// <summary>
	/// Check if logged in
	/// </summary>
	public bool IsLoggedIn
	{
		get
		{
			return m_isLoggedIn;
		}
	}
	
	/// <summary>
	/// Gets the current access token
	/// </summary>
	public string AccessToken
	{
		get
		{
			return m_milenorAccessToken;
		}
	}
	
	public bool IsFailBuyItem
	{
		get;
		set;
	}

#endregion // public static methods

#region /// --- MonoBehaviour ---

	/// <summary>
	/// Holds the most recently awoken instance as the singleton and keeps it alive across scene
	/// loads.
	/// </summary>
	protected void Awake() 
	{
		instance = this;
		DontDestroyOnLoad(this);

		// Touch handlers once
		EventManager.Connect<SocialNetworkConnected>(OnSocialNetworkConnected);
		EventManager.Connect<SocialNetworkIsConnected>(OnSocialNetworkConnected);
		EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
		
		// Check player wallet ON CONNECT
		OnLogin += (err) => 
		{
			if (err == GameRequestError.NoError)
			{
				CheckWallet((e, data) =>
				{
					if (e != GameRequestError.NoError)
					{
					}
				});
			}
		};
	}

	protected void OnDestroy() 
	{
		EventManager.Disconnect<SocialNetworkConnected>(OnSocialNetworkConnected);
		EventManager.Disconnect<SocialNetworkIsConnected>(OnSocialNetworkConnected);
		EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
	}

	/// <summary>
	/// Any social network connect forces a new login and status refresh, even if a session already
	/// exists.
	/// </summary>
	private void OnSocialNetworkConnected(SocialNetworkEvent eventData)
	{
		m_isLoggedIn = false;
		Login(delegate(GameRequestError err) 
		{
			if (err == GameRequestError.NoError)
			{
				PlayerStatus();
			}
		});
	}
	
	private void OnSocialNetworkDisconnected(SocialNetworkDisconnected eventData)
	{
		if (eventData.IsSuccess)
		{
			m_isLoggedIn = false;
			Login(delegate(GameRequestError err) 
			{
				if (err == GameRequestError.NoError)
				{
					PlayerStatus();
				}
			});
		}
	}

	protected void Start() 
	{
		OnPlayerStatusUpdate += (data) => {
			StringBuilder buf = new StringBuilder();
			buf.AppendLine(string.Format("OnPlayerStatusUpdate coins={0} userId={1} lastLevel={2}", data.coins, data.rawCytavikAccountId, data.lastLevelIndex));
			foreach (var kv in data.progress)
				buf.AppendLine(kv.Key + " " + kv.Value.score);
		};
	}
	
	/// <summary>
	/// On resume from pause, logs in only if needed and then refreshes player status.
	/// </summary>
	protected void OnApplicationPause(bool pause) 
	{
		if (!pause)
		{
			Login(delegate(GameRequestError err) 
			{
				if (err == GameRequestError.NoError)
				{
					PlayerStatus();
				}
			});
		}
	}

#endregion /// --- MonoBehaviour ---

#region /// --- RESTful API ---

	/// <summary>
	/// Check if GameClient has been instantiated
	/// </summary>
	/// <returns>
	/// Whether an instance exists
	/// </returns>
	public static bool IsInstantiated()
	{
		return (instance != null);
	}

	/// <summary>
	/// Requests item status for a player
	/// </summary>
	/// <param name="handler">
	/// Response handler
	/// </param>
	public void PlayerStatus(Action<GameRequestError, PlayerStatusResponse> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate( GameRequestError err, PlayerStatusResponse data )
			{
				if (err == GameRequestError.NoError)
				{
					OnPlayerStatusUpdate(data);
				}
				// The handler is called with no null check, so callers must pass one; the
				// no-argument overload passes an empty delegate.
				handler( err, data );
			};
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestPlayerStatus(), cb ) );
		}
	}

	/// <summary>
	/// Requests player status
	/// </summary>
	public void PlayerStatus()
	{
		PlayerStatus( delegate( GameRequestError err, PlayerStatusResponse data ) {} );
	}

	/// <summary>
	/// Request Daiy Reward.
	/// </summary>
	/// <param name="isVideo">
	/// If set to <c>true</c> is video.
	/// </param>
	/// <param name="handler">
	/// Handler.
	/// </param>
	public void SpinDailyReward(bool isVideo, Action<GameRequestError, SpinDailyResponse> handler)
	{
		if (!IsLoggedIn)
		{
			Login(delegate(GameRequestError err) 
			{
				if (err == GameRequestError.NoError)
				{
					StartCoroutine( CoRequest<SpinDailyResponse>(new RequestSpinDailyReward(isVideo), handler) );
				}
				else if (handler != null)
				{
					handler( GameRequestError.NotLoggedInError, null );
				}
			});
		}
		else
		{
			StartCoroutine( CoRequest<SpinDailyResponse>(new RequestSpinDailyReward(isVideo), handler) );
		}
	}
	
	/// <summary>
	/// 获得礼包码
	/// </summary>
	/// <param name="codeType"></param>
	/// <param name="handler"></param>
	public void GetGiftCode(int codeType, string installId, Action<GameRequestError, GiftCodeResponse> handler)
	{
		if (!IsLoggedIn)
		{
			Login(delegate(GameRequestError err) 
				{
					if (err == GameRequestError.NoError)
					{
						StartCoroutine( CoGetGiftCode(codeType, installId, handler) );
					}
					else if (handler != null)
					{
						handler( GameRequestError.NotLoggedInError, null );
					}
				});
		}
		else
		{
			StartCoroutine( CoGetGiftCode(codeType, installId, handler) );
		}
	}
	
	/// <summary>
	/// Fetches server time before building the gift code request, because that time goes into the
	/// encrypted path segment.
	/// </summary>
	private IEnumerator CoGetGiftCode(int codeType, string installId, Action<GameRequestError, GiftCodeResponse> handler)
	{
		bool isDone = false;
		bool isFailed = false;
		long serverNow = 0;
		ServiceTime.TimeGetSuccessCallback onSucc = (time) => {
			serverNow = time;
			isDone = true;
		};
		ServiceTime.TimeGetFailureCallback onFail = (err, msg) =>
		{
			isDone = true;
			isFailed = true;
		};
		
		Hatch.ServiceTime.Get(onSucc, onFail);
		
		// Waits each frame for one of the time service callbacks; both set isDone.
		while (!isDone)
		{
			yield return null;
		}
		
		if (isFailed)
		{
			// A failed time fetch is reported as MilenorError, and the handler is called with no
			// null check.
			handler(GameRequestError.MilenorError, null);
			yield break;
		}
		StartCoroutine( CoRequest<GiftCodeResponse>(new RequestGiftCode(codeType, installId, serverNow), handler) );
	}
	
	/// <summary>
	/// 提交问题
	/// </summary>
	/// <param name="feedback"></param>
	public void SendFeedback(string feedback)
	{
		if (!IsLoggedIn)
		{
			Login(delegate(GameRequestError err) 
				{
					if (err == GameRequestError.NoError)
					{
						StartCoroutine( CoRequest<ResponseBase>(new RequestSendFeedback(feedback), null) );
					}
				});
		}
		else
		{
			StartCoroutine( CoRequest<ResponseBase>(new RequestSendFeedback(feedback), null) );
		}
	}
	
	/// <summary>
	/// Check player wallet
	/// </summary>
	public void CheckWallet(Action<GameRequestError, PlayerStatusResponse> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate ( GameRequestError err, PlayerStatusResponse data )
			{
				if (err == GameRequestError.NoError)
				{
					OnPlayerStatusUpdate(data);
				}
				
				handler( err, data );
			};
			
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestCurrencyReferesh(), cb ) );
		}
	}
	
	/// <summary>
	/// Update level status
	/// </summary>
	public void SubmitLevelProgress(int lastLevelIndex, string flag, Dictionary<string, RequestStatusLevel.LevelProgressUpdate> updates, Action<GameRequestError, PlayerStatusResponse> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate ( GameRequestError err, PlayerStatusResponse data )
				{
					if (err == GameRequestError.NoError)
					{
						OnPlayerStatusUpdate(data);
					}
					
					handler( err, data );
				};
			
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestStatusLevel(lastLevelIndex, flag, updates), cb ) );
		}
	}
	
	/// <summary>
	/// Buys an item
	/// </summary>
	public void BuyItem(string itemProductId, int discountLevelIndex, Action<GameRequestError, string> handler)
	{
		if (!IsLoggedIn)
		{
			// The handler is called here with no null check when not logged in.
			handler(GameRequestError.NotLoggedInError, itemProductId);
			Login(null);
		}
		else
		{
			StartCoroutine(CoBuyItem(itemProductId, discountLevelIndex, handler));
		}
	}
	
	/// <summary>
	/// Checks the local hard coin balance before calling the server; if it falls short, the handler
	/// gets HttpErrorBusinessLogic and no request is sent.
	/// </summary>
	public IEnumerator CoBuyItem(string itemProductId, int discountLevelIndex, Action<GameRequestError, string> handler)
	{
		GameConfig.ItemProductInfo productInfo = GameConfig.Instance.GetItemProductInfo(itemProductId);
		
		if(productInfo.priceHardCoins <= Inventory.Instance.HardCoinsCount)
		{
			// Reuses the id of an unfinished purchase of the same product so a repeat attempt does
			// not start a second purchase on the server.
			string uuid = GameProgress.Instance.GetBuyItemInProgress(itemProductId);
			uuid = string.IsNullOrEmpty(uuid) ? Guid.NewGuid().ToString() : uuid;
			GameProgress.Instance.StartBuyingItem(uuid, itemProductId);
			
			System.Action<GameRequestError, PlayerStatusResponse> buyHandler = delegate (GameRequestError err, PlayerStatusResponse data)
			{
				if (err == GameRequestError.NoError)
				{
					GameManager.Instance.ProsessGiveItem(productInfo.itemType, productInfo.count, true);
					if(productInfo.bundleItems != null)
					{
						foreach(GameConfig.BundleItemInfo info in productInfo.bundleItems)
						{
							GameManager.Instance.ProsessGiveItem(info.itemType, info.count, true);
						}
					}
					
					// The pending purchase is cleared only once the server confirms it or rejects
					// it with 409; on timeout or other errors it stays for a later retry or
					// cancel.
					GameProgress.Instance.CompleteBuyingItem(uuid);
					
					OnPlayerStatusUpdate(data);
					
					GameAnalytics.InventoryGain(productInfo.itemType.ToString(), itemProductId, discountLevelIndex, productInfo.count, productInfo.priceHardCoins, "purchase");
				}
				else if(err == GameRequestError.HttpErrorBusinessLogic)
				{
					GameProgress.Instance.CompleteBuyingItem(uuid);
				}
				
				handler(err, itemProductId);
			};
			
			yield return StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestBuyItem(itemProductId, uuid, discountLevelIndex), buyHandler) );
		}
		else
		{
			handler(GameRequestError.HttpErrorBusinessLogic, itemProductId);
		}
	}
	
	/// <summary>
	/// Cancels a pending purchase by its id and clears it locally on success or on a 409 response.
	/// </summary>
	public IEnumerator CancelBuyItem(string uuid, Action<GameRequestError, PlayerStatusResponse> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> playerStatusHandler = delegate ( GameRequestError err, PlayerStatusResponse data )
			{
				if(err == GameRequestError.NoError || err == GameRequestError.HttpErrorBusinessLogic)
				{
					GameProgress.Instance.CompleteBuyingItem(uuid);
				}
				
				handler( err, data );
			};
			yield return StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestCancelBuyItem(uuid), playerStatusHandler) );
		}
	}

	
	/// <summary>
	/// Sends message to a friend
	/// </summary>
	public void MessageFriend(string socialId, string messageType, int amount, string levelDataName, Action<GameRequestError, Messages> handler)
	{
		MessageFriend(new string[] {socialId}, messageType, amount, levelDataName, handler);
	}
	
	/// <summary>
	/// Sends message to friends
	/// </summary>
	public void MessageFriend(string[] socialIds, string messageType, int amount, string levelDataName, Action<GameRequestError, Messages> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, Messages> cb = delegate ( GameRequestError err, Messages data )
			{
				if (err == GameRequestError.NoError)
				{
					OnMessagesStatusUpdate(data);
				}
				
				handler( err, data );
			};
			
			StartCoroutine( CoRequest<Messages>(new RequestMessageSend(socialIds, messageType, amount, levelDataName), cb ) );
		}
	}
	
	/// <summary>
	/// Accepts a message
	/// </summary>
	public void AcceptMessage(string messageId, Action<GameRequestError, Messages> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, Messages> cb = delegate ( GameRequestError err, Messages data )
			{
				if (err == GameRequestError.NoError)
				{
					OnMessagesStatusUpdate(data);
				}
				
				handler( err, data );
			};
			
			StartCoroutine( CoRequest<Messages>(new RequestMessageAccept(messageId), cb ) );
		}
	}
	
	/// <summary>
	/// Deletes the message
	/// </summary>
	public void DeleteMessage(string messageId, Action<GameRequestError, Messages> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, Messages> cb = delegate ( GameRequestError err, Messages data )
			{
				if (err == GameRequestError.NoError)
				{
					OnMessagesStatusUpdate(data);
				}
				
				handler( err, data );
			};
			
			StartCoroutine( CoRequest<Messages>(new RequestMessageDelete(messageId), cb ) );
		}
	}
	
	/// <summary>
	/// Resets all the player progress 
	/// </summary>
	public void PlayerReset()
	{
		PlayerReset( delegate( GameRequestError err, PlayerStatusResponse data ) {} );
	}
	
	/// <summary>
	/// Resets all the player progress 
	/// </summary>
	public void PlayerReset(Action<GameRequestError, PlayerStatusResponse> handler)
	{
		if (!IsLoggedIn)
		{
			if (handler != null)
			{
				handler(GameRequestError.NotLoggedInError, null);
			}
			
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate( GameRequestError err, PlayerStatusResponse data )
			{
				if (err == GameRequestError.NoError)
				{
					OnPlayerStatusUpdate(data);
				}
				
				handler( err, data );
			};
			
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestResetPlayer(), cb ) );
		}
	}
	
	/// <summary>
	/// Resets level progress for the player, e.g. after rebuying all star buildings
	/// </summary>
	public void PlayerResetLevelProgress()
	{
		if (!IsLoggedIn)
		{
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate( GameRequestError err, PlayerStatusResponse data )
			{
				if (err == GameRequestError.NoError)
				{
					OnPlayerStatusUpdate(data);
				}
			};
			
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestResetPlayerLevelProgress(), cb ) );
		}
	}
	
	/// <summary>
	/// Used for debug purposes to set current player coin balance
	/// </summary>
	/// <param name="coins">
	/// New coin balance
	/// </param>
	public void DebugPlayerSetCoins(int coins)
	{
		if (!IsLoggedIn)
		{
			Login(null);
		}
		else
		{
			System.Action<GameRequestError, PlayerStatusResponse> cb = delegate( GameRequestError err, PlayerStatusResponse data )
			{
				if (err == GameRequestError.NoError)
				{
					OnPlayerStatusUpdate(data);
				}
			};
			
			StartCoroutine( CoRequest<PlayerStatusResponse>(new RequestDebugSetCoins(coins), cb ) );
		}
	}
	
#endregion // public API

#region /// --- Private ---

	/// <summary>
	/// Login if necessary 
	/// </summary>
	private void Login(Action<GameRequestError> handler)
	{
		if (IsLoggedIn)
		{
			// Unlike the other branches, this one calls the handler without a null check, so a
			// null handler must not reach it while logged in.
			handler(GameRequestError.NoError);
		}
		else if (m_isLoggingIn)
		{
			StartCoroutine(WaitForLogin(handler));
		}
		else
		{
			StartCoroutine(CoLogin(handler));
		}
	}
	
	/// <summary>
	/// Lets several callers share one login in progress; each gets NoError or HttpError depending
	/// on how that login ended.
	/// </summary>
	private IEnumerator WaitForLogin(Action<GameRequestError> handler)
	{
		if (!IsLoggedIn)
		{
			while (m_isLoggingIn)
			{
				yield return null;
			}
		}
		
		if (handler != null)
		{
			handler(IsLoggedIn ? GameRequestError.NoError : GameRequestError.HttpError);
		}
	}
	
	/// <summary>
	/// After a 401 or 419, logs in again and replays the request while it has been tried fewer than
	/// 3 times; otherwise it fails with the HTTP error that triggered the retry.
	/// </summary>
	private IEnumerator CoLoginRetry<T>(GameRequest<T> cliRequest, string httpError) where T : ResponseBase
	{
		yield return StartCoroutine(CoLogin(null));
		
		// The count lives on the request object, so it carries across replays and bounds the
		// login-retry loop for that request.
		cliRequest.RetryCount++;
		
		if (m_isLoggedIn && cliRequest.RetryCount < 3)
		{
			// Passes the request's own handler back in so the replay reports to the original
			// caller.
			yield return StartCoroutine( CoRequest<T>(cliRequest, cliRequest.Handler) );
		}
		else
		{
			cliRequest.HandleRequestFailed(httpError, GameRequestError.HttpError );
		}
	}
	
	/// <summary>
	/// Clears all login state first, so IsLoggedIn is false and the token is null until the
	/// identity service answers.
	/// </summary>
	private IEnumerator CoLogin(Action<GameRequestError> handler)
	{
		m_isLoggingIn = true;
		m_isLoggedIn = false;
		m_isLoginStepFailed = false;
		m_milenorAccessToken = null;
		
		ServiceIdentity.AccessTokenSuccessCallback onAccessToken = (accessToken) => 
		{
			m_milenorAccessToken = accessToken;
		};
		
		ServiceIdentity.AccessTokenFailureCallback onAccessTokenFailed = (err, msg) => 
		{
			m_isLoginStepFailed = true;
		};
		
		// Send request to server
		// AccessToken request to milenor server
		Hatch.ServiceIdentity.FetchAccessToken(onAccessToken, onAccessTokenFailed);

		// Polls each frame until a token arrives or the failure callback fires; if neither
		// callback ever runs, this coroutine never ends and m_isLoggingIn stays true.
		while (string.IsNullOrEmpty(m_milenorAccessToken) && !m_isLoginStepFailed)
		{
			yield return null;
		}
		
		// On failure both the caller's handler and OnLogin get MilenorError; m_isLoggingIn is
		// cleared so later calls can start a new login.
		if (m_isLoginStepFailed)
		{
			if (handler != null)
			{
				handler(GameRequestError.MilenorError);
			}
			OnLogin(GameRequestError.MilenorError);
			m_isLoggingIn = false;
			yield break;
		}
		
		// m_isLoggingIn is cleared before m_isLoggedIn is set, so waiters must check IsLoggedIn
		// and not just the end of the login.
		m_isLoggingIn = false;
		m_isLoggedIn = true;
		
		if (handler != null)
		{
			handler(GameRequestError.NoError);
		}

		OnLogin(GameRequestError.NoError);
	}
	
	/// <summary>
	/// Runs one request and then invokes its handler once, with either the parsed response or the
	/// error code set during the attempt.
	/// </summary>
	private IEnumerator CoRequest<T>(GameRequest<T> req, Action<GameRequestError, T> handler) where T : ResponseBase
	{
		req.Handler = handler;
		
		yield return StartCoroutine( StartRequest<T>( req ) );
		
		if (req.Handler != null)
		{
			req.Handler(req.ErrorCode, req.Response as T);
		}
		
		// Clearing the handler after use keeps a stored request from reporting to the same caller
		// twice.
		req.Handler = null;
	}
	
	/// <summary>
	/// HTTP POST / GET requests with timeout
	/// </summary>
	private IEnumerator StartRequest<T>(GameRequest<T> cliRequest, float timeOut = 25) where T : ResponseBase
	{
		#region /// --- HTTP REQUEST ---
		
		// Add common http headers for request
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Generate Cytavik-Sgs for each request
		string cytavikSgs = Hatch.ServiceIdentity.GetSegment();
		headers.Add("Cytavik-Sgs", cytavikSgs);
		
		WWW req;
		
		if (cliRequest.Type == HttpRequestType.POST)
		{
			// POST bodies are sent with an empty Content-Type header.
			headers.Add("Content-Type", string.Empty);
			req = new WWW(cliRequest.Url, cliRequest.PostData, headers);
		}
		else
		{
			req = new WWW(cliRequest.Url, null, headers);
		}
		
		using (req)
		{
			float startTime = Time.realtimeSinceStartup;
			// The long-running notice fires at most once per request, the first frame after 3
			// seconds have passed, even if the request then finishes well before the timeout.
			bool isLongrunningHandled = false;
			// Waits frame by frame until the download finishes or timeOut seconds (25 by default)
			// pass on the real-time clock, which keeps counting when Time.timeScale is zero.
			while (!req.isDone && (Time.realtimeSinceStartup - startTime) < timeOut)
			{
				yield return null;
				
				if(!isLongrunningHandled && (Time.realtimeSinceStartup - startTime) > 3)
				{
					isLongrunningHandled = true;
					OnLongrunningRequest();
				}
			}
			
			// While IsFailBuyItem is set, a buy request is reported as a timeout even if the
			// server answered, so the purchase stays recorded as in progress on the client.
			bool forceFailWithTimeout = false;
			if(cliRequest is RequestBuyItem)
			{
				forceFailWithTimeout = IsFailBuyItem;
			}
			
			// A request that has not finished when the loop ends falls through to the timeout
			// branch, as does a forced buy failure.
			if(req.isDone && !forceFailWithTimeout)
			{
				string strHttpErr = req.error;
				if (string.IsNullOrEmpty(strHttpErr))
				{
					// Handle response
					string strResp = Encoding.UTF8.GetString(req.bytes);
					cliRequest.HandleRequestComplete(strResp);
				}
				else if (strHttpErr.StartsWith("401") || strHttpErr.StartsWith("419"))
				{
					m_isLoggedIn = false;
					yield return StartCoroutine(CoLoginRetry(cliRequest, strHttpErr));
				}
				else if(strHttpErr.StartsWith("409"))
				{
					cliRequest.HandleRequestFailed(strHttpErr, GameRequestError.HttpErrorBusinessLogic );
				}
				else
				{
					cliRequest.HandleRequestFailed(strHttpErr, GameRequestError.HttpError );
				}
			}
			else
			{
				cliRequest.HandleRequestFailed(string.Empty, GameRequestError.TimeoutError );
			}
		}
		
		#endregion
		
		// Fires once per HTTP attempt, so a request replayed after re-login raises OnRequest for
		// each attempt made.
		OnRequest(cliRequest.ErrorCode);
	}
	#endregion /// --- Private ---
	
	#region /// --- Fields ---
	
	/// <summary>
	/// Base URL for the remote API
	/// </summary>
	private static string baseUrl = "https://cloud.gameservice.example";
	
	/// <summary>
	/// GameClient singleton instance 
	/// </summary>
	private static GameClient instance = null;

	/// <summary>
	/// Is currently logged in
	/// </summary>
	private bool m_isLoggedIn = false;

	/// <summary>
	/// Is currently attempting to log in
	/// </summary>
	private bool m_isLoggingIn = false;
	
	/// <summary>
	/// Whether last step of login was failed
	/// </summary>
	private bool m_isLoginStepFailed = false;
	
	/// <summary>
	/// Milenor AccessToken
	/// </summary>
	private string m_milenorAccessToken = null;
	
	#endregion /// --- Fields ---
}
#endregion // --- GameClient ---

#region /// --- GameNetworkUtils ---
public static class GameNetworkUtils
{
	/// <summary>
	/// Encodes to URL parameter part,
	/// e.g. k1=v1&k2=v2&kn=vn
	/// </summary>
	/// <returns>
	/// The as URL encoded parameter part
	/// </returns>
	/// <param name='parameters'>
	/// Parameters
	/// </param>
	public static string AsURLEncodedParamPart( Dictionary<string,string> parameters )
	{
		if (parameters == null || parameters.Count == 0) 
		{
			return string.Empty;
		}
		
		StringBuilder buf = new StringBuilder();
		foreach (string key in parameters.Keys) 
		{
			buf.Append(WWW.EscapeURL(key, System.Text.Encoding.UTF8)).Append("=").Append(WWW.EscapeURL(parameters[key], System.Text.Encoding.UTF8)).Append("&");
		}
		buf.Remove(buf.Length -1 , 1);
		return buf.ToString();
	}
	
	/// <summary>
	/// Base16 encodes the data part
	/// </summary>
	/// <param name='strData'>
	/// String to encode 
	/// </param>
	public static string EncodeBase16(string strData)
	{
		byte[] bData = Encoding.UTF8.GetBytes(strData);
		StringBuilder buf = new StringBuilder(bData.Length * 2);
		foreach(byte b in bData)
		{
			buf.Append(b.ToString("X2"));
		}
		return buf.ToString();
	}
}
#endregion // GameNetworkUtils

#region /// --- Requests and Response classes ---

/// <summary>
/// Base http game request
/// </summary>
public abstract class RequestBase
{	
	#region /// --- Public methods ---
	
	/// <summary>
	/// Handles the request complete
	/// </summary>
	/// <param name="response">
	/// Context data bytes
	/// </param>
	public abstract void HandleRequestComplete(string response);
	
	/// <summary>
	/// Handles the request failed
	/// </summary>
	/// <param name="httpError">
	/// Internal HTTP error
	/// </param>
	/// <param name="errCode">
	/// Error code identifying GameRequestError
	/// </param>
	public virtual void HandleRequestFailed(string httpError, GameRequestError errCode)
	{
		this.ErrorCode = errCode;
		this.HttpError = httpError;
	}
	
	#endregion // methods
	
	#region /// --- Fields ---
	
	/// <summary>
	/// 重试次数
	/// </summary>
	public int RetryCount;
	
	#endregion // --- Fields ---
	
	#region /// --- Properties ---
	
	/// <summary>
	/// Gets the URL
	/// </summary>
	public virtual string Url { get; protected set; }
	
	
	/// <summary>
	/// Gets the POST data bytes
	/// </summary>
	public byte[] PostData { get; protected set; }

	/// <summary>
	/// Gets the type of HTTP Request
	/// </summary>
	public HttpRequestType Type { get; protected set; }

	/// <summary>
	/// Gets the response
	/// </summary>
	public ResponseBase Response { get; protected set; }

	/// <summary>
	/// Gets the error code
	/// </summary>
	public GameRequestError ErrorCode { get; protected set; }
	
	/// <summary>
	/// Gets the HTTP error
	/// </summary>
	public string HttpError { get; protected set; }
	
	#endregion // properties
}

/// <summary>
/// Base request for GameClient requests
/// </summary>
public abstract class GameRequest<T> : RequestBase where T : ResponseBase 
{
	
	#region /// --- Public methods ---
	
	public override void HandleRequestComplete( string response )
	{
		// The server reply wraps its payload in a "data" field; only that field is kept as the
		// response.
		ResponseHolder<T> deserializedResponse = JsonReader.Deserialize<ResponseHolder<T>>(response);
		
		this.Response = deserializedResponse.data;
	}
	
	#endregion // methods
	
	#region /// --- Fields ---
	
	/// <summary>
	/// Handler
	/// </summary>
	public Action<GameRequestError, T> Handler;
	
	#endregion // --- Fields ---
	
	#region /// --- Properties ---
	
	protected string UrlWithoutToken { get; set; }
	
	/// <summary>
	/// Gets the URL for the request
	/// </summary>
	public override string Url
	{
		get
		{
			// The token and build version are read each time the URL is built, so a request
			// replayed after re-login carries the new token; version 1.2.3 gives "ver=Ver1_2_3".
			return UrlWithoutToken + "?token=" + GameClient.Instance.AccessToken + "&ver=Ver" + BuildConfig.BuildVersion.Replace('.', '_');
		}
	}

	#endregion // --- Properties ---
}

/// <summary>
/// A generic class
/// </summary>
public class ResponseHolder<T>
{
	public string message;
	public T data;
}

#endregion // requests



#region /// --- Request and Response classes ---

#region /// --- RequestBuyItem ---
/// <summary>
/// Request to buy an item
/// </summary>
public class RequestBuyItem : GameRequest<PlayerStatusResponse>
{	
	public RequestBuyItem(string itemId, string uuid, int discountLevel)
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + itemId;
		Type = HttpRequestType.POST;
		
		// discountLevel is sent as a JSON string, not a number.
		string strPostData = JsonWriter.Serialize(new Dictionary<string, string>() { {"uuid", uuid}, {"discountLevel", discountLevel.ToString()} });
		PostData = System.Text.Encoding.UTF8.GetBytes(strPostData);
	}
	
	private readonly string serviceUrl = "/currency/buy/";
}
#endregion // RequestBuyItem

#region /// --- RequestCancelBuyItem ---
/// <summary>
/// Request to cancel buying an item
/// </summary>
public class RequestCancelBuyItem : GameRequest<PlayerStatusResponse>
{	
	public RequestCancelBuyItem(string uuid)
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + uuid;
		Type = HttpRequestType.POST;
		
		string strPostData = "{}";
		PostData = Encoding.UTF8.GetBytes(strPostData);
	}
	
	private readonly string serviceUrl = "/currency/cancel/";
}
#endregion // RequestCancelBuyItem

#region /// --- RequestGiftCode ---
/// <summary>
/// Request giftCode
/// </summary>
public class RequestGiftCode : GameRequest<GiftCodeResponse>
{	
	public RequestGiftCode(int type, string installId, long serverNow)
	{
		// The install id and server time are joined by a newline, encrypted, then hex-encoded with
		// no dashes in the URL; for example, bytes 0A-1F become "0A1F".
		byte[] strPostData = crypto.Encrypt(Encoding.UTF8.GetBytes(installId + "\n" + serverNow));
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + type + "/" + BitConverter.ToString(strPostData).Replace("-", string.Empty);
		Type = HttpRequestType.GET;
	}
	private static CryptoUtility crypto = new CryptoUtility("YOUR_GIFT_CODE_KEY");
	private readonly string serviceUrl = "/gift/";
}
#endregion // RequestGiftCode

#region /// --- RequestMessageSend ---
/// <summary>
/// Request to send a message
/// </summary>
public class RequestMessageSend : GameRequest<Messages>
{	
	public RequestMessageSend(string[] accountIds, string messageType, int amount, string levelDataName)
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
		Type = HttpRequestType.POST;
		
		// The recipients are sent as an array under "userId" with idType FACEBOOK, and the amount
		// is sent as a string.
		string strPostData = JsonWriter.Serialize( new Dictionary<string, object>() { {"userId", accountIds}, {"idType", "FACEBOOK"}, {"messageType", messageType}, {"amount", amount.ToString()}, {"levelDataName", levelDataName}} );;
		PostData = Encoding.UTF8.GetBytes(strPostData);
	}
	
	private readonly string serviceUrl = "/message/send";
}
#endregion // RequestMessageSend

#region /// --- RequestMessageAccept ---
/// <summary>
/// Request to accept a message
/// </summary>
public class RequestMessageAccept : GameRequest<Messages>
{	
	public RequestMessageAccept(string messageId)
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + messageId;
		Type = HttpRequestType.POST;
		
		PostData = Encoding.UTF8.GetBytes("{}");
	}
	
	private readonly string serviceUrl = "/message/accept/";
}
#endregion // RequestMessageAccept

#region /// --- RequestMessageDelete ---
/// <summary>
/// Request to delete a message
/// </summary>
public class RequestMessageDelete : GameRequest<Messages>
{	
	public RequestMessageDelete(string messageId)
	{
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + messageId;
		Type = HttpRequestType.POST;
		
		PostData = Encoding.UTF8.GetBytes("{}");
	}
	
	private readonly string serviceUrl = "/message/delete/";
}
#endregion // RequestMessageDelete

#region /// --- RequestPlayerStatus ---
/// <summary>
/// Request to get player status
/// </summary>
public class RequestPlayerStatus : GameRequest<PlayerStatusResponse>
{	
	public RequestPlayerStatus()
	{	
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl;
		Type = HttpRequestType.GET;
	}
	
	private readonly string serviceUrl = "/status/player";
}
#endregion // RequestPlayerStatus

#region /// --- RequestCurrencyReferesh ---
/// <summary>
/// 刷新currency
/// </summary>
public class RequestCurrencyReferesh : GameRequest<PlayerStatusResponse>
{	
	public RequestCurrencyReferesh()
	{
		// Uses the payment service's provider name in the path, or "iOSStore" when there is no
		// service or it returns an empty name.
		string providerName = Hatch.ServicePayment != null ? Hatch.ServicePayment.GetProviderName() : null;
		if ( string.IsNullOrEmpty(providerName) )
		{	 
			providerName = "iOSStore"; //default
		}
		UrlWithoutToken = GameClient.GameServerUrl + serviceUrl + providerName;
		Type = HttpRequestType.GET;
	}
	
	private readonly string serviceUrl = "/currency/refresh/";
}
#endregion // RequestCurrencyReferesh

#endregion // request/response implementations
