/*
 * Picks a random character from index 2 upward as a reward. It skips the character chosen last
 * time by any instance and, when allowedRarities is non-empty, any character outside those
 * rarities. It then builds the character model on layer 5 as a half-size child and asks
 * ShakerMaker to unlock it. A true result marks a duplicate, which picks the duplicate sound and,
 * after one unscaled second, spawns duplicateReward under the model.
 */
using UnityEngine;

using System.Collections.Generic;

class RandomObjectReward : MonoBehaviour 
{
	static int lastUnlockChar = -1;

	public GameObject duplicateReward;
	bool duplicate = false;

	GameObject obj;
    public List<int> allowedRarities = new List<int>();

    public AudioClip newCharAudio;
    public AudioClip duplicateAudio;

    float delay = 1;

    void Start()
	{
		CharacterSelection.Init();

		List<int> possibleChars = new List<int>();

		for(int i = 2; i < UIManager.PlayerChars.Count; i++)
		{
			if(i != lastUnlockChar)
			{
				if(allowedRarities.Count == 0 || allowedRarities.Contains(UIManager.PlayerChars[i].rarity))
					possibleChars.Add(i);
			}
		}
			
		// With no candidates it returns early, so obj stays unset and the duplicate flow never
		// starts.
		if(possibleChars.Count == 0)
		{
			Logger.Log("No valid chars for reward: " + gameObject.name);
			return;
		}

		int value = possibleChars[Random.Range(0, possibleChars.Count)];
		lastUnlockChar = value;

		obj = CharacterSelection.GenerateCharacter(value);
		obj.transform.SetLayer(5);
		CharacterSelection.DisablePlayerScripts(obj.transform);

		obj.transform.parent = transform;
		obj.transform.localPosition = new Vector3(0, -0.1f, 0);
		obj.transform.localScale = Vector3.one * 0.5f;


		if(ShakerMaker.main && ShakerMaker.main.UnlockCharacter(value, obj))
		{
			duplicate = true;
		}

		if(duplicate)
		    GetComponent<AudioSource>().PlayOneShot(duplicateAudio);
		else
		    GetComponent<AudioSource>().PlayOneShot(newCharAudio);
	}

	void Update()
	{
		if(duplicate)
		{
			if(delay > 0)
			{
				delay -= Time.unscaledDeltaTime;
				return;
			}

			var reward = GameObject.Instantiate(duplicateReward, transform.position, Quaternion.identity);
            reward.transform.parent = obj.transform;

			this.enabled = false;
		}
	}
}
