/*
 * Spawns timed waves of prefabs from tubes around a bouncy castle, using either an authored wave
 * list or waves generated from their index. Start picks the first wave, from a test override or
 * the saved round, and sizes the per-tube arrays. Update then switches between a countdown between
 * waves, during which a reward may appear, and a spawn phase. In that phase it walks the current
 * wave's objects one by one and waits out each object's delay before instantiating it. GetWave
 * caches every wave it returns, so per-wave progress persists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class WaveSpawner : MonoBehaviour
{
	[Serializable]
	public class WavePrototypeData
	{
		private string objectCount = "2";
		private Vector2 sizeRange = new Vector2(0.7f, 0.7f);
		private Vector2 timeDifference = new Vector2(0.5f, 0.5f);
		private Vector2 durationRange = new Vector2(5f, 5f);
	}

	[Serializable]
	public class WavePrototype
	{
		public List<WavePrototypeData> subWaves = new List<WavePrototypeData>();
	}

	/// <summary>
	/// One wave: an ordered list of objects spawned one after another, with currentObject pointing
	/// at the next one to spawn.
	/// </summary>
	[Serializable]
	public class Wave
	{
		public int currentObject;
		/// <summary>
		/// When set on an authored wave, this prefab is instantiated after the wave ends instead of
		/// a random entry from rewards.
		/// </summary>
		public GameObject rewardObject;

		public List<WaveObject> objects = new List<WaveSpawner.WaveObject> ();
		public string name = string.Empty;

		/// <summary>
		/// A disabled wave spawns nothing: Update just advances currentWave past it.
		/// </summary>
		public bool enabled = true;

		/// <summary>
		/// Starts with one default object: TopLeft, no delay, size 1, lasting 5 seconds.
		/// </summary>
		public Wave()
		{
			objects.Add (new WaveSpawner.WaveObject ());
		}

		/// <summary>
		/// This constructor does not chain to the parameterless one, so objects starts empty here.
		/// </summary>
		public Wave(int id)
		{
			// Seeding Unity's global generator with the id makes the same index always yield the
			// same wave, and it also resets the sequence for any other code using
			// UnityEngine.Random.
			UnityEngine.Random.InitState (id);

			// The int overload excludes its upper bound, so type is 0 or 1, and Range(2, 5) below
			// gives 2 to 4.
			int type = UnityEngine.Random.Range (0, 2);

			int count = 1;
			int dir = 0;
			float delay = 2;

			switch (type)
			{
			// Type 0 sends every object from one side, each at the top or bottom at random.
			case 0:
				
				count = UnityEngine.Random.Range (2, 5);
				dir = UnityEngine.Random.Range (0, 2);

				for (int i = 0; i < count; i++) 
				{
					var wo = new WaveSpawner.WaveObject ();

					wo.delay = delay;
					wo.size = 0.75f;

					if (dir == 0)
					{
						if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
							wo.spawnlocation = WaveSpawner.SpawnLocation.TopLeft;
						else
							wo.spawnlocation = WaveSpawner.SpawnLocation.BottomLeft;
					}
					else
					{
						if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
							wo.spawnlocation = WaveSpawner.SpawnLocation.TopRight;
						else
							wo.spawnlocation = WaveSpawner.SpawnLocation.BottomRight;
					}

					objects.Add (wo);


					// Only the first object waits 2 seconds; each later one waits 6 seconds after
					// the previous spawn.
					delay = 6;
				}

				break;
			// Type 1 builds 2 or 3 pairs, and dir flips on every object so the sides alternate:
			// dir 0 with count 2 gives left, right, left, right.
			case 1:

				count = UnityEngine.Random.Range (2, 4);
				dir = UnityEngine.Random.Range (0, 2);

				for (int i = 0; i < count * 2; i++) 
				{
					var wo = new WaveSpawner.WaveObject ();

					wo.delay = delay;
					wo.size = 0.75f;
					if (dir == 0)
					{
						dir = 1;

						if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
							wo.spawnlocation = WaveSpawner.SpawnLocation.TopLeft;
						else
							wo.spawnlocation = WaveSpawner.SpawnLocation.BottomLeft;
					}
					else
					{
						dir = 0;

						if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
							wo.spawnlocation = WaveSpawner.SpawnLocation.TopRight;
						else
							wo.spawnlocation = WaveSpawner.SpawnLocation.BottomRight;
					}

					objects.Add (wo);

					delay = 6;
				}

				break;
			default:

				count = UnityEngine.Random.Range (2, 5);

				for (int i = 0; i < count; i++) 
				{
					var wo = new WaveSpawner.WaveObject ();
					wo.delay = delay;

					objects.Add (wo);
				}

				break;
			}

		}
	}

	[Serializable]
	public class WaveObject
	{
		/// <summary>
		/// Seconds to wait after the previous spawn before this object spawns; copied into
		/// remainingDelay when the wave starts.
		/// </summary>
		public float delay;
		public WaveSpawner.SpawnLocation spawnlocation;

		public float remainingDelay;

		/// <summary>
		/// Multiplies the spawned object's horizontal velocity and slam direction.
		/// </summary>
		public float speed = 1.0f;
		public float size = 1.0f;
		/// <summary>
		/// Sets the spawned object's health drain and adds 3.5 seconds to the timer that runs after
		/// it spawns.
		/// </summary>
		public float duration = 5.0f;
	}

	/// <summary>
	/// Cast to int, these values index tubes, spawnObjects and spawnPositons, so those lists must
	/// follow this order.
	/// </summary>
	public enum SpawnLocation
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}

	[HideInInspector]
	public List<Wave> waves;

	public float interWaveInterval = 5f;
	public float firstWaveTime = 6f;

	public bool generateWaves;

	public List<GameObject> spawnObjects = new List<GameObject>();
	public List<Vector3> spawnPositons = new List<Vector3> ();
	public List<GameObject> tubes = new List<GameObject>();

	public GameObject newWaveEffect;

	public Animation glowEffect;

	private int currentWave = 0;
	private float nextWaveTime = 0;

	public bool forceSpawning = false;

	public int testWave = -1;

	private float currentObjectDuration = 0;
	private float currentObjectDurationRemaining = 0;
	/// <summary>
	/// Stays -1 until a wave finishes, which keeps the reward step from running.
	/// </summary>
	private int lastWave = -1;

	/// <summary>
	/// Time.time of each tube's latest spawn; 0 marks an idle tube that Update does not animate.
	/// </summary>
	private float[] tubeSpawnTimes;
	private Vector3[] tubeTargetScales;

	/// <summary>
	/// Static, so every WaveSpawner shares it: the current wave's summed delays and durations minus
	/// interWaveInterval.
	/// </summary>
	public static float CurrentWaveDuration = 0;

	private float slowmoTime = 2.2f;

	public List<GameObject> rewards;

	public float largeBallSize = 1.1f;
	public float tubeHideDelay = 0;

	public List<GameObject> enableObject = new List<GameObject> ();


	void Start ()
	{

		nextWaveTime = firstWaveTime;

		// Only a positive testWave overrides the saved round; it is also saved, so later runs that
		// load the round start from it.
		if (testWave > 0) {
			currentWave = testWave;
			PlayerPrefs.SetInt("CurrentRound", currentWave);
		} else if (loadCurrentWave) {
			currentWave = PlayerPrefs.GetInt("CurrentRound", 0);
		}

		// Primes the first wave's countdowns; Update resets them again only when firstWaveTime is
		// positive.
		foreach (var obj in GetWave(currentWave).objects)
		{
			obj.remainingDelay = obj.delay;
		}

		cam = Camera.main.GetComponent<CinematicCamera> ();

		if (!UIManager.TutorialEnabled) {
			slowmoTime = 0;
		}

		tubeSpawnTimes = new float[tubes.Count];
		tubeTargetScales = new Vector3[tubes.Count];
	}

	private void  UpdateCastle ()
	{
		// Reposition everything with new castle size in mind
		if (currentWave > 0)
		{
			float prevBubblerScale = BouncyCastle.main.scale;

			// Grows with the log of the wave number, 1 + 0.15 ln(n + 1): wave 1 gives about 1.10
			// and wave 9 about 1.35.
			BouncyCastle.main.scale = 1.0f + 0.03f * Mathf.Log(currentWave + 1) * 5;

			foreach (var tube in tubes)
			{
				var tubePos = tube.transform.position;
				// Scaling x by new over old scale keeps each tube at the same fraction of the
				// castle width about x = 0.
				tubePos.x = tubePos.x * BouncyCastle.main.scale / prevBubblerScale;
				tube.transform.position = tubePos;
			}

			for (int i = 0; i < spawnPositons.Count; i++)
			{
				var spawnPos = spawnPositons[i];
				spawnPos.x = spawnPos.x * BouncyCastle.main.scale / prevBubblerScale;
				spawnPositons[i] = spawnPos;
			}
		}
		
	}

	public Wave GetWave(int id)
	{
		// Authored waves take priority and are stored in waveMap too, so every path returns the
		// cached instance.
		if (waves.Count > id)
		{
			waveMap[id] = waves[id];
			return waveMap[id];
		}
		else
		{
			// A generated wave is built once per id and then reused, so its currentObject survives
			// later calls.
			if (generateWaves && !waveMap.ContainsKey(id))
			{
				waveMap[id] = new WaveSpawner.Wave(id);
			}
		}

		// With generateWaves off and an id past the authored list that was never cached, this
		// lookup throws KeyNotFoundException.
		return waveMap[id];
	}

	private Dictionary<int, Wave> waveMap = new Dictionary<int, Wave>();

	public bool loadCurrentWave = true;

	void Update()
	{

		if (BouncyCastle.main.deflationAmt >= 1 || Player.mainPlayer == null || Player.mainPlayer.dead) 
		{
			if (!forceSpawning) {
				return;
			}
		}

		// Animate targeted tube.
		for (int i = 0; i < tubes.Count; i++)
		{
			// After a spawn the tube eases toward its target scale for 0.5 s, then holds it, and
			// after 4 s plays PopOut and goes idle.
			if (tubeSpawnTimes[i] > 0)
			{
				var t = tubes[i].transform.parent;
				if (Time.time < tubeSpawnTimes[i] + 0.5f)
				{
					t.localScale = Vector3.Lerp(t.localScale, tubeTargetScales[i], Time.deltaTime*4.5f);
				}
				else if (Time.time > tubeSpawnTimes[i] + 4f)
				{
					tubes[i].GetComponent<Animation>().Play("PopOut");
					tubeSpawnTimes[i] = 0;
				}
				else
				{
					t.localScale = tubeTargetScales[i];
				}

			}
		}

		if (nextWaveTime > 0) 
		{
			nextWaveTime -= Time.deltaTime;

			// While the gap between waves runs, only the reward timer advances; the frame the gap
			// reaches zero falls through to start the next wave.
			if (nextWaveTime > 0) 
			{
				if (currentObjectDurationRemaining > 0)
				{
					currentObjectDurationRemaining -= Time.deltaTime;

					// The timer runs out interWaveInterval seconds before the next wave, because
					// nextWaveTime was set to interWaveInterval plus this timer.
					if (currentObjectDurationRemaining <= 0 && lastWave >= 0)
					{
						if (lastWave < waves.Count && waves[lastWave].rewardObject != null)
						{
							Instantiate(waves[lastWave].rewardObject);
						}
						else
						{
							// currentWave has already advanced, so this fires after waves 1, 4, 7
							// and so on.
							if (rewards.Count > 0 && (currentWave - 2) % 3 == 0) { //every 3 waves
								Instantiate (rewards [UnityEngine.Random.Range (0, rewards.Count)]);
							}
						}

					}
				}
				return;
			}

			// spawn the next wave
			if (generateWaves || currentWave < waves.Count)
			{
				if (GetWave (currentWave).enabled) {
					CurrentWaveDuration = 0;
					foreach (WaveObject wo in GetWave (currentWave).objects)
					{
						// Hides each tube the wave uses so it can pop in again when its object
						// spawns.
						tubes[(int)wo.spawnlocation].SetActive(false);
						wo.remainingDelay = wo.delay;
						// Delays of 2 and 6 with durations of 5 sum to 18; subtracting an
						// interWaveInterval of 5 leaves 13.
						CurrentWaveDuration+=wo.delay + wo.duration;
					}
					if (CurrentWaveDuration > 0)
						CurrentWaveDuration -= interWaveInterval;

					if (newWaveEffect != null)
					{
						if (enableObject.Count > currentWave) {
							if (enableObject[currentWave] != null)
							enableObject [currentWave].SetActive (true);
						}

						// The castle is rescaled only here, so rescaling depends on newWaveEffect
						// being assigned.
						UpdateCastle();

						newWaveEffect.SetActive(true);
						newWaveEffect.SendMessage("OnAnim", SendMessageOptions.DontRequireReceiver);

						if (newWaveEffect.GetComponent<Animator>())
						{
							var anim = newWaveEffect.GetComponent<Animator>();
							anim.Play("Anim");
						}
					}
				}
			}

		}

		// Past the last authored wave with generation off, the spawner switches itself off.
		if (!generateWaves && currentWave >= waves.Count) {
			this.gameObject.SetActive (false);
			return;
		}

		var wave = GetWave (currentWave);

		if (!wave.enabled) {
			currentWave++;
			return;
		}

		// Only the current object counts down, so each delay is measured from the previous spawn.
		var waveObject = wave.objects [wave.currentObject];

		int tubeIndex = (int)waveObject.spawnlocation;

		GameObject tubeObject = tubes [tubeIndex];

		// wait and spawn
		waveObject.remainingDelay -= Time.deltaTime;

		if (waveObject.remainingDelay > 0)	
		{
			return;
		}

		if ((int)waveObject.spawnlocation >= 0)
		{
			var objToSpawn = spawnObjects[(int)waveObject.spawnlocation];

			// spawn
			var go = GameObject.Instantiate (objToSpawn);

			if (spawnPositons.Count > (int)waveObject.spawnlocation)
				go.transform.position = spawnPositons [(int)waveObject.spawnlocation];

			Player p = go.GetComponent<Player> ();

			// calcualte speed and time
			p.healthDrainRate = p.hp / waveObject.duration;
			p.slamDir.x = p.slamDir.x * waveObject.speed;
			p.velocity.x = p.velocity.x * waveObject.speed;

			var dangerObject = go.GetComponentInChildren<DangerObject> ();
			dangerObject.transform.localScale = Vector3.one * 2 * waveObject.size;

			// The name has the form wave.index, so the second object of wave 3 gives "3.1".
			dangerObject.name = currentWave.ToString () + "." + wave.currentObject.ToString ();

			if (tubeObject != null)
			{
				tubeTargetScales[tubeIndex] = new Vector3(waveObject.size, waveObject.size, 1.0f);
				objectNumber++;

				if (glowEffect)
				{
					glowEffect.gameObject.SetActive(true);
					glowEffect.transform.position = tubeObject.transform.parent.transform.position + new Vector3(0,0,1);    
					glowEffect.Play("TubeGlow");

					// The danger text appears only on the first spawn while the tutorial is on.
					if (!shownDanger && UIManager.TutorialEnabled) {
						shownDanger = true;
						glowEffect.transform.Find ("DangerText").gameObject.SetActive (true);
					} else {
						glowEffect.transform.Find ("DangerText").gameObject.SetActive (false);
					}
				}

				// A tube still out is not popped in again; setting its time below restarts its 4 s
				// stay.
				if (tubeSpawnTimes[tubeIndex] <= 0)
				{
					tubeObject.SetActive(true);

					if (tubeObject.GetComponent<Animation>())
					{
						tubeObject.GetComponent<Animation>().Play("PopIn");
					}
				}
				tubeSpawnTimes[tubeIndex] = Time.time;

				if (tubeObject.GetComponent<Animation>())
				{
					tubeObject.GetComponent<Animation>().CrossFade("Anim", 0.5f);
					tubeObject.GetComponentInChildren<ParticleSystem> ().Play (true);
				}
			}

		}

		wave.currentObject++;
		float remaining = waveObject.duration + 3.5f;
		// Takes the larger of the new window and the old value minus it: from 0 with a duration of
		// 5 this gives 8.5, and from 20 it gives 11.5.
		currentObjectDurationRemaining = (remaining > (currentObjectDurationRemaining - remaining)) ? remaining : (currentObjectDurationRemaining - remaining);
		if (wave.currentObject >= wave.objects.Count)
		{
			lastWave = currentWave;

			//move to the next wave
			currentWave++;	
			currentObjectDuration = currentObjectDurationRemaining;
			// An 8.5 s timer with an interval of 5 gives 13.5 s until the next wave.
			nextWaveTime = interWaveInterval + currentObjectDuration;
			// Reset so a cached wave that is visited again starts from its first object.
			wave.currentObject = 0;
		}
	}

	private int objectNumber = 0;

	private CinematicCamera cam;

	public GameObject largeExplosion;

	private bool shownDanger = false;
}
