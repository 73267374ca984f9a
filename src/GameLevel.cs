/*
 * Keeps a 51×51 field of energy cells centred on the origin, 50 units apart, that NotifyDeath
 * fills and UseEnergy draws from. Both methods scan the box of cell indices around a position and
 * weight each cell by its distance within a radius. Update clamps and decays the stored amount
 * cur_size and eases vis_size toward it. Render draws only the cells near the screen, sized and
 * tinted by vis_size.
 */
using Microsoft.Xna.Framework;
using System;

namespace Argon
{
	public class GameLevel
	{
		// 600x600 radius

		public const float Radius              = 600.0f;
		public const float SpawnRadius         = 540.0f;
		public const float SpawnOutsideRadius  = 720.0f;
		public const float PlayerEnergyUseRadius = 450.0f;
		public const float PlayerEnergyThreshold = 4.0f;
		public const float PlayerWeaponEnergyUseRadius = 50.0f;
		private const float CellIncreasePower  = 0.5f;
		private const float CellSize           = 50.0f;
		private const int   CellsPerAxis = 51;
		private const float MinBallSize        = 1.0f * 15.000001f;
		private const float MaxBallSize        = 1.0f * 100.0f;
		private const float SmallenLerpFactor = 0.99f;

		private Vector2 m_min_coord;
		class Cell
		{
			public Vector2 pos; public float vis_size, cur_size;
			public Cell(Vector2 _pos) { pos = _pos; }
		}
		private Cell[,] m_cells = new Cell[CellsPerAxis, CellsPerAxis];

		public GameLevel()
		{
			// The index origin is -1250 on each axis, the position of cell 0, so CoordToIdx of a
			// cell's own position gives its index; x = 0 gives (0+1250)/50 = 25, the middle
			// column.
			m_min_coord = new Vector2(-Radius * 2.0f - CellSize, -Radius * 2.0f - CellSize);
			for (int y = 0; y < CellsPerAxis; ++y)
			{
				// CellsPerAxis / 2 is the integer 25, so indices 0..50 map to positions
				// -1250..1250.
				float posy = (y - CellsPerAxis / 2) * CellSize;
				for (int x = 0; x < CellsPerAxis; ++x)
				{
					float posx = (x - CellsPerAxis / 2) * CellSize;
					m_cells[y, x] = new Cell(new Vector2(posx, posy));
				}
			}
		}

		public void NotifyDeath(Vector2 pos, float radius)
		{
			Point min_pt = CoordToIdx(pos.X - radius, pos.Y - radius);
			// The index box reaches from pos - radius to one cell past pos + radius; the loops
			// skip indices outside the grid.
			Point max_pt = CoordToIdx(pos.X + CellSize + radius, pos.Y + CellSize + radius);
			// A near-zero radius adds nothing, and returning here avoids dividing by it below.
			if (radius < 0.001f)
				return;
			float r_sq = radius * radius;
			for (int y = min_pt.Y; y <= max_pt.Y; ++y)
			if (y >= 0 && y < CellsPerAxis)
			{
				for (int x = min_pt.X; x <= max_pt.X; ++x)
				if (x >= 0 && x < CellsPerAxis)
				{
					Cell cell = m_cells[y, x];
					float dist_sq = Vector2.DistanceSquared(pos, cell.pos);
					if (dist_sq > r_sq)
						continue;
					float dist = (float)Math.Sqrt(dist_sq);
					// The falloff is linear and halved: with radius 100, a cell 50 away gains (1 -
					// 0.5) * 0.5 = 0.25. Sums can exceed 1 until the next Update clamps them.
					float amt = 1.0f - dist / radius;
					amt = (float)Math.Pow(amt, 1) * 0.5f;
					cell.cur_size += amt;
				}
			}
		}

		public float UseEnergy(Vector2 pos, float radius, bool spend)
		{
			return UseEnergy(pos, radius, spend, 1.0f);
		}

