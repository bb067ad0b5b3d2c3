using UnityEngine;
using Ralradex.Snake.Effect;

// A node of the snake's segment list: the logical state (position, direction, turn) and the model showing it.
public class SnakeSegment
{
	public Vector3 Position;
	public Vector3 Direction;
	public Vector3 TurnedAt;

	public SnakeSegment Next;
	public SnakeSegment Prev;
	public CornerSegment Corner;

	public GameObject Model;
	public Transform ModelTransform;
	public ISnakeSegment Controller;
	public SkinCustomization Customization;

	public void Initialize(SnakeSegment prev, GameObject prefab, Vector3 position, Vector3 direction, Transform container, int colorIndex, ref Material baseMaterial, ref Material colorMaterial)
	{
		Prev = prev;
		if (prev != null)
			prev.Next = this;

		Position = position;
		Direction = direction;
		TurnedAt = position;

		Model = GameObject.Instantiate(prefab);
		ModelTransform = Model.transform;
		ModelTransform.SetParent(container, false);

		Controller = Model.GetComponent<ISnakeSegment>();
		Customization = Model.GetComponent<SkinCustomization>();

		AssignMaterials(colorIndex, ref baseMaterial, ref colorMaterial);

		Controller.InitializeSegment(this, prev);
	}

	public void Destroy()
	{
		if (Model != null)
			GameObject.Destroy(Model);
	}

	// The snake's segments share one base material and one player colour material, so effects can tint the whole snake.
	private void AssignMaterials(int colorIndex, ref Material baseMaterial, ref Material colorMaterial)
	{
		if (colorMaterial == null)
			colorMaterial = Material.Instantiate(GameManager.GetPlayerColorMaterial(colorIndex));

		VisualEffects effects = VisualEffects.instance;
		if (effects == null)
			return;

		foreach (Renderer renderer in Model.GetComponentsInChildren<Renderer>())
		{
			Material[] materials = renderer.sharedMaterials;
			bool changed = false;

			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] == null)
					continue;

				if (materials[i].shader == effects.snakeColorShader)
				{
					materials[i] = colorMaterial;
					changed = true;
				}
				else if (materials[i].shader == effects.baseSnakeShader)
				{
					if (baseMaterial == null)
						baseMaterial = Material.Instantiate(materials[i]);

					materials[i] = baseMaterial;
					changed = true;
				}
			}

			if (changed)
				renderer.sharedMaterials = materials;
		}
	}
}
