using UnityEngine;
using FunPlus;
using Ralradex.Snake.WebClient;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine.Purchasing;

/// <summary>
/// Responsible for all Funplus server events.
/// </summary>
public class FunplusSDKManager : MonoBehaviour
{
	#region Constants

	private const string PackageChannel = "package_channel";

	private const string UserIdKey = "UserId";

	#endregion

	private static FunplusSDKManager _instance;
	public static FunplusSDKManager instance
	{
		get
		{
			return _instance;
		}
	}

	private string _funplusId;
	public string funplusID
	{
		get
		{
			return _funplusId;
		}
	}

	private string _userId;

	private string _sid;
	public string sid
	{
		get
		{
			return _sid;
		}
	}

	private bool _available;
	public bool Available
	{
		get
		{
			return _available;
		}
	}

	FunplusDataEvent funplusEvent = new FunplusDataEvent ();
	FunplusRUMEvent funplusRUM = new FunplusRUMEvent ();

	private float gameSessionStartTime = -1;

	#region Events
	public static event Action<string> OnFunplusIDAvailable;
	public static event Action OnRequestUserId;
	public static event Action OnStartWebserverLoad;
	#endregion

	void Awake ()
	{
		if (_instance == null) {
			_instance = this;
		} else {
			Destroy (this);
			Debug.LogError ("Multiple " + this.GetType ().ToString () + " instances");
		}
	}

	void Start ()
	{
		SnakeEvent.OnStartGame += OnStartGame;
		SnakeEvent.OnLocalPlayerReady += OnLocalPlayerReady;
		SnakeEvent.OnGameOver += OnGameOver;
		SnakeEvent.OnOfferFreeGift += OnOfferFreeGift;
		SnakeEvent.OnClaimFreeGift += OnClaimFreeGift;
		SnakeEvent.OnOfferRewardedVideoAd += OnOfferRewardedVideoAd;
		SnakeEvent.OnPlayRewardedVideoAd += OnPlayRewardedVideoAd;
		SnakeEvent.OnCompleteRewardedVideoAd += OnCompleteRewardedVideoAd;
		SnakeEvent.OnCoinTransaction += OnCoinTransaction;
		SnakeWebClient.OnStartConnectToWebserver += OnStartConnectToWebserver;
		SnakeWebClient.OnLoadUserInfoSuccess += OnLoadUserInfo;
		PurchaseManager.OnPurchaseDetails += OnPurchaseDetails;
	}


	public void init ()
	{
		FunPlusSDK.Install ();

		// set packageChannel
		string packageChannel = string.Empty;
		#if UNITY_ANDROID
		#if GOOGLE_PLAY
		packageChannel = "GOOGLE_PLAY";
		#elif AMAZON
		packageChannel = "AMAZON_STORE";
		#endif
		#if TAP_TAP
		packageChannel = "TAP_TAP";
		#endif
		#elif UNITY_IOS
		packageChannel = "APP_STORE";
		#else
		packageChannel = "NONE_MOBILE";
		#endif
		FunPlusSDK.GetFunPlusData().SetExtraProperty(PackageChannel, packageChannel);
		FunPlusSDK.GetFunPlusRUM().SetExtraProperty(PackageChannel, packageChannel);


		if (GameManager.IsFirstLaunch) {
			FirstLaunchAnalytics.Init ();
		}

		LoadUserIDs ();
	}

	private void LoadUserIDs ()
	{
		//set the stuff from player prefs
		_userId = PlayerPrefs.GetString (UserIdKey, string.Empty);
		if (string.IsNullOrEmpty (_userId)) {
			//new userID needed because user cleared data or it's the first launch
			_userId = System.Guid.NewGuid ().ToString ();
			PlayerPrefs.SetString (UserIdKey, _userId);
		}

		//try to access player prefs for authID
		string funplusId = PlayerPrefs.GetString (FunplusIDKey, string.Empty);
		string sid = PlayerPrefs.GetString (FunplusSIDKey, string.Empty);
		if (string.IsNullOrEmpty (funplusId) || string.IsNullOrEmpty (sid)) {
			//new auth ID needed because user cleared data or it's the first launch
			if (Application.isMobilePlatform) {
				LoadUserIDsFromWebServer ();
			} else {
				//no webserver on the editor
				OnGetFPIDSuccess (_userId, System.Guid.NewGuid ().ToString (), false);
			}
		} else {
			//authID was loaded from PlayerPrefs
			Debug.Log ("FPID loaded: " + funplusId);
			OnGetFPIDSuccess (funplusId, sid);
		}
	}

	private void LoadUserIDsFromWebServer ()
	{
		string deviceID = FunPlusSDK.GetFunPlusID ().GetGuid ();
		WebClient.instance.Post ("/account/user", new Dictionary<string, object> () {
			{ "device_id", deviceID }
		}, OnLoadUserIDsResult);

		if (OnStartWebserverLoad != null) {
			OnStartWebserverLoad ();
		}
	}

