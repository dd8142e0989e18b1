/*
 * Central singleton that routes game audio, applies mixer and notification settings, scales time,
 * and retints castle renderers. Awake sets the static main and builds the id-to-clip map, so the
 * static PlayAudio, SetAudio and SpawnBoss do nothing or fail before a GameManager has woken.
 * Mixer levels and mute settings are read from Config and PlayerPrefs once per app session in
 * Start.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
	public enum AudioID
	{
		NONE,
		uiPause,
		uiResume,
		uiCandyAwarded,
		uiCandyGet,
		uiCandyTick,
		sfxPopBalloon,
		voPatronEjected,
		voPatronPop,
		voPlayerDeath,
	};

	[System.Serializable]
	public class AudioClipData
	{
		public AudioID id;
		public List<AudioClip> clips;

		public float queueTime;
		/// <summary>
		/// Can hold a future time when a play is queued, so later calls wait until after that
		/// reserved slot.
		/// </summary>
		public float lastPlayTime;

		public float delay;

		public Vector2 pitchRange = new Vector2(0, 0);
		public float chance = 1f;
		public float volume = 1f;

		private void Play()
		{
			GameManager.PlayAudio(id);
		}
	}

	[System.Serializable]
	public class CastleTheme
	{
		public List<Material> castleMaterials = new List<Material>();

		private Dictionary<string, Material> materialMap = new Dictionary<string, Material>();

		/// <summary>
		/// The map is built on the first call by pairing this theme's materials index by index with
		/// defaultTheme's material names, so defaultTheme needs at least as many materials; later
		/// calls reuse it unchanged.
		/// </summary>
		public void ApplyTheme(Renderer r, CastleTheme defaultTheme)
		{
			if (materialMap.Count == 0 && castleMaterials.Count > 0)
			{
				for (int i = 0; i < castleMaterials.Count; i++)
				{
					materialMap[defaultTheme.castleMaterials[i].name] = castleMaterials[i];
				}
			}

			List<Material> mats = new List<Material>();

			for (int i = 0; i < r.sharedMaterials.Length; i++)
			{
				var m = r.sharedMaterials[i];

				// Unity appends " (Instance)" to per-renderer material copies, so it is stripped
				// before matching default names.
				string n = m.name.Replace(" (Instance)", string.Empty);

				if (materialMap.ContainsKey(n))
				{
					mats.Add(materialMap[n]);
				}
				else
				{
					mats.Add(m);
				}
			}
			
			r.sharedMaterials = mats.ToArray();
		}
	}

	public static GameManager main;

	private static bool initializedAudio;

	private static float actualTimeScale = 1f;

	public AudioMixer mainAudioMixer;

	public static float timeScale
	{
		get
		{
			return actualTimeScale;
		}
		set
		{
			actualTimeScale = value;
			Time.timeScale = actualTimeScale;

			// Keeps physics steps per scaled second constant; at 0.5 the step becomes 0.01. It is
			// skipped at zero, which would pause physics.
			if (Time.timeScale > 0f) Time.fixedDeltaTime = Time.timeScale * 0.02f;
		}
	}

	public Spawner bossSpawner;

	public List<CastleTheme> themes = new List<CastleTheme>();

	public AudioSource audioSource;

	public List<AudioClipData> audioClips = new List<AudioClipData>();
	private Dictionary<AudioID, AudioClipData> audioClipMap = new Dictionary<AudioID, AudioClipData>();
	
	/// <summary>
	/// The id must already be registered in audioClips, or the dictionary indexer throws.
	/// </summary>
	public static void SetAudio(AudioID id, List<AudioClip> clips)
	{
		if (main)
		{
			main.audioClipMap[id].clips = clips;
		}
	}

	public static void PlayAudio(AudioID id)
	{
		if (main) main.PlayAudioClip(id, false);
	}

	private void SetMixerVolume(string varName)
	{
		float f;
		mainAudioMixer.GetFloat(varName, out f);

		// The mixer's current value is passed as the config default.
		mainAudioMixer.SetFloat(varName, Config.GetConfigValue("audio.mixer." + varName, f).AsFloat());
	}

	private void Awake()
	{
		main = this;
		audioSource = GetComponent<AudioSource>();

		foreach (var a in audioClips)
		{
			audioClipMap[a.id] = a;
		}
	}
	
	private void Start()
	{
		// The static flag keeps this setup from rerunning when a new GameManager loads with a
		// later scene.
		if (!initializedAudio)
		{
			initializedAudio = true;
			Config.LoadConfig(false);

			SetMixerVolume("Ambient");
			SetMixerVolume("Music");
			SetMixerVolume("SFX");
			SetMixerVolume("UI");
			SetMixerVolume("VoiceOver");

			ToggleSound(PlayerPrefs.GetInt("SettingSoundMuted", 0) == 1);
			ToggleMusic(PlayerPrefs.GetInt("SettingMusicMuted", 0) == 1);
			ToggleNotifications(PlayerPrefs.GetInt("SettingNotificationsDisabled", 0) == 1);
		}
	}

	private void Update()
	{
		Config.Update();
	}

	public void ToggleSound(bool disable)
	{
		if (disable)
		{
			// -80 dB is the mixer's floor, effectively silence.
			mainAudioMixer.SetFloat("Master", -80f);
		}
		else
		{
			mainAudioMixer.SetFloat("Master", 0f);
		}
	}

	public void ToggleMusic(bool disable)
	{
		if (disable)
		{
			mainAudioMixer.SetFloat("Music", -80f);
		}
		else
		{
			mainAudioMixer.SetFloat("Music", Config.GetConfigValue("audio.mixer.Music", "0").AsFloat());
		}
	}

	public void ToggleNotifications(bool disable)
	{
		Notifications.enabled = !disable;

		if (disable)
		{
			Notifications.CancelAll();
		}
	}

	private IEnumerator DelayedPlayAudio(AudioID audioID, float delayTime)
	{
		yield return new WaitForSeconds(delayTime);

		PlayAudioClip(audioID, true);
	}

	public void PlayAudioClip(AudioID id, bool forcePlay = false)
	{
		if (audioClipMap.ContainsKey(id))
		{
			var c = audioClipMap[id];

			// A chance of 0.3 plays on about 30% of calls; 1 or more always passes.
			if (c.chance >= 1f || c.chance > Random.Range(0,1f))
			{
				// Queues instead of playing when the last play was under queueTime ago (unless
				// forced), or when the clip has a delay and has never played. With queueTime 0.5,
				// a play at 10.0 and a call at 10.2, d is 0.3 and the clip plays at 10.5.
				if ((!forcePlay && c.queueTime > 0 && Time.time - c.lastPlayTime < c.queueTime) || (c.delay > 0 && c.lastPlayTime <= 0))
				{
					float d = c.delay;

					if (c.queueTime > 0)
					{
						d += c.queueTime - (Time.time - c.lastPlayTime);
					}

					StartCoroutine(DelayedPlayAudio(id, d));

					// Reserves the queued slot so calls before it wait behind it rather than
					// stacking.
					c.lastPlayTime = Time.time + d;
				}
				else
				{
					AudioClip ac = c.clips[Random.Range(0,c.clips.Count)];

					audioSource.PlayOneShot(ac, c.volume);

					// A queued future slot is kept rather than pulled back to now.
					if (c.lastPlayTime < Time.time)
					{
						c.lastPlayTime = Time.time;
					}
				}
			}
		}
	}

	public static void SpawnBoss()
	{
		if (Player.mainPlayer != null)
		{
			main.bossSpawner.Spawn();
		}
	}
}
