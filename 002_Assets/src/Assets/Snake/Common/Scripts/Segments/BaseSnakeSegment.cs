/*
 * Provides do-nothing defaults for segment controllers, so subclasses override only the hooks they
 * need; Scale always reads as one and ignores writes. OnDie stops every Animator under the
 * segment's model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Director;

public class BaseSnakeSegment : MonoBehaviour, ISnakeSegment
{
	private static List<Animator> helperAnimatorList = new List<Animator>();

	public virtual void InitializeSegment(SnakeSegment segment, SnakeSegment prevSegment)
	{

	}

	public virtual void UpdateSegmentModel(SnakeSegment segment, SnakeSegment headSegment, SnakeSegment prevSegment, SnakeSegment nextSegment = null)
	{

	}

	public virtual void OnTurned(SnakeSegment segment)
	{

	}

	public virtual bool OwnsGameObject(GameObject gameObject)
	{
		return false;
	}

	public virtual void OnEatFood()
	{

	}

	public virtual Vector3 Scale { get { return Vector3.one; } set { } }

	public virtual void OnDie(SnakeSegment segment)
	{
		// One static list is cleared and refilled on each call, so collecting the animators does
		// not allocate a new array.
		helperAnimatorList.Clear();
		segment.Model.GetComponentsInChildren<Animator>(helperAnimatorList);

		foreach (Animator animator in helperAnimatorList)
			animator.Stop();
	}
}
