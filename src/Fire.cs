/*
 * Can snap to a fixed height on Start. After lifetime seconds it stops emission on every child
 * particle system and destroys itself one second later, so particles already emitted can fade.
 */
using UnityEngine;

class Fire : MonoBehaviour {

    public bool snapHeight = true;
    public float lifetime = 5f;
    public float height = 0.6f;

    public void Start() {
        if(snapHeight) {
            transform.position = new Vector3(transform.position.x, height, transform.position.z);
        }
    }

    void Update () {
	    // A negative starting lifetime disables expiry; after expiry the value goes negative, so
	    // the shutdown runs once.
	    if(lifetime >= 0f) {
            lifetime -= Time.deltaTime;
            if(lifetime < 0f) {
                var particleSystems = GetComponentsInChildren<ParticleSystem>();
                foreach(var particleSystem in particleSystems) {
                    var emission = particleSystem.emission;
                    emission.enabled = false;
                }
                Destroy(gameObject, 1f);
            }
        }
	}

}
