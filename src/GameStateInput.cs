/*
 * Per-frame input snapshot holding the movement stick, aim stick, energy flag, mouse position and
 * menu events. SetMouseKBControls maps keys and the mouse onto the stick fields, and Clear resets
 * them between frames.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Argon
{
	public struct GameStateInput
	{
		public float    delta_t;
		public Vector2  ctrl_ls;
		public Vector2  ctrl_rs;
		public bool     use_energy;
		public Vector2  mouse_pos;
		public bool     m_event_mouse_button;
		public bool     m_event_move_up;
		public bool     m_event_move_down;
		public bool     m_event_move_select;
		public bool     m_event_move_back;
		public bool     m_event_move_start;

		/// <summary>
		/// Only writes fields and never resets them, so Clear must run first each frame. With
		/// opposite keys held, the later check wins, so D beats A and S beats W; up is negative Y.
		/// </summary>
		public void SetMouseKBControls(KeyboardState kb_state, Vector2 mouse_pos, bool mouse_left_down, Vector2 player_pos_screen)
		{
			if (kb_state.IsKeyDown(Keys.A) || kb_state.IsKeyDown(Keys.Left))
				ctrl_ls.X = -1.0f;
			if (kb_state.IsKeyDown(Keys.D) || kb_state.IsKeyDown(Keys.Right))
				ctrl_ls.X = +1.0f;
			if (kb_state.IsKeyDown(Keys.W) || kb_state.IsKeyDown(Keys.Up))
				ctrl_ls.Y = -1.0f;
			if (kb_state.IsKeyDown(Keys.S) || kb_state.IsKeyDown(Keys.Down))
				ctrl_ls.Y = +1.0f;

			// While the left button is held, ctrl_rs becomes the unit vector from the player's
			// screen position to the mouse, or zero when the cursor is on the player. Without the
			// button, ctrl_rs keeps its value.
			if (mouse_left_down)
			{
				ctrl_rs.X = mouse_pos.X - player_pos_screen.X;
				ctrl_rs.Y = mouse_pos.Y - player_pos_screen.Y;
				if (ctrl_rs.LengthSquared() > 0.001f)
				{
					ctrl_rs.Normalize();
				}
				else
				{
					ctrl_rs = Vector2.Zero;
				}
			}
		}

		/// <summary>
		/// mouse_pos and m_event_mouse_button are left untouched.
		/// </summary>
		public void Clear()
		{
			delta_t = 0.0f;
			ctrl_ls = Vector2.Zero;
			ctrl_rs = Vector2.Zero;
			use_energy = false;
			m_event_move_up = false;
			m_event_move_down = false;
			m_event_move_select = false;
			m_event_move_back = false;
			m_event_move_start = false;
		}
	}
}
