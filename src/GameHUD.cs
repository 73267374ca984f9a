/*
 * Draws the in-game heads-up display from the session in the shared services: score, high score
 * and multiplier on the right, lives and an energy label on the left. Each shown value is cached
 * as a string and rebuilt through one reused StringBuilder only when the value changes, so most
 * calls format nothing. The score counts up smoothly, and the energy label's colour eases toward a
 * target picked from the current energy.
 */
using Microsoft.Xna.Framework;
using System;
using System.Text;

namespace Argon {
  public class GameHUD {
    private GameServices m_services;
    private double m_vis_score;
    private int m_vis_hiscore;
    private int m_vis_lives;
    private string m_vis_score_str = "0";
    private string m_vis_hiscore_str = "0";
    private string m_vis_lives_str = "";
    /// <summary>
    /// The -1 start values differ from any digit of a non-negative multiplier, so the first call
    /// always builds the multiplier string.
    /// </summary>
    private float m_vis_multiplier_int = -1;
    private float m_vis_multiplier_decimal = -1;
    private string m_vis_multiplier_str = "";
    /// <summary>
    /// Starts as the zero vector, so the energy label fades in from transparent over the first
    /// calls.
    /// </summary>
    private Vector4 m_cur_bomb_col;
    private StringBuilder m_sb = new StringBuilder();

    public GameHUD (GameServices services) {
      m_services = services;
      m_vis_hiscore = services.session.highscore;
      m_vis_hiscore_str = m_vis_hiscore.ToString();
    }

    public void UpdateAndRender (float delta_t, GameRenderOutput output) {
      int cur_play_score = m_services.session.Score;
      double score_diff = cur_play_score - m_vis_score;
      // A lower score is shown at once. A higher one eases up by 5% of the gap per call: from 0
      // toward 1000 it shows 50, then 97.5, and it snaps to the exact score once within 0.1.
      if (score_diff < 0) {
        m_vis_score = cur_play_score;
        m_vis_score_str = ((int)m_vis_score).ToString();
      } else if (score_diff > 0) {
        if (score_diff > 0.1) {
          m_vis_score += score_diff * 0.05;
        } else {
          m_vis_score = cur_play_score;
        }
        m_vis_score_str = ((int)m_vis_score).ToString();
      }
      if ((int)m_vis_score > m_vis_hiscore) {
        m_vis_hiscore = (int)m_vis_score;
        m_vis_hiscore_str = m_vis_hiscore.ToString();
      }
      if (m_vis_lives != m_services.session.lives) {
        m_sb.Length = 0;
        m_vis_lives = m_services.session.lives;
        // More than three lives shows one ship glyph and the count, so 5 gives a ship then "5".
        // Otherwise there is one glyph per life, and zero lives gives an empty string.
        if (m_vis_lives > 3) {
          m_sb.Append(LineFont.SpecialCharShip);
          m_sb.Append(m_vis_lives);
        } else {
          for (int i = 0; i < m_vis_lives; ++i) {
            m_sb.Append(LineFont.SpecialCharShip);
          }
        }
        m_vis_lives_str = m_sb.ToString();
      }
      float cur_mult = m_services.session.multiplier;
      int cur_mult_int = (int)cur_mult;
      int cur_mult_decimal = (int)(cur_mult * 10.0f) % 10; // Hack to get the first decimal digits
      // For example, 2.35 gives digits 2 and 3, shown as "2.3X"; a change in either digit rebuilds
      // the string.
      if (m_vis_multiplier_int != cur_mult_int || m_vis_multiplier_decimal != cur_mult_decimal) {
        m_vis_multiplier_int = cur_mult_int;
        m_vis_multiplier_decimal = cur_mult_decimal;
        m_sb.Length = 0;
        m_sb.Append(cur_mult_int);
        m_sb.Append('.');
        m_sb.Append(cur_mult_decimal);
        m_sb.Append('X');
        m_vis_multiplier_str = m_sb.ToString();
      }

      float mult_vis = MathUtil.MapRange(m_services.session.multiplier, 1.0f, 10.0f, 1.0f, 2.0f);
      float energy_vis = m_services.session.energy;

      Vector4 bombable = new Vector4(0.312f, 0.5164f, 1.3f, 1.0f);
      Vector4 col;
      // Below the threshold the label runs from dark, half-transparent grey at zero energy to
      // light, opaque grey. Above it the blue tint brightens with energy, up to twice at maximum,
      // since MapRange clamps.
      if (energy_vis < GameLevel.PlayerEnergyThreshold) {
        float grey = MathUtil.MapRange(energy_vis, 0f, GameLevel.PlayerEnergyThreshold, 0.2f, 0.9f);
        float alpha = MathUtil.MapRange(energy_vis, 0f, GameLevel.PlayerEnergyThreshold, 0.5f, 1.0f);
        col = new Vector4(grey, grey, grey, alpha);
      } else {
        float val = MathUtil.MapRange(energy_vis, 6.0f, GameSession.MaxEnergy, 1.0f, 2.0f);
        col = bombable * val;
      }
      // Moves 10% of the remaining way to the target colour per call, so colour changes fade in
      // over several calls.
      m_cur_bomb_col = Vector4.Lerp(m_cur_bomb_col, col, 0.1f);

      WriteShadowed(output, new Vector2(780.0f - 10f, 30.0f), LineFont.Attrs.Right | LineFont.Attrs.Top, 10.0f, 6.0f, new Vector4(1.3f, 1.3f, 0.8f, 1.0f), m_vis_score_str);
      WriteShadowed(output, new Vector2(780.0f - 10f, 60.0f), LineFont.Attrs.Right | LineFont.Attrs.Top, 7.0f, 5.0f, new Vector4(1.0f, 0.9164f, 0.612f, 1.0f), m_vis_hiscore_str);
      WriteShadowed(output, new Vector2(780.0f - 10f, 80.0f), LineFont.Attrs.Right | LineFont.Attrs.Top, 5.0f, 3.0f, bombable * mult_vis, m_vis_multiplier_str);

      WriteShadowed(output, new Vector2(20.0f + 10f, 30.0f), LineFont.Attrs.Left | LineFont.Attrs.Top, 10.0f, 6.0f, new Vector4(1.3f, 1.3f, 0.8f, 1.0f), m_vis_lives_str);
      WriteShadowed(output, new Vector2(20.0f + 10f, 60.0f), LineFont.Attrs.Left | LineFont.Attrs.Top, 10.0f, 4.0f, m_cur_bomb_col, "ENERGY");
    }


    /// <summary>
    /// Writes a dark copy 4 units thicker first, as an outline behind the text written after it.
    /// Its alpha is 0.6 times the text alpha capped at 1, so over-bright colours never make the
    /// shadow more opaque.
    /// </summary>
    private static void WriteShadowed (GameRenderOutput output, Vector2 pos, LineFont.Attrs attrs, float size, float thickness, Vector4 color, string txt) {
      LineFont.Write(output, pos, attrs, size, thickness + 4, new Vector4(0.2f, 0.2f, 0.2f, 0.6f * Math.Min(color.W, 1.0f)), txt);
      LineFont.Write(output, pos, attrs, size, thickness, color, txt);
    }
  }
}
