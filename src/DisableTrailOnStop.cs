/*
 * Deactivates its object when its speed drops below threshold; the speed is the distance moved
 * this frame over deltaTime. A frame with no movement never triggers it.
 */
using UnityEngine;

public class DisableTrailOnStop : MonoBehaviour 
{

	public float threshold = 0.15f;
	public Vector3 lastPos;

	// Update is called once per frame
	void Update () 
	{
		float dist = Vector3.Distance (lastPos, gameObject.transform.position);
		lastPos = gameObject.transform.position;

		if( dist > 0 && Time.deltaTime > 0 && dist / Time.deltaTime < threshold )
		{
				gameObject.SetActive(false);
		}
	}
}
