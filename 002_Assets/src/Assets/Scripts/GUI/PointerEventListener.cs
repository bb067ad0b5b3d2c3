/*
 * Forwards pointer down and up events from the event system to the UnityEvents assigned in the
 * inspector. Unassigned events are skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PointerEventListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public UnityEvent OnDown;
	public UnityEvent OnUp;

	#region IPointerDownHandler implementation

	public void OnPointerDown (PointerEventData eventData)
	{
		if (OnDown != null) {
			OnDown.Invoke();	
		}
	}

	#endregion

	#region IPointerUpHandler implementation

	public void OnPointerUp (PointerEventData eventData)
	{
		if (OnUp != null) {
			OnUp.Invoke();	
		}
	}
	#endregion
}
