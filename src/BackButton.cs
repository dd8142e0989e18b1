/*
 * Turns an Escape key press into a pointer-up event on this object's EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BackButton : MonoBehaviour {
	public BackButton () {}
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			PointerEventData p = new PointerEventData(EventSystem.current);
			GetComponent<EventTrigger>().OnPointerUp(p);
		}
	}
}
