/*
 * Plays clips from the sounds list on an AudioSource, adding one if the object has none. It can
 * play a random clip at Start, immediately or after delay seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaySound : MonoBehaviour
{
    public List<AudioClip> sounds = new List<AudioClip>();
    public bool playRandomClipOnStart = false;

    private AudioSource audioSource;
	public float delay;

	// Use this for initialization
	void Start ()
	{
		audioSource = GetComponent<AudioSource> ();
		
		if(audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}

		if (playRandomClipOnStart)
		{
			if( delay > 0 )
			{
				// Invoke finds the method by its name string, so renaming PlayRandomClip breaks
				// this delay.
				Invoke("PlayRandomClip", delay);
			}
			else
			{
				PlayRandomClip ();
			}
		}
	}
	
	public void PlayRandomClip()
	{
		// Integer Random.Range excludes the top value, so this picks an index from 0 to
		// sounds.Count - 1.
		PlayAudioClip (Random.Range (0, sounds.Count));
	}

	public void PlayAudioClip (int id = 0)
	{
		audioSource.PlayOneShot (sounds [id]);
	}
}
