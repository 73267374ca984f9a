/*
 * Fixed pool of up to 2000 streak particles. Splash and Spray append particles with random
 * directions and speeds. UpdateAndRender moves, damps and culls them, then draws each as an
 * additive streak whose opacity falls with its speed.
 */
using Microsoft.Xna.Framework;

namespace Argon
{
	public class ParticleManager
	{
		struct Particle
		{
			public Vector2 pos;
			public Vector2 vel;
			public float   initial_spd;
			public Vector4 color;
		}
		private const int MaxParticles = 2000;
		private int m_particle_count;
		private Particle[] m_particles = new Particle[MaxParticles];

		public ParticleManager()
		{
		}

		public void Splash(Vector2 pos, int amt, float force_min, float force_max, Vector4 color)
		{
			for (int i = 0; i < amt; ++i)
			{
				// Once the pool is full, the remaining particles of the call are dropped.
				if (m_particle_count >= MaxParticles)
					break;

				Particle p;
				p.pos = pos;
				p.vel = MathUtil.RandDir() * MathUtil.RandFloat(force_min, force_max);
				p.initial_spd = p.vel.Length();
				p.color = color;
				// The floor on initial_spd keeps DrawParticle from dividing by zero.
				if (p.initial_spd < 0.01f)
					p.initial_spd = 0.1f;

				m_particles[m_particle_count++] = p;
			}
		}

		public void Spray(Vector2 pos, Vector2 dir, int amt, float spread_ang, float min_vel, float max_vel, Vector4 color)
		{
			float dir_ang = MathUtil.DirToAngle(dir);
			float spread_ang_half = spread_ang * 0.5f;
			for (int i = 0; i < amt; ++i)
			{
				if (m_particle_count >= MaxParticles)
					break;

				// Angles are drawn uniformly within half the spread on either side of dir.
				float ang = dir_ang + MathUtil.RandFloat(-spread_ang_half, spread_ang_half);
				Vector2 ang_dir = MathUtil.AngleToDir(ang);
				Vector2 ang_vel = ang_dir * MathUtil.RandFloat(min_vel, max_vel);

				Particle p;
				p.pos = pos;
				p.vel = ang_vel;
				p.initial_spd = p.vel.Length();
				p.color = color;
				if (p.initial_spd < 0.01f)
					p.initial_spd = 0.1f;

				m_particles[m_particle_count++] = p;
			}
		}

		public void UpdateAndRender(float delta_t, GameRenderOutput output)
		{
			// Compaction in place copies survivors down over dead particles, keeping their order,
			// and then shrinks the count.
			int src_idx = 0;
			int dest_idx = 0;
			for (; src_idx < m_particle_count; src_idx++)
			{
				if (dest_idx != src_idx)
					m_particles[dest_idx] = m_particles[src_idx];

				if (UpdateParticle(delta_t, ref m_particles[dest_idx]))
					dest_idx++;
			}
			m_particle_count = dest_idx;

			for (int i = 0; i < m_particle_count; ++i)
				DrawParticle(output, ref m_particles[i]);
		}

		/// <summary>
		/// Moves one velocity step per call and ignores delta_t. With 5% damping, a speed of 10
		/// falls below the 0.1 cutoff after 90 updates.
		/// </summary>
		private static bool UpdateParticle(float delta_t, ref Particle particle)
		{
			particle.pos += particle.vel;
			particle.vel *= 0.95f;
			return particle.vel.Length() > 0.1f;
		}

		private static void DrawParticle(GameRenderOutput output, ref Particle particle)
		{
			Vector4 temp_color = particle.color;
			// Opacity scales with current speed over initial speed, so the particle fades as it
			// slows; the streak runs back one velocity step from pos.
			temp_color.W *= particle.vel.Length() / particle.initial_spd;
			output.Line(particle.pos, particle.pos - particle.vel, 5.0f, temp_color, true);
		}
	}
}
