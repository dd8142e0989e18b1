/*
 * When the main player's collider hits this object, it enables the Player on the first child and
 * has the main player bounce that player with power 1.
 */
using UnityEngine;

public class SlamEnabledPlayer : MonoBehaviour {

    void OnCollisionEnter(Collision collision) {
        PlayerCollider pc = collision.collider.gameObject.GetComponent<PlayerCollider>();
        if(pc != null && pc.player == Player.mainPlayer) {
            Player otherPlayer = transform.GetChild(0).GetComponent<Player>();
            if(otherPlayer) {
                otherPlayer.enabled = true;
                Player.mainPlayer.BouncePlayer(otherPlayer, 1f, true);
            }
        }
    }

}
