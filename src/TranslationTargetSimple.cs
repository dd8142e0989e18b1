/*
 * Follows a target in LateUpdate: each axis lerps toward it by its axis factor, an offset grows
 * with the target's held peak horizontal speed, and once Player.mainPlayer is dead the object
 * snaps to the target's x and y at a fixed z.
 */
using UnityEngine;

public class TranslationTargetSimple : MonoBehaviour {

	public Transform target;
	public string targetName;
	public float minimumX;
	public bool unParent;
	public float destructionDistance;

	public Vector3 axis = new Vector3(1,1,1);
	public Vector3 offset = new Vector3(0,0,0);
	public Vector3 speedMod = new Vector3(0,0,0);
	public Vector3 deathMod = new Vector3(0,0,0);
	public float maxSpeed = 5;
	public float skyHeight = 5;
	public float lerpSpeed = 2;
	public float deathZ = -8;

	private Vector3 lastPos;
	private Vector3 speedOffset;
	private Vector3 pos;
	private float lastSpeed;
	private float speed;
	private float lastMaxSpeedTime = -2;

	void Start () {
		if (!string.IsNullOrEmpty(targetName)){
			target = GameObject.Find(targetName).transform;
		}
		if (unParent){
			transform.parent = null;
		}
		if (target != null){
			lastPos = target.position;
		}
		pos = transform.position;
	}

	void LateUpdate () {
		if (target == null || target.position.x <= minimumX){
			return;
		}
		// Delta time is clamped to at least 0.001 so a zero-length frame cannot divide by zero.
		float targetSpeed = Mathf.Abs(target.position.x - lastPos.x) / Mathf.Clamp(Time.deltaTime,0.001f,2f);
		lastPos = target.position;
		bool dead = Player.mainPlayer != null && Player.mainPlayer.dead;
		Vector3 currentOffset = offset;

		if (dead){
			// Changes the offset field itself, so its x keeps decaying toward zero while dead.
			offset.x = Mathf.Lerp(offset.x,0,Time.deltaTime*2);
			currentOffset = offset + deathMod;
			speedOffset = Vector3.zero;
			pos = new Vector3(Mathf.Lerp(pos.x,target.position.x,1),
			                  Mathf.Lerp(pos.y,target.position.y,1),
			                  Mathf.Lerp(pos.z,target.position.z,0));
			pos.y = Mathf.Max(2.5f,pos.y);
			pos.z = deathZ;
		}else{
			float normalizedSpeed = Mathf.Clamp(targetSpeed/maxSpeed,0,1);
			// A rising speed is taken at once and held for 1.5 s; after that, lastSpeed -1 lets
			// the next reading through, restarting the hold from the current speed.
			if (normalizedSpeed >= lastSpeed){
				speed = normalizedSpeed;
				lastSpeed = speed;
				lastMaxSpeedTime = Time.time;
			}else if (Time.time-lastMaxSpeedTime < 1.5f){
				speed = lastSpeed;
			}else{
				speed = Mathf.Lerp(speed,normalizedSpeed,Time.deltaTime*10);
				lastSpeed = -1;
			}
			speedOffset = Vector3.Lerp(speedOffset,speed*speedMod,lerpSpeed*Time.deltaTime);
			pos = new Vector3(Mathf.Lerp(pos.x,target.position.x,axis.x),
			                  Mathf.Lerp(pos.y,target.position.y,axis.y),
			                  Mathf.Lerp(pos.z,target.position.z,axis.z));
		}

		transform.position = pos + speedOffset + currentOffset;
		// Above skyHeight, the excess height is added so the object rises with the target.
		if (target.position.y > skyHeight && !dead){
			transform.position += new Vector3(0,target.position.y-skyHeight,0);
		}
	}
}
