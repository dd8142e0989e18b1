/*
 * Activates count randomly picked children; repeated picks can leave fewer than count enabled.
 */
using UnityEngine;

public class RandomEnableChildren : MonoBehaviour {

	public int count = 0;

	private void Start () {
		for (int i=0; i<count; i++){
			transform.GetChild(Random.Range(0,transform.childCount)).gameObject.SetActive(true);
		}
	}
}
