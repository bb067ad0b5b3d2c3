using UnityEngine;
using System.Collections;

// This class obtains information on the app’s price and the available version for the iOS platform.
// The app price, currency, and latest version are determined using the iTunes Lookup API to retrieve the app's iTunes store data.
// The formatted price is the app’s price in the local currency.
// This class implements the singleton pattern. It requires an instance of AppStoreInfo placed in the scene.
// It can be considered good practice to call AppStoreInfo.OpenStorePage only after calling AppStoreInfo.appInfoRetrieved,
// to ensure that the local price and currency are correct.
public class AppStoreInfo : MonoBehaviour
{
	// Define your App Id here
	public string      AppId = "Set your app id here";
	// FOR DEBUG PURPOSES ONLY: Set this to true, if you want to fetch the app info from the product instead of using the versions you can provide here
	public bool        ForceRunOnEditor;

	// Fires when app information has been retrieved from iTunes services.
	// This event passes a boolean indicating if the app information has been retrieved or not.
	public static System.Action<bool> OnAppInfoRetrieved;

	// Returns true if app information has been retrieved.
	public static bool appInfoRetrieved
	{
		get
		{
			return mInstance.mInfoRetrieved;
		}
	}
	// Returns the store version of the app currently available (eg. "1.2.1").
	public static string storeVersion
	{
		get
		{
			return mInstance.mStoreVersion;
		}
	}
	// Returns the formatted price, which is the app's price in the local currency.
	public static string formattedPrice
	{
		get
		{
			return mInstance.mFormattedPrice;
		}
	}
	// Returns the local currency in which the app is priced.
	public static string currency
	{
		get
		{
			return mInstance.mCurrency;
		}
	}
	// Returns the minimum compatible iOS version (eg. "5.0").
	public static string minimumOsVersion
	{
		get
		{
			return mInstance.mMinimumOsVersion;
		}
	}

	// Opens the store page of the app.
	public static void OpenStorePage()
	{
		Application.OpenURL("https://itunes.apple.com/app/id" + WWW.EscapeURL(mInstance.AppId) + "?mt=8");
	}

	// How to use:
	// 1. Create a game object in a scene and attach this script
	// 2. Specify the app id in the Inspector
	// 3. Listen to the OnAppInfoRetrieved event or wait for appInfoRetrieved to return true,
	//    to ensure that all information returned by the accessors is correct.
	// 4. Call the OpenStorePage method to open the store page of the application.

	private static AppStoreInfo mInstance;
	private bool   mInfoRetrieved  = false;
	private string mStoreVersion;
	private string mFormattedPrice;
	private string mCurrency;
	private string mMinimumOsVersion;

	void Awake()
	{
		if(mInstance != null)
		{
			Debug.Log("More than one " + typeof(AppStoreInfo).ToString() + " instance detected. You should only create one instance.");
			return;
		}
		mInstance = this;

		#if UNITY_EDITOR
		if (ForceRunOnEditor) StartCoroutine(RetrieveStoreInfo());
		#elif UNITY_IOS
		StartCoroutine(RetrieveStoreInfo());
		#endif
	}

	private IEnumerator RetrieveStoreInfo()
	{
		using WWW www = new WWW("https://itunes.apple.com/lookup?id=" + WWW.EscapeURL(AppId));
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("AppStoreInfo: HTTPS request error: " + www.error + "\nPlease make sure that you entered the correct App Id or that your internet connection is working.");
			if (OnAppInfoRetrieved != null) OnAppInfoRetrieved(false);
			yield break;
		}
		JSONObject json = new JSONObject(www.text, -2, false, false);
		int resultCount = 0;
		json.GetField(ref resultCount, "resultCount", null);
		if (resultCount < 1)
		{
			if (OnAppInfoRetrieved != null) OnAppInfoRetrieved(false);
			Debug.LogError("AppStoreInfo: App Id " + AppId + " not found.");
			yield break;
		}
		JSONObject result = json["results"][0];
		mStoreVersion = result["version"].str;
		mFormattedPrice = result["formattedPrice"].str;
		mCurrency = result["currency"].str;
		mMinimumOsVersion = result["minimumOsVersion"].str;
		mInfoRetrieved = true;
		if (OnAppInfoRetrieved != null) OnAppInfoRetrieved(true);
	}
}
