/*
 * Registers balloon-like targets in a static list so other code can find them by position and
 * radius; Trigger handles a hit. Start adds each target and OnDestroy removes it. Trigger first
 * removes the target so it cannot be triggered twice, then runs the callback, credits the pop
 * rewards and effect, and may destroy the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class SideSlamTarget : MonoBehaviour {
	public Transform targetTransform;
	public GameObject destructionEffect;
	
	public float radius = 1.25f;
	public bool destroyOnSideSlam = true;
	
	public static List<SideSlamTarget> targets = new List<SideSlamTarget>();
	public UnityEngine.Events.UnityEvent triggerCallback;
	
	// Use this for initialization
	void Start () {
		if(targetTransform == null) {
			targetTransform = transform;
		}
		targets.Add(this);
	}
	
	void OnDestroy() {
		if(targets.Contains(this)) {
			targets.Remove(this);
		}
	}
	
	public void Trigger() {
		if(targets.Contains(this)) {
			targets.Remove(this);
		}

		if(triggerCallback != null) {
			triggerCallback.Invoke();
		}
		
		// Pop achievements and quests count only for targets that have a destruction effect. The
		// StealCandy quest check below runs for every target.
		if(destructionEffect != null) {
			SocialManager.IncrementAchievement(SocialManager.achievement_pop_10_balloons,1);
			Quest.CheckQuest(Quest.QuestEvent.PopBalloon);
			Instantiate(destructionEffect, targetTransform.position, Quaternion.identity);
		}
		Quest.CheckQuest(Quest.QuestEvent.StealCandy);
		if(destroyOnSideSlam) {
			Destroy(gameObject);
		}
	}
}
