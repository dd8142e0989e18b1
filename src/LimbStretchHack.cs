/*
 * Each LateUpdate, pins its transform back to the local position it had at Start. It also turns on
 * projection for a CharacterJoint on the same object.
 */
using UnityEngine;

public class LimbStretchHack : MonoBehaviour
{
	Vector3 startPosition;

	public void Start()
	{
		startPosition = transform.localPosition;

		if( GetComponent<CharacterJoint> () )
		{
			GetComponent<CharacterJoint>().enableProjection = true;
		}
	}

	public void LateUpdate()
	{
		transform.localPosition = startPosition;
	}
}
