/*
 * Forwards an escape call to whatever handlers are bound in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class EscapeButtonEvent : MonoBehaviour {
	[SerializeField]
	public UnityEvent OnEscapePressed;

	public void OnEscape() {
		if (OnEscapePressed != null)
			OnEscapePressed.Invoke();
	}
}
