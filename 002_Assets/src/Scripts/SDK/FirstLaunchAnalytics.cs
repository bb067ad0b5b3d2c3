using UnityEngine;

/// <summary>
/// Sends the first launch BI event once and marks the launch in PlayerPrefs (read by GameManager.IsFirstLaunch).
/// </summary>
public static class FirstLaunchAnalytics
{
	public static void Init ()
	{
		if (PlayerPrefs.GetInt (GameManager.FirstLaunchKey, 0) == 1) {
			return;
		}

		FunplusDataEvent firstLaunchEvent = new FunplusDataEvent ();
		firstLaunchEvent.SetName ("first_launch");
		firstLaunchEvent.AddDimensionsProperty ("platform", Application.platform.ToString ());
		firstLaunchEvent.Send ();

		PlayerPrefs.SetInt (GameManager.FirstLaunchKey, 1);
	}
}
