/*
 * Turns a head bone toward a target in LateUpdate. With targetPlayers set, it picks a new target
 * once per second from Player.all.
 */
using UnityEngine;

class SimpleHeadLook : MonoBehaviour {
	public Transform targetObject;
	public bool targetPlayers;
	Quaternion baseRotation;
	Quaternion targetRotation;
	float lastTargetTime;
	public float blendAmt = 1f;
	public Vector3 offset = Vector3.zero;
	// Use this for initialization
	void Start () {
		baseRotation = transform.localRotation;
		targetRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(targetPlayers && Time.time - lastTargetTime > 1f) {
			lastTargetTime = Time.time;
			foreach(Player player in Player.all) {
				// Without a break, the last human player in the list becomes the target.
				if(player.isPlayer) {
					targetObject = player.transform;
				}
			}
		}
		if(targetObject != null) {
			targetRotation = Quaternion.LookRotation(targetObject.position - transform.position);
		}
		// Resetting to the rest pose first makes each blend start from baseRotation rather than
		// from the previous frame's result. A blendAmt of 1 snaps fully onto the look rotation.
		transform.localRotation = baseRotation;
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation * Quaternion.Euler(offset), blendAmt);
	}
}
