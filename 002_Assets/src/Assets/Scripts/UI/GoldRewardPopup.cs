/*
 * Shows a text popup and replays its Animator state from the start on each call.
 */
using UnityEngine;

public class GoldRewardPopup : MonoBehaviour {

	const string AnimationName = "goldpopup";
	public TMPro.TextMeshProUGUI text;

	private Animator animator;

	public void Show(string text) {
		this.text.text = text;
		// Activating first lets Awake assign the animator before Play on a first show.
		gameObject.SetActive(true);
		animator.Play(AnimationName, 0, 0);
	}

	public void OnClosed() {
		gameObject.SetActive(false);
	}

	void Awake() {
		animator = GetComponent<Animator>();
	}
}
