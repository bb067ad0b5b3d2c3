// Stand-in for the OneSignal push SDK (1.x API): no push service here; Init only prints what it was given.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
	{
		Debug.Log("OneSignal: init app " + appId + " (project " + googleProjectNumber + "): no push service here");
	}
}
