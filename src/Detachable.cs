/*
 * Frees the object on request by switching its collider on and making its rigidbody non-kinematic.
 */
using UnityEngine;

class Detachable : MonoBehaviour {

    public void Detach () {
        if(GetComponent<Collider>())
        {
            GetComponent<Collider>().enabled = true;
        }
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().isKinematic = false;
        }
    }
}
