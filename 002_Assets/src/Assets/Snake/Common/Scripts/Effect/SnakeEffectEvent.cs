namespace Ralradex.Snake.Effect
{
	public enum SnakeEffectEvent
	{
		Turbo,
		Kill,
		Death
	}
}
