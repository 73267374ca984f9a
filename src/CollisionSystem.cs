/*
 * Finds overlapping balls and capsules with a hashed uniform grid and reports each hit to the
 * GameObjects involved through OnCollision. Callers add shapes with AddBall or AddCapsule, which
 * fill pooled Item records. They then run DoCollisions, which calls OnCollision during the sweep,
 * or CollectCollisions, which queues events for a later ApplyCollisions. The sweep inserts items
 * one at a time into the grid cells their bounds cover and tests each against the items already in
 * those cells, so a pair is examined from the later item's side only. The item pool is emptied at
 * the end of every sweep, so shapes must be added again before each run.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Argon
{
	public class CollisionSystem
	{
		/// <summary>
		/// A shape's own_type is its category; hits_to and can_be_hit_by are masks tested with
		/// bitwise AND, so Default matches every category except Player.
		/// </summary>
		[Flags]
		public enum Type
		{
			None    = 0,
			Player  = 1 << 0,
			Bullets = 1 << 1,
			Enemies = 1 << 2,
			Walls   = 1 << 3,
			Default = Bullets|Enemies|Walls,
			All     = 0x7FFFFFFF,
		};

		/// <summary>
		/// Pooled shape: the segment pos1–pos2 swept by radius, which is a ball when both ends are
		/// equal. last_tested_id holds the test id of the item that last tested against this one,
		/// so a pair sharing several cells is tested once.
		/// </summary>
		private class Item
		{
			public Vector2 pos1, pos2;
			public float radius;
			public CollisionSystem.Type own_type, hits_to, can_be_hit_by;

			public GameObject game_obj;
			public int last_tested_id;

			/// <summary>
			/// Only the object reference is dropped, so the pooled record stops referring to the
			/// GameObject; the other fields are overwritten on the next allocation.
			/// </summary>
			public void Clear()
			{
				game_obj = null;
			}
		}

		/// <summary>
		/// Entry in one bucket's singly linked list; hash_value is the cell hash the list belongs
		/// to and is compared while probing.
		/// </summary>
		private class HashListNode
		{
			public uint hash_value;
			public HashListNode next;

			public Item item;
		}

		/// <summary>
		/// CollisionPairs counts every list entry visited, DuplicateTests the entries skipped
		/// through last_tested_id, CapsuleTests those whose masks allowed a narrow test, and
		/// Collisions the overlapping pairs, counted once per pair even when both sides are
		/// notified.
		/// </summary>
		public struct Stats
		{
			public int CollisionObjects;
			public int CellAddCount;
			public int CollisionPairs;
			public int DuplicateTests;
			public int CapsuleTests;
			public int Collisions;

			public void Clear()
			{
				CollisionObjects = 0;
				CellAddCount = 0;
				CollisionPairs = 0;
				DuplicateTests = 0;
				CapsuleTests = 0;
				Collisions = 0;
			}
		}

		/// <summary>
		/// Slot count of the open-addressing table; probing wraps modulo this size.
		/// </summary>
		private const int HashTableSize = 69313;
		/// <summary>
		/// World units per side of a grid cell.
		/// </summary>
		private const float GridCellSize = 50.0f;

		private HashListNode[] m_hash_table = new HashListNode[HashTableSize];

		/// <summary>
		/// Only the first m_used_items entries are live; records are reused across sweeps rather
		/// than reallocated.
		/// </summary>
		private List<Item> m_allocated_items = new List<Item>();
		private int m_used_items = 0;
		/// <summary>
		/// Reused every sweep; a local counter in the sweep hands out entries starting from index
		/// zero each time.
		/// </summary>
		private List<HashListNode> m_allocated_hash_nodes = new List<HashListNode>();

		private struct CollectedEvent
		{
			public GameObject col1;
			public GameObject col2;
			public Vector2 normal;
			public float depth;
		}
		/// <summary>
		/// Hits queued in collect mode, replayed and cleared by ApplyCollisions.
		/// </summary>
		List<CollectedEvent> m_collision_events = new List<CollectedEvent>();
		private bool m_mode_collect_events;

		public Stats LastStats;

		/// <summary>
		/// Pre-fills the pools with 2000 items and 10000 nodes and reserves room for 4000 events,
		/// so typical frames allocate nothing; each pool grows one entry at a time when exceeded.
		/// </summary>
		public CollisionSystem()
		{
			for (int i = 0; i < 2000; ++i)
				m_allocated_items.Add(new Item());
			for (int i = 0; i < 10000; ++i)
				m_allocated_hash_nodes.Add(new HashListNode());
			m_collision_events.Capacity = 4000;
		}

		/// <summary>
		/// Returns every item to the pool; called at the end of every sweep.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < m_used_items; ++i)
				m_allocated_items[i].Clear();
			m_used_items = 0;
		}
			
		public void AddBall(GameObject obj, Vector2 pos, float radius, Type own_type)
		{
			// A ball is a capsule with both ends at pos.
			AddCapsule(obj, pos, pos, radius, own_type, Type.Default, Type.Default);
		}

		/// <summary>
		/// The single hit_flags mask serves as both hits_to and can_be_hit_by.
		/// </summary>
		public void AddBall(GameObject obj, Vector2 pos, float radius, Type own_type, Type hit_flags)
		{
			AddCapsule(obj, pos, pos, radius, own_type, hit_flags, hit_flags);
		}

		public void AddBall(GameObject obj, Vector2 pos, float radius, Type own_type, Type hits_to, Type can_be_hit_by)
		{
			AddCapsule(obj, pos, pos, radius, own_type, hits_to, can_be_hit_by);
		}

		public void AddCapsule(GameObject obj, Vector2 p1, Vector2 p2, float radius, Type own_type)
		{
			AddCapsule(obj, p1, p2, radius, own_type, Type.Default, Type.Default);
		}

		public void AddCapsule(GameObject obj, Vector2 p1, Vector2 p2, float radius, Type own_type, Type hit_flags)
		{
			AddCapsule(obj, p1, p2, radius, own_type, hit_flags, hit_flags);
		}

		/// <summary>
		/// obj must be non-null for any item that can match another, since Collide calls
		/// OnCollision on it.
		/// </summary>
		public void AddCapsule(GameObject obj, Vector2 p1, Vector2 p2, float radius, Type own_type, Type hits_to, Type can_be_hit_by)
		{
			Item item = AllocItem(obj);
			item.pos1 = p1;
			item.pos2 = p2;
			item.radius = radius;
			item.own_type = own_type;
			item.hits_to = hits_to;
			item.can_be_hit_by = can_be_hit_by;
		}

		/// <summary>
		/// Takes the next pooled record and grows the pool when all are in use. Resetting
		/// last_tested_id to -1 keeps a stale value from matching this sweep's test ids, which
		/// start at 0.
		/// </summary>
		private Item AllocItem(GameObject game_obj)
		{
			if (m_used_items >= m_allocated_items.Count)
				m_allocated_items.Add(new Item());

			Item item = m_allocated_items[m_used_items++];
			item.game_obj = game_obj;
			item.last_tested_id = -1;

			return item;
		}

		/// <summary>
		/// Items are released at the end of the sweep, but the queued events keep their
		/// GameObjects, so ApplyCollisions can run later.
		/// </summary>
		public void CollectCollisions()
		{
			m_collision_events.Clear();
			m_mode_collect_events = true;
			InternalDoCollisions();
		}

		/// <summary>
		/// Events are delivered in the order found; a pair that matched in both directions produces
		/// two events.
		/// </summary>
		public void ApplyCollisions()
		{
			for (int i = 0; i < m_collision_events.Count; ++i)
			{
				CollectedEvent col = m_collision_events[i];

				col.col1.OnCollision(col.col2, col.normal, col.depth);
			}

			m_collision_events.Clear();
		}

		/// <summary>
		/// OnCollision handlers run during the sweep itself, while the grid is still being built.
		/// </summary>
		public void DoCollisions()
		{
			m_mode_collect_events = false;
			InternalDoCollisions();
		}

		private void InternalDoCollisions()
		{
			// Do a hashed grid collision test
			LastStats.Clear();
			LastStats.CollisionObjects = m_used_items;

			// Every bucket is emptied first; nodes from the previous sweep are then handed out
			// again from index zero.
			int hash_nodes_used = 0;
			for (int i = 0; i < m_hash_table.Length; ++i)
				m_hash_table[i] = null;

			for (int i = 0; i < m_used_items; ++i)
			{
				Item item = m_allocated_items[i];

				// The item's pool index serves as its test id, and it is unique within a sweep
				// because each item is inserted once.
				int test_id = i;
				Point min_pt, max_pt;
				GetItemGridArea(item, out min_pt, out max_pt);

				for (int y = min_pt.Y; y <= max_pt.Y; ++y)
				{
					for (int x = min_pt.X; x <= max_pt.X; ++x)
					{
						// The hash is (x*108301) XOR (y*181081), computed with wrapping int
						// arithmetic and reinterpreted as uint. Different cells can share a hash
						// and therefore a list, which only adds narrow tests and never misses one.
						uint hash_value = (uint)(x * 108301 ^ y * 181081);

						int idx;
						// Linear probing stops at the slot whose list carries this hash or at the
						// first empty slot, wrapping past the end of the table.
						for (idx = (int)(hash_value % HashTableSize); m_hash_table[idx] != null; idx = (idx + 1) % HashTableSize)
							if (m_hash_table[idx].hash_value == hash_value)
								break;

						// The item is tested against the items already in the cell before it is
						// added itself; an empty slot passes null and no test is made.
						Collide(item, test_id, m_hash_table[idx]);

						if (hash_nodes_used >= m_allocated_hash_nodes.Count)
							m_allocated_hash_nodes.Add(new HashListNode());

						HashListNode node = m_allocated_hash_nodes[hash_nodes_used++];
						node.hash_value = hash_value;
						node.item = item;
						// The new node is pushed at the head of the slot's list.
						node.next = m_hash_table[idx];
						m_hash_table[idx] = node;

						LastStats.CellAddCount++;
					}
				}
			}

			// All items are released, so they must be added again before the next sweep.
			Clear();
		}

		/// <summary>
		/// Produces the inclusive range of cell indices covering the segment's bounding box grown
		/// by radius on every side.
		/// </summary>
		private void GetItemGridArea(Item item, out Point min_pt, out Point max_pt)
		{
			float pad = item.radius;
			float min_x = Math.Min(item.pos1.X, item.pos2.X) - pad;
			float min_y = Math.Min(item.pos1.Y, item.pos2.Y) - pad;
			float max_x = Math.Max(item.pos1.X, item.pos2.X) + pad;
			float max_y = Math.Max(item.pos1.Y, item.pos2.Y) + pad;
			min_pt = new Point(MathUtil.FloatFloor(min_x / GridCellSize), MathUtil.FloatFloor(min_y / GridCellSize));
			max_pt = new Point(MathUtil.FloatFloor(max_x / GridCellSize), MathUtil.FloatFloor(max_y / GridCellSize));
		}

		private void Collide(Item col_item, int test_id, HashListNode list_node)
		{
			Type own_type = col_item.own_type;
			Type hits_to = col_item.hits_to;
			Type can_be_hit_by = col_item.can_be_hit_by;

			while (list_node != null)
			{
				Item item = list_node.item;

				LastStats.CollisionPairs++;
				// This earlier item was already met through another shared cell during this item's
				// insertion.
				if (item.last_tested_id == test_id)
				{
					LastStats.DuplicateTests++;
					list_node = list_node.next;
					continue;
				}
				item.last_tested_id = test_id;

				// cond1 holds when the other item hits this item's type and this item accepts hits
				// from the other's type; this item is then notified. cond2 is the mirror case,
				// where the other item is notified. When neither holds, no geometry test is run.
				bool cond1 = ((own_type & item.hits_to) != 0) && ((can_be_hit_by & item.own_type) != 0);
				bool cond2 = ((hits_to & item.own_type) != 0) && ((own_type & item.can_be_hit_by) != 0);
				if (!cond1 && !cond2)
				{
					list_node = list_node.next;
					continue;
				}

				LastStats.CapsuleTests++;
				float s1, s2;
				Vector2 c1, c2;
				// Squared distance between the two core segments, with c1 the closest point on
				// this item and c2 the closest point on the other.
				float dist_sq = ClosestPtSegmentSegment(ref col_item.pos1, ref col_item.pos2, ref item.pos1, ref item.pos2, out s1, out s2, out c1, out c2);

				float min_dist = col_item.radius + item.radius;
				// Example: two balls of radius 10 whose centres are 15 apart give dist_sq 225 <
				// 400, dist 15, depth 5, and a unit normal from c1 toward c2.
				if (dist_sq < min_dist * min_dist)
				{
					float dist = (float)Math.Sqrt(dist_sq);
					float depth = min_dist - dist;
					Vector2 normal = c2 - c1;
					// Cores that touch give no direction; x stands in, so the pair still
					// separates.
					normal = dist > 0 ? normal * (1.0f / dist) : Vector2.UnitX;

					// Each notified object gets a normal that points from the other object toward
					// itself: this item receives -normal and the other receives normal, both with
					// the same depth.
					if (m_mode_collect_events)
					{
						CollectedEvent evt;
						if (cond1)
						{
							evt.col1 = col_item.game_obj;
							evt.col2 = item    .game_obj;
							evt.normal = -normal;
							evt.depth = depth;
							m_collision_events.Add(evt);
						}
						if (cond2)
						{
							evt.col1 = item.game_obj;
							evt.col2 = col_item.game_obj;
							evt.normal = normal;
							evt.depth = depth;
							m_collision_events.Add(evt);
						}
					}
					else
					{
						if (cond1)
							col_item.game_obj.OnCollision(item.game_obj, -normal, depth);
						if (cond2)
							item    .game_obj.OnCollision(col_item.game_obj, normal, depth);
					}

					LastStats.Collisions++;
				}

				list_node = list_node.next;
			}
		}

		/// <summary>
		/// Treats box_item.pos1 as the minimum corner, pos2 as the maximum corner and
		/// ball_item.pos1 as the ball centre. It notifies both objects without checking any type
		/// masks.
		/// </summary>
		private void BallBoxCollision(Item ball_item, Item box_item)
		{
			Vector2 ball_pos = ball_item.pos1;

			if (ball_pos.X >= box_item.pos1.X &&
				ball_pos.Y >= box_item.pos1.Y &&
				ball_pos.X <= box_item.pos2.X &&
				ball_pos.Y <= box_item.pos2.Y)
			{
				// if the ball is inside the box
				Vector2 half_ext = (box_item.pos1 + box_item.pos2) * 0.5f;
				// half_ext holds the box centre, so direction runs from the centre to the ball.
				Vector2 direction = ball_pos - half_ext;
				float depth = ball_item.radius;
				Vector2 normal;
				// When the ball's offset from the centre is at least as large along x as along y,
				// the push runs along y. The depth is the ball radius plus the distance from the
				// ball to that box edge, and the x branch mirrors this.
				if (Math.Abs(direction.X) >= Math.Abs(direction.Y))
				{
					// we're closer to the x axis (so pull us towards the x axis)
					normal = direction.Y >= 0 ? new Vector2(0, -1) : new Vector2(0, 1);
					depth += (box_item.pos2.Y - box_item.pos1.Y) * 0.5f - Math.Abs(direction.Y);
				}
				else
				{
					// we're closer to the y axis (so pull us towards the y axis)
					normal = direction.X >= 0 ? new Vector2(-1, 0) : new Vector2(1, 0);
					depth += (box_item.pos2.X - box_item.pos1.X) * 0.5f - Math.Abs(direction.X);
				}
				ball_item.game_obj.OnCollision(box_item.game_obj, -normal, depth);
				box_item.game_obj.OnCollision(ball_item.game_obj, normal, depth);
			}
			else
			{
				// The ball centre is clamped into the box to get the nearest box point.
				Vector2 closest_point = new Vector2(
					ball_pos.X < box_item.pos1.X ? box_item.pos1.X : (ball_pos.X > box_item.pos2.X ? box_item.pos2.X : ball_pos.X),
					ball_pos.Y < box_item.pos1.Y ? box_item.pos1.Y : (ball_pos.Y > box_item.pos2.Y ? box_item.pos2.Y : ball_pos.Y));
				Vector2 direction = closest_point - ball_pos;
				float dist = direction.Length();
				float overlap = ball_item.radius + box_item.radius - dist;
				// The threshold keeps dist away from zero before the division. Example: box
				// (0,0)-(10,10) with radius 0 and a ball of radius 5 at (13,5) give closest point
				// (10,5), dist 3 and overlap 2, and the ball receives (1,0).
				if (overlap > 0.001f)
				{
					direction *= 1.0f / dist;
					ball_item.game_obj.OnCollision(box_item.game_obj, -direction, overlap);
					box_item.game_obj.OnCollision(ball_item.game_obj, direction, overlap);
				}
			}
		}

		// C# versioning of http://gamedev.stackexchange.com/a/42932
		// Test if a ray from p1 to q1 intersects a ray from p2 to q2,
		// and return the closest points on both, and the (squared) distance between those points
		private float ClosestPtSegmentSegment(ref Vector2 p1, ref Vector2 q1, ref Vector2 p2, ref Vector2 q2, out float s, out float t, out Vector2 c1, out Vector2 c2)
		{
			// The segments are p1+s*d1 and p2+t*d2 with s and t in [0,1]; a and e are their
			// squared lengths.
			Vector2 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector2.Dot(d1, d1), e = Vector2.Dot(d2, d2), f = Vector2.Dot(d2, r);

			if (a <= 0.001f && e <= 0.001f) // segment is both points here
			{
				s = t = 0;
				c1 = p1;
				c2 = p2;
				return Vector2.Dot((c1-c2), (c1-c2));
			}
			if (a <= 0.001f) // first segment is a point
			{
				s = 0;
				t = MathHelper.Clamp(f / e, 0.0f, 1.0f);
			}
			else
			{
				float c = Vector2.Dot(d1, r);
				// When the second segment is a point, the first is projected onto it through s,
				// clamped to the segment.
				if (e <= 0.001f)
				{
					t = 0;
					s = MathHelper.Clamp(-c / a, 0.0f, 1.0f);
				}
				else
				{
					float b = Vector2.Dot(d1, d2);
					float denom = a * e - b * b;
					// For non-parallel segments s is solved on the infinite lines and then
					// clamped. Near-parallel segments, where denom is near zero, start from s = 0.
					if (Math.Abs(denom) > 0.001f)
						s = MathHelper.Clamp((b * f - c * e) / denom, 0.0f, 1.0f);
					else
						s = 0.0f;

					// t follows from s. If it falls outside [0,1], t is clamped to the nearer end
					// and s is recomputed for that end point.
					float tnom = b * s + f;
					if (tnom < 0)
					{
						t = 0;
						s = MathHelper.Clamp(-c / a, 0.0f, 1.0f);
					}
					else if (tnom > e)
					{
						t = 1;
						s = MathHelper.Clamp((b - c) / a, 0.0f, 1.0f);
					}
					else
					{
						t = tnom / e;
					}
				}
			}

			// The result is a squared distance, so callers compare it against squared radius sums.
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;

			return Vector2.Dot((c1-c2), (c1-c2));
		}
	}
}
