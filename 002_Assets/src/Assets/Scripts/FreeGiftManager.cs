/*
 * Singleton that tracks when the next free gift is due. The last gift time comes from loaded user
 * info or from a gift request reply, and the interval in hours comes from server config. Both are
 * kept in static fields, and every change recomputes nextGiftTime. When the app loses focus, a
 * local notification is scheduled for that time; regaining focus deletes it.
 */
using Ralradex.Snake.WebClient;
using System;
using UnityEngine;

public class FreeGiftManager : MonoBehaviour
{
    public static FreeGiftManager instance { get; private set; }

    private static float _freeGiftIntervalHours = 6;

    private static DateTime _lastGiftTime = DateTime.MinValue;
    public DateTime nextGiftTime { get; private set; }

    public bool IsGiftTime()
    {
        // Before any last gift time is known, nextGiftTime is at or near DateTime.MinValue, so
        // this returns true.
        return nextGiftTime <= DateTime.UtcNow;
    }

    public void RequestFreeGift(FreeGiftResult onResult)
    {
        SnakeWebClient.instance.RequestFreeGift((success, gift, lastGiftTime) =>
        {
            // The callback runs before the time is updated, so it still sees the old nextGiftTime.
            onResult(success, gift, lastGiftTime);
            _lastGiftTime = lastGiftTime;
            ComputeNextGiftTime();
        });
    }

    public static void SetConfig(JSONObject configJson)
    {
        JSONObject free_gift = configJson["free_gift"];
        free_gift.GetField(out _freeGiftIntervalHours, "interval_hours", _freeGiftIntervalHours);
        // The instance must already exist, since only Awake assigns it.
        instance.ComputeNextGiftTime();
    }

    #region MonoBehaviour
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            SnakeWebClient.OnLoadUserInfoSuccess += OnLoadUserInfo;
        }
        else
        {
            Debug.LogWarning("Multiple instances of " + typeof(FreeGiftManager));
        }
    }
    #endregion // MonoBehaviour

    #region private

    private void ComputeNextGiftTime()
    {
        nextGiftTime = _lastGiftTime.AddHours(_freeGiftIntervalHours);
    }

    private void OnLoadUserInfo(System.Collections.Generic.Dictionary<string, object> userInfo)
    {
        long timestamp = (long)userInfo["freegift"];
        _lastGiftTime = SnakeUtil.January_1st_1970.AddSeconds(timestamp);
        ComputeNextGiftTime();
    }

    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            // Skips scheduling when no gift time has been loaded or when the gift is already due.
            if (_lastGiftTime != DateTime.MinValue
                && nextGiftTime > DateTime.UtcNow)
            {
                // For example, a next gift at 14:00 with the time now 12:30 gives 5400 seconds.
                float interval = (float)(nextGiftTime - DateTime.UtcNow).TotalSeconds;
                LocalNotificationManager.instance.CreateFreeGiftNotification(interval);
            }
        }
        else
        {
            LocalNotificationManager.instance.DeleteFreeGiftNotification();
        }
    }
    #endregion // private
}
