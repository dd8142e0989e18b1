/*
 * Sends a balloon flying away. FlyOff detaches the string, stops the root's animations and spawns
 * an optional effect. It then picks a drift direction and spin from the main player's horizontal
 * velocity. From then on, Update moves and spins the pivot each frame until it rises above y 80,
 * when the root and string are destroyed.
 */
using UnityEngine;

public class BalloonBaby : MonoBehaviour {
	
	public GameObject effect;
	public Transform balloonString;

	public GameObject rootObj;
	public Transform pivotNode;

	private Vector3 moveVector;
	private Vector3 rotationVector;

    public void PlayPopSFX() {
        GameManager.PlayAudio( GameManager.AudioID.sfxPopBalloon );
    }

	public void FlyOff () {
		// Turning the component on lets Update drive the flight from the next frame.
		enabled = true;
		if (balloonString)
			balloonString.transform.parent = null;
		if (rootObj.GetComponent<LayerAnimation>()) 
			rootObj.GetComponent<LayerAnimation>().enabled = false;
		if (rootObj.GetComponent<Animation>()) 
			rootObj.GetComponent<Animation>().enabled = false;

		if (effect != null) 
			Instantiate(effect, pivotNode.position, Quaternion.identity);
		// The balloon drifts the same way the main player moves on x and spins the opposite way
		// round.
		if (Player.mainPlayer.velocity.x > 0) {
			moveVector = new Vector3(1.5f, Random.Range(0.4f, 1.6f), 0.0f);
			rotationVector = new Vector3(0, 0, -Random.Range(600f, 1200f));
		}
		else {
			moveVector = new Vector3(-1.50f, Random.Range(0.4f, 1.6f), 0.0f);
			rotationVector = new Vector3(0, 0, Random.Range(600f, 1200f));
		}
		// Normalizing keeps speed at 15 units per second whatever the random vertical part, e.g.
		// (1.5, 1.0, 0) becomes about (0.83, 0.55, 0).
		moveVector = moveVector.normalized;
	}

	
	// Update is called once per frame
	void Update () {
		
		if (balloonString)
			balloonString.transform.position += new Vector3(0, 3 * Time.deltaTime, 0);
		pivotNode.position += 15 * moveVector * Time.deltaTime;
		// Multiplying on the left spins the pivot about the world z axis at 600 to 1200 degrees
		// per second.
		pivotNode.rotation = Quaternion.Euler(rotationVector * Time.deltaTime)*pivotNode.rotation;
		if (pivotNode.position.y > 80) {
			Destroy(rootObj);
			if (balloonString)
				Destroy(balloonString.gameObject);
		}
	}
}
