/*
 * Holds one body section's model and an optional connector copy, and lays both out for a clipped
 * length. Initialize records the model's original local scale and position and the combined
 * renderer bounds. Update scales the model along z to the clipped size and places it ahead of a
 * given point. When the clipped size is shorter than the bounds depth, Update also shows a
 * connector facing another direction to fill the gap.
 */
using UnityEngine;

internal class SectionInfo
{
	public GameObject Model;
	public Transform ModelTransform;
	public Bounds Bounds;
	public GameObject ConnectorModel;
	public Transform ConnectorTransform;
	public Vector3 mCurrentScale = Vector3.one;
	public Vector3 mConnectorScale = Vector3.one;
	private Vector3 mOriginalScale;
	private Vector3 mOriginalPosition;

	private static Vector3 sHelperVec3;

	public void Initialize(GameObject model)
	{
		Model = model;
		ModelTransform = model.transform;
		mOriginalScale = ModelTransform.localScale;
		mOriginalPosition = ModelTransform.localPosition;

		// Get the size of the model, excluding child objects (like eyes)
		Bounds = new Bounds();
		foreach (Renderer renderer in Model.GetComponentsInChildren<Renderer>())
		{
			// Until size.x becomes nonzero, each renderer replaces the bounds instead of being
			// added to them, so the empty default box does not anchor the result at the origin.
			if (Bounds.size.x == 0)
				Bounds = renderer.bounds;
			else
				Bounds.Encapsulate(renderer.bounds);
		}
	}

	public void CreateConnector()
	{
		ConnectorModel = GameObject.Instantiate(Model);
		ConnectorModel.name = "Connector";
		ConnectorTransform = ConnectorModel.transform;
		ConnectorTransform.parent = ModelTransform.parent;
	}

	public void DisableConnector()
	{
		ConnectorModel.SetActive(false);
	}

	public void Update(float clippedSize, Vector3 position, Vector3 direction, Vector3 connectorDirection, SnakeSegment segment, Vector3 scaleOffset)
	{
		sHelperVec3.Set(mOriginalScale.x, mOriginalScale.y, clippedSize);
		ModelTransform.forward = direction;
		mCurrentScale = sHelperVec3;
		ModelTransform.localScale = Vector3.Scale(scaleOffset, mCurrentScale);
		// The model centre sits half the clipped length ahead of position, with y offset by the
		// original height. Example: position (0,0,0), direction +z and clipped size 0.6 give a
		// centre at z 0.3.
		sHelperVec3 = position + direction * sHelperVec3.z * 0.5f;
		sHelperVec3.y = position.y + mOriginalPosition.y;
		ModelTransform.localPosition = sHelperVec3;

		// Example: a bounds depth of 1 with a clipped size of 0.6 leaves a 0.4 gap, so the
		// connector length becomes 0.4 plus extents.x.
		if (Bounds.size.z - clippedSize > 0)
		{
			if (ConnectorModel == null)
				CreateConnector();
			else if (!ConnectorModel.activeSelf)
				ConnectorModel.SetActive(true);
		
			ConnectorTransform.forward = connectorDirection;
			sHelperVec3.Set(mOriginalScale.x, mOriginalScale.y, Bounds.size.z - clippedSize + Bounds.extents.x);
			mConnectorScale = sHelperVec3;
			ConnectorTransform.localScale = Vector3.Scale(scaleOffset, mConnectorScale);
			// Centring the connector back along connectorDirection by half its scaled length minus
			// extents.x makes it run from the gap up to extents.x beyond position.
			sHelperVec3 = position - connectorDirection * (ConnectorTransform.localScale.z * 0.5f - Bounds.extents.x);
			sHelperVec3.y = position.y + mOriginalPosition.y;
			ConnectorTransform.localPosition = sHelperVec3;
		}
	}
}
