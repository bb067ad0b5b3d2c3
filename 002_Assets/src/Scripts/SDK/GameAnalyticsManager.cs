using UnityEngine;
using Ralradex.Snake;
using Ralradex.Snake.WebClient;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine.Purchasing;

/// <summary>
/// Responsible for all game analytics events that are sent to the GameAnalytics transactions server
/// </summary>
public class GameAnalyticsManager : MonoBehaviour
{
	private const string GoldCurrency = "gold";

	private const string EventSeparator = ":";
	private const string GameEndSnakeLength = "game_end" + EventSeparator + "snake_length";
	private const string GameEndHeadID = "game_end" + EventSeparator + "head";
	private const string GameEndBodyID = "game_end" + EventSeparator + "body";
	private const string GameEndTailID = "game_end" + EventSeparator + "tail";
	private const string GameEndScore = "game_end" + EventSeparator + "score";
	private const string GameEndPlayDuration = "game_end" + EventSeparator + "game_length";
	private const string GameEndTurboDuration = "game_end" + EventSeparator + "turbo_usage";
	private static readonly string GameEndFreeGift = "game_end" + EventSeparator + GameOverOpportunities.FreeGift.ToString ();
	private static readonly string GameEndRewardedVideoAd = "game_end" + EventSeparator + GameOverOpportunities.RewardedVideoAd.ToString ();
	private static readonly string GameEndSlotMachine = "game_end" + EventSeparator + GameOverOpportunities.SlotMachine.ToString ();
	private static readonly string[] GameEndDeathCauses = {
		"game_end" + EventSeparator + SnakeDeathCause.HitOtherSnake.ToString (),
		"game_end" + EventSeparator + SnakeDeathCause.HitMapBounds.ToString (),
		"game_end" + EventSeparator + SnakeDeathCause.HitOthersHead.ToString (),
		"game_end" + EventSeparator + SnakeDeathCause.HitSelf.ToString (),
		"game_end" + EventSeparator + SnakeDeathCause.Other.ToString (),
		"game_end" + EventSeparator + SnakeDeathCause.WaterPool.ToString (),
	};

	private static GameAnalyticsManager _instance;
	public static GameAnalyticsManager instance
	{
		get
		{
			return _instance;
		}
	}

	private float gameStartTime;

	void Awake ()
	{
		if (_instance == null) {
			_instance = this;

			PurchaseManager.OnPurchaseDetails += OnPurchaseDetails;
			FunplusSDKManager.OnFunplusIDAvailable += OnFunplusIDAvailable;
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
		} else {
			Debug.LogError ("Multiple instances of " + GetType ());
		}
	}

	void OnPurchaseDetails (Product product, string platformReceipt, string androidSignature)
	{
		StoreItemInfo info = SnakeAssets.GetStoreItemInfo (product.definition.id);
		GameAnalytics.NewBusinessEventGooglePlay (product.metadata.isoCurrencyCode, 1, info.ContentType.ToString (), product.definition.id, "shop", platformReceipt, androidSignature);
	}

	void OnFunplusIDAvailable (string fpid)
	{
		GameAnalytics.SetCustomId (fpid);
	}

	private void OnStartGame ()
	{
		GameAnalytics.NewDesignEvent ("join_game" + EventSeparator + "START");
	}

	private void OnLocalPlayerReady (SnakePlayer player)
	{
		GameAnalytics.NewDesignEvent ("join_game" + EventSeparator + "COMPLETE");
		gameStartTime = Time.time;
	}

	private void OnStartConnectToWebserver ()
	{
		GameAnalytics.NewDesignEvent ("join_webserver" + EventSeparator + "START");
	}

	private void OnLoadUserInfo (Dictionary<string, object> json)
	{
		GameAnalytics.NewDesignEvent ("join_webserver" + EventSeparator + "COMPLETE");
	}

	private void OnGameOver (int score, float turboDuration)
	{
		SnakePlayer player = PlayerManager.localPlayer;
		GameAnalytics.NewDesignEvent (GameEndSnakeLength, player.snakeLength);
		GameAnalytics.NewDesignEvent (GameEndHeadID, BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [0].name, SnakeParts.Head));
		GameAnalytics.NewDesignEvent (GameEndBodyID, BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [1].name, SnakeParts.Body));
		GameAnalytics.NewDesignEvent (GameEndTailID, BIEventsUtil.SkinPrefabNameToID (player.SnakeSkin [2].name, SnakeParts.Tail));
		GameAnalytics.NewDesignEvent (GameEndScore, player.score);
		GameAnalytics.NewDesignEvent (GameEndPlayDuration, Time.time - gameStartTime);
		GameAnalytics.NewDesignEvent (GameEndTurboDuration, turboDuration);
		GameAnalytics.NewDesignEvent (GameEndDeathCauses [(int)player.DeathCause - 1]);

		if (FreeGiftManager.instance.IsGiftTime ()) {
			GameAnalytics.NewDesignEvent (GameEndFreeGift);
		} else if (AdvertManager.instance.ShouldShowRewardedAd ()) {
			GameAnalytics.NewDesignEvent (GameEndRewardedVideoAd);
		}
		if (GameManager.currentGold >= GatchaGUI.GatchaCost) {
			GameAnalytics.NewDesignEvent (GameEndSlotMachine);
		}
	}

	private void OnOfferFreeGift (FreeGiftType type, int gold, int skinIndex)
	{
		GameAnalytics.NewDesignEvent ("gifts" + EventSeparator + "OPPORTUNITY");
	}

	private void OnClaimFreeGift (FreeGiftType type, int gold, int skinIndex)
	{
		GameAnalytics.NewDesignEvent ("gifts" + EventSeparator + "REDEEMED", gold);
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

	private void SendRewardedVideoAdEvent (string context)
	{
		GameAnalytics.NewDesignEvent ("rewarded_video" + EventSeparator + context);
	}

	private void OnCoinTransaction (CoinTransactionType type, int coinAmount, string skinID)
	{
		GameAnalytics.NewResourceEvent (coinAmount >= 0 ? GAResourceFlowType.Source : GAResourceFlowType.Sink, 
			GoldCurrency, Mathf.Abs (coinAmount), type.ToString (), skinID);
	}
}
