/*
 * Drops a missile from a random x toward a random ground point, moving it along its facing at
 * speed. Once it falls below y 0.25, it explodes the Player component on the same object and
 * stops.
 */
using UnityEngine;

public class Missile : MonoBehaviour {
	
	public float speed;
	// Use this for initialization
	void Start () {
		// Integer Random.Range excludes its upper bound, so both x values are whole numbers from
		// -6 to 5.
		Vector3 dir = new Vector3(Random.Range(-6, 6), -0.5f, transform.position.z);
		transform.position = new Vector3(Random.Range(-6, 6), transform.position.y, transform.position.z);
		transform.rotation = Quaternion.LookRotation(dir - transform.position);
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = transform.position + transform.forward * speed * Time.deltaTime;
		if (transform.position.y < 0.25f) {
			GetComponent<Player>().Explode();
			enabled = false;
		}
	}
}
