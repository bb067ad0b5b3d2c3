// Stand-in for Stan's Assets Google Play services (GooglePlayConnection: sign-in, scores, achievements): no Google account here, so never signed in.
using System;
using UnityEngine;

public class GooglePlayConnection : SA.Pattern.Singleton<GooglePlayConnection>
{
	public static event Action<bool> ActionConnectionResultReceived;

	public bool IsConnected { get; private set; }
	public string PlayerId { get; private set; }
	public string PlayerName { get; private set; }

	public void Connect()
	{
		Debug.Log("GooglePlay: sign-in asked: no Google Play account on this machine, not signed in");
		if (ActionConnectionResultReceived != null) ActionConnectionResultReceived(IsConnected);
	}

	public void GetServerAuthCode(Action<string> onResult)
	{
		Debug.Log("GooglePlay: server auth code asked: not signed in, none");
		onResult(null);
	}

	public void SubmitScore(string leaderboardId, long score)
	{
		Debug.Log("GooglePlay: score " + score + " for " + leaderboardId + " not submitted: not signed in");
	}

	public void IncrementAchievement(string achievementId, int steps)
	{
		Debug.Log("GooglePlay: achievement " + achievementId + " +" + steps + " not sent: not signed in");
	}

	public void ShowLeaderboard(string leaderboardId)
	{
		Debug.Log("GooglePlay: leaderboard " + leaderboardId + " not shown: not signed in");
	}
}
