/*
 * Each frame, moves its object to the scene root while keeping its world position, rotation and
 * scale.
 */
using UnityEngine;

class DetachTransform : MonoBehaviour
{
	void Update()
	{
		if( transform.parent != null )
		{
			transform.SetParent( null, true );
		}
	}
}
