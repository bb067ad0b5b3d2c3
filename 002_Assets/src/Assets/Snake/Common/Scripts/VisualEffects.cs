using System.Collections;
using UnityEngine;

// The game's shared visual settings (snake shaders, colours) and one-shot effects (explosions, particles).
public class VisualEffects : MonoBehaviour
{
	public static VisualEffects instance { get; private set; }

	public Shader baseSnakeShader;
	public Shader baseSnakeShaderTinted;
	public Shader baseSnakeShaderAdditiveTinted;
	public Shader snakeColorShader;
	public Shader snakeColorShaderAdditiveTinted;

	public Color TurboFlashColor = Color.white;
	public Color waterColor = Color.white;

	public GameObject defaultTurboEffect;
	public GameObject VoxelExplosionPrefab;
	public GameObject ExclamationMarkPrefab;
	public GameObject WaterRipplePrefab;
	public GameObject CoinParticlesPrefab;
	public GameObject SkinPurchaseParticlesPrefab;

	public float EffectLifetime = 2f;

	public static void CreateVoxelExplosionAt(Vector3 position, Color color)
	{
		Transform effect = instance.Spawn(instance.VoxelExplosionPrefab, position);
		Renderer renderer = effect.GetComponentInChildren<Renderer>();
		if (renderer != null)
			renderer.material.color = color;
	}

	public static void CreateExclamationMark(Vector3 position)
	{
		instance.Spawn(instance.ExclamationMarkPrefab, position);
	}

	public static void CreateWaterRipple(Vector3 position, int size)
	{
		Transform effect = instance.Spawn(instance.WaterRipplePrefab, position);
		effect.localScale = Vector3.one * size;
	}

	public static void ShowCoinParticles(Vector3 from, Vector3 to)
	{
		Transform effect = instance.Spawn(instance.CoinParticlesPrefab, from);
		ParticleAttractor attractor = effect.GetComponent<ParticleAttractor>();
		if (attractor != null)
			attractor.target = to;
	}

	public static void ShowSkinPurchaseParticles(Vector3 position)
	{
		instance.Spawn(instance.SkinPurchaseParticlesPrefab, position);
	}

	private Transform Spawn(GameObject prefab, Vector3 position)
	{
		Transform effect = PoolManager.instance.GetNew(prefab);
		effect.SetParent(transform, false);
		effect.position = position;
		effect.gameObject.SetActive(true);
		StartCoroutine(ReleaseLater(prefab, effect));
		return effect;
	}

	private IEnumerator ReleaseLater(GameObject prefab, Transform effect)
	{
		yield return new WaitForSeconds(EffectLifetime);

		PoolManager.instance.Release(prefab, effect);
	}

	private void Awake()
	{
		instance = this;
	}
}
