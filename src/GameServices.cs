/*
 * Holds the shared game systems (session, particles, level) and one object pool per spawnable
 * object type. Each pool is also added to a common list so that all pools can be handled together.
 * Spawn helpers create objects through these pools: walls are chained segment by segment between
 * two anchor objects, wall movers come in linked pairs joined by a wall, and blocky enemies start
 * outside the level aimed at the player.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
#endregion

namespace Argon
{
	public class GameServices
	{
		#region Public
		public GameSession session;
		public ParticleManager particles;
		public GameLevel level;

		public List<GameObjectPool> object_pools;
		public GameObjectPlayer player;
		public GameObjectWall player_wall_piece;

		public GameObjectPool<GameObjectBullet> pool_bullets;
		public GameObjectPool<GameObjectToken> pool_tokens;
		public GameObjectPool<GameObjectWanderer> pool_wanderer;
		public GameObjectPool<GameObjectWallMover> pool_wall_mover;
		public GameObjectPool<GameObjectBlocky> pool_blocky;
		public GameObjectPool<GameObjectMissile> pool_missile;
		public GameObjectPool<GameObjectWall> pool_walls;
		public GameObjectPool<GameObjectWorm> pool_worm;
		public GameObjectPool<GameObjectLevelCorner> pool_level_corners;
		public GameObjectPool<GameObjectPlayer> pool_player;
		#endregion


		public GameServices()
		{
			this.session = new GameSession();
			this.particles = new ParticleManager();
			this.level = new GameLevel();

			this.object_pools = new List<GameObjectPool>();
			NewPool(out this.pool_bullets);
			NewPool(out this.pool_tokens);
			NewPool(out this.pool_wanderer);
			NewPool(out this.pool_wall_mover);
			NewPool(out this.pool_blocky);
			NewPool(out this.pool_missile);
			NewPool(out this.pool_walls);
			NewPool(out this.pool_worm);
			NewPool(out this.pool_level_corners);
			NewPool(out this.pool_player);
		}

		/// <summary>
		/// Creates a pool bound back to these services and registers it in object_pools; the
		/// constructor calls this once per pool field.
		/// </summary>
		private void NewPool<T>(out GameObjectPool<T> pool) where T : GameObject, new()
		{
			pool = new GameObjectPool<T>(this);
			this.object_pools.Add(pool);
		}

		#region Public methods

		/// <summary>
		/// Scratch list reused by every SpawnWall call; it is cleared before returning, so each
		/// call starts empty.
		/// </summary>
		private List<GameObjectWall> m_spawned_walls = new List<GameObjectWall>();

		/// <summary>
		/// Spawn wall objects between the 2 specified objects.
		/// </summary>
		public GameObjectWall SpawnWall(GameObject obj1, GameObject obj2, int segments,
										 Vector4 color, float radius)
		{
			Vector2 pos = obj1.Pos;
			Vector2 segment_delta = obj2.Pos - obj1.Pos;
			// Segments span obj1 to obj2 inclusive, so the step divides by segments - 1: 15
			// segments over a distance of 140 gives a step of 10. With one segment, the single
			// piece sits on obj1.
			if (segments > 1) { segment_delta /= segments - 1; }

			bool is_level_wall = obj1 != null && obj1 is GameObjectLevelCorner;

			for (int i = 0; i < segments; ++i)
			{
				m_spawned_walls.Add(this.pool_walls.New(pos));
				pos += segment_delta;
			}

			// Each segment is linked to its neighbours, with null on the outer side of the two end
			// segments.
			for (int i = 0; i < segments; ++i)
			{
				GameObjectWall w_prev = (i == 0) ? null : m_spawned_walls[i - 1];
				GameObjectWall w_next = (i == segments - 1) ? null : m_spawned_walls[i + 1];

				m_spawned_walls[i].InitWall(w_prev, w_next, color, radius);
				m_spawned_walls[i].is_level_wall = is_level_wall;
			}

			// With a single segment, both assignments hit the same wall, and obj1 wins because it
			// is set last.
			m_spawned_walls[segments - 1].ChainedToObject = obj2;
			m_spawned_walls[0].ChainedToObject = obj1;

			GameObjectWall ret = m_spawned_walls[0];
			m_spawned_walls.Clear();
			return ret;
		}

		public void SpawnWanderer(Vector2 location)
		{
			this.pool_wanderer.New(location);
		}

		public void SpawnWallMovers()
		{
			// Two movers are placed 0.4 radians apart on the spawn circle at a random angle, and
			// each references the other.
			float angle = MathUtil.RandFloat(0f, MathUtil.PI2);
			Vector2 pos1 = MathUtil.AngleToDir(angle - 0.2f) * GameLevel.SpawnRadius;
			Vector2 pos2 = MathUtil.AngleToDir(angle + 0.2f) * GameLevel.SpawnRadius;

			GameObjectWallMover mover1 = this.pool_wall_mover.New(pos1);
			GameObjectWallMover mover2 = this.pool_wall_mover.New(pos2);

			mover1.OtherMover = mover2;
			mover2.OtherMover = mover1;

			SpawnWall(mover1, mover2, 15, new Vector4(0.851f, 0.9231f, 1.8f, 1f), 8);
		}

		public void SpawnBlocky()
		{
			Vector2 pos = MathUtil.RandDir() * GameLevel.SpawnOutsideRadius;
			Vector2 vel = player.Pos - pos;
			// If the spawn point nearly coincides with the player, the enemy aims at the origin
			// instead, so Normalize never receives a near-zero vector.
			if (vel.Length() < 0.01f) { vel = Vector2.Zero - pos; }
			vel.Normalize();
			pool_blocky.New(pos, vel);
		}

		public void SpawnToken(Vector2 pos)
		{
			this.pool_tokens.New(pos);
		}

		#endregion
	}
}
