/*
 * Drives the castle master through a small state machine run in LateUpdate. While no main player
 * exists, state 0 keeps the spawner queue's walkers lined up and periodically waves the front one
 * on. Once a main player appears, it breaks the wall, shakes the camera and, after two seconds,
 * moves to state 2. There it chases the player along x and plays stop and shout animations once
 * the player is caught. InitTheme swaps the mesh and materials to those carried by a Player
 * prefab, falling back to the renderer's originals.
 */
using System.Collections.Generic;

using UnityEngine;

public class CastleMaster : MonoBehaviour {

	public SkinnedMeshRenderer mainRenderer;
	private Animation anim;
	public GameObject wallBreakEffect;
	public Animation wallBreakAnim;
	public Spawner kidQueue;

	public Animation faceAnimation;

	public float runSpeed = 2.8f;
	public float elasticSpeed = 2.4f;
	public float catchPlayerDist = 1;

	public List<string> shoutAnimations = new List<string>();

	public string waveAnimation = "metarig|WaveKidOnCastle";

	public List<GameObject> chaseObjects = new List<GameObject>();

	/// <summary>
	/// 0 is idle, 1 the two second shock after the wall breaks, 2 the chase; the value only ever
	/// increases.
	/// </summary>
	private int state = 0;
	private Player chasedPlayer;
	private bool isCaught = false;
	private float startTime;
	/// <summary>
	/// Time of the next wave-on; zero or below means none is scheduled yet.
	/// </summary>
	private float nextQueueUpdate = 0;
	private Vector3 targetPos;
	private bool stopped = false;
	/// <summary>
	/// While positive, chase movement pauses and this counts down by frame time.
	/// </summary>
	private float tempPauseTime = 0;
	private Material[] baseMaterials;
	private Mesh baseMesh;

	public float cameraShakeIntensity = 9.5f;
	public float cameraShakeDuration = 0.45f;
	public float cameraShakeOffset = 1.5f;

	/// <summary>
	/// On the first queue pass, walkers are snapped to their slots instead of walking there.
	/// </summary>
	private bool firstUpdate = true;
	public float kidTargetX = -0.25f;

	void Start () {
		anim = GetComponent<Animation>();
	}

	/// <summary>
	/// The first call caches the renderer's original mesh and materials, so a prefab without a
	/// Player or without overrides restores them later.
	/// </summary>
	public void InitTheme(GameObject prefab)
	{
		Player p = prefab.GetComponent<Player>();

		if (baseMesh == null) 
			baseMesh = mainRenderer.sharedMesh;
		if (baseMaterials == null || baseMaterials.Length == 0)
			baseMaterials = mainRenderer.materials;

		if (p && p.castleMasterMesh != null)
			mainRenderer.sharedMesh = p.castleMasterMesh;
		else 
			mainRenderer.sharedMesh = baseMesh;

		if (p && p.castleMasterMaterials != null && p.castleMasterMaterials.Length>0)
			mainRenderer.materials = p.castleMasterMaterials;
		else 
			mainRenderer.materials = baseMaterials;
	}

