// Stand-in for UnityEngine animation: the legacy Animation component with its AnimationStates, AnimationClip
// and AnimationEvent, the Animator (states played by name, bool parameters that scene objects may follow),
// AnimationCurve and Keyframe.
// Nothing is sampled onto transforms: clips are a name, a length, a wrap mode and events. State time advances
// by Time.deltaTime * speed each frame; a Once/Default clip ends after its length (the state stops and rewinds),
// Loop and PingPong go on, ClampForever stays playing at its end. An AnimationClip's events are sent as
// messages to the GameObject's scripts (SendMessage, DontRequireReceiver) when the time passes them.
// The host builds clips in code: new AnimationClip { name = ..., length = ... }, Animation.AddClip,
// Animator.AddState. Like Unity's OnEnable, a component (re)starts when its GameObject becomes active: the
// Animation plays its default clip (playAutomatically), the Animator enters its first state. Here that is
// noticed on the first call or frame update after a frame in which the component did not update.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

	public sealed class AnimationEvent
	{
		public string functionName;
		public float time;
		public int intParameter;

		// The argument SendMessage carries (a receiver with no parameter ignores it).
		internal object Argument() { return intParameter; }
	}

	public sealed class AnimationClip : Object
	{
		List<AnimationEvent> events = new List<AnimationEvent>();

		// Settable here (read-only in Unity, where it comes from the imported curves): the host builds clips.
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		public void AddEvent(AnimationEvent evt) { events.Add(evt); }

		protected internal override Object EngineClone()
		{
			var copy = (AnimationClip)base.EngineClone();
			copy.events = new List<AnimationEvent>(events);
			return copy;
		}

		bool Loops { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }

		// Moves play time from 'from' to 'to' (to >= from) and collects the events passed; mode is the
		// effective wrap mode. A finishing non-looping clip includes the events at its very end.
		internal void CollectEvents(WrapMode mode, float from, float to, List<AnimationEvent> into)
		{
			if (events.Count == 0 || to <= from) return;
			bool loops = mode == WrapMode.Loop || mode == WrapMode.PingPong;
			if (!loops || length <= 0f)
			{
				if (from >= length) return;
				bool finishing = to >= length;
				foreach (var e in events)
					if (e.time >= from && (e.time < to || (finishing && e.time <= length))) into.Add(e);
				return;
			}
			float cycle = (float)Math.Floor(from / length) * length;
			for (; cycle < to; cycle += length)
			{
				float a = Math.Max(from, cycle) - cycle, b = Math.Min(to, cycle + length) - cycle;
				foreach (var e in events)
				{
					float t = e.time >= length ? 0f : e.time;
					if (t >= a && t < b) into.Add(e);
				}
			}
		}

		internal static void Send(Component target, List<AnimationEvent> fired)
		{
			foreach (var e in fired)
				if (target != null && !target.destroyed && !string.IsNullOrEmpty(e.functionName))
					target.SendMessage(e.functionName, e.Argument(), SendMessageOptions.DontRequireReceiver);
		}
	}

	public sealed class AnimationState
	{
		internal readonly Animation owner;
		internal bool enabled;
		internal float weight;
		internal float fadeTarget = 1f;
		internal float fadeRate;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			this.clip = clip;
			this.name = name;
		}

		public string name { get; private set; }
		public AnimationClip clip { get; private set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public float length { get { return clip == null ? 0f : clip.length; } }

		internal WrapMode EffectiveWrapMode
		{
			get { return clip == null || clip.wrapMode == WrapMode.Default ? WrapMode.Once : clip.wrapMode; }
		}

		internal void Stop()
		{
			enabled = false;
			weight = 0f;
			time = 0f;
			fadeRate = 0f;
			fadeTarget = 1f;
		}
	}

	public sealed class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		// The clips and the names they play under (as the Inspector's list; Instantiate copies them).
		List<AnimationClip> clips = new List<AnimationClip>();
		List<string> clipNames = new List<string>();

		[NonSerialized] List<AnimationState> states;
		[NonSerialized] List<KeyValuePair<string, float>> queue;
		[NonSerialized] bool started;
		[NonSerialized] bool autoPlayArmed;
		[NonSerialized] int lastUpdateFrame = -1;

		// Host-facing, as Unity's AddClip: the clip plays under newName (replacing a state of that name).
		public void AddClip(AnimationClip clip, string newName)
		{
			int i = clipNames.IndexOf(newName);
			if (i >= 0) { clips[i] = clip; }
			else { clips.Add(clip); clipNames.Add(newName); }
			if (states != null)
			{
				states.RemoveAll(s => s.name == newName);
				states.Add(new AnimationState(this, clip, newName));
			}
		}

		List<AnimationState> States()
		{
			if (states == null)
			{
				states = new List<AnimationState>();
				for (int i = 0; i < clips.Count; i++)
					if (clips[i] != null) states.Add(new AnimationState(this, clips[i], clipNames[i]));
			}
			if (clip != null && Find(clip.name, false) == null) states.Add(new AnimationState(this, clip, clip.name));
			return states;
		}

		AnimationState Find(string name, bool build = true)
		{
			var list = build ? States() : states;
			foreach (var s in list) if (s.name == name) return s;
			return null;
		}

		// Unity's OnEnable: a component that missed a frame update was inactive, so it starts over. The
		// default clip starts then, or as soon as it is set before the component's next frame update (the
		// host sets it up right after AddComponent).
		void CheckActivation()
		{
			int frame = Time.frameCount;
			if (started && frame > lastUpdateFrame + 1)
			{
				started = false;
				foreach (var s in States()) s.Stop();
				if (queue != null) queue.Clear();
			}
			if (!started && gameObject != null && gameObject.InScene && isActiveAndEnabled)
			{
				started = true;
				autoPlayArmed = true;
				lastUpdateFrame = frame;
			}
			if (autoPlayArmed && clip != null)
			{
				autoPlayArmed = false;
				if (playAutomatically) Play(clip.name);
			}
		}

		public AnimationState this[string name]
		{
			get { CheckActivation(); return Find(name); }
		}

		public bool isPlaying
		{
			get
			{
				CheckActivation();
				foreach (var s in States()) if (s.enabled) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			CheckActivation();
			var s = Find(name);
			return s != null && s.enabled;
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// Stops the others (same layer, or all); a state already playing goes on without rewinding.
		public bool Play(string animation, PlayMode mode)
		{
			CheckActivation();
			var state = Find(animation);
			if (state == null) return false;
			foreach (var s in States())
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer)) s.Stop();
			state.enabled = true;
			state.weight = 1f;
			state.fadeTarget = 1f;
			state.fadeRate = 0f;
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }

		// Fades the state in and the others (same layer, or all) out over fadeLength; faded-out states stop.
		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			CheckActivation();
			var state = Find(animation);
			if (state == null) return;
			if (fadeLength <= 0f) { Play(animation, mode); return; }
			float rate = 1f / fadeLength;
			foreach (var s in States())
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer))
				{
					s.fadeTarget = 0f;
					s.fadeRate = rate;
				}
			if (!state.enabled) { state.enabled = true; state.weight = 0f; }
			state.fadeTarget = 1f;
			state.fadeRate = rate;
		}

		// Plays once every other animation has stopped (at once when none plays).
		public AnimationState PlayQueued(string animation) { return Enqueue(animation, 0f); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return Enqueue(animation, fadeLength); }

		AnimationState Enqueue(string animation, float fadeLength)
		{
			CheckActivation();
			var state = Find(animation);
			if (state == null) return null;
			if (queue == null) queue = new List<KeyValuePair<string, float>>();
			queue.Add(new KeyValuePair<string, float>(animation, fadeLength));
			RunQueue();
			return state;
		}

		void RunQueue()
		{
			if (queue == null || queue.Count == 0) return;
			foreach (var s in States()) if (s.enabled) return;
			var next = queue[0];
			queue.RemoveAt(0);
			CrossFade(next.Key, next.Value, PlayMode.StopSameLayer);
		}

		// Stops and rewinds every state.
		public void Stop()
		{
			CheckActivation();
			foreach (var s in States()) s.Stop();
			if (queue != null) queue.Clear();
		}

		public void Stop(string name)
		{
			CheckActivation();
			var s = Find(name);
			if (s != null) s.Stop();
		}

		// Applies the current frame to the transforms in Unity; nothing is sampled here.
		public void Sample() { CheckActivation(); }

		protected internal override void EngineUpdate()
		{
			CheckActivation();
			autoPlayArmed = false;
			lastUpdateFrame = Time.frameCount;
			float dt = Time.deltaTime;
			var fired = new List<AnimationEvent>();
			foreach (var s in States().ToArray())
			{
				if (!s.enabled) continue;
				if (s.fadeRate > 0f)
				{
					s.weight = Mathf.MoveTowards(s.weight, s.fadeTarget, s.fadeRate * dt);
					if (s.weight == s.fadeTarget) s.fadeRate = 0f;
					if (s.fadeTarget == 0f && s.weight <= 0f) { s.Stop(); continue; }
				}
				float from = s.time;
				s.time += dt * s.speed;
				WrapMode mode = s.EffectiveWrapMode;
				if (s.clip != null && s.speed > 0f) s.clip.CollectEvents(mode, from, s.time, fired);
				if (mode == WrapMode.Once && (s.speed >= 0f ? s.time >= s.length : s.time <= 0f)) s.Stop();
			}
			RunQueue();
			AnimationClip.Send(this, fired);
		}
	}

	public sealed class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }

		// The controller's states (host-built, see AddState); the first one is the default state.
		List<string> stateNames = new List<string>();
		List<AnimationClip> stateClips = new List<AnimationClip>();
		List<string> stateNext = new List<string>();
		// What follows the bool parameters (host-built; in Unity the controller's states animate it).
		List<(string name, Action<bool> follow)> boolFollowers = new List<(string, Action<bool>)>();

		[NonSerialized] string current;
		[NonSerialized] float stateTime;
		[NonSerialized] Dictionary<string, bool> bools;
		[NonSerialized] bool started;
		[NonSerialized] bool enterArmed;
		[NonSerialized] int lastUpdateFrame = -1;

		// Host-facing (Unity builds this in an Animator Controller): a state playing clip (may be null);
		// when a non-looping clip ends the Animator moves on to nextState if one is given, else holds the end.
		public void AddState(string stateName, AnimationClip clip, string nextState = null)
		{
			stateNames.Add(stateName);
			stateClips.Add(clip);
			stateNext.Add(nextState);
		}

		// Unity's OnEnable: an Animator that missed a frame update was inactive; it restarts in its default
		// state with its parameters reset (states added before its next frame update still count).
		void CheckActivation()
		{
			int frame = Time.frameCount;
			if (started && frame > lastUpdateFrame + 1)
			{
				started = false;
				foreach (var f in boolFollowers) if (bools != null && bools.TryGetValue(f.name, out bool on) && on) f.follow(false);
				bools = null;
			}
			if (!started && gameObject != null && gameObject.InScene && isActiveAndEnabled)
			{
				started = true;
				enterArmed = true;
				lastUpdateFrame = frame;
				current = null;
				stateTime = 0f;
			}
			if (enterArmed && stateNames.Count > 0)
			{
				enterArmed = false;
				if (current == null) current = stateNames[0];
			}
		}

		// Switches to the state from its start; the state already playing goes on.
		public void Play(string stateName)
		{
			CheckActivation();
			if (stateName == current) return;
			current = stateName;
			stateTime = 0f;
		}

		// Host-facing: follow is called with the bool parameter's new value whenever it changes (also to false
		// when the parameters reset).
		public void FollowBool(string name, Action<bool> follow) { boolFollowers.Add((name, follow)); }

		public void SetBool(string name, bool value)
		{
			bool was = GetBool(name);
			if (bools == null) bools = new Dictionary<string, bool>();
			bools[name] = value;
			if (value != was) foreach (var f in boolFollowers) if (f.name == name) f.follow(value);
		}

		public bool GetBool(string name)
		{
			CheckActivation();
			bool b;
			return bools != null && bools.TryGetValue(name, out b) && b;
		}

		protected internal override void EngineUpdate()
		{
			CheckActivation();
			enterArmed = false;
			lastUpdateFrame = Time.frameCount;
			int index = current == null ? -1 : stateNames.IndexOf(current);
			if (index < 0) return;
			AnimationClip clip = stateClips[index];
			float dt = (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
			float from = stateTime;
			stateTime += dt;
			if (clip == null || dt <= 0f) return;
			WrapMode mode = clip.wrapMode == WrapMode.Default ? WrapMode.Once : clip.wrapMode;
			var fired = new List<AnimationEvent>();
			clip.CollectEvents(mode, from, stateTime, fired);
			bool loops = mode == WrapMode.Loop || mode == WrapMode.PingPong;
			if (!loops && stateTime >= clip.length && stateNext[index] != null)
			{
				current = stateNext[index];
				stateTime = 0f;
			}
			AnimationClip.Send(this, fired);
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = (Keyframe[])keys.Clone(); }

		public Keyframe this[int index] { get { return keys[index]; } }
		public int length { get { return keys.Length; } }

		// Linear between keys (the keys' tangents are not used), clamped outside them.
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float span = b.time - a.time;
					return span <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / span;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}
}
