using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SA.Pattern;
#if UNITY_IPHONE
using UnityEngine.iOS;
#endif

public class LocalNotificationManager : MonoBehaviour
{
	private const string GameTipsKey = "GameTipsNotifications";
	private const float SecretsIntervalSecs = 24.0f * 3600.0f;
	private const float InactivityNotificationIntervalSec = 48.0f * 3600.0f;

	private static LocalNotificationManager _instance;

	public static LocalNotificationManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static readonly StringKeys[] GameTipsStringList = new StringKeys[]
	{
		StringKeys.SECRET_NOTIF_1,
		StringKeys.SECRET_NOTIF_2,
		StringKeys.SECRET_NOTIF_3,
		StringKeys.SECRET_NOTIF_4,
		StringKeys.SECRET_NOTIF_5,
		StringKeys.SECRET_NOTIF_6,
		StringKeys.SECRET_NOTIF_7
    };

	private void Awake()
	{
		if(_instance == null)
			_instance = this;
		else
            Debug.LogError("Multiple instances of " + this.GetType());
	}

	private void Start()
	{
		CreateGameTipsNotifications();
	}

	private void OnApplicationFocus(bool focus)
	{
		if(_instance == null)
			return;
		
		if(focus)
			DeleteInactivityNotification();
		else
			CreateInactivityNotification();
	}

	public void CreateFreeGiftNotification(float delaySeconds)
	{
		DeleteFreeGiftNotification();

		ScheduleNotification(119, LocaleManager.instance.GetString(StringKeys.FREE_GIFT_NOTIF_TITLE), LocaleManager.instance.GetString(StringKeys.FREE_GIFT_NOTIF), delaySeconds, NotificationRepeatInterval.None);
	}

	public void DeleteFreeGiftNotification()
	{
		DeleteNotification(119);
	}

	public void CreateLeaderboardNotification(float delaySeconds)
	{
		DeleteLeaderboardNotification();

		ScheduleNotification(123, LocaleManager.instance.GetString(StringKeys.LEADERBOARD_NOTIF_TITLE), LocaleManager.instance.GetString(StringKeys.LEADERBOARD_NOTIF), delaySeconds, NotificationRepeatInterval.Weekly);
	}

	public void DeleteLeaderboardNotification()
	{
		DeleteNotification(123);
	}

	private void CreateGameTipsNotifications()
	{
		if (PlayerPrefs.GetInt(GameTipsKey, 0) == 1)
			return;
        
		ClearAllScheduledNotifications();

		// Create notifications for the secrets in the leaderboards.
		for(int i = 0; i < GameTipsStringList.Length; ++i)
		{
			ScheduleNotification(112 + i, string.Format(LocaleManager.instance.GetString(StringKeys.SECRET_NOTIF_TITLE), i + 1), LocaleManager.instance.GetString(GameTipsStringList[i]), SecretsIntervalSecs * (i+1), NotificationRepeatInterval.None);
		}

		PlayerPrefs.SetInt(GameTipsKey, 1);
	}

	private void ScheduleNotification(int id, string title, string message, float seconds, NotificationRepeatInterval repeatInterval)
	{
        var builder = new AndroidNotificationBuilder(id, title, message, (int)Mathf.Ceil(seconds));
        builder.SetLargeIcon("ic_onesignal_large_icon_default");
        builder.SetIconName("ic_stat_onesignal_default");
        if(repeatInterval != NotificationRepeatInterval.None)
        {
			int repeatSeconds = (repeatInterval == NotificationRepeatInterval.Daily) ? 24 * 3600 : 7 * 24 * 3600;
            builder.SetRepeatDelay(repeatSeconds);
            builder.SetRepeating(true);
        }

        AndroidNotificationManager.Instance.ScheduleLocalNotification(builder);
	}

	private void DeleteNotification(int id)
	{
		DeleteAndroidNotification(id);
	}

	private void ClearAllScheduledNotifications()
	{
        // Just clear all
		var notifications = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
		foreach (LocalNotificationTemplate item in notifications)
		{
			AndroidNotificationManager.Instance.CancelLocalNotification(item.id, true);
		}
	}

	private void DeleteiOSNotification(int id)
	{

#if UNITY_IOS

        var notifications = iOSNotificationCenter.LoadLocalNotificationsFile();

        foreach(iOSNotification iosNotif in notifications.notifications)
        {
			if(iosNotif.id == id.ToString())
				iOSNotificationCenter.RemoveScheduledLocalNotification(id.ToString());
        }
#endif

	}

	private void DeleteAndroidNotification(int id)
	{
        var notifications = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
		foreach (LocalNotificationTemplate item in notifications)
		{
			if(item.id == id)
				AndroidNotificationManager.Instance.CancelLocalNotification(item.id, true);
		}
	}

	private void LogAllNotifications()
	{
        var notifications = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
		Debug.Log("Notification count: " + notifications.Count);

		foreach (LocalNotificationTemplate item in notifications)
		{
			Debug.Log("Notification: " + item.message + ", " + (item.fireDate - DateTime.Now).TotalSeconds + " s");
		}
	}

	private void CreateInactivityNotification()
	{
		foreach(StringKeys key in GameTipsStringList)
		{
			if(HasScheduledNotification((int)key))
				return;
		}

		DeleteInactivityNotification();

		// Send a notification to the user 2 days after they play a round if they never play again.
		ScheduleNotification(121, LocaleManager.instance.GetString(StringKeys.PLAY_NOW_NOTIF_TITLE), LocaleManager.instance.GetString(StringKeys.PLAY_NOW_NOTIF), InactivityNotificationIntervalSec, NotificationRepeatInterval.Daily);
        
	}

	private void DeleteInactivityNotification()
	{
		DeleteNotification(121);
	}

	private bool HasScheduledNotification(int id)
	{
		var notifications = AndroidNotificationManager.Instance.LoadPendingNotifications(true);
		foreach (LocalNotificationTemplate item in notifications)
		{
			if(item.id == id)
				return true;
		}

		return false;
	}

	private bool ContainsId(System.Collections.IDictionary dictionary, int id)
	{
		string val = id.ToString();
		foreach(string dictVal in dictionary.Values)
		{
			if(dictVal == val)
				return true;
		}
		return false;
	}
}
