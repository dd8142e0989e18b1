/*
 * Each frame after the Animation stops, it either rewinds the default clip to time 0 and
 * deactivates the object (disable), or destroys the object.
 */
using UnityEngine;

public class DestroyAfterAnimation : MonoBehaviour
{
	public bool disable = false;

	// Update is called once per frame
	void Update ()
	{
		if( !GetComponent<Animation>().isPlaying )
		{
			if( disable )
			{
				Animation anim = GetComponent<Animation>();
				if( anim)
				{
					anim[anim.clip.name].time = 0;
				}

				gameObject.SetActive(false);
			}
			else
			{
				Destroy( gameObject );
			}
		}
	}
}
