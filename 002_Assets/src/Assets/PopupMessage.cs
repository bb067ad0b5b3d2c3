/*
 * Shows one shared message dialog. Show finds the dialog under the GUI root if none has awoken,
 * activates it, sets its text and brings it to the front. OnOK hides it and fires the OK handlers.
 */
using UnityEngine;
using TMPro;

public class PopupMessage : MonoBehaviour
{
	public TextMeshProUGUI MessageText;

	public delegate void ClickedOK();
	public static event ClickedOK ClickedOKHandler;

	private static PopupMessage mInstance;

	private void Awake()
	{
		// The last instance to awaken replaces any earlier one.
		mInstance = this;
	}

	public static void Show(string message)
	{
		if (mInstance == null)
		{
			mInstance = GameGUI.instance.transform.Find("PopupMessage").GetComponent<PopupMessage>();
		}
		
		mInstance.gameObject.SetActive(true);
		mInstance.MessageText.text = message;
		mInstance.transform.SetAsLastSibling();
	}

	public static void Hide()
	{
		mInstance.gameObject.SetActive(false);
	}

	public void OnOK()
	{
		gameObject.SetActive(false);

		var handler = ClickedOKHandler;
		// Cleared before invoking, so each subscription fires once. A handler may subscribe again
		// for the next popup.
		ClickedOKHandler = null;
		if (handler != null)
			handler();
	}
}
