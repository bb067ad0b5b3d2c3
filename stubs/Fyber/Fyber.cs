// Stand-in for the Fyber ads SDK (Fyber): no ad network here, so no rewarded video or interstitial is ever available.
using System;
using UnityEngine;

namespace Fyber
{
	public static class Rewarded
	{
		public static event Action<string> OnUnavailable;
		public static event Action<string, bool> OnCompletion;

		public static void Request(string placementId)
		{
			Debug.Log("Fyber: rewarded video requested (" + placementId + "): none available");
			if (OnUnavailable != null) OnUnavailable(placementId);
		}

		public static bool IsAvailable(string placementId)
		{
			return false;
		}

		public static void Show(string placementId)
		{
			Debug.Log("Fyber: rewarded video show asked (" + placementId + "): none available, nothing watched");
			if (OnCompletion != null) OnCompletion(placementId, false);
		}
	}

	public static class Interstitial
	{
		public static void Request(string placementId)
		{
			Debug.Log("Fyber: interstitial requested (" + placementId + "): none available");
		}

		public static bool IsAvailable(string placementId)
		{
			return false;
		}

		public static void Show(string placementId)
		{
			Debug.Log("Fyber: interstitial show asked (" + placementId + "): none available");
		}
	}
}