	private void OnLoadUserIDsResult (Result result)
	{
		if (!result.success) {
			OnGetFPIDFailure (" ErrorCode: " + result.errorCode + " ErrorMsg: " + result.errorDescription);
			Invoke ("LoadUserIDsFromWebServer", 2f);
			return;
		}

		if (OnRequestUserId != null) {
			OnRequestUserId ();
		}

		string funplusID = (string)result.resultJson ["user_id"];
		string token = (string)result.resultJson ["sid"];
		bool isNew = (bool)result.resultJson ["is_new"];

		OnGetFPIDSuccess (funplusID, token, isNew);
	}

	private void OnGetFPIDSuccess (string fpid, string token, bool isNew = false)
	{
		Debug.Log ("Get Funplus ID succeeded: " + fpid);

		_available = true;
		SetFPID (fpid, token, isNew);

		string api = "/set/fpid";
		FunplusRUMEvent.Instance.Clear (api);
		FunplusRUMEvent.Instance.AddProperty (api, "serviceName", api);
		FunplusRUMEvent.Instance.AddProperty (api, "httpUrl", "fpid=" + fpid);
		FunplusRUMEvent.Instance.Send (api);

		if (OnFunplusIDAvailable != null) {
			OnFunplusIDAvailable (_funplusId);
		}
	}

	private void OnGetFPIDFailure (string msg)
	{
		Debug.LogError ("Get Funplus ID failed: " + msg);
	}

	#region Event Listeners
	private void OnStartGame ()
	{
		SendJoinGameEvent ("START");
	}

	private void OnLocalPlayerReady (SnakePlayer player)
	{
		SendJoinGameEvent ("COMPLETE");
		gameSessionStartTime = Time.time;
	}

	private void SendJoinGameEvent (string context)
	{
		Debug.Log ("JOIN GAME: context: " + context + ", time: " + Time.realtimeSinceStartup);
		funplusEvent.Clear ();
		funplusEvent.SetName ("join_game");
		funplusEvent.AddDimensionsProperty ("context", context);
		funplusEvent.Send ();
	}

	private void SendJoinWebserverEvent (string context)
	{
		Debug.Log ("JOIN WEBSERVER: context: " + context);
		funplusEvent.Clear ();
		funplusEvent.SetName ("join_webserver");
		funplusEvent.AddDimensionsProperty ("context", context);
		funplusEvent.Send ();
	}

