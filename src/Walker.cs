/*
 * Walks a character to a random spot chosen on its side of x = 0, then either idles with random
 * idle clips or, once no Player projected by a DangerObject is nearby, disables itself and enables
 * its Player component. lastXPos is static, so each walker's target is spaced against the previous
 * walker's.
 */
using UnityEngine;
using System.Collections.Generic;

public class Walker : MonoBehaviour {

	public bool jumpOn = true;

	[HideInInspector]
	public Vector3 targetPos;
	public Vector3 targetOffset = Vector3.zero;
	public float speed = 6.5f;
	private Transform pivotNode;
	public float randomGap = 0f;
	public List<string> idleAnimations = new List<string>();
	private Animation anim;
	private string lastIdleAnimation;
	private float lastIdleAnimationTime = -1;

	[HideInInspector]
	public bool idle = false;

	// Use this for initialization
	void Start () {
		if (GetComponent<Player>()){
			pivotNode = GetComponent<Player>().pivotNode;
		}

		randomGap = UnityEngine.Random.Range(0.0f,1.0f);

		// pivotNode is what gets rotated: the Player's pivotNode when present, else this
		// transform.
		if (pivotNode == null) pivotNode = transform;

		// Up to ten tries at a target that no character stands within 1 unit of.
		for (int i=0; i<10; i++){
			GenerateTargetPos();
			// Keeps targets at least 1 unit from the previous one; Mathf.Sign(0) is 1, so with
			// lastXPos 2 a target of 2.4 or 2 becomes 3.
			if (Mathf.Abs(targetPos.x - lastXPos) < 1){
				targetPos.x = lastXPos + Mathf.Sign(targetPos.x - lastXPos)*1;
			}
			bool taken = false;
			foreach(Player player in Player.all){
				if (Mathf.Abs(player.transform.position.x - targetPos.x) < 1){
					taken = true;
				}
			}
			if (!taken){
				break;
			}
		}
		// After the retries, the step from the previous target is capped at 6 units; a nonzero
		// targetOffset then overrides only x.
		if (Mathf.Abs(targetPos.x - lastXPos) > 6){
			targetPos.x = lastXPos + Mathf.Sign(targetPos.x - lastXPos)*6;
		}
		if (targetOffset.magnitude > 0){
			targetPos.x = targetOffset.x;
		}
		lastXPos = targetPos.x;



		if (GetComponentInChildren<SimpleHeadLook>()){
			GetComponentInChildren<SimpleHeadLook>().enabled = false;
		}
		anim = GetComponentInChildren<Animation>();
		Vector3 targetDirection = transform.position - targetPos;
		if (targetDirection.magnitude > 0){
			pivotNode.rotation = Quaternion.LookRotation(targetDirection);
		}
		if (anim != null){
			anim.Play("metarig|Walk");
		}
	}

	static float lastXPos = 0;

	private void GenerateTargetPos(){
		targetPos = new Vector3(0,-0.85f,BouncyCastle.main.zStart-0.5f);

		if (transform.position.x > 0){
			targetPos.x = BouncyCastle.main.blockedWidthLimit.y - UnityEngine.Random.Range(BouncyCastle.main.widthLimit.y-3f,BouncyCastle.main.widthLimit.y-0.1f);
		}else{
			targetPos.x = BouncyCastle.main.blockedWidthLimit.x + UnityEngine.Random.Range(BouncyCastle.main.widthLimit.y-3f,BouncyCastle.main.widthLimit.y-0.1f);
		}
		// Overrides the z set above; only x is random, measured inward from the blockedWidthLimit
		// edge on the walker's side.
		targetPos.z = -5.75f;
	}
	
	void FixedUpdate () {
		if ((transform.position-targetPos).magnitude > 0.0001f){
			if (lastIdleAnimation != null && anim.IsPlaying(lastIdleAnimation)){
				// An extra idle clip in its first 55 percent blocks walking; later it is stopped.
				if (anim[lastIdleAnimation].time > 0 && anim[lastIdleAnimation].time < (0.55f*anim[lastIdleAnimation].clip.length)){
					return;
				}else{
					anim.Stop(lastIdleAnimation);
				}
			}
			// Backdating makes the first extra idle clip start 1 to 2.25 s after arriving, given
			// the 3.5 s gap below.
			lastIdleAnimationTime = Time.time-UnityEngine.Random.Range(1.25f,2.5f);
			if (idle){
				randomGap = UnityEngine.Random.Range(0.0f,1.0f);
				idle = false;
			}
			anim.Play("metarig|Walk");
			transform.position = Vector3.MoveTowards(transform.position,targetPos,speed*Time.fixedDeltaTime);
		}else{
			if (!jumpOn){
				idle = true;
				if (idleAnimations.Count > 0){
					anim.Play(idleAnimations[0]);
					if (idleAnimations.Count > 1){
						if (Time.time-lastIdleAnimationTime > 3.5f){
							lastIdleAnimationTime = Time.time;
							lastIdleAnimation = idleAnimations[UnityEngine.Random.Range(1,idleAnimations.Count)];
							anim[lastIdleAnimation].layer = 2;
							anim.CrossFade(lastIdleAnimation,0.3f);
						}
					}
				}
				return;
			}
			foreach(DangerObject danger in DangerObject.all){
				Player player = danger.playerRef;
				if (player != null && player.enabled && player.initialFallTime <= 0){
					// Projects the player one velocity-second ahead, on this walker's z and at
					// half height, and waits while within 2.5 units.
					Vector3 projectedPosition = player.transform.position + player.velocity;
					projectedPosition.z = transform.position.z;
					projectedPosition.y *= 0.5f;
					if (Vector3.Distance(transform.position,projectedPosition) < 2.5f){
						speed = 2f;
						if (anim != null){
							if (!Player.all.Contains(GetComponent<Player>())) Player.all.Add(GetComponent<Player>());
							pivotNode.rotation = Quaternion.Lerp(pivotNode.rotation,Quaternion.Euler(0,180,0),Time.fixedDeltaTime*10);
							anim.Play("metarig|CrawlOntoCastle");
							// Eases y toward -0.55 at 0.35 units per second; setting the position
							// to targetPos keeps this branch active each step.
							targetPos = Vector3.MoveTowards(targetPos,new Vector3(targetPos.x,-0.55f,targetPos.z),Time.fixedDeltaTime*0.35f);
							transform.position = targetPos;
						}
						return;
					}
				}
			}
			// No danger close: hands control to Player and restores head look.
			enabled = false;
			GetComponent<Player>().enabled = true;
			if (GetComponentInChildren<SimpleHeadLook>()){
				GetComponentInChildren<SimpleHeadLook>().enabled = true;
			}
		}


	}
}
