/*
 * Moves the object to the serialized world position once, on Start.
 */
using UnityEngine;

public class ObjectPositioner : MonoBehaviour {

    public Vector3 position;

    private void Start() {
        transform.position = position;
    }

}
