/*
 * Schedules enemy spawns for a level on four separate countdown timers, and all four drain faster
 * as the level runs. Wall movers, blockies and worms are spawned at once through GameServices.
 * Each wanderer first gets a marker held in three parallel lists, which Update counts down and
 * Render draws as a spinning circle. When a marker runs out, Update spawns the wanderer at its
 * position and removes the marker. Each timer's reset delay shrinks as that type's spawn count
 * rises.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Argon
{
    public class GameLevelSpawner
    {
        /// <summary>
        /// Kinds a pending marker can hold; only wanderer markers are queued by the code here.
        /// </summary>
        private enum SpawnType { wanderer, mover, blocky, worm }

        /// <summary>
        /// Seconds a spawn marker is shown before its enemy appears; Render maps the time left
        /// against this value.
        /// </summary>
        private const float spawn_marker_time = 0.5f;

        private GameServices m_services;

        private float m_speedup_timer;

        /// <summary>
        /// Starting countdowns in scaled seconds, so the first wanderer comes after about 1 s and
        /// the first blocky after about 30 s.
        /// </summary>
        float m_spawn_timer_wanderer = 1.0f;
        float m_spawn_timer_wall_mover = 10.0f;
        float m_spawn_timer_blocky = 30.0f;
        float m_spawn_timer_worm = 20.0f;

        private int m_spawned_wanderers;
        private int m_spawned_wall_movers;
        private int m_spawned_blockies;
        private int m_spawned_worms;

        /// <summary>
        /// Parallel lists: index i in each list describes the same pending marker, so entries must
        /// always be added and removed together.
        /// </summary>
        List<Vector2> m_spawn_pos = new List<Vector2>();
        List<SpawnType> m_spawn_type = new List<SpawnType>();
        List<float> m_spawn_time_left = new List<float>();

        private void AddSpawn(SpawnType type, Vector2 pos)
        {
            m_spawn_pos.Add(pos);
            m_spawn_type.Add(type);
            m_spawn_time_left.Add(spawn_marker_time);
        }

        public GameLevelSpawner(GameServices services)
        {
            m_services = services;
        }

        public void Update(float delta_t)
        {
            // Elapsed level time sets the speedup: 1.0 at 30 s and 2.0 at 240 s, so later in the
            // level the timers drain up to twice as fast.
            m_speedup_timer += delta_t;
            float speedup = MathUtil.MapRange(m_speedup_timer, 30.0f, 240.0f, 1.0f, 2.0f);
    

            m_spawn_timer_wanderer -= delta_t * speedup;
            m_spawn_timer_wall_mover -= delta_t * speedup;
            m_spawn_timer_blocky -= delta_t * speedup;
            m_spawn_timer_worm -= delta_t * speedup;

            if (m_spawn_timer_wanderer <= 0.0f)
            {
                // With 0 wanderers spawned the next delay is 0.35 s, and it falls toward 0.1 s as
                // the count nears 500.
                m_spawn_timer_wanderer = MathUtil.MapRange(m_spawned_wanderers, 0.0f, 500, 0.35f, 0.1f);
                Vector2 spawn_pos = MathUtil.RandPointInSphere(Vector2.Zero, GameLevel.SpawnRadius);
                AddSpawn(SpawnType.wanderer, spawn_pos);
                m_spawned_wanderers++;
            }

            if (m_spawn_timer_wall_mover <= 0.0f)
            {
                m_spawn_timer_wall_mover = MathUtil.MapRange(m_spawned_wall_movers, 0.0f, 15, 20, 4);
                m_services.SpawnWallMovers();
                m_spawned_wall_movers++;
            }

            if (m_spawn_timer_blocky <= 0.0f)
            {
                m_spawn_timer_blocky = MathUtil.MapRange(m_spawned_blockies, 0.0f, 10, 25, 3);
                m_services.SpawnBlocky();
                m_spawned_blockies++;
            }

            if (m_spawn_timer_worm <= 0.0f)
            {
                m_spawn_timer_worm = MathUtil.MapRange(m_spawned_worms, 0.0f, 13, 15, 5);
                // The cast truncates, so the first wave targets 1 worm and the target climbs
                // toward 6 after 10 waves. The loop only tops up the active worm count to that
                // target, so surviving worms count toward it.
                int worm_amount = (int) MathUtil.MapRange(m_spawned_worms, 0.0f, 10.0f, 1.0f, 6.0f);
                while (m_services.pool_worm.ActiveCount < worm_amount)
                {
                    m_services.pool_worm.New(MathUtil.RandDir() * GameLevel.SpawnRadius);
                }
                m_spawned_worms++;
            }

            // Markers age in unscaled time, so the speedup never shortens the 0.5 s warning.
            for (int i = 0; i < m_spawn_pos.Count;i++)
            {
                m_spawn_time_left[i] -= delta_t;
                if (m_spawn_time_left[i] < 0.0f)
                {
                    if (m_spawn_type[i] == SpawnType.wanderer)
                    {
                        m_services.SpawnWanderer(m_spawn_pos[i]);
                    }

                    m_spawn_pos.RemoveAt(i);
                    m_spawn_type.RemoveAt(i);
                    m_spawn_time_left.RemoveAt(i);
                    // Steps back after removing, so the entry that shifted into slot i is not
                    // skipped.
                    i--;
                }
            }
        }

        public void Render(GameRenderOutput output)
        {
            for (int i = 0; i < m_spawn_pos.Count; i++)
            {
                // As time left falls from 0.5 to 0, rotation unwinds from a full turn to 0, radius
                // grows from 0 to 10, and brightness rises from 0.4 to 1.2 times the base color.
                float rot = MathUtil.MapRange(m_spawn_time_left[i], 0.0f, spawn_marker_time, 0.0f, MathUtil.PI2);
                float rad = MathUtil.MapRange(m_spawn_time_left[i], 0.0f, spawn_marker_time, 10.0f, 0.0f);

                Vector4 color = new Vector4(0.1f, 0.5f, 0.245f, 1.0f);
                color *= MathUtil.MapRange(m_spawn_time_left[i], 0.0f, spawn_marker_time, 1.2f, 0.4f);

                output.LineCircle(m_spawn_pos[i], rad, 5.0f, 16, rot, color);
            }
        }
    }
}
