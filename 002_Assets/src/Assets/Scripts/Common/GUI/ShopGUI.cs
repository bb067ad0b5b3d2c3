/*
 * Builds and drives the skin shop screen. InitializeShop turns a store JSON dictionary of item id
 * lists into ShopEntry instances under four scroll containers: featured, head, body and tail. The
 * tab, filter and deep-link methods then show, hide and scroll those entries. The four entry
 * arrays are the shared state, and the language, price, unlock, equip and owned-filter refreshes
 * walk them. Static events subscribed in Start and removed in OnDestroy keep entries in step with
 * purchases, unlocks and equips. Equip requests go to GameManager, and its equip event re-reads
 * saved data to refresh every entry's buttons.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;


public class ShopGUI : MonoBehaviour
{
	/// <summary>
	/// Key under which InitializeShop finds featured ids, and the path element DelayedOpenUrl
	/// treats as the featured tab.
	/// </summary>
	public const string FeaturedUrl = "featured";

	public GameObject FeaturedPanel;
	public GameObject HeadPanel;
	public GameObject BodyPanel;
	public GameObject TailPanel;
	public GameObject AccessoryPanel;

	public RectTransform FeaturedContainer;
	public RectTransform HeadsContainer;
	public RectTransform BodiesContainer;
	public RectTransform TailsContainer;
	public RectTransform AccessoryContainer;

	public Toggle OwnedFilter;

	public Toggle FeaturedToggle;
	public Toggle HeadToggle;
	public Toggle BodyToggle;
	public Toggle TailToggle;
	public Toggle AccessoryToggle;

	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI FeaturedTabText;
	public TextMeshProUGUI HeadTabText;
	public TextMeshProUGUI BodyTabText;
	public TextMeshProUGUI TailTabText;
	public TextMeshProUGUI OwnedText;

	/// <summary>
	/// Anchored position the featured container has at Start; ViewSkinPartsTab writes it into
	/// whichever container it shows, so all four containers share it as their start position.
	/// </summary>
	private Vector2 DefaultContentPosition;

	/// <summary>
	/// These start empty rather than null so the refresh loops work before InitializeShop runs;
	/// InitializeShop replaces a list only when its key is present.
	/// </summary>
	private ShopEntry[] featuredEntries = new ShopEntry[0];
	private ShopEntry[] headEntries = new ShopEntry[0];
	private ShopEntry[] bodyEntries = new ShopEntry[0];
	private ShopEntry[] tailEntries = new ShopEntry[0];
	private ShopEntry[] accessoryEntries;

	/// <summary>
	/// Tab now shown, with SnakeParts.Count standing for the featured tab; ViewSkinPartsTab does
	/// nothing when asked for this value again.
	/// </summary>
	private SnakeParts currentTab;

	private void Start()
	{
		LocaleManager.OnChangeLanguage += OnChangeLanguage;

		BuySnakeGUI.OnPurchaseSkin += OnPurchaseSkin;

		PurchaseManager.OnPurchasingReady += UpdatePrices;

		GameManager.OnUnlockSnakeSkin += OnUnlockSnakeSkin;
		GameManager.OnEquipSnakeSkin += OnEquipSnakeSkin;

		ShopEntry.OnEquip += OnEquipSkin;

		// Read before OnViewFeatured below moves any container, because ViewSkinPartsTab copies
		// this value into the container it shows.
		DefaultContentPosition = FeaturedContainer.anchoredPosition;

		// OnChangeLanguage ignores its argument, so null just refreshes all text from the current
		// locale.
		OnChangeLanguage(null);
		UpdatePrices();
		UpdateAllShopEntries();

		OnViewFeatured();
	}

	private void OnDestroy()
	{
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
		BuySnakeGUI.OnPurchaseSkin -= OnPurchaseSkin;
		PurchaseManager.OnPurchasingReady -= UpdatePrices;
		GameManager.OnUnlockSnakeSkin -= OnUnlockSnakeSkin;
		GameManager.OnEquipSnakeSkin -= OnEquipSnakeSkin;
		ShopEntry.OnEquip -= OnEquipSkin;
	}

	private void OnChangeLanguage(string language)
	{
		TitleText.text = LocaleManager.instance.GetString(StringKeys.SKINS);
		FeaturedTabText.text = LocaleManager.instance.GetString(StringKeys.FEATURED);
		HeadTabText.text = LocaleManager.instance.GetString(StringKeys.HEAD);
		BodyTabText.text = LocaleManager.instance.GetString(StringKeys.BODY);
		TailTabText.text = LocaleManager.instance.GetString(StringKeys.TAIL);
		OwnedText.text = LocaleManager.instance.GetString(StringKeys.OWNED);

		// Update entry text fields
		UpdateEntriesLanguage(featuredEntries);
		UpdateEntriesLanguage(headEntries);
		UpdateEntriesLanguage(bodyEntries);
		UpdateEntriesLanguage(tailEntries);
	}

	public void EnableShopInteraction(bool enabled)
	{
		// SnakeParts.Count marks the featured list here; Body and Tail pick their lists and any
		// other value falls back to headEntries.
		foreach (SnakeParts part in new SnakeParts[] { SnakeParts.Count, SnakeParts.Head, SnakeParts.Body, SnakeParts.Tail }) {
			ShopEntry[] entries = headEntries;
			if (part == SnakeParts.Count)
				entries = featuredEntries;
			else if (part == SnakeParts.Body)
				entries = bodyEntries;
			else if (part == SnakeParts.Tail)
				entries = tailEntries;

			for (int i = 0; i < entries.Length; i++)
				entries[i].ToggleInteractable(enabled);
		}
	}

	/// <summary>
	/// Runs each time the shop object is activated and forces the featured toggle on; if currentTab
	/// already holds the featured value, ViewSkinPartsTab returns early and the featured container
	/// keeps its scroll offset.
	/// </summary>
	private void OnEnable()
	{
		FeaturedToggle.isOn = true;
		HeadToggle.isOn = false;
		BodyToggle.isOn = false;
		TailToggle.isOn = false;

		OnViewFeatured();
	}

	public void OnClose()
	{
		GameGUI.ShowShopScreen(false);
	}

	public void OnViewFeatured()
	{
		ViewSkinPartsTab(SnakeParts.Count, true);
	}

	public void OnViewHeads()
	{
		ViewSkinPartsTab(SnakeParts.Head);
	}

	public void OnViewBodies()
	{
		ViewSkinPartsTab(SnakeParts.Body);
	}

	public void OnViewTails()
	{
		ViewSkinPartsTab(SnakeParts.Tail);
	}

	/// <summary>
	/// With the toggle on, entries not unlocked are deactivated; with it off, every entry in the
	/// four lists is reactivated.
	/// </summary>
	public void UpdateOwnedFilter()
	{
		UpdateEntriesFilter(featuredEntries, OwnedFilter.isOn);
		UpdateEntriesFilter(headEntries, OwnedFilter.isOn);
		UpdateEntriesFilter(bodyEntries, OwnedFilter.isOn);
		UpdateEntriesFilter(tailEntries, OwnedFilter.isOn);
	}

	/// <summary>
	/// Each of the four keys is optional: a present key destroys that list's old entry objects and
	/// rebuilds it from the id list, while an absent key leaves the list as it was. Values must be
	/// List&lt;object&gt; holding strings, or the casts throw.
	/// </summary>
	public void InitializeShop(Dictionary<string, object> storeJson)
	{
		object skinIdsObj;
		// Loaded once and shared by all four CreateShopEntries calls.
		var shopEntryPrefab = LoadShopEntryPrefab();

		// featured section
		if (storeJson.TryGetValue(FeaturedUrl, out skinIdsObj)) {
			List<object> skinIds = (List<object>)skinIdsObj;
			Debug.Log("Store featured count: " + skinIds.Count);

			if (featuredEntries != null)
				DestroyEntries(ref featuredEntries);

			featuredEntries = CreateShopEntries(shopEntryPrefab, FeaturedContainer, skinIds);
		}

		if (storeJson.TryGetValue("skin_head", out skinIdsObj)) {
			List<object> skinIds = (List<object>)skinIdsObj;
			Debug.Log("Store head count: " + skinIds.Count);

			if (headEntries != null)
				DestroyEntries(ref headEntries);

			headEntries = CreateShopEntries(shopEntryPrefab, HeadsContainer, skinIds);
		}

		if (storeJson.TryGetValue("skin_body", out skinIdsObj)) {
			List<object> skinIds = (List<object>)skinIdsObj;
			Debug.Log("Store body count: " + skinIds.Count);

			if (bodyEntries != null)
				DestroyEntries(ref bodyEntries);

			bodyEntries = CreateShopEntries(shopEntryPrefab, BodiesContainer, skinIds);
		}

		if (storeJson.TryGetValue("skin_tail", out skinIdsObj)) {
			List<object> skinIds = (List<object>)skinIdsObj;
			Debug.Log("Store tail count: " + skinIds.Count);

			if (tailEntries != null)
				DestroyEntries(ref tailEntries);

			tailEntries = CreateShopEntries(shopEntryPrefab, TailsContainer, skinIds);
		}
	}

	/// <summary>
	/// Shows the screen first, then picks the tab and scroll in a coroutine so that work waits
	/// until the end of this frame.
	/// </summary>
	public void OpenUrl(string[] urlElements)
	{
		GameGUI.ShowShopScreen(true);
		StartCoroutine(DelayedOpenUrl(urlElements));
	}

	/// <summary>
	/// urlElements[1] is either FeaturedUrl, with an optional item id in urlElements[2], or an item
	/// id. For example {x, "featured", "id"} opens the featured tab and centers that entry, and {x,
	/// "id"} opens the tab of the part owning that id. With one element or an unknown id, skinPart
	/// stays Count and the featured tab opens with no scrolling.
	/// </summary>
	IEnumerator DelayedOpenUrl(string[] urlElements)
	{
		ShopEntry entry = null;
		bool featured = false;
		var skinPart = SnakeParts.Count;

		if (urlElements.Length > 1) {
			if (urlElements[1] == FeaturedUrl) {
				featured = true;
				if (urlElements.Length > 2) {
					entry = FindFeaturedEntry(urlElements[2]);
				}
			} else {
				SkinPartDetails skinDetails;
				if (SnakeAssets.GetSkinPartDetails(urlElements[1], out skinDetails)) {
					skinPart = skinDetails.skinPart;
					// FindShopEntry searches only the head, body and tail lists, so the featured
					// copy of the item is not the one scrolled to.
					entry = FindShopEntry(urlElements[1]);
				}
			}
		}

		yield return new WaitForEndOfFrame();

		// Just to be safe, wait until nextFrame to display correct tabs
		ViewSkinPartsTab(skinPart, featured || skinPart == SnakeParts.Count);

		// update positions
		if (entry != null) {
			// Forces layout so the entry and container positions are current before they are
			// measured.
			Canvas.ForceUpdateCanvases();
			RectTransform entryTransf = entry.GetComponent<RectTransform>();
			ScrollRect scrollRect = GetScrollRectParent(entryTransf);
			RectTransform container = entry.transform.parent.GetComponent<RectTransform>();
			RectTransform viewport = container.parent.GetComponent<RectTransform>();
			// The entry's x offset from the container, measured in ScrollRect space, is
			// subtracted, and half the viewport width is added. Example: an entry 800 units right
			// of the container in a 600-wide viewport gives x = -800 + 300 = -500. The y position
			// is reset to 0.
			container.anchoredPosition = new Vector2(scrollRect.transform.InverseTransformPoint(container.position).x - scrollRect.transform.InverseTransformPoint(entryTransf.position).x + viewport.rect.width * 0.5f, 0f);
		}
	}

	/// <summary>
	/// Starts at the given transform itself and walks up its parents, returning the first
	/// ScrollRect found or null past the root.
	/// </summary>
	private static ScrollRect GetScrollRectParent(Transform transf)
	{
		ScrollRect scrollRect = null;
		for (; transf != null; transf = transf.parent) {
			scrollRect = transf.GetComponent<ScrollRect>();
			if (scrollRect != null)
				return scrollRect;
		}
		return null;
	}

	/// <summary>
	/// First match across head, then body, then tail entries, or null.
	/// </summary>
	private ShopEntry FindShopEntry(string itemId)
	{
		foreach (var entry in headEntries) {
			if (entry.itemInfo.ItemID == itemId) {
				return entry;
			}
		}
		foreach (var entry in bodyEntries) {
			if (entry.itemInfo.ItemID == itemId) {
				return entry;
			}
		}
		foreach (var entry in tailEntries) {
			if (entry.itemInfo.ItemID == itemId) {
				return entry;
			}
		}
		return null;
	}

	private ShopEntry FindFeaturedEntry(string itemId)
	{
		foreach (var entry in featuredEntries) {
			if (entry.itemInfo.ItemID == itemId) {
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Unity defers the actual destruction to the end of the frame; the caller's array is set to
	/// null, so it must be reassigned before any loop reads it.
	/// </summary>
	void DestroyEntries(ref ShopEntry[] entries)
	{
		for (int i = 0; i < entries.Length; i++) {
			Destroy(entries[i].gameObject);
		}

		entries = null;
	}

	/// <summary>
	/// Panels and toggles come from the same two inputs, so at most one panel and its matching
	/// toggle are on, and featured overrides part. Calling with the current tab skips everything,
	/// including the scroll reset.
	/// </summary>
	void ViewSkinPartsTab(SnakeParts part, bool featured = false)
	{
		if (currentTab == part)
			return;

		FeaturedPanel.SetActive(featured);
		HeadPanel.SetActive(part == SnakeParts.Head && !featured);
		BodyPanel.SetActive(part == SnakeParts.Body && !featured);
		TailPanel.SetActive(part == SnakeParts.Tail && !featured);

		FeaturedToggle.isOn = featured;
		HeadToggle.isOn = part == SnakeParts.Head && !featured;
		BodyToggle.isOn = part == SnakeParts.Body && !featured;
		TailToggle.isOn = part == SnakeParts.Tail && !featured;

		// Every container shown, featured included, goes back to the featured container's Start
		// position.
		GetSkinPartContainer(part, featured).anchoredPosition = DefaultContentPosition;
		currentTab = part;
	}

	/// <summary>
	/// featured wins over part; an unmatched part logs an error and returns null.
	/// </summary>
	RectTransform GetSkinPartContainer(SnakeParts part, bool featured)
	{
		if (featured)
			return FeaturedContainer;

		if (part == SnakeParts.Head)
			return HeadsContainer;

		if (part == SnakeParts.Body)
			return BodiesContainer;

		if (part == SnakeParts.Tail)
			return TailsContainer;

		Debug.LogError("Invalid skin part");

		return null;
	}

	GameObject LoadShopEntryPrefab()
	{
		return Resources.Load<GameObject>("ShopEntry");
	}

	/// <summary>
	/// Equipped compares the saved equipped prefab name with this part prefab's name, and animated
	/// means an Animator or MapObjects exists in its children. With showOwned set, locked entries
	/// start inactive.
	/// </summary>
	static ShopEntry CreateShopEntry(GameObject shopEntryPrefab, Transform container, SnakeParts skinPart, int skinIndex, bool showOwned)
	{
		var entryGameObject = Instantiate(shopEntryPrefab);
		ShopEntry entry = entryGameObject.GetComponent<ShopEntry>();

		Transform trans = entry.transform;
		// SetParent keeps the world transform by default, so local scale, rotation and position
		// are reset afterwards.
		trans.SetParent(container);
		trans.localScale = Vector3.one;
		trans.localRotation = Quaternion.identity;
		trans.localPosition = Vector3.zero;

		var skinPartGameObject = SnakeAssets.GetModels((int)skinPart)[skinIndex];
		var itemId = skinPartGameObject.GetComponent<StoreItemInfo>().ItemID;
		var unlocked = GameManager.IsSnakePartUnlocked(itemId);
		var equipped = GameManager.GetEquippedSkinPrefabName(skinPart) == skinPartGameObject.name;
		var animated = skinPartGameObject.GetComponentInChildren<Animator>() != null || skinPartGameObject.GetComponentInChildren<MapObjects>() != null;

		entry.SetSkinPart(skinPart, skinIndex, unlocked, equipped, animated);
		entry.gameObject.SetActive(!showOwned || unlocked);

		return entry;
	}

	/// <summary>
	/// Entries are built in id order, but each entry whose id matches a default skin part moves to
	/// the first sibling. It then leads the container's child order, while the returned array keeps
	/// id order. Unknown ids are logged and skipped, so the array can be shorter than skinIds.
	/// </summary>
	private ShopEntry[] CreateShopEntries(GameObject shopEntryPrefab, Transform container, List<object> skinIds)
	{
		var entries = new List<ShopEntry>();
		for (var i = 0; i < skinIds.Count; i++) {
			SkinPartDetails details;
			if (SnakeAssets.GetSkinPartDetails((string)skinIds[i], out details)) {
				var entry = CreateShopEntry(shopEntryPrefab, container, details.skinPart, details.skinIndex, OwnedFilter.isOn);
				entries.Add(entry);

				foreach (var defaultSkinPart in SnakeAssets.defaultSkin) {
					if (entry.itemInfo.ItemID == defaultSkinPart.GetComponent<StoreItemInfo>().ItemID) {
						entry.transform.SetAsFirstSibling();
						break;
					}
				}
			} else {
				Debug.LogError("Invalid skin: " + skinIds[i]);
			}
		}
		return entries.ToArray();
	}

	void OnEquipSkin(ShopEntry entry)
	{
		EquipSkinPart(entry.skinPart, entry.skinIndex);
	}

	/// <summary>
	/// The equipped prefab name is re-read from saved data for each entry; FindIndexOfSnakePart
	/// gives -1 for an unknown name, so no entry of that part shows as equipped.
	/// </summary>
	void UpdateShopEntries(ShopEntry[] entries)
	{
		foreach (var entry in entries) {
			var part = entry.skinPart;
			var equipIdx = SnakeAssets.FindIndexOfSnakePart((int)part, GameManager.GetSelectedSnakePartFromSavedData(part));
			var unlocked = GameManager.IsSnakePartUnlocked(entry.itemInfo.ItemID);
			entry.UpdateButton(unlocked, equipIdx == entry.skinIndex);
			entry.gameObject.SetActive(OwnedFilter.isOn ? unlocked : true);
		}
	}

	void UpdateAllShopEntries()
	{
		UpdateShopEntries(featuredEntries);
		UpdateShopEntries(headEntries);
		UpdateShopEntries(bodyEntries);
		UpdateShopEntries(tailEntries);
	}

	/// <summary>
	/// Called when OnPurchaseSkin event is fired
	/// </summary>
	/// <param name="_skinIndex"></param>
	private void OnPurchaseSkin(int _skinIndex, SnakeParts _skinPart, StoreItemInfo itemInfo)
	{
		EquipSkinPart(_skinPart, _skinIndex);
	}

	/// <summary>
	/// Only records the equip with GameManager by prefab name; entry buttons are refreshed by
	/// OnEquipSnakeSkin, not here.
	/// </summary>
	void EquipSkinPart(SnakeParts _skinPart, int _skinIndex)
	{
		GameManager.EquipSnakePart(_skinPart, SnakeAssets.GetModels((int)_skinPart)[_skinIndex].name);
	}

	void UpdatePrices()
	{
		Debug.Log("Purchasing: OnPurchasingReady");

		// Update all price text fields
		if (featuredEntries != null)
			UpdatePriceText(featuredEntries);

		if (headEntries != null)
			UpdatePriceText(headEntries);

		if (bodyEntries != null)
			UpdatePriceText(bodyEntries);

		if (tailEntries != null)
			UpdatePriceText(tailEntries);
	}
	
	static void UpdateEntriesLanguage(ShopEntry[] entries)
	{
		foreach (ShopEntry shopEntry in entries)
			shopEntry.UpdateLanguage();
	}

	/// <summary>
	/// Only entries sold by in-app purchase get their price text rewritten; other transaction types
	/// keep theirs.
	/// </summary>
	static void UpdatePriceText(ShopEntry[] entries)
	{
		foreach (ShopEntry shopEntry in entries)
		{
			if (shopEntry.itemInfo.TransactionType == TransactionType.InAppPurchase)
				shopEntry.UpdatePriceText();
		}
	}

	/// <summary>
	/// Unlock and equip events ignore their arguments and refresh every list, since one item can
	/// appear in both the featured list and a part list.
	/// </summary>
	void OnUnlockSnakeSkin(string skinId)
	{
		UpdateAllShopEntries();
	}

	void OnEquipSnakeSkin(SnakeParts part, string prefabName)
	{
		UpdateAllShopEntries();
	}
	
	static void UpdateEntriesFilter(ShopEntry[] entries, bool ownedOnly)
	{
		foreach (ShopEntry entry in entries) {
			entry.gameObject.SetActive(ownedOnly ? GameManager.IsSnakePartUnlocked(entry.itemInfo.ItemID) : true);
		}
	}
}
