// Stand-in for Stan's Assets Android Native (locale, rating page, share intent, local notifications): locale from this machine's culture, the rest printed or kept in a list.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class AN_Locale
{
	public string CountryCode { get; private set; }

	internal AN_Locale(string countryCode) { CountryCode = countryCode; }
}

public class AndroidNativeUtility : SA.Pattern.Singleton<AndroidNativeUtility>
{
	public static event Action<AN_Locale> LocaleInfoLoaded;

	public void LoadLocaleInfo()
	{
		var locale = new AN_Locale(RegionInfo.CurrentRegion.TwoLetterISORegionName);
		Debug.Log("AndroidNative: locale country " + locale.CountryCode + " (this machine's culture)");
		if (LocaleInfoLoaded != null) LocaleInfoLoaded(locale);
	}

	public static void OpenAppRatingPage(string url)
	{
		Debug.Log("AndroidNative: rating page opened: " + url);
	}
}

public static class AndroidSocialGate
{
	public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern)
	{
		Debug.Log("AndroidNative: share intent: \"" + message + "\"" + (texture != null ? " with a " + texture.width + "x" + texture.height + " image" : ""));
	}
}

public class AndroidNotificationBuilder
{
	internal readonly int id;
	internal readonly string title;
	internal readonly string message;
	internal readonly int seconds;
	internal string largeIcon;
	internal string iconName;
	internal int repeatDelay;
	internal bool repeating;

	public AndroidNotificationBuilder(int id, string title, string message, int seconds)
	{
		this.id = id;
		this.title = title;
		this.message = message;
		this.seconds = seconds;
	}

	public void SetLargeIcon(string icon) { largeIcon = icon; }
	public void SetIconName(string icon) { iconName = icon; }
	public void SetRepeatDelay(int seconds) { repeatDelay = seconds; }
	public void SetRepeating(bool repeat) { repeating = repeat; }
}

public class LocalNotificationTemplate
{
	public int id;
	public string title;
	public string message;
	public DateTime fireDate;
	public int repeatDelay;

	public override string ToString()
	{
		return "#" + id + " at " + fireDate.ToString("yyyy-MM-dd HH:mm:ss") + (repeatDelay > 0 ? " every " + repeatDelay + " s" : "") + ": " + title + " / " + message;
	}
}

public class AndroidNotificationManager : SA.Pattern.Singleton<AndroidNotificationManager>
{
	private readonly List<LocalNotificationTemplate> mPending = new List<LocalNotificationTemplate>();

	public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
	{
		mPending.RemoveAll(n => n.id == builder.id);
		var notification = new LocalNotificationTemplate {
			id = builder.id, title = builder.title, message = builder.message,
			fireDate = DateTime.Now.AddSeconds(builder.seconds), repeatDelay = builder.repeating ? builder.repeatDelay : 0 };
		mPending.Add(notification);
		Debug.Log("AndroidNative: notification scheduled in " + builder.seconds + " s " + notification);
		return builder.id;
	}

	public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
	{
		return new List<LocalNotificationTemplate>(mPending);
	}

	public void CancelLocalNotification(int id, bool clearFromPrefs)
	{
		if (mPending.RemoveAll(n => n.id == id) > 0)
			Debug.Log("AndroidNative: notification #" + id + " cancelled");
	}

	/// <summary>Prints the pending notifications (console: call AndroidNotificationManager.PrintPending).</summary>
	public static void PrintPending()
	{
		Debug.Log("AndroidNative: " + Instance.mPending.Count + " pending notifications");
		foreach (LocalNotificationTemplate notification in Instance.mPending)
			Debug.Log("  " + notification);
	}
}
