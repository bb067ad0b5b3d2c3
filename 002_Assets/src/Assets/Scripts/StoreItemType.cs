public enum StoreItemType
{
	Consumable,
	NonConsumable
}
