/*
 * Stretches pooled copies of a prefab along the snake body, either one per straight run between
 * the start and end segments or a single copy on the owner segment. Begin stores the three segment
 * references and rebuilds. Each segment added or removed triggers another rebuild, which reuses
 * list entries by index and releases any left over. End returns all copies to the pool and drops
 * the references.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace Ralradex.Snake.Effect
{
    public class StretchObjectAlongSegments : BaseSnakeEffect
	{
		[Tooltip("This prefab will be instantiated and stretched along snake's body")]
		public GameObject Prefab;

		private List<Transform> objects;
		private Transform myTransform;
		/// <summary>
		/// Counts the objects placed during the current rebuild; entries at or past this index are
		/// surplus.
		/// </summary>
		private int currentIndex;
		private SnakeSegment startSegment = null;
		private SnakeSegment endSegment = null;
		private SnakeSegment ownerSegment = null;

		public override bool isActive { get { return objects != null && objects.Count > 0; } }

		public override void Begin(SnakePlayer snake, SnakeSegment owner, SnakeSegment _startSegment, SnakeSegment _endSegment)
		{
			base.Begin(snake, owner, _startSegment, _endSegment);

			// An active effect keeps its first segments, so a repeated Begin only re-enables it.
			if (isActive)
				return;

			if (objects == null)
				objects = new List<Transform>();

			startSegment = _startSegment;
			endSegment = _endSegment;
			ownerSegment = owner;

			Update();
		}

		public override void End()
		{
			base.End();

			Clear();
		}

		public override void CopyFrom(BaseSnakeEffect source)
		{
			base.CopyFrom(source);

			StretchObjectAlongSegments so = (StretchObjectAlongSegments)source;
			Prefab = so.Prefab;
		}

		/// <summary>
		/// If the owner is gone, everything is cleared and the rebuild below returns early.
		/// Otherwise a removed start or end segment is replaced by its neighbour, so the range
		/// stays on live segments.
		/// </summary>
		public override void OnSegmentDestroyed(SnakeSegment segment)
		{
			if (ownerSegment == segment)
				Clear();

			if (startSegment == segment)
				startSegment = segment.Next;

			if (endSegment == segment)
				endSegment = segment.Prev;

			Update();
		}

		public override void OnSegmentAdded(SnakeSegment segment)
		{
			Update();
		}

		/// <summary>
		/// Centres the object between begin and end, faces it along begin's direction, and
		/// stretches local z to their distance, with a minimum of 1. Example: begin (0,0,0) and end
		/// (0,0,4) give position (0,0,2) and z scale 4; if begin equals end, the scale is 1.
		/// </summary>
		private void CreateObject(SnakeSegment begin, SnakeSegment end)
		{
			Transform obj;

			if (currentIndex >= objects.Count)
			{
				obj = PoolManager.instance.GetNew(Prefab).transform;
				obj.SetParent(startSegment.ModelTransform.parent, false);
				obj.gameObject.SetActive(true);
				objects.Add(obj);
			}
			else
				obj = objects[currentIndex];

			currentIndex++;
			Vector3 size = end.Position - begin.Position;
			obj.localPosition = begin.Position + size * 0.5f;
			obj.forward = begin.Direction;
			obj.localScale = new Vector3(1, 1, Mathf.Max(1, size.magnitude));
		}

		private void Update()
		{
			if (startSegment == null && ownerSegment == null && endSegment == null)
				return;

			currentIndex = 0;

			// Any type other than ALL_SEGMENTS covers only the owner segment.
			if (affectedSegments == SnakeEffectType.ALL_SEGMENTS)
				EnumerateStraightSegments(startSegment, endSegment, CreateObject);
			else
				CreateObject(ownerSegment, ownerSegment);

			RemoveUnusedObjects();
		}

		private void Clear()
		{
			if (objects != null)
			{
				foreach (Transform obj in objects)
					PoolManager.instance.Release(Prefab, obj);

				objects.Clear();
			}

			currentIndex = 0;
			ownerSegment = null;
			startSegment = null;
			endSegment = null;
		}

		private void RemoveUnusedObjects()
		{
			if(currentIndex >= objects.Count)
				return;

			// Releases the trailing entries from the back, then trims the list. Example: 5 objects
			// with 3 used releases indices 4 and 3.
			for (int i = objects.Count - 1; i >= currentIndex; i--)
				PoolManager.instance.Release(Prefab, objects[i]);

			objects.RemoveRange(currentIndex, objects.Count - currentIndex);
		}
	}
}
