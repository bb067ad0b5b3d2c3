/*
 * Create loads the ModalPopup prefab from Resources, parents it under the overlay canvas, sets its
 * message and returns it to the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModalPopup: MonoBehaviour {
	public TextMeshProUGUI Text;

	public static ModalPopup Create(string message) {
		GameObject prefab = Resources.Load<GameObject>("ModalPopup");
		GameObject obj = GameObject.Instantiate(prefab);
		var modalPopup = obj.GetComponent<ModalPopup>();
		modalPopup.transform.SetParent(GameGUI.instance.OverlayCanvas.transform, false);
		modalPopup.Text.text = message;
		return modalPopup;
	}
}
