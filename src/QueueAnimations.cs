/*
 * On Start, plays the first named clip on the Animation and queues each remaining name to play
 * after it, in array order.
 */
using UnityEngine;

public class QueueAnimations : MonoBehaviour
{
	public string[] queuedAnimations;

	// Use this for initialization
	void Start ()
	{
		GetComponent<Animation>().Play( queuedAnimations[0] );
		for( int i = 1; i < queuedAnimations.Length; i++ )
		{
			GetComponent<Animation>().PlayQueued( queuedAnimations[i] );
		}
	}
}
