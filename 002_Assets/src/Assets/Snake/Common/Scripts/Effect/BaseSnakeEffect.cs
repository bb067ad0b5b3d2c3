/*
 * Provides the shared lifecycle for snake effects: Begin enables the component, End raises OnEnd
 * and then disables it, and CopyFrom carries the sound and segment mode to another instance.
 * Subclasses override the empty segment hooks, and EnumerateStraightSegments breaks a linked run
 * of segments into straight stretches for them to work on.
 */
using UnityEngine;

namespace Ralradex.Snake.Effect {
    public delegate void StartEndSegmentsCallback(SnakeSegment startSegment, SnakeSegment endSegment);

	public abstract class BaseSnakeEffect : MonoBehaviour, ISnakeEffect
	{
		public event System.Action<BaseSnakeEffect> OnEnd;

		public AudioClip SoundEffect;

		public SnakeEffectType affectedSegments = SnakeEffectType.PARTIAL;

		public SnakeEffectType type { get { return affectedSegments; } set { affectedSegments = value; } }

		public virtual bool isActive { get { return false; } }

		public virtual void Begin(SnakePlayer snake, SnakeSegment owner, SnakeSegment startSegment, SnakeSegment endSegment)
		{
			enabled = true;
		}

		/// <summary>
		/// OnEnd is raised before enabled is cleared, so handlers still see the effect as enabled.
		/// </summary>
		public virtual void End()
		{
			if (OnEnd != null)
				OnEnd(this);

			enabled = false;
		}

		public virtual void CopyFrom(BaseSnakeEffect source)
		{
			SoundEffect = source.SoundEffect;
			affectedSegments = source.affectedSegments;
		}

		public virtual void OnSegmentDestroyed(SnakeSegment segment)
		{

		}

		public virtual void OnSegmentAdded(SnakeSegment segment)
		{

		}

		/// <summary>
		/// Walks Next links from startSegment up to, but not including, endSegment and calls
		/// callback once for each run of equal Direction. A run closes at the segment before a
		/// direction change or at the last visited segment. Example: directions A, A, B with a null
		/// end give (s0, s1), then (s2, s2). If startSegment equals endSegment, nothing is
		/// reported.
		/// </summary>
		public void EnumerateStraightSegments(SnakeSegment startSegment, SnakeSegment endSegment, StartEndSegmentsCallback callback)
		{
			SnakeSegment segment = startSegment;
			Vector3 direction = segment.Direction;
			SnakeSegment straightLineStart = startSegment;

			while (segment != null && segment != endSegment)
			{
				if (segment.Direction != direction)
				{
					callback(straightLineStart, segment.Prev);
					straightLineStart = segment;
					direction = segment.Direction;
				}

				if (segment.Next == endSegment || segment.Next == null)
					callback(straightLineStart, segment);

				segment = segment.Next;
			}
		}
	}
}
