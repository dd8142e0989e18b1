/*
 * In each LateUpdate the eye goes back to its rest local position and then shifts by maxMovement
 * toward the target, which defaults to the main player; the direction is weighted per axis by
 * scale before normalizing.
 */
using UnityEngine;

public class EyeMovement : MonoBehaviour {

    public Transform target;
    Vector3 initialPosition;
    public float maxMovement = 1f;
    public Vector3 scale = Vector3.one;

    void Awake() {
        initialPosition = transform.localPosition;
    }

    void LateUpdate () {
        if(target == null && Player.mainPlayer != null) {
            target = Player.mainPlayer.transform;
        }
        if(target != null) {
            transform.localPosition = initialPosition;
            Vector3 move = (target.position - transform.position);
            move = new Vector3(move.x * scale.x, move.y * scale.y, move.z * scale.z);
            // A zero offset normalizes to zero, so the eye stays at rest when it sits on the
            // target.
            move = move.normalized * maxMovement;
            transform.position += move;
        }
    }
}