	// LateUpdate is called once per frame
	void LateUpdate () {
		if (Player.mainPlayer) {
			// Runs once per main player appearance: wall break, shock clip and camera shake, then
			// state 1.
			if (state == 0) {
				//idle
				startTime = Time.time;
				if (wallBreakEffect) wallBreakEffect.SetActive(true);
				wallBreakAnim.enabled = true;
				foreach (Animation a in wallBreakAnim.GetComponentsInChildren<Animation>())
					a.enabled = true;

				state++;

				anim.CrossFade("Shock", 0.2f);

				CinematicCamera camera = Camera.main.GetComponent<CinematicCamera>();
				camera.Shake(cameraShakeDuration, cameraShakeIntensity, .1f, 1f);
				camera.target.position += new Vector3(0, 0, cameraShakeOffset);
			}
			
			// After two seconds of shock the chase state begins.
			if (state == 1 && Time.time-startTime > 2.0f) {
				state++;
			}
		}
		else if (state==0) {
			// set marks that the front walker has been found, so at most one walker per frame can
			// be waved on.
			bool set = false;
			// Each enabled walker's slot sits behind the previous walker, e.g. with kidTargetX
			// -0.25, a front walker at -0.25 and randomGap 0.1, the next slot is -0.25 - 1.05 =
			// -1.3.
			float targetX = kidTargetX;
			for (int i = 0; i < kidQueue.spawnedObjects.Count; i++) {
				if (kidQueue.spawnedObjects[i] == null) continue;

				Walker walker = kidQueue.spawnedObjects[i].GetComponent<Walker>();
				if (walker.enabled) {
					// The front walker qualifies only if idle and already aiming at the front
					// slot; 0.01 absorbs float error.
					if (!set && walker.idle && walker.targetPos.x >= kidTargetX - 0.01f) {
						set = true;
						// The first sighting schedules the wave 2 to 3 seconds ahead rather than
						// waving at once.
						if (nextQueueUpdate <= 0) nextQueueUpdate = Time.time + Random.Range(2f, 3f);
						if (Time.time > nextQueueUpdate) {

							anim[waveAnimation].layer = 2;
							anim.CrossFade(waveAnimation, 0.15f);

							if (faceAnimation) {
								faceAnimation.GetComponent<Face>().stateChangeEnabled = false;
								faceAnimation["CastleMasterWaveKidOn"].layer = 2;
								faceAnimation.Stop();
								faceAnimation.Play("CastleMasterWaveKidOn", PlayMode.StopAll);
							}
							// After waving, the next wave is scheduled 3 to 5 seconds later and
							// jumpOn is set on this walker.
							nextQueueUpdate = Time.time + Random.Range(3f, 5f);
							walker.jumpOn = true;
						}
					}
					walker.targetPos.x = targetX;
					if (firstUpdate) {
						walker.transform.position = new Vector3(targetX, walker.transform.position.y, walker.transform.position.z);
					}
					targetX = walker.transform.position.x - (0.95f+walker.randomGap);
				}
			}
			firstUpdate = false;
		}

		if (state == 2) {
			// The player counts as caught once dead or once its x falls below the master's x plus
			// catchPlayerDist.
			bool catched = chasedPlayer != null && (chasedPlayer.dead || chasedPlayer.transform.position.x < transform.position.x+catchPlayerDist);
			// The chase continues only while the main player is alive and still ahead on x.
			if (!catched && Player.mainPlayer!=null && !Player.mainPlayer.dead && Player.mainPlayer.transform.position.x > transform.position.x) {
				//pronasledoi

				if (!anim.IsPlaying("RunningLookForwardNet")) {
					// Whenever the run clip is not playing, the chase objects are turned on, face
					// state changes are re-enabled and the chased player is recorded.
					foreach(GameObject o in chaseObjects) {
						o.SetActive(true);
					}
					if (faceAnimation) faceAnimation.GetComponent<Face>().stateChangeEnabled = true;
					anim.CrossFade("RunningLookForwardNet", 0.4f);

					chasedPlayer = Player.mainPlayer;
				}

				if (tempPauseTime>0) tempPauseTime -= Time.deltaTime;
				else {
					targetPos = new Vector3(Player.mainPlayer.transform.position.x, transform.position.y, transform.position.z);
					// Lerp gives an elastic catch-up that grows with distance; MoveTowards then
					// adds up to runSpeed per second without overshooting.
					transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * elasticSpeed);
					transform.position = Vector3.MoveTowards(transform.position, targetPos, Time.deltaTime * runSpeed);
					// The stored target is nudged 0.2 ahead, so after the catch the master keeps
					// easing toward a point just past the player's last x.
					targetPos = targetPos + new Vector3(0.2f, 0, 0);
				}
			}
			else if (catched && chasedPlayer!=null && chasedPlayer.mainPhysicsNode!=null) {
				//dosiel
				if (chasedPlayer.transform.position.y < -4.0f) {
					// A caught player below y -4 is frozen by making its physics body kinematic.
					chasedPlayer.mainPhysicsNode.GetComponent<Rigidbody>().isKinematic = true;
				}
				transform.position = Vector3.Lerp(transform.position, targetPos, Time.deltaTime * elasticSpeed);

				// The stop clip, with a queued random shout, starts on the first caught frame and
				// again whenever animation has finished.
				if (!stopped || !anim.isPlaying) {
					stopped = true;
					anim.CrossFade("StopRunning", 0.1f);

					if (shoutAnimations.Count>0)
						anim.CrossFadeQueued(shoutAnimations[Random.Range(0, shoutAnimations.Count)], 0.15f);
				}
			}
		}
	}
}
