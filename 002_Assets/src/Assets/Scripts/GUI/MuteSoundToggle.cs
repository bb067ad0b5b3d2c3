/*
 * Initialize applies the saved sound preference to the global listener volume, with enabled as the
 * default. Every toggle writes the preference and broadcasts the new state, so all open toggles
 * stay in step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class MuteSoundToggle: MonoBehaviour {

	public static event Action<bool> OnToggleSound;

	const string EnableSoundKey = "EnableSound";
	Toggle toggle;

	public static void Initialize() {
		var enable = PlayerPrefs.GetInt(EnableSoundKey, 1) == 1;
		AudioListener.volume = enable ? 1: 0;
	}

	void Awake() {
		toggle = GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(OnValueChanged);
		OnToggleSound += OnUpdateState;
	}

	void Start() {
		toggle.isOn = AudioListener.volume > 0f;
	}

	void OnDestroy() {
		OnToggleSound -= OnUpdateState;
	}

	void OnValueChanged(bool enable) {
		AudioListener.volume = toggle.isOn? 1: 0;
		if (OnToggleSound != null) {
			OnToggleSound(toggle.isOn);
		}
		PlayerPrefs.SetInt(EnableSoundKey, toggle.isOn? 1: 0);
	}
	/// <summary>
	/// Setting isOn on another toggle raises its own value change, which broadcasts again; that
	/// stops because every toggle already holds the value.
	/// </summary>
	void OnUpdateState(bool enable) {
		toggle.isOn = enable;
	}
}
