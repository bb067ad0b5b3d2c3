// Stand-in for the Fyber ads SDK (Fyber): no ad network here. A requested ad loads at once (it becomes available);
// showing it plays it to the end, printed, and uses it up until the next request.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fyber
{
	public static class Rewarded
	{
		public static event Action<string> OnAvailable;
#pragma warning disable CS0067 // every request loads here, so the SDK's "unavailable" is never raised
		public static event Action<string> OnUnavailable;
#pragma warning restore CS0067
		public static event Action<string, bool> OnCompletion;

		static readonly HashSet<string> loaded = new HashSet<string>();

		public static void Request(string placementId)
		{
			loaded.Add(placementId);
			Debug.Log("Fyber: rewarded video requested (" + placementId + "): available");
			if (OnAvailable != null) OnAvailable(placementId);
		}

		public static bool IsAvailable(string placementId)
		{
			return loaded.Contains(placementId);
		}

		public static void Show(string placementId)
		{
			bool finished = loaded.Remove(placementId);
			Debug.Log("Fyber: rewarded video (" + placementId + ") " + (finished ? "played to the end" : "not loaded, nothing watched"));
			if (OnCompletion != null) OnCompletion(placementId, finished);
		}
	}

	public static class Interstitial
	{
		static readonly HashSet<string> loaded = new HashSet<string>();

		public static void Request(string placementId)
		{
			loaded.Add(placementId);
			Debug.Log("Fyber: interstitial requested (" + placementId + "): available");
		}

		public static bool IsAvailable(string placementId)
		{
			return loaded.Contains(placementId);
		}

		public static void Show(string placementId)
		{
			Debug.Log("Fyber: interstitial (" + placementId + ") " + (loaded.Remove(placementId) ? "shown" : "not loaded, nothing shown"));
		}
	}
}
