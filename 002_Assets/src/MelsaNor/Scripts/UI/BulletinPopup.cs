/*
 * Singleton popup that shows the "content" value of a bulletin dictionary. A missing key or empty
 * text leaves the popup hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BulletinPopup : MonoBehaviour {
	#region Singleton
	private static BulletinPopup _instance;

	void Awake() {
		// A second instance only logs an error; the first remains the one Show uses.
		if (_instance != null)
			Debug.LogError ("Multiple instances of " + GetType ());
		else
			_instance = this;
	}
	#endregion

	public TMPro.TextMeshProUGUI ContentText;

	public static void Show(Dictionary<string, object> bulletinJson) {
		if (bulletinJson.ContainsKey("content")) {
			string body = Convert.ToString(bulletinJson["content"]);
			if (!string.IsNullOrEmpty(body)) {
				_instance.ContentText.text = body;
				_instance.gameObject.SetActive(true);
			}
		}
	}
}