	private void OnGameOver (int score, float turboDuration)
	{
		SnakePlayer player = PlayerManager.localPlayer;
		StringBuilder skinIDBuilder = new StringBuilder ();
		skinIDBuilder.Append (BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [0].name, SnakeParts.Head));
		skinIDBuilder.Append (',');
		skinIDBuilder.Append (BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [1].name, SnakeParts.Body));
		skinIDBuilder.Append (',');
		skinIDBuilder.Append (BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [2].name, SnakeParts.Tail));
		int gameLength = Mathf.RoundToInt (Time.time - gameSessionStartTime);

		GameOverOpportunities opportunities = (GameOverOpportunities)0;

		if (FreeGiftManager.instance.IsGiftTime ()) {
			opportunities |= GameOverOpportunities.FreeGift;
		} else if (AdvertManager.instance.ShouldShowRewardedAd ()) {
			opportunities |= GameOverOpportunities.RewardedVideoAd;
		}

		if (GameManager.currentGold >= GatchaGUI.GatchaCost) {
			opportunities |= GameOverOpportunities.SlotMachine;
		}

		int gameOverOpportunities = GameEndEventProperties.GetGameOverOpportunityID (opportunities);

		funplusEvent.Clear ();
		funplusEvent.SetName ("game_end");
		funplusEvent.AddMeasuresProperty ("snake_length", player.snakeLength);
		funplusEvent.AddDimensionsProperty ("skin_id", skinIDBuilder.ToString ());
		funplusEvent.AddMeasuresProperty ("score", player.score);
		funplusEvent.AddMeasuresProperty ("game_length", gameLength);
		funplusEvent.AddMeasuresProperty ("turbo_usage", Mathf.RoundToInt (turboDuration));
		funplusEvent.AddDimensionsProperty ("room_id", NetworkManager.Client.CurrentRoom.Name);
		funplusEvent.AddDimensionsProperty ("death_cause", ((int)player.DeathCause).ToString ());
		funplusEvent.AddDimensionsProperty ("death_otherplayer", player.KillerID);
		funplusEvent.AddDimensionsProperty ("gameover_opportunity", gameOverOpportunities.ToString ());
		funplusEvent.Send ();
	}

	private void OnOfferFreeGift (FreeGiftType type, int gold, int skinIndex)
	{
		SendGiftsEvent (false, type, gold, skinIndex);
	}

	private void OnClaimFreeGift (FreeGiftType type, int gold, int skinIndex)
	{
		SendGiftsEvent (true, type, gold, skinIndex);
	}

	private void SendGiftsEvent (bool giftsRedeemed, FreeGiftType type, int gold, int skinIndex)
	{
		int skinID = (type == FreeGiftType.Skin) ? BIEventsUtil.SkinIndexToID (skinIndex, SnakeParts.Head) : 0;
		Debug.Log (string.Format ("FREE GIFT: type: {0}, gold: {1}, skinID: {2}, context: {3}", type, gold, skinID, giftsRedeemed ? "REDEEMED" : "OPPORTUNITY"));
		funplusEvent.Clear ();
		funplusEvent.SetName ("gifts");
		funplusEvent.AddDimensionsProperty ("context", (giftsRedeemed ? "REDEEMED" : "OPPORTUNITY"));
		funplusEvent.AddDimensionsProperty ("gift_type", (type == FreeGiftType.Gold ? "coins" : "skin_trial"));
		funplusEvent.AddMeasuresProperty ("coin_amount", gold);
		funplusEvent.AddDimensionsProperty ("skin_id", skinID.ToString ());
		funplusEvent.Send ();
	}

	private void SendRewardedVideoAdEvent (string context)
	{
		Debug.Log ("REWARDED VIDEO AD: " + context);
		funplusEvent.Clear ();
		funplusEvent.SetName ("rewarded_video");
		funplusEvent.AddDimensionsProperty ("context", context);
		funplusEvent.Send ();
	}

	private void OnOfferRewardedVideoAd ()
	{
		SendRewardedVideoAdEvent ("OPPORTUNITY");
	}

	private void OnCompleteRewardedVideoAd ()
	{
		SendRewardedVideoAdEvent ("WATCHED");
	}

	private void OnPlayRewardedVideoAd ()
	{
		SendRewardedVideoAdEvent ("START");
	}

	private void OnCoinTransaction (CoinTransactionType type, int coinAmount, string skinID)
	{
		int skinIDCode = 0;
		if (!string.IsNullOrEmpty (skinID)) {
			SkinPartDetails skinPartDetails;
			SnakeAssets.GetSkinPartDetails (skinID, out skinPartDetails);
			skinIDCode = BIEventsUtil.SkinIndexToID (skinPartDetails.skinIndex, skinPartDetails.skinPart);
		}
		Debug.Log (string.Format ("COIN TRANSACTION: type: {0}, coinAmount: {1}, skinID: {2}", type, coinAmount, skinIDCode));
		funplusEvent.Clear ();
		funplusEvent.SetName ("coin_transaction");
		funplusEvent.AddDimensionsProperty ("context", type.ToString ());
		funplusEvent.AddMeasuresProperty ("coin_amount", coinAmount);
		funplusEvent.AddDimensionsProperty ("skin_id", skinIDCode.ToString ());
		funplusEvent.Send ();
	}

	private void OnStartConnectToWebserver ()
	{
		SendJoinWebserverEvent ("START");
	}

	private void OnLoadUserInfo (Dictionary<string, object> json)
	{
		SendJoinWebserverEvent ("COMPLETE");
	}
	#endregion

	#region Get/Set FPID & SID
	private string FunplusIDKey {
		get {
			return HostingServer.IsProduction ? "FunplusID_Production" : "FunplusID_Sandbox";
		}
	}

	private string FunplusSIDKey {
		get {
			return HostingServer.IsProduction ? "FunplusSID_Production" : "FunplusSID_Sandbox";
		}
	}

	public void SetFPID (string fpid, string sid, bool isNew = false)
	{
		if (fpid == _funplusId && sid == _sid) {
			return;
		}

		_funplusId = fpid;
		_sid = sid;

		PlayerPrefs.SetString (FunplusIDKey, _funplusId);
		PlayerPrefs.SetString (FunplusSIDKey, _sid);

		FunPlusSDK.GetFunPlusID ().SetExternalFPID (_funplusId, isNew);
	}

	#endregion

	#region Purchase

	void OnPurchaseDetails (Product purchasedProduct, string platformReceipt, string androidSignature)
	{
		string storeName = "none";
		#if UNITY_ANDROID
		#if GOOGLE_PLAY
		storeName = "google";
		#elif AMAZON
		storeName = "amazon";
		#elif TAP_TAP
		storeName = "taptap";
		#else
		storeName = "android";
		#endif
		#elif UNITY_IPHONE
		storeName = "appstore";
		#endif

		StoreItemInfo info = SnakeAssets.GetStoreItemInfo (purchasedProduct.definition.id);
		string item = string.Empty;
		string itemType = string.Empty;
		if (info.ContentType == ContentType.GoldPack) {
			itemType = info.UserData;
		} else {
			item = info.DisplayName;
		}

		FunPlusSDK.GetFunPlusData ().TracePayment ((double)purchasedProduct.metadata.localizedPrice
			, purchasedProduct.metadata.isoCurrencyCode
			, purchasedProduct.definition.storeSpecificId
			, purchasedProduct.metadata.localizedTitle
			, info.Type.ToString ()
			, purchasedProduct.transactionID
			, storeName
			, item
			, itemType);
	}
	#endregion
}
