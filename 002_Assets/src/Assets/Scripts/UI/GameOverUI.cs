/*
 * Game-over screen controller, reached through a static instance. Callers toggle the screen with
 * Show, which also hides the earned-gold, free-gift and gatcha messages, and then reveal the
 * message that applies through the Show* methods. Labels are filled from LocaleManager on Start
 * and again on every language change. A gold-change subscription hides the gatcha hint once the
 * player can afford a draw. Both subscriptions are removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameOverUI : MonoBehaviour {
	// Singleton
	public static GameOverUI instance {
		get{
			return mInstance;
		}
	}

	public TMPro.TextMeshProUGUI ScoreText;
	public TMPro.TextMeshProUGUI GatchaCostText;
	public TMPro.TextMeshProUGUI WatchAdsButtonText;
	public TMPro.TextMeshProUGUI GatchaButtonText;
	public TMPro.TextMeshProUGUI FreeGiftButtonText;
	public TMPro.TextMeshProUGUI LeaderboardButtonText;
	public TMPro.TextMeshProUGUI PlayButtonText;
	public TMPro.TextMeshProUGUI WatchAdsRewardText;
	public GameObject EarnedGoldMessage;
	public TMPro.TextMeshProUGUI EarnedGoldText;
	public TMPro.TextMeshProUGUI WatchAdsBannerText;
	public GameObject FreeGiftMessage;
	public TMPro.TextMeshProUGUI FreeGiftTimeText;
	public TMPro.TextMeshProUGUI FreeGiftHeader;
	public Image FreeGiftIcon;
	public GameObject GatchaMessage;
	public TMPro.TextMeshProUGUI GatchaRequiredGoldText;

	/// <summary>
	/// goldEarned is written only when show is true, so hiding the message leaves the previous
	/// number in the text.
	/// </summary>
	public void ShowEarnedGold(bool show, int goldEarned) {
		EarnedGoldMessage.SetActive(show);
		if (show)
			EarnedGoldText.text = goldEarned.ToString();
	}

	public void Show(bool show) {
		gameObject.SetActive(show);
		EarnedGoldMessage.SetActive(false);
		FreeGiftMessage.SetActive(false);
		GatchaMessage.SetActive(false);
	}

	public void ShowFreeGiftTimer(DateTime time) {
		// time is compared against UtcNow, so callers must pass a UTC moment.
		TimeSpan timeLeft = time - DateTime.UtcNow;
		FreeGiftMessage.SetActive(true);
		// Only the hours and minutes components of the span are read; whole days are not added in.
		int remainingHours = timeLeft.Hours;
		int remainingMinutes = timeLeft.Minutes;

		// Can only show one minute or the last sec hits zero
		if (remainingHours == 0 && remainingMinutes == 0)
			remainingMinutes = 1;
		
		// The timer and the received-gift layouts share one message object, so the icon and header
		// are set again on each call.
		FreeGiftIcon.sprite = Resources.Load<Sprite>("icon_clock");
		FreeGiftHeader.text = LocaleManager.instance.GetString(StringKeys.FREE_GIFT_IN);
		FreeGiftTimeText.text = string.Format(LocaleManager.instance.GetString(StringKeys.FREE_GIFT_TIME), 
			remainingHours, remainingMinutes);
	}

	/// <summary>
	/// Reuses the free-gift message layout and writes the gold amount where the timer text normally
	/// goes.
	/// </summary>
	public void ShowReceivedFreeGift(int goldAmount) {
		FreeGiftMessage.SetActive(true);
		FreeGiftHeader.text = LocaleManager.instance.GetString(StringKeys.EARNED);
		FreeGiftTimeText.text = goldAmount.ToString();
		FreeGiftIcon.sprite = Resources.Load<Sprite>("icon_gold");
	}

	public void ShowGatchaRequiredGold(int gold) {
		GatchaMessage.SetActive(true);
		GatchaRequiredGoldText.text = string.Format(LocaleManager.instance.GetString(StringKeys.TO_GO), gold);
	}

	void Start() {
		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		GameManager.OnGoldChanged += OnGoldChanged;
		// Calling the handler once with null applies the current language straight away; the
		// argument is not read.
		OnChangeLanguage(null);
	}

	void OnDestroy() {
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
		GameManager.OnGoldChanged -= OnGoldChanged;
	}

	void OnChangeLanguage(string language) {
		ScoreText.text = LocaleManager.instance.GetString(StringKeys.SCORE);
		WatchAdsButtonText.text = LocaleManager.instance.GetString(StringKeys.EARN);
		GatchaButtonText.text = LocaleManager.instance.GetString(StringKeys.WIN_PRIZE);
		FreeGiftButtonText.text = LocaleManager.instance.GetString(StringKeys.FREE_GIFT);
		LeaderboardButtonText.text = LocaleManager.instance.GetString(StringKeys.LEADERBOARD);
		PlayButtonText.text =  LocaleManager.instance.GetString(StringKeys.PLAY);
		WatchAdsBannerText.text = LocaleManager.instance.GetString(StringKeys.EARNED);
	}

	/// <summary>
	/// The first instance to be enabled becomes the singleton. instance stays null until then, and
	/// later instances never replace it.
	/// </summary>
	void OnEnable() {
		if (mInstance == null)
			mInstance = this;
	}

	void OnGoldChanged(int currentGold) {
		// Once the gatcha hint is showing and gold reaches GatchaGUI.GatchaCost, the hint is
		// swapped back for the gatcha button on the game GUI.
		if (GatchaMessage.activeInHierarchy && GameManager.currentGold >= GatchaGUI.GatchaCost) {
			GameGUI.instance.GatchaButton.gameObject.SetActive(true);
			GatchaMessage.SetActive (false);
		}
	}

	static GameOverUI mInstance;
}
