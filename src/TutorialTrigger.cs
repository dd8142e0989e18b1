/*
 * Passes its state number to Tutorial.OnTrigger when the living main player's collider hits it.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour {

    public int state = 11;

    void OnCollisionEnter(Collision collision) {
        PlayerCollider pc = collision.collider.gameObject.GetComponent<PlayerCollider>();
        if(pc != null && pc.player == Player.mainPlayer && !Player.mainPlayer.dead) {
            Tutorial.OnTrigger(state);
        }
    }

}
