/*
 * A selectable language row. Clicking its button turns on its highlight and raises a static event
 * that carries the row's displayed language name. Whether the highlight is active also serves as
 * the selection flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LanguageEntry : MonoBehaviour {
	public TMPro.TextMeshProUGUI LanguageNameText;
	public Button Button;
	public Image Highlight;

	public static event Action<string> OnSelectLanguage;
	public bool isSelected { get { return Highlight.gameObject.activeSelf; }}

	public void SetSelected(bool selected) {
		Highlight.gameObject.SetActive(selected);
	}

	void Start() {
		Button.onClick.AddListener(OnClick);
	}

	void OnClick() {
		SetSelected(true);

		if (OnSelectLanguage != null)
			OnSelectLanguage(LanguageNameText.text);
	}
}
