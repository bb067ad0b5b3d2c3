/*
 * Runs store and coin purchases for the game. Awake creates the product configuration builder and
 * requests the device locale for the country code. Callers add products and then call
 * InitializePurchasing, and OnInitialized stores the shared controller and raises
 * OnPurchasingReady. A real-money buy goes from BuyProductID to the store, then to
 * ProcessPurchase, which leaves it pending. VerifyPurchase then sends the receipt to the payment
 * server, whose callbacks confirm the purchase and report it. Every outcome is reported as
 * OnPurchaseResult(productId, completed, realCurrency).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HSMiniJSON;
using FunPlus.Payment;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
	public static event Action<string> OnInAppPurchaseStarted;
	public static event Action OnPurchasingReady;
	public static event PurchaseResultEvent OnPurchaseResult;
	public static event RestorePurchaseResultEvent OnRestorePurchaseResult;
	public static event PurchaseReceiptEvent OnPurchaseDetails;
    /// <summary>
    /// PlayerPrefs flag that RevokePurchases sets to 1.
    /// </summary>
    private const string RevokeAndroidPurchasesKey = "RevokeAndroidPurchases";

    /// <summary>
    /// Static, so IsInitialized and price lookups reflect the last successful initialisation across
    /// instances.
    /// </summary>
    private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;

	private static PurchaseManager _instance;

    /// <summary>
    /// Created in Awake. Products must be added after Awake and before InitializePurchasing, which
    /// hands this builder to Unity IAP.
    /// </summary>
    private ConfigurationBuilder builder;
    /// <summary>
    /// Filled by the locale callback. VerifyPurchase calls ToUpperInvariant on it, so it must be
    /// set before a purchase is verified.
    /// </summary>
    private string countryCode;

    public static PurchaseManager instance
    {
        get
        {
            return _instance;
        }
    }

    public void AddNonConsumableProduct(string id, string iosID, string androidID)
    {
        // One internal ID maps to separate Apple and Google store IDs.
        builder.AddProduct(
            id,
            ProductType.NonConsumable,
            new IDs() 
            {
                { iosID, AppleAppStore.Name },
                { androidID, GooglePlay.Name }
            }
        );
    }

    public void AddConsumableProduct(string id, string IOSID, string androidID)
    {
        builder.AddProduct(
            id,
            ProductType.Consumable,
            new IDs() 
            {
                { IOSID, AppleAppStore.Name },
                { androidID, GooglePlay.Name }
            }
        );
    }

    //Returns product price as a formatted string.
    public string GetProductPrice(string productId)
    {
        // Returns an empty string while the store is not initialised or the ID is unknown.
        if (m_StoreController == null)
        {
            return string.Empty;
        }

        Product product = m_StoreController.products.WithID(productId);

        if (product == null)
        {
            Debug.LogWarning("Purchasing: Attempt to retrieve price of an unknown product: " + productId);
            return string.Empty;
        }

        return product.metadata.localizedPriceString;
    }

    public string GetProductPrice(StoreItemInfo itemInfo)
    {
        if (itemInfo.TransactionType == TransactionType.InAppPurchase)
        {
            return GetProductPrice(itemInfo.ItemID);
        }
        else
        {
            // Virtual-currency items show their raw price; for example, a Price of 250 gives
            // "250".
            return itemInfo.Price.ToString();
        }
    }

    public void InitializePurchasing()
    {
        // Calling this again after success does nothing. Otherwise the result arrives later
        // through OnInitialized or OnInitializeFailed.
        if (IsInitialized())
        {
            Debug.Log("InitializePurchasing");
            return;
        }

        UnityPurchasing.Initialize(this, builder);
    }
        
    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProduct(StoreItemInfo itemInfo)
    {
        if (itemInfo.TransactionType == TransactionType.InAppPurchase)
        {
            BuyProductID(itemInfo.ItemID);
        }
        else
        {
            BuyWithVirtualCurrency(itemInfo);
        }
    }
	
	public void RevokePurchases()
	{
        PlayerPrefs.SetInt(RevokeAndroidPurchasesKey, 1);
    }

	public void BuyProductID(string productId)
    {
		if (IsInitialized())
        {
			Product product = m_StoreController.products.WithID(productId);
			
			if (product != null && product.availableToPurchase)
            {
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
				// Only the start is signalled here. The final result comes from ProcessPurchase or
				// OnPurchaseFailed.
				if (OnInAppPurchaseStarted != null) OnInAppPurchaseStarted(productId);
			}
			else
            {
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				// Missing or unavailable products fail at once with completed=false and
				// realCurrency=true.
				InvokePurchaseResultCallback(productId, false, true);
            }
		}
		else
        {
			Debug.Log("Purchasing: BuyProductID FAIL. Not initialized.");
			InvokePurchaseResultCallback(productId, false, true);
		}
	}

	public void RestorePurchases()
	{
        bool result;

		if (!IsInitialized())
        {
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			result = false;
		}
        else
        {
			// Restoring is supported only on iPhone and macOS players. Every other case reports
			// false right away.
			if (Application.platform == RuntimePlatform.IPhonePlayer || 
				Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("RestorePurchases started ...");
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((restored) => {
                    Debug.Log("RestorePurchases continuing: " + restored + ". If no further messages, no purchases available to restore.");
                    if (OnRestorePurchaseResult != null) OnRestorePurchaseResult(restored);
                });
                // Returning here means the Apple callback alone reports the result, so it is not
                // raised twice.
                return;
			}
			else
            {
				Debug.Log("Purchasing: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
				result = false;
			}
		}

        if (OnRestorePurchaseResult != null)
            OnRestorePurchaseResult(result);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
		Debug.Log("Purchasing: OnInitialized: PASS");

		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		if (OnPurchasingReady != null)
        {
			OnPurchasingReady();
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Failure is only logged. IsInitialized stays false, so later buys fail immediately.
		Debug.Log("Purchasing: OnInitializeFailed InitializationFailureReason:" + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
		VerifyPurchase(args);
		// Pending keeps the transaction unconfirmed until a verification callback calls
		// ConfirmPendingPurchase. Unity IAP hands unconfirmed purchases to ProcessPurchase again
		// after a later initialisation.
		return PurchaseProcessingResult.Pending;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", 
					product.definition.storeSpecificId, failureReason));
		InvokePurchaseResultCallback(product.definition.id, false, true);
	}


	private void BuyWithVirtualCurrency(StoreItemInfo itemInfo)
    {
		if (itemInfo.TransactionType != TransactionType.VirtualCurrency)
        {
			Debug.LogError("Item can not be purchased with virtual currency.");
			return;
		}

		// When gold is short, no result is raised at all. For example, with 300 gold and a price
		// of 250, the player is charged 250 and the result is (ID, true, false).
		if (GameManager.currentGold >= itemInfo.Price)
        {
			// The cast truncates, so a price of 249.9 deducts 249.
			GameManager.AlterGold((int)(-itemInfo.Price), true, false);
			InvokePurchaseResultCallback(itemInfo.ItemID, true, false);
		}
	}

	private static void InvokePurchaseResultCallback(string productId, bool completed, bool realCurrency)
    {
		if (OnPurchaseResult != null)
        {
			OnPurchaseResult(productId, completed, realCurrency);
		}
	}

	private void Awake()
	{
		if (_instance == null)
        {
			_instance = this;
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            AndroidNativeUtility.LocaleInfoLoaded += OnAndroidLocaleLoaded;
            SA.Pattern.Singleton<AndroidNativeUtility>.Instance.LoadLocaleInfo();
		}
        else
        {
			Debug.LogError("Multiple instances of " + typeof(PurchaseManager).ToString());
			Destroy(gameObject);
		}
	}

	private void VerifyPurchase(PurchaseEventArgs args)
    {
		PaymentChannel channel = PaymentChannel.AppStore;
		Dictionary<string, string> extra = new Dictionary<string, string>();
        // On success the pending purchase is confirmed, then success is reported.
        Action callback = () => {
			
			Debug.Log("Receipt verification succeeded");
			m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
			InvokePurchaseResultCallback(args.purchasedProduct.definition.id, true, true);
		};

        Action<string> failedCallback = (reason) => {
		
			Debug.Log("Receipt verification failed: " + reason);

            // Non-consumables are confirmed even when verification fails. Failed consumables stay
            // pending.
            if(args.purchasedProduct.definition.type == ProductType.NonConsumable)
            {
                // We restore all purchase iap at the begining of the game but at the same time we buy something virtual currencies
                // If so the restore dialog is still not finish but receipt verification fail about this iap. so we are confusing
                // Here we confirm this purchase which avoids that problem
                m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
            }

			InvokePurchaseResultCallback(args.purchasedProduct.definition.id, false, true);
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.PURCHASE_INVALID));
		};

		string sign = string.Empty;
		string data = string.Empty;
        
		// In the editor, verification is skipped and success is reported at once.
		// OnPurchaseDetails is not raised.
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            callback();
            return;

		}
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {            
			channel = PaymentChannel.AppStore;
            // Unity IAP's receipt is JSON whose Payload holds the App Store receipt, which is sent
            // as receipt_data. sign stays empty on iOS.
            IDictionary dict = Json.Deserialize(args.purchasedProduct.receipt) as IDictionary;
			data = (string)dict["Payload"];
			extra.Add("receipt_data", data);
			Debug.Log("receipt_data: " + dict["Payload"]);
            
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            IDictionary dict = Json.Deserialize(args.purchasedProduct.receipt) as IDictionary;
			Debug.Log("Payload: " + dict["Payload"]);
            // On Android, Payload is itself a JSON string holding the signed purchase json and its
            // signature, hence the second parse.
            IDictionary payload = Json.Deserialize((string)dict["Payload"]) as IDictionary;
            sign = (string)payload["signature"];
            data = (string)payload["json"];
			channel = PaymentChannel.PlayStore;
			extra.Add("signature", sign);
			extra.Add("signed_data", data);

		} else {
			
			// Other platforms return without any result, so the purchase stays pending.
			Debug.LogError("Unsupported platform");
			return;
		}

		// These fields are added on both store platforms after the platform-specific receipt
		// fields.
		extra.Add("product_id", args.purchasedProduct.definition.storeSpecificId);
		extra.Add("appid", FunplusPaymentConfig.AppID);
		extra.Add("uid", FunplusSDKManager.instance.funplusID);
		extra.Add("amount", args.purchasedProduct.metadata.localizedPrice.ToString());
		extra.Add("currency_code", args.purchasedProduct.metadata.isoCurrencyCode.ToUpperInvariant());
		extra.Add("country_code", countryCode.ToUpperInvariant());

        FunPlusPaymentClient.SendData(Environment, channel, extra, callback, failedCallback);

		// Raised right after SendData is called, with the receipt data and signature, whatever the
		// verification outcome.
		if(OnPurchaseDetails != null)
        {
			OnPurchaseDetails(args.purchasedProduct, data, sign);
		}
	}

    private void OnLocaleLoaded(ISN_Locale locale)
    {
        countryCode = locale.CountryCode;
    }

    private void OnAndroidLocaleLoaded(AN_Locale locale)
    {
        countryCode = locale.CountryCode;
    }

	public PaymentEnvironment Environment
	{
		get
		{
			// FunplusPaymentConfig.AppID also reads this, so both follow
			// HostingServer.IsProduction.
			return HostingServer.IsProduction ? PaymentEnvironment.Production : PaymentEnvironment.Sandbox;      
		}
	}
}
