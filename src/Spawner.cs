/*
 * Spawns prefabs at this transform, keeping at most maxEntities of them alive. Update unlocks
 * timed SpawnGroups and checks every checkInterval whether to spawn. Spawn decides whether a spawn
 * may happen and which prefab index to use, then either calls TrySpawn at once or sets a delay
 * that Update finishes through DoSpawn. TrySpawn creates and sets up the object and records it in
 * spawnedObjects. Destroyed objects are pruned one per call, and a rewardObject is created when a
 * full spawner loses one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Spawner : MonoBehaviour
{
	[Serializable]
	public class SpawnGroup
	{
		public List<GameObject> prefabs;
		public float unlockTime = 20f;
		/// <summary>
		/// Negative values leave the spawner's current maxEntities and doubleUpChance unchanged
		/// when the group unlocks.
		/// </summary>
		public int maxEntities = -1;
		public float doubleUpChance = -1f;
	}

	public Spawner preventionSpawner;
	public bool requiresPlayer = true;
	public bool spawnInOrder;

	public int maxEntities = 2;

	public List<GameObject> prefabs;

	public List<SpawnGroup> additionalPrefabs;

	public List<GameObject> customSpawnEffects;

	public float doubleUpChance;

	public float checkInterval = 2f;

	public float checkVariation = 0.5f;

	public float initalCheckDelay;

	public Vector3 posVariation = new Vector3(0f, 0f, 0f);



	[HideInInspector]
	public List<GameObject> spawnedObjects = new List<GameObject>();

	private float lastCheckTime;

	private int lastSpawnID = -1;

	public bool adjustWalkerTarget;

	public bool walkOn;

	public bool disablePlayer;

	public bool spawnDead;

	public string spawnAnimation;

	public GameObject spawnEffect;

	public float spawnDelay;

	public int loopStart;

	public float animationSpeed;

	public GameObject rewardObject;

	private float delaySpawnTime;

	private float unlockSkipTime;

	public List<int> freeSpawns = new List<int>();

	public GameObject initialTutorialSpawn;

	public List<GameObject> attachments = new List<GameObject>();

	public float attachmentChance = 0.1f;

	public bool subObject = true;
    public int SpawnedObjectCount
    {
		get { return this.spawnedObjects.Count; }
	}
	public float SpawnedTimer
    	{
	   	// Can be negative, because Start and Spawn set lastCheckTime in the future.
	   	get { return Time.time - lastCheckTime;}
	}
	private GameObject currentAttachemnt;



	private void Start()
	{
		if (!UIManager.TutorialEnabled)
		{
			this.unlockSkipTime = 30f;

		}
		// Offsets the first check by a random amount up to checkVariation, plus the initial delay.
		this.lastCheckTime = Time.time - UnityEngine.Random.Range(0f, this.checkVariation) + this.initalCheckDelay;

		// Each call goes through Spawn's checks, so fewer than maxEntities objects may appear.
		if(fillOnStart) {
			Spawn(maxEntities);
		}
	}






	/// <summary>
	/// Returning right after the removal keeps the foreach from continuing over a changed list.
	/// Only one destroyed entry is removed per call.
	/// </summary>
	private bool RemoveNullObjects()
	{

		foreach (GameObject gameObject in this.spawnedObjects)
		{
			if (gameObject == null)
			{

				this.spawnedObjects.Remove(gameObject);

				return true;
			}
		}
		return false;
	}

	public void Spawn(int numberToSpawn)
	{
		for (int i = 0; i < numberToSpawn; i++)
		{
			this.Spawn();
		}
	}
	public void DoSpawn() {
		this.TrySpawn();
	}
	public bool TrySpawn() {
		// lastSpawnID is still -1 if DoSpawn runs before any Spawn, so it falls back to prefab 0.
		if(this.lastSpawnID < 0) {
			this.lastSpawnID = 0;
		}
		GameObject go = null;
		GameObject attachment = null;
		// An attachment is created only from round 2 on, and only when the previous one is gone.
		if(UIManager.RoundNumber > 1 && attachments.Count > 0 && this.currentAttachemnt == null && attachmentChance > UnityEngine.Random.Range(0f, 1f)) {
			attachment = GameObject.Instantiate(attachments[UnityEngine.Random.Range(0, attachments.Count)]);
		}
		// A bad prefab index or a missing prefab is printed and leads to returning false below.
		try {
			if (initialTutorialSpawn && UIManager.TutorialEnabled)
			{
				go = UnityEngine.Object.Instantiate<GameObject>(initialTutorialSpawn);
			}
			else
			{

				go = UnityEngine.Object.Instantiate<GameObject>(this.prefabs[lastSpawnID].gameObject);
			}
		} catch(Exception e){
			print(e.ToString());
		}
		if (go == null)
		{
			print("Unable to load object from pool");
			return false;
		}
		Player player = go.GetComponent<Player>();

		if (this.customSpawnEffects.Count > this.lastSpawnID)
		{
			this.customSpawnEffects[this.lastSpawnID].SetActive(true);
			if (this.customSpawnEffects[this.lastSpawnID].GetComponent<Animation>())
			{
				this.customSpawnEffects[this.lastSpawnID].GetComponent<Animation>().PlayQueued("Anim");
			}
		}

		if (this.animationSpeed > 0f && go.GetComponent<Animation>())
		{
			Animation anim = go.GetComponent<Animation>();
			anim[anim.clip.name].speed = this.animationSpeed;
		}


		Vector3 spawnPos = base.transform.position;
		if (this.posVariation.magnitude > 0f)
		{
			spawnPos += new Vector3(UnityEngine.Random.Range(-this.posVariation.x, this.posVariation.x), UnityEngine.Random.Range(-this.posVariation.y, this.posVariation.y), UnityEngine.Random.Range(-this.posVariation.z, this.posVariation.z));
		}
		go.transform.position = spawnPos;

		go.transform.rotation = base.transform.rotation;
		if(player) {
			player.ReEnable();
		}

		if(subObject) {
			go.transform.parent = base.transform;
		}
		if(attachment) {
			attachment.transform.position = go.transform.position;
			attachment.SendMessage("Attach", player, SendMessageOptions.DontRequireReceiver);
			this.currentAttachemnt = attachment;
		}
		if(disablePlayer) {
			player.enabled = false;
		}
		if(this.spawnAnimation != null && this.spawnAnimation != "") {
			player.GetComponentInChildren<Animation>().Play(spawnAnimation);
		}
		if(this.walkOn) {
			Walker walker = go.AddComponent<Walker>();
			if (this.adjustWalkerTarget) {
				walker.targetOffset = new Vector3(base.transform.position.x, 0f, 0f);
			}
			player.enabled = false;
		} else if(this.spawnDead) {
			player.dead = true;
			player.velocity.z = -0.45f;
		}
		// Indices in freeSpawns do not count toward maxEntities.
		if(!this.freeSpawns.Contains(this.lastSpawnID)) {
			this.spawnedObjects.Add(go);
		}
		return true;
	}

	private float doubleUpMod = 1f;
	public bool fillOnStart;
	public bool Spawn()
	{
		// Nothing spawns once deflationAmt reaches 1, or, when requiresPlayer is set, without a
		// living main player.
		if(BouncyCastle.main.deflationAmt >= 1f || (requiresPlayer && (Player.mainPlayer == null || Player.mainPlayer.dead)))
			return false;
		
		this.lastCheckTime = Time.time + UnityEngine.Random.Range(0f, this.checkVariation);
		// A double-up sets the next check 0.35 s away and shrinks the modifier from 1 to 0.3, then
		// to 0.02, then below zero. A negative modifier cannot pass the test, so the next call
		// resets it to 1. With a chance of 0.5, successive double-ups have chances of 0.5, 0.15
		// and 0.01.
		if (UnityEngine.Random.Range(0f, 1f) < this.doubleUpChance * this.doubleUpMod)
		{
			this.lastCheckTime = Time.time - this.checkInterval + 0.35f;
			this.doubleUpMod = this.doubleUpMod * 0.4f - 0.1f;
		}
		else
		{
			this.doubleUpMod = 1f;
		}
		this.RemoveNullObjects();
		if (this.spawnedObjects.Count < this.maxEntities)
		{
			if (this.spawnInOrder)
			{
				this.lastSpawnID++;
				if (this.lastSpawnID >= this.prefabs.Count)
				{
					this.lastSpawnID = this.loopStart;
				}
			}
			else
			{
				this.lastSpawnID = UnityEngine.Random.Range(0, this.prefabs.Count);
			}
			if (this.spawnEffect != null)
			{
				this.spawnEffect.SetActive(true);
				this.spawnEffect.SendMessage("OnAnim", SendMessageOptions.DontRequireReceiver);
				if (this.spawnEffect.GetComponent<Animator>())
				{
					this.spawnEffect.GetComponent<Animator>().Play("Anim");
				}
			}
			if (this.spawnDelay > 0f)
			{
				// A delayed spawn returns false; Update performs it once delaySpawnTime runs out.
				this.delaySpawnTime = this.spawnDelay;
			}
			else
			{
				return this.TrySpawn();
			}
		}
		return false;
	}



	private void Update()
	{
		if (this.preventionSpawner != null && this.preventionSpawner.SpawnedObjectCount > 0)
			return;

		if (this.additionalPrefabs.Count > 0)
		{
			// Only the first group counts down. Without the tutorial, unlockSkipTime removes 30 s
			// in total and carries over to later groups. For example, groups of 20 s and 20 s: the
			// first unlocks at once, and the remaining 10 s is taken from the second, leaving it
			// 10 s.
			this.additionalPrefabs[0].unlockTime -= UnityEngine.Time.deltaTime;
			if (this.unlockSkipTime > 0f)
			{
				float timeChange = this.additionalPrefabs[0].unlockTime;
				this.additionalPrefabs[0].unlockTime -= this.unlockSkipTime;
				this.unlockSkipTime -= timeChange;
			}
			if (this.additionalPrefabs[0].unlockTime <= 0f)
			{
				if (this.additionalPrefabs[0].maxEntities >= 0)
				{
					this.maxEntities = this.additionalPrefabs[0].maxEntities;
				}
				if (this.additionalPrefabs[0].doubleUpChance >= 0f)
				{
					this.doubleUpChance = this.additionalPrefabs[0].doubleUpChance;
				}
				this.prefabs.AddRange(this.additionalPrefabs[0].prefabs);
				this.additionalPrefabs.RemoveAt(0);
			}
		}
		if (this.delaySpawnTime > 0f)
		{
			this.delaySpawnTime -= Time.deltaTime;
			if (this.delaySpawnTime <= 0f)
			{

				this.DoSpawn();
			}
		}
		else if (this.spawnedObjects.Count >= this.maxEntities)
		{
			// While the spawner is full, the check timer is held back so the countdown resumes
			// only after a slot frees.
			this.lastCheckTime += Time.deltaTime;
			if (RemoveNullObjects() && this.rewardObject != null)
			{
				Instantiate(rewardObject);
			}
		}
		else if (Time.time - this.lastCheckTime > this.checkInterval)
		{
			this.Spawn();
		}
	}
}
