/*
 * Fires the projectile prefab at most once per shootInterval, one unit above this object, aimed
 * along the velocity tilted upward.
 */
using UnityEngine;

public class Shooter : MonoBehaviour {
	public GameObject projectile;
	public float shootInterval = 2f;
	float lastShotTime;
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Shoot(Vector3 velocity) {
		if(Time.time - lastShotTime > shootInterval) {
			lastShotTime = Time.time;
			Instantiate(projectile, transform.position + new Vector3 (0f, 1f, 0f), Quaternion.LookRotation(velocity + new Vector3 (0f, 1.9f, 0f)));
		}
	}
}
