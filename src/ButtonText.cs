/*
 * Moves subTransform by offset while pressed and back on release; isDown stops repeated calls from
 * shifting it twice.
 */
using UnityEngine;

public class ButtonText : MonoBehaviour {
	public Transform subTransform;
	public Vector3 offset = new Vector3(0, -0.1f, 0);
	bool isDown;
	public void OnPressUp () {
		if (isDown) {
			subTransform.localPosition -= offset;
			isDown = false;
		}
	}

	public void OnPressDown () {
		if (!isDown) {
			subTransform.localPosition += offset;
			isDown = true;
		}
	}
}
