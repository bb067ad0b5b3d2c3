// Stand-in for SmartLocalization's LanguageManager (plug-in): languages and texts read from Resources/Languages.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
	/// <summary>
	/// Resources/Languages/Languages.txt lists the cultures ("code=Native name" a line; the first is the default);
	/// Resources/Languages/&lt;code&gt;.txt holds "KEY=value" lines ('#' starts a comment, "\n" in a value is a line break).
	/// </summary>
	public class LanguageManager
	{
		public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);
		public event ChangeLanguageEventHandler OnChangeLanguage;

		private static LanguageManager mInstance;
		public static LanguageManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new LanguageManager();
				}
				return mInstance;
			}
		}

		private readonly List<SmartCultureInfo> mCultures = new List<SmartCultureInfo>();
		private Dictionary<string, string> mTexts = new Dictionary<string, string>();

		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

		private LanguageManager()
		{
			foreach (KeyValuePair<string, string> entry in ReadFile("Languages/Languages"))
			{
				mCultures.Add(new SmartCultureInfo(entry.Key, entry.Value));
			}
			if (mCultures.Count > 0)
			{
				Load(mCultures[0]);
			}
		}

		public List<SmartCultureInfo> GetSupportedLanguages()
		{
			return new List<SmartCultureInfo>(mCultures);
		}

		public void ChangeLanguage(string languageCode)
		{
			ChangeLanguage(mCultures.Find(c => c.languageCode == languageCode));
		}

		public void ChangeLanguage(SmartCultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				Debug.LogError("LanguageManager: language not supported");
				return;
			}
			Load(cultureInfo);
			if (OnChangeLanguage != null)
			{
				OnChangeLanguage(this);
			}
		}

		public string GetTextValue(string key)
		{
			string value;
			return key != null && mTexts.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>Localized prefab: Resources/Languages/&lt;code&gt;/&lt;key&gt;.</summary>
		public GameObject GetPrefab(string key)
		{
			return Resources.Load<GameObject>("Languages/" + CurrentlyLoadedCulture.languageCode + "/" + key);
		}

		private void Load(SmartCultureInfo cultureInfo)
		{
			mTexts = ReadFile("Languages/" + cultureInfo.languageCode);
			CurrentlyLoadedCulture = cultureInfo;
		}

		private static Dictionary<string, string> ReadFile(string resourcePath)
		{
			var result = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>(resourcePath);
			if (asset == null || string.IsNullOrEmpty(asset.text))
			{
				Debug.LogError("LanguageManager: missing language file Resources/" + resourcePath);
				return result;
			}
			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				int separator = line.IndexOf('=');
				if (line.StartsWith("#") || separator <= 0)
				{
					continue;
				}
				result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\n", "\n");
			}
			return result;
		}
	}
}
