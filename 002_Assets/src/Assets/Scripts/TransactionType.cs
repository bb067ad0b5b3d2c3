// How a store item is paid: with gold (virtual currency) or with real money (in-app purchase).
public enum TransactionType
{
	VirtualCurrency,
	InAppPurchase
}
