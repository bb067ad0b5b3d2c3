[System.Flags]
public enum TurboInputFlags
{
	None = 0,
	Keyboard = 1,
	Touch = 2
}
