/*
 * Bounce targets that steadily deflate the shared bouncy castle while the main player is alive.
 * When bounced on, they fire an event and remove themselves. Each instance joins a static list on
 * Awake and leaves it on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class BounceObject : MonoBehaviour
{
    public GameObject onBounceEffect;
    public UnityEvent OnBounced;

    public float deflationRate;

    public static List<BounceObject> all = new List<BounceObject>();

    void Awake()
    {
        all.Add(this);
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (Player.mainPlayer != null && !Player.mainPlayer.dead)
        {
            // Each live instance adds its own rate, so deflation per second is the sum over all
            // instances.
            BouncyCastle.main.deflationAmt += deflationRate * Time.deltaTime;
            UIManager.UpdateInflation();
        }
    }

    void OnDestroy()
    {
        if (all.Contains(this))
            all.Remove(this);
    }

    public virtual void OnPlayerBounce()
    {
        if(OnBounced != null)
        {
            OnBounced.Invoke();

            // Removal is delayed 0.4 s after the event fires.
            Destroy(gameObject, 0.4f);

            if (onBounceEffect != null)
            {
                GameObject b = Instantiate(onBounceEffect);
                b.transform.position = transform.position;
                b.transform.rotation = Quaternion.Euler(0, Random.Range(-360, 360), 0);
            }
        }
    }
}
