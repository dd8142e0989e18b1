/*
 * On Start, sets the renderer's material main texture to a random entry of textures.
 */
using UnityEngine;

public class RandomTexture : MonoBehaviour {

	public Texture2D[] textures;

	private void Start () {
		Renderer renderer = GetComponent<Renderer>();
		renderer.material.mainTexture = textures[Random.Range(0,textures.Length)];
	}
}
