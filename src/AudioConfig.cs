using UnityEngine;

public class AudioConfig : MonoBehaviour 
{

	// Use this for initialization
	void Awake () 
	{
		// Looks up this object's AudioSource in Awake, before any Start runs.
		AudioSource audio = GetComponent<AudioSource>();
	}
}
