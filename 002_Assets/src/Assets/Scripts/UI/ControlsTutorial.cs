using System;
using UnityEngine;

// Controls tutorial panel shown before the first round; it is completed once the player steers
public class ControlsTutorial : MonoBehaviour
{
	public static event Action OnCompleted;

	private static ControlsTutorial mInstance;

	void Awake()
	{
		mInstance = this;
		gameObject.SetActive(false);
	}

	public static void StartTutorial()
	{
		if (mInstance == null)
		{
			Complete();
			return;
		}
		mInstance.gameObject.SetActive(true);
	}

	void Update()
	{
		if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow) ||
			Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) ||
			Input.GetMouseButtonUp(0) || Input.touchCount > 0)
		{
			gameObject.SetActive(false);
			Complete();
		}
	}

	private static void Complete()
	{
		if (OnCompleted != null)
		{
			OnCompleted();
		}
	}
}
