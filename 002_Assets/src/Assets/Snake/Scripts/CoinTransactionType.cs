public enum CoinTransactionType
{
	PLAY,
	SLOTS,
	BUY,
	GIFT,
	VIDEO,
	SHOP
}