		/// <summary>
		/// Returns the energy taken from cells within radius, weighted by distance, and subtracts
		/// it only when spend is true, so spend = false acts as a query.
		/// </summary>
		public float UseEnergy(Vector2 pos, float radius, bool spend, float use_percentage)
		{
			Point min_pt = CoordToIdx(pos.X - radius, pos.Y - radius);
			Point max_pt = CoordToIdx(pos.X + CellSize + radius, pos.Y + CellSize + radius);
			if (radius < 0.001f)
				return 0.0f;
			float r_sq = radius * radius;
			float total_used = 0.0f;
			for (int y = min_pt.Y; y <= max_pt.Y; ++y)
			if (y >= 0 && y < CellsPerAxis)
			{
				for (int x = min_pt.X; x <= max_pt.X; ++x)
				if (x >= 0 && x < CellsPerAxis)
				{
					Cell cell = m_cells[y, x];
					float dist_sq = Vector2.DistanceSquared(pos, cell.pos);
					if (dist_sq > r_sq)
						continue;
					float dist = (float)Math.Sqrt(dist_sq);
					float amt = 1.0f - dist / radius;
					// The 0.3 exponent flattens the falloff: a cell half a radius away gives about
					// 0.81 of its amount times use_percentage, and a cell at the centre gives all
					// of it at use_percentage 1.
					amt = (float)Math.Pow(amt, 0.3f);
					float used = amt*cell.cur_size * use_percentage;
					if (spend)
						cell.cur_size -= used;
					total_used += used;
				}
			}
			return total_used;
		}

		/// <summary>
		/// Each call clamps cur_size to 1, decays it by 1%, then moves vis_size 30% of the way
		/// toward it; the rates apply per call and are not scaled by delta_t.
		/// </summary>
		public void Update(float delta_t)
		{
			for (int y = 0; y < CellsPerAxis; ++y)
			{
				for (int x = 0; x < CellsPerAxis; ++x)
				{
					Cell c = m_cells[y, x];
					if (c.cur_size > 1.0f)
						c.cur_size = 1.0f;
					c.cur_size *= SmallenLerpFactor;

					c.vis_size = MathHelper.Lerp(c.vis_size, c.cur_size, 0.3f);
				}
			}
		}

		public void Render(GameRenderOutput output)
		{
			Vector2 offs = output.screen_offset;
			// The visible index range comes from the negated screen offset, padded by a cell and a
			// margin around an 800x600 view.
			Point vis_min = CoordToIdx(-offs.X - CellSize, -offs.Y - CellSize);
			Point vis_max = CoordToIdx(-offs.X + CellSize + 800 + 50, -offs.Y + CellSize + 600 + 50);

			for (int y = vis_min.Y; y <= vis_max.Y; ++y)
			if (y >= 0 && y < CellsPerAxis)
			{
				for (int x = vis_min.X; x <= vis_max.X; ++x)
				if (x >= 0 && x < CellsPerAxis)
				{
					Cell c = m_cells[y, x];
					// vis_size 0..1 maps to a size of 15..100 and a brightness of 0.1..0.45 with
					// fixed channel ratios; each cell is sent as a line whose two ends are its
					// position.
					float size = MathUtil.MapRange(c.vis_size, 0.0f, 1.0f, MinBallSize, MaxBallSize);
					float color_v = MathUtil.MapRange(c.vis_size, 0.0f, 1.0f, 0.1f, 0.45f);
					Vector4 color = new Vector4(color_v, color_v * 0.6423f, color_v * 0.2747f, 1.0f);
					output.Line(c.pos, c.pos, size, color, false);
				}
			}
		}

		// Idx is index (x,y) while pos is the coordinate
		private Vector2 IdxToCoord(int x, int y)
		{
			float posx = (x - CellsPerAxis / 2) * CellSize;
			float posy = (y - CellsPerAxis / 2) * CellSize;
			return new Vector2(posx, posy);
		}

		private Point CoordToIdx(Vector2 pos)
		{
			return CoordToIdx(pos.X, pos.Y);
		}

		/// <summary>
		/// Flooring rather than truncating sends coordinates below the origin to negative indices,
		/// which the callers' range checks skip.
		/// </summary>
		private Point CoordToIdx(float x, float y)
		{
			int idxx = (int)Math.Floor((x - m_min_coord.X) / CellSize);
			int idxy = (int)Math.Floor((y - m_min_coord.Y) / CellSize);
			return new Point(idxx, idxy);
		}
	}
}
