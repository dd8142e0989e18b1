/*
 * Destroys its object once more than lifetime seconds pass after Start, or during Start when
 * lifetime is zero or less. When unParentChildren is set, children are detached first so they
 * survive.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
	public float lifetime = 0.1f;
	public bool unParentChildren = true;
	private float startTime;

	void Start ()
    {
		startTime = Time.time;

		if( unParentChildren )
		{
			transform.DetachChildren();
		}

		if( lifetime <= 0 )
		{
			GameObject.Destroy(gameObject);
		}
	}
	
	void Update ()
    {
		if( Time.time - startTime > lifetime )
		{
			GameObject.Destroy(gameObject);
		}
	}
}
