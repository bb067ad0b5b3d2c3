/// <summary>
/// Supplies the app ID sent with purchase verification. AppID reads
/// PurchaseManager.instance.Environment, so PurchaseManager must have run Awake first. It returns
/// the Play Store production constant for Production and the Play Store sandbox constant otherwise.
/// </summary>
public static class FunplusPaymentConfig
{
    private const string PlayStoreSandbox = "PLAYSTORE_SANDBOX_APP_ID";
    private const string PlayStoreProduction = "PLAYSTORE_PRODUCTION_APP_ID";
    private const string AppStoreSandbox = "APPSTORE_SANDBOX_APP_ID";
    private const string AppStoreProduction = "APPSTORE_PRODUCTION_APP_ID";

    public static string AppID
    {
        get
        {
            return PurchaseManager.instance.Environment == FunPlus.Payment.PaymentEnvironment.Production ? PlayStoreProduction : PlayStoreSandbox;
        }
    }
}
