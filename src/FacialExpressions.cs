/*
 * Shows slamTexture on one material slot while the player is flashing or attacking, and the slot's
 * starting texture otherwise.
 */
using UnityEngine;

public class FacialExpressions : MonoBehaviour {
	
	public Player player;
	public int materialID;
	public Texture slamTexture;
	private Texture defaultTexture;
	private Material mat;
	void Start () {
		mat = GetComponent<Renderer>().materials[materialID];
		defaultTexture = mat.mainTexture;
	}

	void Update () {
		if (player.flashing>0 || player.Attacking) {
			// Assigning only on change avoids re-setting the texture every frame.
			if (mat.mainTexture != slamTexture)
				mat.mainTexture = slamTexture;
		}
		else {
			if (mat.mainTexture != defaultTexture)
				mat.mainTexture = defaultTexture;
		}
	}
}
