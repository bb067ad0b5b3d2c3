/*
 * Pops up a signed gold change, such as "+ 25" or "- 30", in the gold or decrement colour. It
 * punches the text's scale, then shrinks it to zero and hides it.
 */
using UnityEngine;

public class GoldChangeText : MonoBehaviour {
	public TMPro.TextMeshProUGUI Text;

	public void Show(int goldChange) {
		Text.text = string.Format("{0} {1}", goldChange < 0 ? "-" : "+", Mathf.Abs(goldChange));
		Text.color = goldChange >= 0 ? GameGUI.GoldColor : GameGUI.DecrementValueColor;

		// Stopping earlier tweens and restoring unit scale lets a new change restart cleanly over
		// one that is half-finished.
		iTween.Stop(Text.gameObject);
		Text.transform.localScale = Vector3.one;

		Text.gameObject.SetActive(true);
		iTween.PunchScale(Text.gameObject, new Vector3(1.5f, 1.5f, 0), 1.5f);
		iTween.ScaleTo(Text.gameObject, iTween.Hash(
			"time", 0.2f,
			"scale", Vector3.zero,
			"delay", 1.50f,
			"oncompletetarget", gameObject,
			"oncomplete", "OnHideGoldChangeText"
		));
	}

	void OnHideGoldChangeText() {
		Text.gameObject.SetActive(false);
	}
}
