/*
 * Moves the object through its waypoints in order and removes each one from the front of the list
 * once reached. Start detaches the waypoint transforms so they stay put while the object moves. A
 * waypoint first uses up its delay while the body shakes lightly. The object then moves toward it
 * at speed, and within 0.1 units it fires the callback and moves on. When the list is empty,
 * destroyOnReachingEnd removes the object.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityEngine.Events;

public class ScriptedMovement : MonoBehaviour
{
	public Transform body;
	public float speed = 4;
	public Vector3 maxBodyShake = new Vector3 (0, 0.5f, 0);
	public Vector3 maxBodyRoll = new Vector3 (0, 0, 5);

    [System.Serializable]
    public class Waypoint
    {
        public Transform transform;
        public float delay;
		public UnityEvent OnReachCallback;
    }

    public List<Waypoint> waypoints;

    public bool destroyOnReachingEnd;

	Vector3 shakePos;
	Quaternion shakeRotation;
	float lastShakeTime;

	void Start()
	{
		foreach(var waypoint in waypoints)
			waypoint.transform.parent = null;
	}

	void Shake(float amt = 1)
	{
		if (body) 
		{
			// At speed 4 and amt 1 this gives 0.5 + 0.8 = 1.3; the clamp caps it at 1.75.
			float localMaxShake = 0.5f + Mathf.Clamp(speed * 0.2f * amt, 0f, 1.25f);

			// A new random offset is drawn at most every 0.05 seconds, and the body eases toward
			// it every frame.
			if(Time.time - lastShakeTime > 0.05f)
			{
				lastShakeTime = Time.time;
				shakePos = maxBodyShake * Random.Range (-1f, 1f) * localMaxShake; 
				shakeRotation = Quaternion.Euler (maxBodyRoll * Random.Range (-1f, 1f) * localMaxShake);
			}

			body.transform.localPosition = Vector3.Lerp (body.transform.localPosition, shakePos, Time.deltaTime * localMaxShake * 5f);
			body.transform.localRotation = Quaternion.Lerp (body.transform.localRotation, shakeRotation, Time.deltaTime * localMaxShake * 5f);
		}
	}

    void Update()
	{
        if(waypoints.Count > 0)
        {
            if(waypoints[0].delay <= 0)
            {
                transform.position = Vector3.MoveTowards(transform.position, waypoints[0].transform.position, Time.deltaTime * speed);

                Shake();

                if(Vector3.Distance(transform.position, waypoints[0].transform.position) < 0.1f)
				{
                    if(waypoints[0].OnReachCallback != null)
                        waypoints[0].OnReachCallback.Invoke();
					waypoints.RemoveAt(0);
				}
            }
            else
            {
				Shake (0.2f);
                // The delay is decremented on the waypoint itself, so each waypoint's wait is used
                // up only once.
                waypoints[0].delay -= Time.deltaTime;
            }
        }
        else
        {
            if(destroyOnReachingEnd)
                Destroy(gameObject);
        }
	}
}
