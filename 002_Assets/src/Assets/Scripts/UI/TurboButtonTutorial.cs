using UnityEngine;

// Hint about the turbo button, shown once (the first time it matters) for a few seconds
public class TurboButtonTutorial : MonoBehaviour
{
	private const string CompletedKey = "TurboButtonTutorial";
	private const float ShowDuration = 4f;

	private static TurboButtonTutorial mInstance;
	private float mHideTime;

	void Awake()
	{
		mInstance = this;
		gameObject.SetActive(false);
	}

	public static void ShowIfNotCompleted()
	{
		if (mInstance == null || PlayerPrefs.GetInt(CompletedKey, 0) != 0)
		{
			return;
		}
		PlayerPrefs.SetInt(CompletedKey, 1);
		mInstance.mHideTime = Time.time + ShowDuration;
		mInstance.gameObject.SetActive(true);
	}

	void Update()
	{
		if (Time.time >= mHideTime)
		{
			gameObject.SetActive(false);
		}
	}
}
