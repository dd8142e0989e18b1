using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour 
{
	// Use this for initialization
	void Awake () 
	{
		// Keeps this object alive across scene loads.
		GameObject.DontDestroyOnLoad (gameObject.transform.gameObject);
	}
}
