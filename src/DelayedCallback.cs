/*
 * Gives its object an empty Start; it holds no state and does nothing each frame.
 */
using UnityEngine;

public class DelayedCallback : MonoBehaviour
{

	public void Start ()
	{
	
	}
	
}
