using UnityEngine;

public class Bird : MonoBehaviour {
	/// <summary>
	/// Shared by all birds. A nonzero x marks a bounce for this frame. LateUpdate clears it after
	/// every bird's Update has checked it.
	/// </summary>
	public static Vector3 bouncePos = Vector3.zero;

	private bool scared;
	private Vector3 targetPos;
	public float moveSpeed;

	// ako pozicia bouncePos bila nastavena na neche (nie je v origine), tak bola kontrolovana aspon 1 vtacik a
	// ostatne tiez skontroluju to iste. v poslednom uniupdate na poslednom vtacikovi, bouncePos resetujem (definujem na origin)
	private bool doneCheck; 

	void Start () {
		scared = false;
		// Flee point from the start: up to 6 sideways, 25 up, and up to 3 in depth.
		targetPos = transform.position + new Vector3( Random.Range(-6.0f, 6.0f), 25, Random.Range( -3.0f, 3.0f ));	
	}
	
	// Update is called once per frame
	void Update () {

		if (!scared) {
			// pokial je bouncePos set (nastavena na neco), kontroluje distance vtackov od nej
			if (bouncePos.x != 0) {
				doneCheck = true;
				// Birds within 8.4 units of the bounce take off and never settle again.
				if (Vector3.Distance (bouncePos, transform.position) < 8.4f)
					scared = true;
			}
		} else {
			// painovanie vtakov
			GetComponent<RandomAnimation>().enabled = false;
			Animation animation = GetComponent<Animation>();
			animation["metarig|Flapping"].layer = 1;
			animation.CrossFade("metarig|Flapping", 0.1f);
			Vector3 dir = targetPos - transform.position;

			if (dir.magnitude > 0)
			{
				// Lerp eases in, and MoveTowards adds a steady step. The bird is destroyed only
				// once it sits exactly on the target.
				transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * moveSpeed * .01f);
				transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * moveSpeed);
				dir.y = 0.15f;
				// The model faces -dir, opposite to travel. The fixed y of 0.15 gives a slight
				// tilt.
				transform.rotation = Quaternion.Lerp(transform.rotation,  Quaternion.LookRotation(-dir), Time.deltaTime * 15);
			}
			else Destroy ( gameObject);
		}
	}

	// resetne pozociu na Vector.zero, osetri aby kazdy vtacik skontroloval bouncePos pred tym ako sa dosiahne reset
	void LateUpdate() {
		if (doneCheck) {
			bouncePos = Vector3.zero;
			doneCheck = false;
		}
	}



}
