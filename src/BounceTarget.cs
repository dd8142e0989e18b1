/*
 * Makes the most recently started instance the shared static target, clears that target on destroy
 * only if it still points here, and plays the "Anim" clip when Shake is called.
 */
using UnityEngine;

public class BounceTarget : MonoBehaviour {

    public static BounceTarget target;

    public bool shrink;
    public float blendDelay;

    public float moveSpeed = 12.5f;

    public float yVelocity = 0.95f;
    public float maxDist = 16.5f;
    public float gravity = 1f;
    public Animation anim;
    Vector3 initialPos, shakePos;

    void Start() {
        target = this;
        initialPos = transform.position;
        // Subtracting Vector3.down raises the point, so shakePos sits 2.5 units above the start
        // position.
        shakePos = transform.position - Vector3.down * 2.5f;
    }

    void OnDestroy() {
        if(target == this) {
            target = null;
        }
    }

    public void Shake() {
        if(anim != null) {
            anim.GetComponent<Animation>().Play("Anim");
        }
    }

}
