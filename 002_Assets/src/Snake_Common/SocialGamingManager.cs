using System;
using UnityEngine;

// Sign-in, scores and achievements on the platform's social gaming service (Google Play games services).
public class SocialGamingManager : MonoBehaviour
{
    private const string HighscoreLeaderboardId = "highscore";

    public static event Action<bool> OnConnectResult;

    private static SocialGamingManager mInstance;

    public static SocialGamingManager instance
    {
        get
        {
            return mInstance;
        }
    }

    public bool IsConnected
    {
        get
        {
            return GooglePlayConnection.Instance.IsConnected;
        }
    }

    public string UserId
    {
        get
        {
            return GooglePlayConnection.Instance.PlayerId;
        }
    }

    public string UserName
    {
        get
        {
            return GooglePlayConnection.Instance.PlayerName;
        }
    }

    public void Connect()
    {
        GooglePlayConnection.Instance.Connect();
    }

    public void SubmitScore(int score)
    {
        GooglePlayConnection.Instance.SubmitScore(HighscoreLeaderboardId, score);
    }

    public void IncrementAchievement(SnakeAchievements achievement, int steps, int totalSteps)
    {
        GooglePlayConnection.Instance.IncrementAchievement(achievement.ToString(), steps);
    }

    public void ShowLeaderboard()
    {
        GooglePlayConnection.Instance.ShowLeaderboard(HighscoreLeaderboardId);
    }

    void Awake()
    {
        if (mInstance != null)
        {
            Debug.LogError("Multiple instances of " + GetType());
            return;
        }

        mInstance = this;
        GooglePlayConnection.ActionConnectionResultReceived += OnConnectionResult;
    }

    void OnDestroy()
    {
        if (mInstance != this)
            return;

        mInstance = null;
        GooglePlayConnection.ActionConnectionResultReceived -= OnConnectionResult;
    }

    private void OnConnectionResult(bool connected)
    {
        Debug.Log("SocialGamingManager: " + (connected ? "signed in as " + UserName : "not signed in"));

        if (OnConnectResult != null)
            OnConnectResult(connected);
    }
}
