namespace Ralradex.Snake.Effect
{
	public enum SnakeEffectType
	{
		PARTIAL,
		ALL_SEGMENTS
	}
}
