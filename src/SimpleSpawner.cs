/*
 * On Start, each spawner either destroys itself or instantiates one weighted-random prefab as its
 * child; a static position shared by all spawners enforces spacing.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleSpawner : MonoBehaviour {

	[System.Serializable]
	public class SimpleSpawnType{
		public GameObject prefab;
		public float weighting = 0.1f;
	}
	/// <summary>
	/// Position of the last spawner that passed the chance and distance checks; minDist is measured
	/// against it.
	/// </summary>
	static Vector3 lastSpawnPos;
	public List<SimpleSpawnType> spawnObjects = new List<SimpleSpawnType>();

	public float spawnChance = 1;
	public float minDist = -1;
	public float startDist = -1;

	public void Start () {

		if (Random.Range(0,1f) <= spawnChance){
			if (minDist > 0){
				if (Vector3.Distance(lastSpawnPos,transform.position) < minDist ){
					Destroy(gameObject);
					return;
				}
			}
			if (startDist > 0){
				if (transform.position.x < startDist){
					Destroy(gameObject);
					return;
				}
			}
			lastSpawnPos = transform.position;

			float totalWeight = 0;
			foreach(SimpleSpawnType type in spawnObjects){
				totalWeight += type.weighting;
			}
			// Roulette pick: with weights 0.1 and 0.3 and a roll of 0.25, subtracting gives 0.15
			// then -0.15, selecting the second entry.
			float currentWeight = Random.Range(0,totalWeight);
			
			SimpleSpawnType selectedObject = null;
			
			for (int i=0; i<spawnObjects.Count; i++){
				currentWeight -= spawnObjects[i].weighting;
				if(currentWeight <= 0f){
					selectedObject = spawnObjects[i];
					break;
				}
			}
			
			GameObject newObj = GameObject.Instantiate(selectedObject.prefab, transform.position, transform.rotation);
			newObj.transform.parent = transform;
			newObj.transform.localScale = Vector3.one;
			newObj.transform.SetLayer(gameObject.layer);
		}else{
			Destroy(gameObject);
		}
	}
}
