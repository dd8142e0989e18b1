using UnityEngine;

public class Fader : MonoBehaviour
{
	public float fadeSpeed = 0.1f;

	Projector proj;
	float farClip=10f;

	// Use this for initialization
	void Start () 
	{
		proj = GetComponent<Projector>();
		farClip = proj.farClipPlane;
	}

	// Update is called once per frame
	void Update () 
	{
		// The far clip shrinks linearly to a floor of 0.1, then updates stop. E.g. 10 at speed 0.1
		// takes about 99 seconds.
		if( farClip > 0.1f )
		{
			farClip -= fadeSpeed*Time.deltaTime;
			
			if( farClip < 0.1f )
			{
				farClip = 0.1f;
			}
			
			proj.farClipPlane = farClip;
		}
	}
}
