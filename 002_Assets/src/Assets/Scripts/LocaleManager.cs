using System;
using SmartLocalization;
using UnityEngine;

public class LocaleManager : MonoBehaviour
{
	private const string LanguageKey = "Language";

	public static event Action<string> OnChangeLanguage;

	private static LocaleManager mInstance;
	public static LocaleManager instance
	{
		get { return mInstance; }
	}

	public string currentLanguage
	{
		get { return LanguageManager.Instance.CurrentlyLoadedCulture.languageCode; }
	}

	public string GetString(StringKeys key)
	{
		return LanguageManager.Instance.GetTextValue(key.ToString()) ?? key.ToString();
	}

	/// <summary>
	/// Text of a key that is not a StringKeys member (skin names, months, regions); empty when the key is unknown.
	/// </summary>
	public string GetStringLiteralKey(string key)
	{
		return LanguageManager.Instance.GetTextValue(key) ?? string.Empty;
	}

	public GameObject GetPrefab(StringKeys key)
	{
		return LanguageManager.Instance.GetPrefab(key.ToString());
	}

	private void Awake()
	{
		if (mInstance != null)
		{
			Debug.LogError("Multiple instances of " + GetType());
			return;
		}
		mInstance = this;

		LanguageManager.Instance.OnChangeLanguage += OnLanguageManagerChangeLanguage;

		// Restore the language the player chose last time, the default one otherwise.
		string language = PlayerPrefs.GetString(LanguageKey, LanguageManager.Instance.GetSupportedLanguages()[0].languageCode);
		if (language != currentLanguage)
		{
			LanguageManager.Instance.ChangeLanguage(language);
		}
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			LanguageManager.Instance.OnChangeLanguage -= OnLanguageManagerChangeLanguage;
			mInstance = null;
			// The screens listening belong to the scene that goes away with this manager.
			OnChangeLanguage = null;
		}
	}

	private void OnLanguageManagerChangeLanguage(LanguageManager languageManager)
	{
		PlayerPrefs.SetString(LanguageKey, currentLanguage);

		if (OnChangeLanguage != null)
		{
			OnChangeLanguage(currentLanguage);
		}
	}
}
