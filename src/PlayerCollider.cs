using UnityEngine;

public class PlayerCollider : MonoBehaviour {

    public Player player;
    public bool lockPosition;

    Vector3 startPos;

	// Use this for initialization
	void Start () {
        // Records the local offset from the parent so LateUpdate can undo drift from physics.
        startPos = transform.localPosition;
	}
	
	// Update is called once per frame
	void LateUpdate () {
        // Runs in LateUpdate so the reset follows any movement made during Update.
        if(lockPosition) {
            transform.localPosition = startPos;
        }
	}
}
