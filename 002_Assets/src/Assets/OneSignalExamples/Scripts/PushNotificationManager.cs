/*
 * Component whose Start, guarded by a local flag, initialises OneSignal push messaging.
 */
using UnityEngine;

public class PushNotificationManager : MonoBehaviour
{
	void Start()
	{
		bool active = false;
		if (!active) return;

		OneSignal.Init("ONESIGNAL_APP_ID", "GOOGLE_PROJECT_NUMBER", null, true);
	}
}
