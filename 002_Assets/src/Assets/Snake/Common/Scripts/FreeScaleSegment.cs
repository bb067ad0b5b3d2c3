using UnityEngine;

/// <summary>
/// Stretches the model along z to fill the track, and uses a cloned connector to fill gaps at
/// turns. Lengths are in block units, where 0.5 is half a block.
/// </summary>
public class FreeScaleSegment : BaseSnakeSegment
{
	private Bounds mModelBounds;
	public GameObject mConnectorModel;
	private Transform mConnectorTransform;
	private Vector3 mConnectorScale = Vector3.one;
	private Vector3 mCurrentScale = Vector3.one;
	private Vector3 mScaleOffset = Vector3.one;

	private static Vector3 sHelperVec3;

	public override void InitializeSegment(SnakeSegment segment, SnakeSegment prevSegment)
	{
		// Get the size of the model, excluding child objects (like eyes)
		mModelBounds = new Bounds();
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			// The first renderer seeds the bounds. Otherwise new Bounds() would pull the origin
			// into the box.
			if (mModelBounds.size.x == 0)
				mModelBounds = renderer.bounds;
			else
				mModelBounds.Encapsulate(renderer.bounds);
		}

		// Set initial transform
		segment.ModelTransform.localPosition = segment.Position;
		segment.ModelTransform.forward = segment.Direction;
		mCurrentScale = segment.ModelTransform.localScale;
		mScaleOffset = Vector3.one;
	}

	public override void OnTurned(SnakeSegment segment)
	{
	}

	public override void UpdateSegmentModel(SnakeSegment segment, SnakeSegment headSegment, SnakeSegment prevSegment, SnakeSegment nextSegment = null)
	{
		// Read before any branch. It is only used when the previous segment has turned.
		bool prevSegmentIsFixed = prevSegment != null && prevSegment.Controller is FixedSegment;

		if (prevSegment == null || segment.Direction == prevSegment.Direction)
		{
			// No turn.
			if (nextSegment == null || segment.Direction == nextSegment.Direction)
			{
				// Set position to base position. No need for scaling.
				segment.ModelTransform.localPosition = segment.Position;
				segment.ModelTransform.forward = segment.Direction;
				mCurrentScale = Vector3.one;

				// And remove any connectors.
				if (mConnectorTransform != null && mConnectorModel.activeSelf)
					mConnectorModel.SetActive(false);
			}
			else
			{
				// We are standing on a turn. Clip the end.
				float blockLength = prevSegment != null ? Vector3.Distance(prevSegment.Position, segment.TurnedAt) : 0.5f;
				// For example, blockLength 1.2 gives z 0.7. A blockLength of 1.5 or more gives 1.
				// With no previous segment, blockLength is 0.5, so z is 0.
				sHelperVec3.Set(1, 1, Mathf.Min(1f, blockLength - 0.5f));
				mCurrentScale = sHelperVec3;
				// Pulled back from the previous position by half its length plus half a block, so
				// the clipped end meets the turn.
				segment.ModelTransform.localPosition = prevSegment != null ? prevSegment.Position - segment.Direction * (sHelperVec3.z * 0.5f + 0.5f) : segment.Position;
				segment.ModelTransform.forward = segment.Direction;

				// In case of turning, we need to add a connecting segment that expands the head even more.
				if (blockLength < 1.5f + mModelBounds.extents.x)
				{
					// nextSegment is not null here, because this branch runs only when it differs
					// in direction.
					CreateConnector(nextSegment.Direction, segment.ModelTransform.parent);
					sHelperVec3.Set(1, 1, 1f - blockLength + 0.5f + mModelBounds.extents.x);
					mConnectorScale = sHelperVec3;
					mConnectorTransform.localPosition = segment.TurnedAt - nextSegment.Direction * (sHelperVec3.z * 0.5f - mModelBounds.extents.x);
					mConnectorTransform.forward = nextSegment.Direction;
				}
				else if (mConnectorTransform != null && mConnectorModel.activeSelf)
					mConnectorModel.SetActive(false);
			}
		}
		else
		{
			bool needConnector = false;
			float blockLength = Vector3.Distance(prevSegment.TurnedAt, segment.Position);

			// We need a connecting segment. This can happen either because we are walking up the second
			// part of a turn, or, because the first segment doesn't completely cover the open space between
			// the snake part and the turn. This open space occurs if the turn happened after node's track
			// time and prootuded from there into the world (makes all segments added to the head even bigger by
			// the offset amount since we are using linear interpolation between the start and end positions..
			if (blockLength < 0.5f)
			{
				needConnector = true;
				CreateConnector(prevSegment.Direction, segment.ModelTransform.parent);
				sHelperVec3.Set(1, 1, 0.5f - blockLength + mModelBounds.extents.x);
				mConnectorScale = sHelperVec3;
				mConnectorTransform.localPosition = prevSegment.TurnedAt + prevSegment.Direction * (sHelperVec3.z * 0.5f - mModelBounds.extents.x);
			}

			// Hides the connector when this branch did not need one. The double-turn branch below
			// may show it again.
			if (!needConnector && mConnectorTransform != null && mConnectorModel.activeSelf)
				mConnectorModel.SetActive(false);

			if (nextSegment == null || nextSegment.Direction == segment.Direction)
			{
				// We are on the turn, and next node is not a turn. Clip the segment from prev turning point.
				float bonus = 0f;
				float diff = Vector3.Distance(prevSegment.TurnedAt, prevSegment.Position);

				// A positive diff means the previous segment has already moved past its turn
				// point.
				if (diff > 0)
				{
					sHelperVec3.Set(1, 1, 0.5f + Vector3.Distance(segment.Position, prevSegment.TurnedAt));

					// Behind a fixed segment, the model is lengthened by extents.x and shifted so
					// it reaches under the fixed model.
					if (prevSegmentIsFixed)
					{
						sHelperVec3.z += mModelBounds.extents.x;
						bonus = -mModelBounds.extents.x;
					}

					segment.ModelTransform.localPosition = prevSegment.TurnedAt - segment.Direction * (sHelperVec3.z * 0.5f + bonus);
				}
				else
				{
					sHelperVec3.Set(1, 1, Vector3.Distance(prevSegment.TurnedAt, segment.Position) + 0.5f);
					segment.ModelTransform.localPosition = prevSegment.TurnedAt - segment.Direction * (sHelperVec3.z * 0.5f);
				}

				segment.ModelTransform.forward = segment.Direction;
				mCurrentScale = sHelperVec3;
			}
			else if (nextSegment != null)
			{
				// We are on a turn, but the next node is a turn as well. We need to clip both ends.
				float turnLength = Mathf.Min(Vector3.Distance(segment.Position, segment.TurnedAt), 0.5f);

				sHelperVec3.Set(1, 1, Vector3.Distance(prevSegment.TurnedAt, segment.Position) + turnLength + mModelBounds.extents.x);
				mCurrentScale = sHelperVec3;
				segment.ModelTransform.localPosition = prevSegment.TurnedAt - segment.Direction * (sHelperVec3.z * 0.5f - mModelBounds.extents.x);
				segment.ModelTransform.forward = segment.Direction;

				if (turnLength < 0.5f)
				{
					CreateConnector(nextSegment.Direction, segment.ModelTransform.parent);
					sHelperVec3.Set(1, 1, 0.5f - turnLength + mModelBounds.extents.x);
					mConnectorScale = sHelperVec3;
					mConnectorTransform.localPosition = segment.TurnedAt - nextSegment.Direction * (sHelperVec3.z * 0.5f - mModelBounds.extents.x);
				}
			}
			else
			{
				// We are ahead of a turn. Clip the end.
				sHelperVec3.Set(1, 1, 0.5f + mModelBounds.extents.x);
				mCurrentScale = sHelperVec3;
				segment.ModelTransform.localPosition = segment.TurnedAt - segment.Direction * mModelBounds.extents.x;
				segment.ModelTransform.forward = segment.Direction;
			}

		}

		// Apply scaling to model.
		segment.ModelTransform.localScale = Vector3.Scale(mCurrentScale, mScaleOffset);

		// Connector scale is refreshed even when the connector is hidden.
		if (mConnectorTransform != null)
			mConnectorTransform.localScale = Vector3.Scale(mConnectorScale, mScaleOffset);
	}

	public override bool OwnsGameObject(GameObject go)
	{
		// Lets callers recognise the connector as belonging to this segment.
		return mConnectorModel == go;
	}

	public override Vector3 Scale
	{
		get { return mScaleOffset; }
		set { mScaleOffset = value; }
	}

	// Creates the secondary object to clip the edges for turns. direction for clipping depends on
	// if we need to reshape the object for its own turn or the next object's turn.
	// HACK! This is very context dependent, which can be dangerous
	private void CreateConnector(Vector3 direction, Transform parent)
	{
		if (mConnectorModel == null)
		{
			// The connector is a full clone of this object, made once and reused afterwards.
			mConnectorModel = Instantiate(gameObject);
			mConnectorModel.name = "Connector";
			mConnectorTransform = mConnectorModel.transform;
			mConnectorTransform.parent = parent;
		}

		if (!mConnectorModel.activeSelf)
			mConnectorModel.SetActive(true);

		mConnectorTransform.forward = direction;
	}

	/// <summary>
	/// The connector is not a child of this object, so it has to be destroyed here.
	/// </summary>
	private void OnDestroy()
	{
		Destroy(mConnectorModel);
		mConnectorModel = null;
	}
}
