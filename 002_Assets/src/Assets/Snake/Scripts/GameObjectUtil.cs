using UnityEngine;

public static class GameObjectUtil
{
	public static GameObject FindGameObject(string name)
	{
		return GameObject.Find(name);
	}
}
