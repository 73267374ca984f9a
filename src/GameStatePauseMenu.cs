/*
 * Pause screen drawn over the frozen game: it keeps the interrupted state, offers to resume or end
 * it, and fades in a dark overlay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

namespace Argon
{
	public class GameStatePauseMenu : GUIPage
	{
		private GameState m_prev_state;
		private float     m_bg_alpha;

		public GameStatePauseMenu(GameState prev_state)
		{
			m_prev_state = prev_state;
			m_bg_alpha = 0.0f;
		}

		protected override void DoPage()
		{
			Title("Paused");
			if (Button("Resume"))
			{
				// State changes are signalled by throwing GameStateChangeException with the next
				// state; resuming hands back the same paused instance.
				throw new GameStateChangeException(m_prev_state);
			}
			if (Button("End game"))
			{
				// The paused state is deinitialised before the main menu replaces it.
				m_prev_state.Deinit();
				throw new GameStateChangeException(new GameStateMainMenu());
			}
		}

		protected override void FrameUpdate(float delta_t)
		{
			// Alpha moves 30% of the way toward 0.8 each frame.
			m_bg_alpha = MathHelper.Lerp(m_bg_alpha, 0.8f, 0.3f);
		}

		protected override void BackgroundRender(GameRenderOutput output)
		{
			// A default input, with delta_t zero and no controls, lets the previous state draw
			// without advancing.
			m_prev_state.Update(new GameStateInput(), output);

			// Centring the view places the overlay drawn at the origin in the middle of the
			// 800x600 screen.
			output.screen_offset = new Vector2(800/2, 600/2);

			output.Line(Vector2.Zero, Vector2.Zero, 1000, new Vector4(0, 0, 0, m_bg_alpha));
		}
	}
}
