/*
 * On start, copies the first renderer material of the nearest Player, on this object or a parent,
 * onto this object's renderer.
 */
using UnityEngine;

public class ApplyCharMaterial : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Player p = transform.GetComponentInParent<Player>();
		if (p && p.renderers.Count > 0)
			GetComponent<Renderer>().material = p.renderers[0].material;
	}
	
}
