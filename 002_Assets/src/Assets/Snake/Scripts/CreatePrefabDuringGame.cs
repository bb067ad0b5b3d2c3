/*
 * Each time the local player becomes ready, spawns one copy of Prefab under the object named by
 * Container, replacing any earlier copy, and removes the copy and the subscription when disabled
 * or destroyed.
 */
using UnityEngine;

public class CreatePrefabDuringGame : MonoBehaviour 
{
	public GameObject Prefab;
	public string Container;
	
	private GameObject instance;

	private void OnEnable()
	{
		SnakeEvent.OnLocalPlayerReady += OnLocalPlayerReady;
	}

	private void OnDestroy()
	{		
		SnakeEvent.OnLocalPlayerReady -= OnLocalPlayerReady;
		
		if(instance != null)
		{
			Destroy (instance);
			instance = null;
		}
	}

	private void OnDisable()
	{
		OnDestroy();
	}

	private void OnLocalPlayerReady(SnakePlayer localPlayer)
	{
		GameObject container = GameObjectUtil.FindGameObject(Container);
		if (instance != null)
			Destroy (instance);
		instance = Instantiate(Prefab);
		instance.transform.SetParent(container.transform, false);
	}
}
