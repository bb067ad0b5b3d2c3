/*
 * Places one pooled prefab instance on each segment from the start segment to the tail, and moves
 * each instance to its segment's position every frame. SegmentObject pairs an instance with its
 * segment. Begin fills the list, OnSegmentAdded and OnSegmentDestroyed keep it in step with the
 * body, and End (or an elapsed Duration) returns every instance to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ralradex.Snake.Effect {
	public class SegmentObject
	{
		public Transform ObjectTransform;
		public SnakeSegment Segment;

		public void Update()
		{
			ObjectTransform.position = Segment.Position;
		}
	}

	public class ObjectPerSegment : BaseSnakeEffect
	{
		public GameObject Prefab;
		public float Duration;
		public bool RandomRotation;
		public bool OnlyFourDirections;

		private List<SegmentObject> objects;
		private Transform myTransform;
		private float startTime = -1;

		public override bool isActive { get { return objects != null && objects.Count > 0; } }

		/// <summary>
		/// A second Begin while objects exist returns early, so the timer is not restarted and no
		/// duplicates spawn. The endSegment argument is not used; the walk always runs to the tail.
		/// </summary>
		public override void Begin(SnakePlayer snake, SnakeSegment owner, SnakeSegment startSegment, SnakeSegment endSegment)
		{
			base.Begin(snake, owner, startSegment, endSegment);

			if (objects == null)
				objects = new List<SegmentObject>();

			if (objects.Count > 0)
				return;

			startTime = Time.time;

			for (SnakeSegment segment = startSegment; segment != null; segment = segment.Next)
				CreateObject(segment);
		}

		/// <summary>
		/// CreateObject parents new instances to this cached transform, so it must be set before
		/// Begin.
		/// </summary>
		private void Awake()
		{
			myTransform = transform;
		}

		public override void End()
		{
			base.End();

			DestroyObjects();
		}

		/// <summary>
		/// Instances are matched by segment reference. A segment that has no object is ignored.
		/// </summary>
		public override void OnSegmentDestroyed(SnakeSegment segment)
		{
			int index = FindBySegment(segment);

			if (index >= 0)
			{
				PoolManager.instance.Release(Prefab, objects[index].ObjectTransform);
				objects.RemoveAt(index);
			}
		}

		public override void OnSegmentAdded(SnakeSegment segment)
		{
			CreateObject(segment);
		}

		public override void CopyFrom(BaseSnakeEffect source)
		{
			base.CopyFrom(source);

			ObjectPerSegment so = (ObjectPerSegment)source;
			Prefab = so.Prefab;
			Duration = so.Duration;
			RandomRotation = so.RandomRotation;
			OnlyFourDirections = so.OnlyFourDirections;
		}

		private void CreateObject(SnakeSegment segment)
		{
			Transform newInstance = PoolManager.instance.GetNew(Prefab);

			if (RandomRotation)
			{
				float angle;

				// Integer Random.Range excludes its upper bound, so this gives 0, 90, 180 or 270
				// degrees; the other branch gives whole degrees from 0 to 359.
				if (OnlyFourDirections)
					angle = UnityEngine.Random.Range(0, 4) * 90;
				else
					angle = UnityEngine.Random.Range(0, 360);

				newInstance.localRotation = Quaternion.Euler(0, angle, 0);
			}

			SegmentObject segObj = new SegmentObject();
			segObj.ObjectTransform = newInstance;
			segObj.Segment = segment;
			// SetParent with false keeps the instance's local values. The immediate Update then
			// moves it onto its segment, so it never shows at its previous pooled position.
			segObj.ObjectTransform.SetParent(myTransform, false);
			objects.Add(segObj);
			newInstance.gameObject.SetActive(true);
			segObj.Update();
		}

		private void Update()
		{
			if (objects != null)
			{
				foreach (SegmentObject obj in objects)
					obj.Update();

				// A Duration of zero or less means no timeout. Example: Duration 5 with startTime
				// 10 ends the effect on the first frame after time 15.
				if (Duration > 0 && Time.time - startTime > Duration)
					End();
			}
		}

		private void DestroyObjects()
		{
			foreach (SegmentObject obj in objects)
				PoolManager.instance.Release(Prefab, obj.ObjectTransform);

			objects.Clear();
		}

		private int FindBySegment(SnakeSegment segment)
		{
			for (int i = 0; i < objects.Count; i++)
				if (objects[i].Segment == segment)
					return i;

			return -1;
		}
	}
}
