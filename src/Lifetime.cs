using UnityEngine;

public class Lifetime : MonoBehaviour
{
	public float lifetime = 1.0f;
	public bool progressLevelOnDeath = false;
	private float startTime;

	// Use this for initialization
	void Start ()
	{
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( Time.time - startTime > lifetime )
		{
            if (progressLevelOnDeath)
            {
            	// Called once, just before destruction, and only when progressLevelOnDeath is set.
            	UIManager.ToggleBossStatus();
            }

			Object.Destroy( gameObject );
		}
	}
}
