// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): events are printed, nothing is sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType { Source, Sink }

	public static class GameAnalytics
	{
		public static void SetCustomId(string customId)
		{
			Debug.Log("GameAnalytics: custom id " + customId);
		}

		public static void NewDesignEvent(string eventName)
		{
			Debug.Log("GameAnalytics: design " + eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Debug.Log("GameAnalytics: design " + eventName + " = " + eventValue);
		}

		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Debug.Log("GameAnalytics: resource " + flowType + " " + amount + " " + currency + " (" + itemType + ", " + itemId + ")");
		}

		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Debug.Log("GameAnalytics: business " + itemType + " " + itemId + " " + amount + " " + currency + " (" + cartType + ")");
		}
	}
}
