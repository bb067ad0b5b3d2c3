/*
 * Shop tile for one skin part. SetSkinPart loads the item info, portrait and name, and
 * UpdateButton turns the unlocked and equipped flags into a three-value state that decides what a
 * click does. Clicking a locked tile goes to the buy flow, clicking an unlocked one equips it and
 * raises the static OnEquip, and clicking an equipped one does nothing. From Awake to OnDestroy
 * each tile listens to BuySnakeGUI.OnPurchaseSkin and marks itself equipped when its own index and
 * part are bought.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
public class ShopEntry : MonoBehaviour
{
    /// <summary>
    /// Static, so a listener receives equip events from every tile; it is raised with the tile that
    /// was equipped.
    /// </summary>
    public static Action<ShopEntry> OnEquip;

    public int skinIndex { get; private set; }
    public SnakeParts skinPart;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI nameText;
    public Button button;
    public GameObject PriceBox;
	public GameObject EquippedLabel;
    public Image Portrait;
    public Image GoldIcon;
    public Image LockIcon;
    public Image AnimatedSkinBG;

    public StoreItemInfo itemInfo { get; private set; }

    /// <summary>
    /// 0 means locked, 1 unlocked but not equipped, 2 equipped; only UpdateButton sets it.
    /// </summary>
    private int state = 0;

    /// <summary>
    /// itemInfo has to be loaded first, because the portrait, name and price all read from it.
    /// </summary>
    public void SetSkinPart(SnakeParts _snakePart, int _skinIndex, bool unlocked, bool equipped, bool animated)
    {
        skinPart = _snakePart;
        skinIndex = _skinIndex;
        itemInfo = SnakeAssets.GetSkinPartItemInfo(skinIndex, skinPart);
        Portrait.sprite = SnakeAssets.GetSkinPortrait(itemInfo.ItemID);
        GoldIcon.gameObject.SetActive(itemInfo.TransactionType == TransactionType.VirtualCurrency);
        AnimatedSkinBG.gameObject.SetActive(animated);
        UpdateLanguage();
        UpdatePriceText();
        UpdateButton(unlocked, equipped);
    }

    public void UpdateLanguage()
    {
        nameText.text = LocaleManager.instance.GetStringLiteralKey(itemInfo.DisplayName);
    }

    public void UpdatePriceText()
    {
		bool iapSkinsEnabled = false;

		if (!iapSkinsEnabled)
		{
			return;
		}

        string price = PurchaseManager.instance.GetProductPrice(itemInfo);

		if (string.IsNullOrEmpty(price))
		{
			price = LocaleManager.instance.GetString(StringKeys.LOADING);
		}

		priceText.text = price;
    }

    public void OnShopEntryClick()
    {
        switch (state)
        {
            case 0:
                OpenBuySnakeGUI();
                break;
            case 1:
                EquipSnakePart();
                break;
            default:

                break;
        }
    }

    public void OpenBuySnakeGUI()
    {
        bool gachaAvailable = true;

        if (gachaAvailable)
        {
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.PLAY_GATCHA));
        }
        else if (itemInfo.TransactionType == TransactionType.VirtualCurrency && GameManager.currentGold < itemInfo.Price)
        {
            ConfirmDialog.ShowConfirmDialog(LocaleManager.instance.GetString(StringKeys.NOT_ENOUGH_GOLD), OnConfirmOpenCoinShop);
        }
        else if (!PurchaseManager.instance.IsInitialized())
        {
            GameGUI.PromptPurchaseUnavailable();
        }
        else
        {
            GameGUI.ShowBuySnakeGUI(true, skinIndex, skinPart);
        }
    }

    /// <summary>
    /// In every state the gold icon and price text end up hidden, while the price box and lock icon
    /// show only for locked tiles.
    /// </summary>
    public void UpdateButton(bool unlocked, bool equipped)
    {
        EquippedLabel.gameObject.SetActive(equipped);
        PriceBox.gameObject.SetActive(!unlocked);

        if (unlocked)
        {
			if( equipped )
			{
            	state = 2;
			}
			else
			{
				state = 1;
			}
        }
        else
        {
            state = 0;
        }

        LockIcon.gameObject.SetActive(!unlocked);
        GoldIcon.gameObject.SetActive(false);
        priceText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks this tile equipped before raising OnEquip, then plays a 0.3 punch-scale over 0.8
    /// seconds.
    /// </summary>
    private void EquipSnakePart()
    {
        UpdateButton(true, true);

        if (OnEquip != null)
        {
            OnEquip(this);
        }

        iTween.PunchScale(gameObject, new Vector3(0.3f, 0.3f, 0.3f), 0.8f);
    }

    public void ToggleInteractable(bool interactable)
    {
        button.interactable = interactable;
    }

    void OnConfirmOpenCoinShop(bool ok)
    {
        if (ok)
        {
            GameGUI.ShowIapGUI(true);
        }
    }

    /// <summary>
    /// Both index and part have to match, because items are looked up by the two together.
    /// </summary>
    void OnPurchaseSkin(int _skinIndex, SnakeParts part, StoreItemInfo itemInfo)
    {
        if (skinIndex == _skinIndex && skinPart == part)
        {
            UpdateButton(true, true);
        }
    }

    void Awake()
    {
        BuySnakeGUI.OnPurchaseSkin += OnPurchaseSkin;
    }

    void OnDestroy()
    {
        BuySnakeGUI.OnPurchaseSkin -= OnPurchaseSkin;
    }
}
