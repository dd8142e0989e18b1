/*
 * Sets the playback speed of the Animation's default clip at Start, only when animationSpeed is
 * positive and the object has an Animation.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour
{
	public float animationSpeed = 1.0f;

	// Use this for initialization
	void Start ()
	{
		if( animationSpeed > 0.0f && GetComponent<Animation>() )
		{
			Animation anim = GetComponent<Animation>();
			anim[anim.clip.name].speed = animationSpeed;
		}
	}
}
