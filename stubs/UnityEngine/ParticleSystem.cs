// Stand-in for Unity's ParticleSystem: a small simulation that emits, ages and moves particles after each stepped frame; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public Color32 color { get; set; }
			public float size { get; set; }
		}

		static bool hooked;
		readonly List<Particle> live = new List<Particle>();
		float emitDebt;

		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public bool isStopped { get { return !isPlaying && !isPaused && live.Count == 0; } }
		public float time { get; set; }
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float startDelay { get; set; }
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; }
		public int maxParticles { get; set; } = 1000;
		public int particleCount { get { return live.Count; } }

		public ParticleSystem()
		{
			if (!hooked)
			{
				hooked = true;
				Engine.frameUpdate += StepAll;
			}
		}

		ParticleSystem[] Family(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				if (!ps.isPlaying && !ps.isPaused)
					ps.time = 0f;
				ps.isPlaying = true;
				ps.isPaused = false;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				ps.isPlaying = false;
				ps.isPaused = false;
			}
		}

		public void Pause() { Pause(true); }

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				ps.isPaused = ps.isPlaying || ps.isPaused;
				ps.isPlaying = false;
			}
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
				ps.live.Clear();
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				if (ps.isPlaying || ps.live.Count > 0)
					return true;
			}
			return false;
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count && live.Count < maxParticles; i++)
			{
				// Each emitted particle starts at the transform's position with zero velocity,
				// whatever startSpeed is; Unity gives it the start speed along the emission
				// shape's direction.
				live.Add(new Particle
				{
					position = transform.position,
					velocity = Vector3.zero,
					lifetime = startLifetime,
					startLifetime = startLifetime,
					color = startColor,
					size = startSize
				});
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, live.Count);
			live.CopyTo(0, particles, 0, n);
			return n;
		}

		// A particle whose lifetime is zero or less is removed.
		public void SetParticles(Particle[] particles, int size)
		{
			live.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				if (particles[i].lifetime > 0f)
					live.Add(particles[i]);
			}
		}

		static void StepAll()
		{
			foreach (ParticleSystem ps in FindObjectsOfType<ParticleSystem>())
			{
				if (ps.gameObject.activeInHierarchy)
					ps.Simulate(Time.deltaTime);
			}
		}

		void Simulate(float dt)
		{
			if (isPaused)
				return;
			for (int i = live.Count - 1; i >= 0; i--)
			{
				Particle p = live[i];
				p.lifetime -= dt;
				p.position += p.velocity * dt;
				if (p.lifetime <= 0f)
					live.RemoveAt(i);
				else
					live[i] = p;
			}
			if (!isPlaying)
				return;
			// time keeps growing while a looping system plays, so startDelay and duration are
			// measured from the first Play; in Unity, the time of a looping system wraps back to
			// zero at each duration.
			time += dt;
			float active = time - startDelay;
			if (!loop && active >= duration)
			{
				isPlaying = false;
				return;
			}
			if (active > 0f && enableEmission)
			{
				emitDebt += emissionRate * System.Math.Min(dt, active);
				int n = (int)emitDebt;
				emitDebt -= n;
				Emit(n);
			}
		}
	}
}
