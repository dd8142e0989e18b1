/*
 * Builds an endless level along +x: a segment is appended once the main player is within 25 units
 * of the last segment's right edge, and the oldest is destroyed once the player passes its
 * destructionX. Each segment comes from the tutorial sequence, a periodic reward pool, or the
 * current tier, and tiers advance after a random count of segments.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class LevelGenerator : MonoBehaviour
{
	[System.Serializable]
	public class LevelTier
	{
		public bool preventRepeats = true;
		public int countMin = 1;
		public int countMax = 1;
		public List<LevelSegment> segments = new List<LevelSegment>();
		
		[HideInInspector]
		public int count = -1;
	}

	public List<LevelTier> tiers = new List<LevelTier>();

	public List<LevelSegment> currentSegments = new List<LevelSegment>();
	public List<LevelSegment> tutorialSegments;

	public LevelSegment tutorialSegment1;
	public LevelSegment tutorialSegment2;

	/// <summary>
	/// Right edge x of the newest segment; stays 0 until a segment exists.
	/// </summary>
	private float nextSegX;

	public static int lastRewardDist = 0;

	public List<LevelSegment> rewardSegments;
	public int rewardInterval = 500;

	private int lastID = -1;

	private int currentTier;

	public GameObject blankSegment;

	[HideInInspector]
	public bool generateBlank;
	
	void Start()
	{
		lastRewardDist = 0;
		// With no segments yet this changes nothing, so the first segment's left edge sits at x 0.
		CalculateNextX(true);
	}
	
	void Update()
	{
		if (Player.mainPlayer == null)
		{
			return;
		}

		if (Player.mainPlayer.transform.position.x > nextSegX - 25f)
		{
			AddSegment();
		}

		if (currentSegments.Count > 0)
		{
			// At most one segment is removed per frame; entries already destroyed elsewhere are
			// dropped.
			if (currentSegments[0] == null || Player.mainPlayer.transform.position.x > currentSegments[0].destructionX)
			{
				if (currentSegments[0] != null)
				{
					Destroy(currentSegments[0].gameObject);
				}

				currentSegments.RemoveAt(0);
            }
        }
	}

	void CalculateNextX(bool calculateBounds = false)
	{
		if (currentSegments.Count > 0)
		{
			LevelSegment current = currentSegments[currentSegments.Count - 1];

			nextSegX = current.bounds.max.x;

			current.destructionX = current.bounds.max.x + 20f;
		}
	}
	
	void AddSegment()
	{
		if (tiers[currentTier].count <= 0)
		{
			// Integer Random.Range excludes the max, so 1 is added to let countMax be picked.
			tiers[currentTier].count = Random.Range(tiers[currentTier].countMin, tiers[currentTier].countMax + 1);
		}

		int newSegment = lastID;

		// Up to six draws avoid repeating the last segment; after that a repeat is accepted.
		// lastID updates even when a tutorial or reward segment is used.
		for (int i = 0; i < 6; i++)
		{
			newSegment = Random.Range(0, tiers[currentTier].segments.Count);

			if (tiers[currentTier].preventRepeats && newSegment == lastID)
			{
				continue;
			}

			break;
		}
		
		lastID = newSegment;

		GameObject prefab = null;

		// Tutorial order is a pending blank, then tutorialSegment1 once, then random tutorial
		// segments while TutorialState is 0, then tutorialSegment2 once, which ends this branch.
		if (tutorialSegment2 != null && UIManager.TutorialEnabled)
		{
			if (generateBlank)
			{
				prefab = Instantiate(blankSegment);

				generateBlank = false;
			}
			else if (tutorialSegment1 != null)
			{
				prefab = Instantiate(tutorialSegment1.gameObject);
				tutorialSegment1 = null;
			}
			else
			{
				if (Tutorial.TutorialState == 0)
				{
					prefab = Instantiate(tutorialSegments[Random.Range(0, tutorialSegments.Count)].gameObject);
				}
				else
				{
					prefab = Instantiate(tutorialSegment2.gameObject);
					tutorialSegment2 = null;
				}
			}
		}
		else if (rewardSegments.Count > 0 && nextSegX > (lastRewardDist + rewardInterval))
		{
			print("Reward:" + lastRewardDist + "   " + nextSegX);

			lastRewardDist += rewardInterval;

			prefab = Instantiate(rewardSegments[Random.Range(0, rewardSegments.Count)].gameObject);
		}
		else
		{
			prefab = Instantiate(tiers[currentTier].segments[newSegment].gameObject);

			tiers[currentTier].count--;

			// Once the last tier is reached it repeats indefinitely.
			if (tiers[currentTier].count <= 0 && (currentTier < tiers.Count - 1))
			{
				currentTier++;
				lastID = -1;
			}
		}

		LevelSegment l = prefab.GetComponent<LevelSegment>();

		BoxCollider boxCollider = l.GetComponent<BoxCollider>();

		// Puts the collider's left edge at nextSegX: with center.x 5 and size.x 20, x becomes
		// nextSegX + 5, so the edge lands at nextSegX.
		l.transform.position = new Vector3(nextSegX - boxCollider.center.x + (boxCollider.size.x * 0.5f), 0, 0);

		currentSegments.Add(l);

		CalculateNextX();
	}
}
