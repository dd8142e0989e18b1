/*
 * Makes every child Rigidbody, inactive ones included, kinematic when the object awakes.
 */
using UnityEngine;

public class CharSelectPlayer : MonoBehaviour {

	void Awake () {
		Rigidbody[] r = GetComponentsInChildren<Rigidbody>(true);
		foreach (Rigidbody q in r) {
			q.isKinematic = true;
		}
	}
}
