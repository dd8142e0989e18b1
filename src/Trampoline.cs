/*
 * When a player collider that is moving downward touches it, it flags the player as trampolining,
 * sets the player's next bounce power and adds its momentum bonus. It also shows the hit effect. A
 * player already trampolining is ignored.
 */
using UnityEngine;

public class Trampoline : MonoBehaviour {

    public float bouncePower = 2f;
    public float momentumAdd = 0f;
    public GameObject hitEffect;

    void OnCollisionEnter(Collision collision) {
        PlayerCollider pc = collision.collider.gameObject.GetComponent<PlayerCollider>();
        if(pc && !pc.player.trampolining) {
            var p = pc.player;
            if(!p.trampolining) {
                if(p.actualVelocity.y < 0f) {
                    p.trampolining = true;
                    p.nextBouncePower = bouncePower;
                    // Momentum bonuses accumulate, while the bounce power is replaced.
                    p.nextBounceAdd += momentumAdd;
                    if(hitEffect != null) {
                        hitEffect.SetActive(true);
                    }
                }
            }
        }
    }

}
