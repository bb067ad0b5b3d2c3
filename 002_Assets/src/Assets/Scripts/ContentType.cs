// What a store item gives.
public enum ContentType
{
	Skin,
	GoldPack,
	RemoveAds
}
