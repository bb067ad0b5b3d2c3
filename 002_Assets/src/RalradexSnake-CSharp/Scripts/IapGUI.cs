/*
 * Drives the in-app purchase shop: localized labels, store prices, purchase requests and their
 * results. The buttons pass their GameObject names as product ids, and GetShopEntry finds entries
 * the same way. While a purchase is pending the panel is non-interactive until OnPurchaseResult
 * runs. A finished gold pack grants gold with effects, and a finished remove-ads purchase hides
 * its entry.
 */
using UnityEngine;
using System.Collections;

public class IapGUI : MonoBehaviour {

	public const string RemoveAdsItemID = "remove_ads";

	public UnityEngine.UI.Button closeButton;
	public UnityEngine.UI.Scrollbar scrollbar;

	public TMPro.TextMeshProUGUI TitleText;
	public TMPro.TextMeshProUGUI RemoveAdText;
	public TMPro.TextMeshProUGUI SackOfGoldText;
	public TMPro.TextMeshProUGUI BagOfGoldText;
	public TMPro.TextMeshProUGUI BoxOfGoldText;
	public TMPro.TextMeshProUGUI ChestOfGoldText;

	private CanvasGroup canvasGroup;
	private IAPShopEntry[] IAPEntries;

	void Awake() {

		canvasGroup = GetComponent<CanvasGroup>();
	}

	void Start() {

		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		OnChangeLanguage(null);

		// Prices are updated again when the purchase manager becomes ready, because before that
		// they may be empty.
		PurchaseManager.OnPurchasingReady += UpdatePriceText;
		PurchaseManager.OnPurchaseResult += OnPurchaseResult;
		IAPEntries = GetComponentsInChildren<IAPShopEntry>();
		UpdatePriceText();

		UpdateRemoveAdsProduct();
	}

	void OnDestroy() {

		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
		PurchaseManager.OnPurchasingReady -= UpdatePriceText;
		PurchaseManager.OnPurchaseResult -= OnPurchaseResult;
	}

	public void OnClose() {

		gameObject.SetActive(false);
		GameGUI.ShowGlobalHUD(true, true);
	}

	/// <summary>
	/// The product id is the clicked button's object name. Input stays blocked until
	/// OnPurchaseResult.
	/// </summary>
	public void OnPurchase(GameObject buttonObj) {

		GameGUI.ShowConnectingAnimation(true);
		canvasGroup.interactable = false;

		if(!PurchaseManager.instance.IsInitialized()) {
			
			GameGUI.PromptPurchaseUnavailable();
		}

		PurchaseManager.instance.BuyProductID(buttonObj.name);
	}

	/// <summary>
	/// The second element, when present, is the product id of an entry to scroll to.
	/// </summary>
	public void OpenUrl(string[] urlElements) {

		GameGUI.ShowIapGUI(true);

		if(urlElements.Length > 1) {

			StartCoroutine(DelayedOpenUrl(urlElements));
		}
	}

	private IEnumerator DelayedOpenUrl(string[] urlElements) {

		// Waits until the end of the frame so the just-shown panel has a layout before positions
		// are read.
		yield return new WaitForEndOfFrame();

		if(urlElements.Length > 1) {

			IAPShopEntry entry = GetShopEntry(urlElements[1]);
			if(entry != null) {

				Canvas.ForceUpdateCanvases();

				RectTransform entryTransf = entry.GetComponent<RectTransform>();
				RectTransform container = entry.transform.parent.GetComponent<RectTransform>();
				RectTransform viewport = container.parent.GetComponent<RectTransform>();

				// Shifts the container by the entry's x position, minus half the viewport width.
				// An entry at x 800 in a 600-wide viewport gives x -500.
				container.anchoredPosition = new Vector2(-entryTransf.anchoredPosition.x + viewport.rect.width * 0.5f, 0);
			}
		}
	}

	private void OnChangeLanguage(string language) {

		TitleText.text = LocaleManager.instance.GetString(StringKeys.GET_MORE_GOLD);
		RemoveAdText.text = LocaleManager.instance.GetString(StringKeys.REMOVE_AD);
		SackOfGoldText.text = LocaleManager.instance.GetString(StringKeys.SACK_OF_GOLD);
		BagOfGoldText.text = LocaleManager.instance.GetString(StringKeys.BAG_OF_GOLD);
		BoxOfGoldText.text = LocaleManager.instance.GetString(StringKeys.BOX_OF_GOLD);
		ChestOfGoldText.text = LocaleManager.instance.GetString(StringKeys.CHEST_OF_GOLD);
	}

	void UpdatePriceText() {

		string priceLit;

		foreach(IAPShopEntry entry in IAPEntries) {

			priceLit = PurchaseManager.instance.GetProductPrice(entry.gameObject.name);

			// An empty price means the store has not provided it yet, so a placeholder is shown.
			if(string.IsNullOrEmpty(priceLit)) {
				entry.PriceText.text = "loading";
			} else {
				entry.PriceText.text = PurchaseManager.instance.GetProductPrice(entry.gameObject.name);
			}			
		}
	}

	private void OnPurchaseResult(string productId, bool completed, bool realCurrency) {
		
		GameGUI.ShowConnectingAnimation(false);
		canvasGroup.interactable = true;

		if(!completed) {
			return;
		}

		StoreItemInfo item;
		if(!SnakeAssets.IAPItems.TryGetValue(productId, out item)) {
			return;
		}

		// A gold pack's amount is parsed from its UserData string. Coin particles fly from the
		// entry to the IAP button.
		if(item.ContentType == ContentType.GoldPack) {

			int amount = int.Parse(item.UserData);
			GameManager.AlterGold(amount, true);

			//Visual effect and Popup
			IAPShopEntry entry = GetShopEntry(productId);
			RectTransform entryTransf = entry.GetComponent<RectTransform>();
			VisualEffects.ShowCoinParticles(entryTransf.transform.position, GameGUI.instance.IapButton.transform.position);
			GameGUI.ShowGoldRewardPopup(amount.ToString());

			//Event
			SnakeEvent.OnCoinTransaction(CoinTransactionType.BUY, amount, string.Empty);

		} else if(item.ContentType == ContentType.RemoveAds) {

			AdvertManager.instance.RemoveInterstitialAds();
			UpdateRemoveAdsProduct();
		}

		// The purchase event fires for every completed product found in the IAP item table.
		SnakeEvent.OnPurchaseItem(productId);
	}

	private IAPShopEntry GetShopEntry(string productId) {

		foreach(IAPShopEntry entry in IAPEntries) {

			if(entry.gameObject.name == productId) {
				return entry;
			}
		}

		return null;
	}

	private void UpdateRemoveAdsProduct() {

		GetShopEntry(RemoveAdsItemID).gameObject.SetActive(!AdvertManager.instance.interstitialAdsRemoved);
	}
}
