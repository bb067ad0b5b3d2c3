/*
 * Runs a purchase popup for a single snake skin part. Show(true) subscribes to PurchaseManager's
 * result event and builds a 3D preview of the part at its placeholder, and Show(false) hides the
 * popup and unsubscribes. OnBuySnake locks the buttons and starts the purchase. OnPurchaseResult
 * then unlocks them, reports the outcome through SnakeEvent and OnPurchaseSkin, and closes on
 * success. Awake has to run before Show, because it builds the placeholder array and finds the
 * preview container that CreatePreviewSnake relies on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public delegate void PurchaseSnakeSkinEvent (int snakeSkinIndex, SnakeParts snakeSkinPart, StoreItemInfo storeItemInfo);

public class BuySnakeGUI : MonoBehaviour {
    /// <summary>
    /// PlayerPrefs key whose value 1 records that the first-skin event was already sent, so that
    /// event fires once per stored profile.
    /// </summary>
    private const string FirstSkinBoughtKey = "FirstSkinBought";

    public Camera SceneCamera;
    public GameObject BuySnakeScene;
    public TextMeshProUGUI SnakeNameText;
    public Button BuyButton;
    public Button CloseButton;
    public TextMeshProUGUI BuyButtonText;
    public GameObject ProgressIndicator;
    public Image GoldIcon;

    /// <summary>
    /// Static, so listeners receive the skin index, part and store info of any completed purchase
    /// made through this popup.
    /// </summary>
    public static PurchaseSnakeSkinEvent OnPurchaseSkin;

    // 3D Model Preview
    public Transform HeadPlaceholder;
    public Transform BodyPlaceholder;
    public Transform TailPlaceholder;
    public AudioClip PurchaseSound;

    /// <summary>
    /// -1 and SnakeParts.Count mark that no preview has been built yet.
    /// </summary>
    private int mSnakeSkinIndex = -1;
    private SnakeParts mSkinPart = SnakeParts.Count;
    private GameObject mSkinPartPreview;
    private StoreItemInfo mStoreItemInfo;
    private Transform[] Placeholders;
    private Transform mPreviewContainer;


    public void Show(bool show, int snakeSkinIndex, SnakeParts part)
    {
        if(show)
        {
            // Each Show(true) adds one subscription, and only Show(false) removes it, so the popup
            // should be closed through Show(false) or OnClose.
            PurchaseManager.OnPurchaseResult += OnPurchaseResult;
        }
        else
        {
            PurchaseManager.OnPurchaseResult -= OnPurchaseResult;
        }

        BuySnakeScene.SetActive(show);
        if(show)
        {
            ProgressIndicator.SetActive(false);
            EnableGUI(true);

            CreatePreviewSnake(snakeSkinIndex, part);
            SnakeEvent.OnOpenSnakeSkinPurchasePreview.Invoke(
                SnakeAssets.GetSkinPartItemInfo(
                    snakeSkinIndex, 
                    part)
            );
        }
    }

    public void OnClose()
    {
        // Show(false) ignores the index and part and only hides the scene and unsubscribes.
        Show(false, -1, SnakeParts.Count);
    }

    public void OnBuySnake()
    {
        // Buttons stay disabled until OnPurchaseResult re-enables them.
        ProgressIndicator.SetActive(true);
        EnableGUI(false);

        PurchaseManager.instance.BuyProduct(mStoreItemInfo);
        SnakeEvent.OnPurchaseInitiated.Invoke(mStoreItemInfo.ItemID);
    }

    private void CreatePreviewSnake(int skinIndex, SnakeParts skinPart)
    {
        if(mSkinPartPreview != null)
        {
            Destroy(mSkinPartPreview);
            mSkinPartPreview = null;
            mSnakeSkinIndex = -1;
        }
        mSnakeSkinIndex = skinIndex;
        mSkinPart = skinPart;

        // Assign colors and reset rotation
        mPreviewContainer.transform.localRotation = Quaternion.identity;
        // The part's enum value indexes Placeholders in the Head, Body, Tail order set in Awake.
        // The placeholder stays hidden and only supplies the transform copied onto the new model.
        Transform placeholder = Placeholders[(int)skinPart];
        placeholder.gameObject.SetActive(false);

        // Instantiate snake part
        int defaultColorIndex = SnakeAssets.heads[skinIndex].GetComponent<SnakeHead>().DefaultColorIndex;
        GameObject part = SnakeAssets.GetModels((int)skinPart)[skinIndex];
        mSkinPartPreview = GameGUI.InstantiateSnakePart(part, LayerMask.NameToLayer("Buy Snake"), GameManager.GetPlayerColorMaterial(defaultColorIndex));

        Transform trans = mSkinPartPreview.transform;
        trans.SetParent(mPreviewContainer);
        trans.localPosition = placeholder.localPosition;
        trans.localScale = placeholder.localScale;
        trans.localRotation = placeholder.localRotation;

        mStoreItemInfo = SnakeAssets.GetSkinPartItemInfo(skinIndex, skinPart);
        // The BUY_SNAKE format string receives the localized skin name and the localized part
        // name. For part Tail, "TAIL" is looked up and the result is lowercased.
        SnakeNameText.text = string.Format(LocaleManager.instance.GetString(StringKeys.BUY_SNAKE), LocaleManager.instance.GetStringLiteralKey(mStoreItemInfo.DisplayName), LocaleManager.instance.GetStringLiteralKey(mSkinPart.ToString().ToUpper()).ToLower());
        BuyButtonText.text = PurchaseManager.instance.GetProductPrice(mStoreItemInfo);
        // The gold icon is shown only for virtual-currency prices.
        GoldIcon.gameObject.SetActive(mStoreItemInfo.TransactionType == TransactionType.VirtualCurrency);
    }

    void Awake()
    {
        // This order must match the SnakeParts values that CreatePreviewSnake uses as indices.
        Placeholders = new Transform[]{HeadPlaceholder, BodyPlaceholder, TailPlaceholder};
        foreach(var placeholder in Placeholders)
        {
            placeholder.gameObject.SetActive(false);
        }

        mPreviewContainer = BuySnakeScene.transform.FindChild("SnakePreview");
        GameGUI.RotateSkinPreview(mPreviewContainer.gameObject);
    }

    private void OnPurchaseResult(string itemID, bool completed, bool realCurrency)
    {
        // Results arriving while this component's own GameObject is inactive are ignored.
        if (!gameObject.activeSelf)
        {
            return;
        }
        
        // A result for a different item is logged and returns before the progress indicator is
        // hidden and the buttons are re-enabled.
        if (itemID != mStoreItemInfo.ItemID)
        {
            Debug.LogError("Purchased item id mismatch: purchased: " + mStoreItemInfo.ItemID + "received: " + itemID);
            return;
        }

        if (completed)
        {
            // PlayerPrefs.GetInt returns the default 0 when the key was never written, so the
            // first completed purchase triggers the event.
            if (PlayerPrefs.GetInt(FirstSkinBoughtKey, 0) != 1)
            {
                SnakeEvent.OnFirstSkinBought.Invoke(itemID);
                PlayerPrefs.SetInt(FirstSkinBoughtKey, 1);
            }

            GameManager.PlaySound(PurchaseSound);
            if (OnPurchaseSkin != null)
            {
                OnPurchaseSkin(mSnakeSkinIndex, mSkinPart, mStoreItemInfo);
            }

            if (!realCurrency)
            {
                // Virtual-currency purchases are reported as a negative coin delta; Price 500 is
                // sent as -500.
                SnakeEvent.OnCoinTransaction.Invoke(CoinTransactionType.SHOP, (int)-mStoreItemInfo.Price, itemID);
            }
            else
            {
                SnakeEvent.OnPurchaseItem.Invoke(itemID);
            }
        }
        else
        {
            // On failure the buy button is shown again and the popup stays open for another
            // attempt.
            BuyButton.gameObject.SetActive(true);
        }

        ProgressIndicator.SetActive(false);
        EnableGUI(true);

        // close on success
        if (completed)
        {
            // Closing on success also unsubscribes from the purchase results.
            OnClose();
        }
    }

    private void EnableGUI(bool enable)
    {
        BuyButton.interactable = enable;
        CloseButton.interactable = enable;
    }
}
