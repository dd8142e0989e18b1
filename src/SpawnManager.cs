/*
 * Picks which Spawner fires next, either cycling in order or choosing at random with an optional
 * second spawn. It waits while preventionSpawner has live objects or is outside its timing window.
 */
using System;
using UnityEngine;


public class SpawnManager : MonoBehaviour
{
	public Spawner[] spawners;
	public Spawner preventionSpawner;
	public float spawnInterval = 3f;

	public bool random;

	public float doubleChance;

	public float playerCountFactor = 0.2f;

	public float initialSpawnDelay;

	float lastSpawnTime = -0.5f;

	int lastSpawner;

	int spawns;



	private void Start()
	{
		lastSpawnTime = Time.time;
		lastSpawnTime += initialSpawnDelay;
	}



	private void Update()
	{
		if (preventionSpawner != null)
		{
			// With checkInterval 2, spawning is allowed only while the prevention spawner's timer
			// lies between 0.5 and 1.1 s.
			if(preventionSpawner.SpawnedObjectCount > 0 || preventionSpawner.SpawnedTimer > preventionSpawner.checkInterval - 0.9f || preventionSpawner.SpawnedTimer < 0.5f)
				return;
		}

		// The interval grows for each player beyond three. For example, 6 players with the default
		// factor of 0.2 give 3 + 3 × 0.2 = 3.6 s.
		if (UnityEngine.Time.time - this.lastSpawnTime > spawnInterval + Mathf.Clamp(Player.all.Count - 3, 0, 50) * playerCountFactor)
		{
			this.lastSpawnTime = UnityEngine.Time.time;

			if(random) {
				int sp = UnityEngine.Random.Range(0, spawners.Length);
				// The spawner is re-rolled up to three times to avoid repeating the previous
				// spawner.
				for(int i=0;i<3 && sp == this.lastSpawner;i++) {
					sp = UnityEngine.Random.Range(0, spawners.Length);
				}
				this.lastSpawner = sp;
				if(UnityEngine.Random.Range(0f, 1f) < doubleChance) {
					for(int i=0;i<3;i++) {
						sp = UnityEngine.Random.Range(0, spawners.Length);
						if(sp != this.lastSpawner) {
							spawners[sp].Spawn();
							break;
						}
					}
				}
			} else {
				this.lastSpawner++;
				if(this.lastSpawner >= this.spawners.Length) {
					this.lastSpawner = 0;
				}
				// An inactive spawner sends the cycle back to index 0.
				if(!this.spawners[this.lastSpawner].gameObject.activeSelf) {
					this.lastSpawner = 0;
				}
			}	
			if(this.spawners[this.lastSpawner].Spawn()) {
				this.spawns++;
			}
		}
	}
}
