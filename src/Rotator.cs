/*
 * Optionally gives the object a random starting rotation, then spins it every frame by rotation
 * degrees per second about its local axes.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {

	public bool randomStartRotation = false;
	public float startRotationRange = 180;

	public bool rotateOverTime = true;

	public Vector3 rotation = new Vector3();

	private Quaternion rotationQuat;

	private void Start () {
		rotationQuat = Quaternion.Euler(rotation);
		if (randomStartRotation){
			// Each axis gets its rotation component times a random factor in ±startRotationRange,
			// so axes with zero speed stay unrotated.
			transform.rotation = Quaternion.Euler(rotation.x*Random.Range(-startRotationRange,startRotationRange),
			                                      rotation.y*Random.Range(-startRotationRange,startRotationRange),
			                                      rotation.z*Random.Range(-startRotationRange,startRotationRange));
		}
	}

	private void Update () {
		if (!rotateOverTime){
			return;
		}
		transform.rotation *= Quaternion.Euler(Time.deltaTime*rotation);
	}
}
