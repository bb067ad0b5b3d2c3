/*
 * Language picker. Start creates one LanguageEntry per supported culture and highlights the
 * current one. Clicks move the highlight, and Close applies the first highlighted entry's culture
 * before hiding the panel. The language does not change until Close.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class LanguageOptionsUI : MonoBehaviour {
	public LanguageEntry LanguageEntryPrefab;
	public Transform Container;

	private List<LanguageEntry> languageEntries = new List<LanguageEntry>();

	public void Close() {
		// Entries are matched back to cultures through their displayed native-name text.
		foreach (LanguageEntry entry in languageEntries)
			if (entry.isSelected) {
				LanguageManager.Instance.ChangeLanguage(GetCultureByNativeName(entry.LanguageNameText.text));
				break;
			}

		gameObject.SetActive(false);
	}

	void Start () {
		LanguageEntry.OnSelectLanguage += OnSelectLanguage;

		List<SmartCultureInfo> supported = LanguageManager.Instance.GetSupportedLanguages();
		SmartCultureInfo current = LanguageManager.Instance.CurrentlyLoadedCulture;
		foreach (SmartCultureInfo culture in supported) {
			LanguageEntry entry = Instantiate(LanguageEntryPrefab);
			entry.LanguageNameText.text = culture.nativeName;
			entry.transform.SetParent(Container, false);
			entry.SetSelected(current.nativeName == culture.nativeName);
			languageEntries.Add(entry);
		}
	}

	void OnDestroy() {
		LanguageEntry.OnSelectLanguage -= OnSelectLanguage;
	}

	private void OnSelectLanguage(string languageName) {
		// Highlights every entry whose text equals the clicked name and clears the rest.
		foreach (LanguageEntry entry in languageEntries)
			entry.SetSelected(languageName == entry.LanguageNameText.text);
	}

	private SmartCultureInfo GetCultureByNativeName(string nativeName) {
		foreach (SmartCultureInfo culture in LanguageManager.Instance.GetSupportedLanguages())
			if (culture.nativeName == nativeName)
				return culture;
		return null;
	}
}
