namespace Ralradex.Snake.Effect
{
	public interface ISnakeEffect
	{
		SnakeEffectType type { get; set; }
		bool isActive { get; }

		void Begin(SnakePlayer snake, SnakeSegment owner, SnakeSegment startSegment, SnakeSegment endSegment);
		void End();
		void OnSegmentDestroyed(SnakeSegment segment);
		void OnSegmentAdded(SnakeSegment segment);
	}
}
