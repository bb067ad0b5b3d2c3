using UnityEngine;
using System.Collections;


class AnimateTiledTexture : MonoBehaviour
{
	public int columns = 2;
	public int rows = 2;
	public float framesPerSecond = 10f;

	[Tooltip("Set to -1 for random start frame")]
	public int startFrame = -1;

	int index;
	MeshRenderer renderer;

	public int GetFrameCount ()
	{
		return rows * columns;
	}

	public float GetDuration ()
	{
		return (1f / framesPerSecond) * GetFrameCount ();
	}

	void OnEnable ()
	{
		index = startFrame == -1 ? Random.Range (0, rows * columns) : startFrame;

		Vector2 size = new Vector2 (1f / columns, 1f / rows);
		renderer = GetComponent<MeshRenderer> ();
		renderer.material.SetTextureScale ("_MainTex", size);

		UpdateTexture ();
		StartCoroutine (updateTiling ());
	}

	void OnValidate ()
	{
		startFrame = Mathf.Clamp (startFrame, -1, GetFrameCount () - 1);
	}

	IEnumerator updateTiling ()
	{
		int numFrames = GetFrameCount ();
		float interval = (1f / framesPerSecond);

		while (true) {
			yield return new WaitForSeconds (interval);

			index++;
			if (index >= numFrames) {
				index = 0;
			}

			UpdateTexture ();
		}
	}

	void UpdateTexture ()
	{
		Vector2 offset = new Vector2 (((float)index / (float)columns) - (index / columns), 
			                 (float)(rows - 1 - index / columns) / (float)rows);
		renderer.material.SetTextureOffset ("_MainTex", offset);
	}
}
