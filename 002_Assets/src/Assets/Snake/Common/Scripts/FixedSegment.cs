/*
 * Drives a rigid segment model. Each update moves the model to the segment position and points
 * RotateTarget along the segment direction, unless a turn rotation is playing. OnTurned starts a
 * slerp to the new heading, which Update advances over ROTATION_DURATION seconds. OnEatFood
 * triggers a squash-and-stretch on the first child through the ScaleAndRevert component added in
 * Awake.
 */
using UnityEngine;

public class FixedSegment : BaseSnakeSegment
{
	public const float ROTATION_DURATION = 0.17f;
	public Transform RotateTarget = null;
	public bool mRotating = false;
	private float mRotationTime = 0;
	private Quaternion mStartRotation = Quaternion.identity;
	private Quaternion mTargetRotation = Quaternion.identity;
	private Vector3 mScale = Vector3.one;
	private ScaleAndRevert mScaleAndRevert;

	public override void OnTurned(SnakeSegment segment)
	{
		mRotating = true;
		mStartRotation = RotateTarget.localRotation;
		// Atan2(x, z) gives the yaw about Y for the direction; for example, direction (1,0,0)
		// gives 90 degrees.
		mTargetRotation = Quaternion.Euler(0, Mathf.Atan2(segment.Direction.x, segment.Direction.z) * Mathf.Rad2Deg, 0);
		mRotationTime = 0;
	}

	/// <summary>
	/// One shared scratch vector, reused instead of building a new one on each call.
	/// </summary>
	private static Vector3 sHelperVec1;

	public override void OnEatFood()
	{
		sHelperVec1.Set(1.2f, 2f, 1f);
		mScaleAndRevert.Activate(sHelperVec1, 0.2f, Vector3.one);
	}

	public override void InitializeSegment(SnakeSegment segment, SnakeSegment prevSegment)
	{
		RotateTarget.forward = segment.Direction;
		segment.ModelTransform.localPosition = segment.Position;
	}

	public override void UpdateSegmentModel(SnakeSegment segment, SnakeSegment headSegment, SnakeSegment prevSegment, SnakeSegment nextSegment = null)
	{
		// While a turn is playing, the direction write is skipped so it does not override the
		// slerp.
		if (!mRotating)
			RotateTarget.forward = segment.Direction;

		segment.ModelTransform.localPosition = segment.Position;
		segment.ModelTransform.localScale = mScale;
	}

	public override bool OwnsGameObject(GameObject go)
	{
		return false;
	}

	public override Vector3 Scale
	{
		get { return mScale; }
		set { mScale = value; }
	}

	private void Update()
	{
		if (mRotating)
		{
			mRotationTime += Time.deltaTime;

			// Slerp clamps t at 1, so the last frame lands exactly on the target even when the
			// time overshoots.
			RotateTarget.localRotation = Quaternion.Slerp(mStartRotation, mTargetRotation, mRotationTime / ROTATION_DURATION);

			if (mRotationTime >= ROTATION_DURATION)
				mRotating = false;
		}
	}

	private void Awake()
	{
		mScaleAndRevert = transform.GetChild(0).gameObject.AddComponent<ScaleAndRevert>();
	}
}
