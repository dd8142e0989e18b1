// Stand-in for UnityEngine.ParticleSystem (the Unity 5 API the game uses: maxParticles, startRotation,
// emission.enabled, Get/SetParticles, Simulate). Nothing is drawn, but the particles are real: each has a
// position, velocity and lifetime, moves in a straight line (world space, no gravity or shape module), ages
// by Time.deltaTime and dies at the end of its lifetime. Emit(n) adds n particles at the transform's position,
// moving in random directions at startSpeed. A playing system emits emissionRate particles a second while
// its emission is enabled; a non-looping one stops emitting after duration and stops once its particles are
// gone. Like Unity, a system with playOnAwake starts playing when its GameObject becomes active (noticed on
// the first call or frame update after a frame in which it did not update); deactivation clears it.
// Simulate advances the system by the given time and then pauses it until the next Play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float startLifetime;
			public float remainingLifetime;
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) { this.system = system; }
			public bool enabled
			{
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
		}

		// Settings, as Unity 5's ParticleSystem properties (the host sets them when it builds a system).
		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startRotation { get; set; }
		public int maxParticles { get; set; } = 1000;
		public float emissionRate { get; set; } = 10f;
		bool emissionEnabled = true;

		public EmissionModule emission { get { return new EmissionModule(this); } }

		[NonSerialized] List<Particle> particles;
		[NonSerialized] bool playing;
		[NonSerialized] bool emitting;
		[NonSerialized] bool paused;
		[NonSerialized] float playTime;
		[NonSerialized] float emitAccumulator;
		[NonSerialized] bool started;
		[NonSerialized] int lastUpdateFrame = -1;

		static readonly System.Random directions = new System.Random(12345);

		List<Particle> Particles()
		{
			if (particles == null) particles = new List<Particle>();
			return particles;
		}

		// Unity's OnEnable/OnDisable: a system that missed a frame update was inactive, so it was cleared
		// and starts over.
		void CheckActivation()
		{
			int frame = Time.frameCount;
			if (started && frame > lastUpdateFrame + 1)
			{
				started = false;
				Particles().Clear();
				playing = emitting = paused = false;
			}
			if (!started && gameObject != null && gameObject.InScene && gameObject.activeInHierarchy)
			{
				started = true;
				lastUpdateFrame = frame;
				if (playOnAwake) PlaySelf();
			}
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		// Playback time within the current cycle (seconds).
		public float time
		{
			get { return playTime; }
			set { playTime = value; }
		}

		public bool isStopped
		{
			get { CheckActivation(); return !playing && !paused; }
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var s in Systems(withChildren)) { s.CheckActivation(); s.PlaySelf(); }
		}

		void PlaySelf()
		{
			paused = false;
			if (!emitting)
			{
				if (!playing || (!loop && playTime >= duration)) playTime = 0f;
				emitting = true;
			}
			playing = true;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (var s in Systems(withChildren)) { s.CheckActivation(); s.Particles().Clear(); }
		}

		// Adds count particles at once (up to maxParticles); a stopped system plays until they are gone.
		public void Emit(int count)
		{
			CheckActivation();
			if (!playing)
			{
				playing = true;
				emitting = false;
			}
			EmitParticles(count);
		}

		void EmitParticles(int count)
		{
			var list = Particles();
			Vector3 origin = transform.position;
			for (int i = 0; i < count && list.Count < maxParticles; i++)
			{
				// a uniformly random direction
				double z = directions.NextDouble() * 2.0 - 1.0, a = directions.NextDouble() * Math.PI * 2.0;
				double r = Math.Sqrt(1.0 - z * z);
				var dir = new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
				list.Add(new Particle
				{
					position = origin,
					velocity = dir * startSpeed,
					startLifetime = startLifetime,
					remainingLifetime = startLifetime
				});
			}
		}

		// Live particles, or more to come.
		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (var s in Systems(withChildren))
			{
				s.CheckActivation();
				if (s.Particles().Count > 0 || (s.playing && s.emitting)) return true;
			}
			return false;
		}

		// Advances the system(s) by t seconds, then pauses them (restart: from an empty system at time 0).
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (var s in Systems(withChildren))
			{
				s.CheckActivation();
				if (restart)
				{
					s.Particles().Clear();
					s.playTime = 0f;
					s.emitAccumulator = 0f;
				}
				if (!s.playing) { s.playing = true; s.emitting = true; s.playTime = 0f; }
				s.paused = false;
				s.Step(t);
				s.paused = true;
			}
		}

		// Copies the live particles into the array; returns how many were copied.
		public int GetParticles(Particle[] particles)
		{
			CheckActivation();
			var list = Particles();
			int n = Math.Min(list.Count, particles.Length);
			for (int i = 0; i < n; i++) particles[i] = list[i];
			return n;
		}

		// Replaces the particles with the first size entries; those with no remaining lifetime die.
		public void SetParticles(Particle[] particles, int size)
		{
			CheckActivation();
			var list = Particles();
			list.Clear();
			for (int i = 0; i < size && i < particles.Length && list.Count < maxParticles; i++)
				if (particles[i].remainingLifetime > 0f) list.Add(particles[i]);
		}

		void Step(float dt)
		{
			if (paused || dt <= 0f) return;
			var list = Particles();
			for (int i = list.Count - 1; i >= 0; i--)
			{
				Particle p = list[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f) { list.RemoveAt(i); continue; }
				p.position += p.velocity * dt;
				list[i] = p;
			}
			if (playing && emitting)
			{
				playTime += dt;
				if (emissionEnabled && emissionRate > 0f)
				{
					emitAccumulator += emissionRate * dt;
					int n = (int)emitAccumulator;
					emitAccumulator -= n;
					EmitParticles(n);
				}
				if (playTime >= duration)
				{
					if (loop && duration > 0f) playTime %= duration;
					else emitting = false;
				}
			}
			if (playing && !emitting && list.Count == 0) playing = false;
		}

		protected internal override void EngineUpdate()
		{
			CheckActivation();
			lastUpdateFrame = Time.frameCount;
			Step(Time.deltaTime);
		}
	}
}
