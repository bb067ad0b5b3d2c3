/*
 * Shows a singleton dialog with the gold and skin count of a user that was found, and asks whether
 * to restore it. Show adds the caller's callback to a static event. A button press detaches every
 * callback, closes the dialog and then invokes them once with the choice. If Show runs twice
 * before a press, both callbacks get the same answer.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class RestoreUserDialog : MonoBehaviour {

	public TextMeshProUGUI UserFoundText;
	public TextMeshProUGUI GoldText;
	public TextMeshProUGUI SkinCountText;
	public TextMeshProUGUI ConfirmText;
	public TextMeshProUGUI OkButtonText;
	public TextMeshProUGUI CancelButtonText;

	private static RestoreUserDialog _instance;
	public static RestoreUserDialog Instance
	{
		get { return _instance; }
	}

	static event Action<bool> OnResult;

	public void Show(int gold, int numSkins, Action<bool> resultCallback)
	{
		OnResult += resultCallback;
		GoldText.text = gold.ToString();
		SkinCountText.text = numSkins.ToString();

		gameObject.SetActive(true);
		// Moving it to the last sibling draws it above the other UI under the same parent.
		transform.SetAsLastSibling();
	}

	public void Close()
	{
		gameObject.SetActive (false);
	}

	public void OnClickButton(bool ok)
	{
		var callback = OnResult;
		OnResult = null; // prevent reentrance

		// Closing comes before the callback, so a callback that calls Show again leaves the dialog
		// open.
		Close ();

		if (callback != null) {
			callback (ok);
		}
	}

	void Awake()
	{
		if (_instance == null) {
			_instance = this;
		} else {
			Debug.LogError ("Multiple instances of: " + GetType ());
		}
	}

	void Start()
	{
		// The linked-user message is a format string that takes the localized Google Play name as
		// its argument.
		UserFoundText.text = string.Format (
			LocaleManager.instance.GetString(StringKeys.LINKED_TO_OTHER_USER),
			LocaleManager.instance.GetString(StringKeys.GOOGLE_PLAY)
		);

		ConfirmText.text = LocaleManager.instance.GetString(StringKeys.CONFIRM_RESTORE);
		OkButtonText.text = LocaleManager.instance.GetString(StringKeys.RESTORE);
		CancelButtonText.text = LocaleManager.instance.GetString(StringKeys.CANCEL);
	}
}
