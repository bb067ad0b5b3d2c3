public enum FreeGiftType
{
	Gold,
	Skin
}
