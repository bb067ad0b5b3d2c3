using System;
using UnityEngine;
using Facebook;

/// <summary>
/// Each event starts as an empty lambda, so invoking it with no listeners does not throw. Listeners
/// must use += and -=, because = would drop the others.
/// </summary>
public class SnakeEvent
{
    public static Action OnStartGame = () => { };
	public static Action<SnakePlayer> OnSnakeSizeChanged = (SnakePlayer a) => { };
	public static Action<SnakePlayer> OnPlayerAboutToDie = (SnakePlayer a) => { };
	public static Action OnGameSessionEnded = () => { };
	public static Action<int,float> OnGameOver = (int a, float b) => { };
	public static Action OnGameOverOpened = () => { };
	public static Action<SnakeParts, string> OnEquipSnakePart = (SnakeParts a, string b) => { };
	public static Action OnJoinedRoom = () => { };
	public static Action<SnakePlayer> OnLocalPlayerReady = (SnakePlayer a) => { };

	public static Action<StoreItemInfo> OnOpenSnakeSkinPurchasePreview = (StoreItemInfo a) => { };
	public static Action<string> OnPurchaseInitiated = (string a) => { };
	public static Action<string> OnPurchaseItem = (string a) => { };
	public static Action<string> OnPurchaseCanceled = (string a) => { };
	public static Action<string> OnFirstSkinBought = (string a) => { };
	public static Action<CoinTransactionType, int, string> OnCoinTransaction = (CoinTransactionType a, int b, string c) => { };
	
	public static Action OnIgnoreRewardedVideoAd = () => { };
	public static Action OnPlayRewardedVideoAd = () => { };
	public static Action OnOfferRewardedVideoAd = () => { };
	public static Action OnCompleteRewardedVideoAd = () => { };

	public static Action OnOfferGatcha = () => { };
	public static Action OnPlayGatcha = () => { };

    public static Action OnOpenDeveloperFacebook = () => { };
    public static Action OnOpenDeveloperTwitter = () => { };

	public static Action<FreeGiftType, int, int> OnClaimFreeGift = (FreeGiftType a, int b, int c) => { };
    public static Action<FreeGiftType, int, int> OnOfferFreeGift = (FreeGiftType a, int b, int c) => { };

    public static Action OnAcceptRateGame = () => { };
    public static Action OnRejectRateGame = () => { };
    public static Action OnRateGameLater = () => { };
}
