/*
 * Scrolls a renderer's main texture offset at offset units per second in FixedUpdate, plus a term
 * proportional to the object's world x and y position.
 */
using UnityEngine;

public class ScrollUVs : MonoBehaviour {

	public Vector2 offset;
	public Vector2 positionEffect = new Vector2();
	private Vector2 uvPos;
	public bool useSharedMaterial = false;

	private Renderer r;

	// Use this for initialization
	void Start () {
		r = GetComponent<Renderer>();
		uvPos = (useSharedMaterial ? r.sharedMaterial : r.material).mainTextureOffset;
	}
	
	void FixedUpdate () {
		uvPos += offset*Time.fixedDeltaTime;
		// The shared material changes every renderer using it; otherwise Unity's per-renderer
		// material instance is changed.
		if (useSharedMaterial){
			r.sharedMaterial.mainTextureOffset = uvPos + new Vector2(positionEffect.x * transform.position.x, positionEffect.y * transform.position.y);
		}else{
			r.material.mainTextureOffset = uvPos + new Vector2(positionEffect.x * transform.position.x, positionEffect.y * transform.position.y);
		}
	}
}
