// Stand-in for UnityEngine audio: AudioSource, AudioClip, AudioListener, and UnityEngine.Audio's AudioMixer.
// No sound is made. An AudioSource records what it was asked to play (its played list); an AudioMixer keeps
// its exposed float parameters by name. The host makes clips with AudioClip.Create.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; private set; }

		// As Unity's AudioClip.Create: a clip of lengthSamples samples at frequency Hz (no data).
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		// One recorded play: the clip.
		public struct PlayedSound
		{
			public AudioClip clip;
		}

		[NonSerialized] List<PlayedSound> playedSounds;

		public float pitch { get; set; } = 1f;

		// What this source played, oldest first (runtime record: a clone starts with none).
		public List<PlayedSound> played
		{
			get
			{
				if (playedSounds == null) playedSounds = new List<PlayedSound>();
				return playedSounds;
			}
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			played.Add(new PlayedSound { clip = clip });
		}
	}

	public sealed class AudioListener : Behaviour
	{
		// The master volume (0..1).
		public static float volume { get; set; } = 1f;
	}
}

namespace UnityEngine.Audio
{
	public sealed class AudioMixer : Object
	{
		readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

		// Every name is taken as an exposed parameter.
		public bool SetFloat(string name, float value)
		{
			exposed[name] = value;
			return true;
		}

		// False (and 0) for a parameter never set.
		public bool GetFloat(string name, out float value)
		{
			return exposed.TryGetValue(name, out value);
		}
	}
}
