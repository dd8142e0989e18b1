/*
 * Turns this object toward a nearby player: at most once a second it rescans Player.all for the
 * closest player that is not ignoredPlayer and has isPlayer false, and every frame it eases its
 * rotation toward that target.
 */
using UnityEngine;
using UnityEngine.UI;

public class FaceClosestPlayer : MonoBehaviour
{
	public Player ignoredPlayer;

	private Transform currentTarget;
	private float lastTargetUpdateTime;

	void Update()
	{
		if (Time.time - lastTargetUpdateTime > 1f)
		{
			lastTargetUpdateTime = Time.time;

			// With no target, only players within 12 units qualify; with a target, its current
			// distance becomes the bar, so switching needs someone strictly closer.
			float targetDist = 12f;

			if (currentTarget != null)
			{
				targetDist = Vector3.Distance(currentTarget.position, transform.position);
			}
			else
			{
				currentTarget = null;
			}

			foreach (Player p in Player.all)
			{
				if (p != ignoredPlayer && !p.isPlayer && p.transform != currentTarget)
				{
					float dist = Vector3.Distance(p.transform.position, transform.position);

					if (targetDist > dist)
					{
						targetDist = dist;
						currentTarget = p.transform;
					}
				}
			}
		}

		if (currentTarget != null)
		{
			// Lerping by deltaTime * 3 closes about 5% of the remaining angle per frame at 60 fps,
			// giving a smooth turn.
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(currentTarget.position - transform.position), Time.deltaTime * 3f);
		}
	}
}
