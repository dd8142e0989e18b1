/*
 * On Start, gives the renderer one material picked at random from materials.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour {

	public Material[] materials;

	private void Start () {
		Renderer renderer = GetComponent<Renderer>();
		renderer.material = materials[Random.Range(0,materials.Length)];
	}
}
