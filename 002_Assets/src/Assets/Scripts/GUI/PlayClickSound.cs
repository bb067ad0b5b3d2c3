/*
 * Plays the ButtonPress clip from Resources when the Button on the same object is clicked or its
 * Toggle changes. Either component may be absent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayClickSound : MonoBehaviour {
	public const string ButtonPressSoundName = "ButtonPress";
	AudioClip mButtonPressSound;
	void Awake()
	{
		mButtonPressSound = Resources.Load<AudioClip>(ButtonPressSoundName);

		var button = GetComponent<UnityEngine.UI.Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);	
		}

		var toggle = GetComponent<UnityEngine.UI.Toggle>();
		if (toggle != null)
		{
			toggle.onValueChanged.AddListener(OnToggleChanged);
		}
	}

	void OnClick()
	{
		GameManager.PlaySound(mButtonPressSound, 1f);	
	}

	/// <summary>
	/// Toggles click in both directions, on and off alike.
	/// </summary>
	void OnToggleChanged(bool isOn)
	{
		OnClick();
	}
}
