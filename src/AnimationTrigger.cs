/*
 * Runs a one-time set of reactions when the main player's collider enters this trigger. The
 * collider is switched off first, so later overlaps do nothing. Then an optional animation plays,
 * a balloon pop feeds the quest and achievement counters, an effect spawns and the event fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationTrigger : MonoBehaviour
{
    public string animationName;
    public bool destroyOnTrigger;
    public bool isBalloon;
    public GameObject destructionEffect;

    public UnityEvent triggerCallback;

    void OnTriggerEnter (Collider collision)
    {
        PlayerCollider pc = collision.gameObject.GetComponent<PlayerCollider>();
        if (pc != null && pc.player == Player.mainPlayer)
        {
            GetComponent<Collider>().enabled = false;
            if(!string.IsNullOrEmpty (animationName))
                GetComponent<Animation>().Play(animationName);

            if (isBalloon)
            {
				Quest.CheckQuest(Quest.QuestEvent.PopBalloon, 0);
                SocialManager.IncrementAchievement(SocialManager.achievement_pop_10_balloons, 1);
            }

            if (destructionEffect != null)
            {
                Instantiate(destructionEffect, transform.position, Quaternion.identity);
            }

            if(triggerCallback != null)
            {
                triggerCallback.Invoke();
            }

            // Destruction comes last, so the callback runs while the object still exists.
            if(destroyOnTrigger)
                Destroy(gameObject);
        }
    }
}
