/*
 * Runs the main menu as an immediate-mode GUI. Each update, the page's DoPage re-declares its
 * title and buttons, and each Button call both registers an item and reports whether it was
 * selected. GUIPage keeps item strings, focus glow and the focused item across updates by matching
 * buttons by call order. It then trims items no longer declared, animates focus, and draws a
 * background before the menu. The main menu declares three buttons, leaves by throwing a
 * GameStateChangeException, and draws turning line fans and two wandering shapes behind a dimming
 * band.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Argon {
  abstract public class GUIPage : GameState {
    private string m_render_title = "";
    /// <summary>
    /// Counts Button calls within the current DoPage; a button's id is its 1-based call order.
    /// </summary>
    private int m_current_new_widget_id = 0;
    /// <summary>
    /// Id of the focused button. 0 means unclaimed, and the next Button call takes focus.
    /// </summary>
    private int m_active_id;
    private int m_prev_id;
    private List<string> m_item_strs = new List<string>();
    private List<float> m_item_focus = new List<float>();
    private GameStateInput m_current_input;
    private float m_title_pulse_ang;
    private float m_pulse_ang;

    abstract protected void DoPage ();

    virtual public void Deinit () {

    }

    public void Update (GameStateInput input, GameRenderOutput output) {
      GamePad.SetVibration(PlayerIndex.One, 0, 0);
      m_current_input = input;
      m_current_new_widget_id = 0;
      // Before the first button, the previous id is the previous update's item count, so moving up
      // from the first button wraps to the last.
      m_prev_id = m_item_strs.Count;
      DoPage();

      // remove left-over widgets
      while (m_item_strs.Count > m_current_new_widget_id) {
        m_item_strs.RemoveAt(m_item_strs.Count - 1);
      }
      while (m_item_focus.Count > m_current_new_widget_id) {
        m_item_focus.RemoveAt(m_item_focus.Count - 1);
      }

      for (int i = 0; i < m_item_focus.Count; ++i) {
        // Focus rises 20% of the way to 1 per update for the active item and decays 3% toward 0
        // otherwise, so the glow comes on fast and fades slowly.
        bool focus = (i + 1) == m_active_id;
        if (focus)
          m_item_focus[i] = MathHelper.Lerp(m_item_focus[i], 1.0f, 0.2f);
        else
          m_item_focus[i] = MathHelper.Lerp(m_item_focus[i], 0.0f, 0.03f);
      }

      FrameUpdate(input.delta_t);
      m_title_pulse_ang += input.delta_t * 2.111f;
      m_pulse_ang += input.delta_t * 1.0f;

      output.screen_offset = Vector2.Zero;
      BackgroundRender(output);

      output.screen_offset = Vector2.Zero;
      Render(output);
    }

    private void Render (GameRenderOutput output) {
      float title_glow_fac = MathUtil.MapRange((float)Math.Sin(m_title_pulse_ang), -1.0f, 1.0f, 0.9143f, 0.995723f);
      LineFont.Write(output, new Vector2(400f, 40f), LineFont.Attrs.HCenter | LineFont.Attrs.Top, 40.0f, 20.0f, new Vector4(1.8f, 1.3f, 1.1f, 1.0f) * title_glow_fac, m_render_title);

      // Items stack from y 220, each advancing 2.5 times its text height. Focus maps to line
      // thickness 7 to 12 and brightness 1 to 1.6, and a shared pulse scales brightness by 0.9 to
      // 1.1.
      float cur_y = 220f;
      for (int i = 0; i < m_item_strs.Count; ++i) {
        string str = m_item_strs[i];
        float focus = m_item_focus[i];
        float fontsize = 20.0f;
        float thick = MathUtil.MapRange(focus, 0.0f, 1.0f, 7.0f, 12.0f);
        float value = MathUtil.MapRange(focus, 0.0f, 1.0f, 1.0f, 1.6f);
        float extra_pulse = MathUtil.MapRange((float)Math.Sin(m_pulse_ang), -1.0f, 1.0f, 0.9f, 1.1f);
        value *= extra_pulse;

        Vector2 text_size = LineFont.GetTextSize(fontsize, str);
        LineFont.Write(output, new Vector2(400f, cur_y), LineFont.Attrs.HCenter | LineFont.Attrs.VCenter, fontsize, thick, new Vector4(0.3452f, 0.92364f, 0.6341f, 1.0f) * value, str);
        cur_y += text_size.Y * 2.5f;
      }
    }

    virtual protected void FrameUpdate (float delta_t) {

    }

    virtual protected void BackgroundRender (GameRenderOutput output) {
    }

    protected bool Button (string txt) {
      // Because ids follow call order, a button keeps its focus and glow only while DoPage
      // declares buttons in the same order.
      int cur_id = ++m_current_new_widget_id;
      if (m_item_strs.Count < cur_id)
        m_item_strs.Add(txt);
      else
        m_item_strs[cur_id - 1] = txt;

      if (m_item_focus.Count < cur_id)
        m_item_focus.Add(0f);

      if (m_active_id == 0) {
        m_active_id = cur_id;
      }

      if (m_active_id == cur_id) {
        // Move events are cleared once handled, so later buttons this update don't react again.
        // Moving down from the last button leaves focus unclaimed for the rest of the update, and
        // the first button claims it next update.
        if (m_current_input.m_event_move_up) {
          m_active_id = m_prev_id;
          m_current_input.m_event_move_up = false;
        }
        else if (m_current_input.m_event_move_down) {
          m_active_id = 0; // last element OR first element (by letting to layout system check cur_id and pos)
          m_current_input.m_event_move_down = false;
        }
        if (m_active_id != cur_id) {
          GameMain.s_audio.Play("Menu_Move");
        }
      }

      bool active = false;
      if (m_active_id == cur_id) {

        // Selection goes only to the button that holds focus when it is declared; if focus moved
        // away just above, this returns false.
        if (m_current_input.m_event_move_select) {
          active = true;
          GameMain.s_audio.Play("Menu_Select");
        }
      }

      m_prev_id = cur_id;

      return active;
    }

    protected void Title (string title) {
      if (m_render_title != title)
        m_render_title = title;
    }
  }

  public class GameStateMainMenu : GUIPage {
    private const string GameVersion = "v1.1";
    private const int BackgroundSlowdownFactor = 3;

    private float m_wanderer_rot_ang;
    private float m_wanderer_pos_ang;

    protected override void DoPage () {
      Title("Argon");
      // Button is called before the readiness check, so the item is always declared and ids stay
      // stable. Selecting Start does nothing until the high score is ready.
      if (Button("Start game") && GameMain.s_highscore.IsReady) { 
        // Throwing leaves DoPage at once, so no later buttons are declared in this update.
        throw new GameStateChangeException(new GameStateMainGame());
      }
      if (Button("Credits")) {
        throw new GameStateChangeException(new GameStateCredits());
      }
      if (Button("Quit")) {
        GameMain.QuitGame = true;
      }
    }

    /// <summary>
    /// Sweeps a fan of long lines around a centre. An angle history records one angle per update,
    /// and every total_backtrack_per_line-th entry is drawn, so neighbouring lines trail each other
    /// by that many updates of rotation.
    /// </summary>
    class Rotater {
      private Vector2 m_center;
      private float m_spd_min;
      private float m_spd_max;
      private float m_variation_spd;
      private float m_variation_ang;

      // Drawing
      private int m_lines;
      private int m_total_backtrack_per_line;
      /// <summary>
      /// Holds line_count * total_backtrack_per_line + 1 angles, newest at index 0. Slots holding
      /// 99999 have not yet been reached by the history and are not drawn.
      /// </summary>
      private float[] m_backframes;
      private float[] m_thickness;
      private float m_thickness_dest;
      private Vector4 m_color;

      public Rotater (Vector2 center, float start_ang, float speed_min, float speed_max, float speed_variation_spd, int line_count, int total_backtrack_per_line, float thickness, Vector4 color) {
        m_center = center;
        m_spd_min = speed_min;
        m_spd_max = speed_max;
        m_variation_spd = speed_variation_spd;
        m_variation_ang = 0;

        m_lines = line_count;
        m_total_backtrack_per_line = total_backtrack_per_line;
        // For example, 160 lines at 6 apiece gives 961 entries, and lines are drawn from entries
        // 0, 6, ..., 954.
        m_backframes = new float[line_count * total_backtrack_per_line + 1];
        m_thickness = new float[line_count * total_backtrack_per_line + 1];
        for (int i = 0; i < m_backframes.Length; ++i) {
          m_backframes[i] = 99999;
          m_thickness[i] = 0f;
        }
        m_backframes[0] = start_ang;

        m_thickness_dest = thickness;
        m_color = color;
      }

      public void Update (float delta_t) {
        m_variation_ang += m_variation_spd * delta_t;
        // Speed swings between the min and max along a cosine of the variation angle; negative
        // bounds turn the other way.
        float v = MathUtil.MapRange((float)Math.Cos(m_variation_ang), -1f, 1f, m_spd_min, m_spd_max);
        // Walking from the end shifts each angle one slot older before that slot's value is read.
        // Filled slots ease their thickness 3% toward the target, so lines thicken after they
        // appear; thickness stays with its slot.
        for (int i = m_backframes.Length - 1; i >= 0; --i) {
          if (i >= 1)
            m_backframes[i] = m_backframes[i - 1];
          if (m_backframes[i] != 99999) {
            m_thickness[i] = MathHelper.Lerp(m_thickness[i], m_thickness_dest, 0.03f);
          }
        }
        m_backframes[0] += v * delta_t;
      }

      public void Render (GameRenderOutput output) {
        int bf_idx = 0;
        for (int line_idx = 0; line_idx < m_lines; ++line_idx) {
          float ang = m_backframes[bf_idx];
          if (ang != 99999) {
            Vector2 dir = MathUtil.AngleToDir(ang) * 1000f;
            Vector2 p1 = m_center + dir;
            Vector2 p2 = m_center - dir;

            output.Line(p1, p2, m_thickness[bf_idx], m_color, true);
          }
          bf_idx += m_total_backtrack_per_line;
        }
      }
    }

    /// <summary>
    /// Three fans with different centres, speeds and spacings. The third has negative speeds and
    /// turns the other way, and each colour is scaled to a quarter.
    /// </summary>
    private Rotater[] m_rotaters = new Rotater[] {
      new Rotater(new Vector2(533, 632), 0.0f, 0.512f, 0.754f, 7.121f, 160, 6, 70f, new Vector4(0.123f, 0.222f, 0.0452f, 1f) * 0.25f),
      new Rotater(new Vector2(-35, 468), 1.0f, 0.611f, 0.9341f, 10.14f, 220, 3, 80f, new Vector4(0.112f, 0.092f, 0.052f, 1f) * 0.25f),
      new Rotater(new Vector2(835, 189), 2.0f, -0.511f, -0.8341f, 0.54f, 180, 9, 90f, new Vector4(0.112f, 0.042f, 0.182f, 1f) * 0.25f),
    };

    public GameStateMainMenu () {
      GameMain.s_audio.PlayMenuMusic();
    }

    protected override void FrameUpdate (float delta_t) {
      m_wanderer_rot_ang += delta_t * 0.4f;
      m_wanderer_pos_ang += delta_t * 1.5f;

      // Rotaters run at one third of real time.
      float speed_base = 1f / BackgroundSlowdownFactor;
      for (int i = 0; i < m_rotaters.Length; ++i) {
        m_rotaters[i].Update(delta_t * speed_base);
      }
    }

    protected override void BackgroundRender (GameRenderOutput output) {
      for (int i = 0; i < m_rotaters.Length; ++i) {
        m_rotaters[i].Render(output);
      }

      // Nested sines and cosines of differently scaled angles give an irregular drift of up to 50
      // units on each axis around each wanderer's base point.
      Vector2 offs = new Vector2((float)Math.Cos(
        Math.Sin(m_wanderer_rot_ang * 0.723f) + 
        Math.Cos(m_wanderer_rot_ang * 1.3745f) * 
        Math.Sin(m_wanderer_rot_ang * 3.12343f)
      ),
      (float)Math.Sin(
        Math.Cos(m_wanderer_rot_ang * 1.293f) + 
        Math.Cos(m_wanderer_rot_ang * 0.6612f) * 
        Math.Sin(m_wanderer_rot_ang * 1.33379f)
      )) * 50f;

      Vector2 offs1 = new Vector2((float)Math.Cos(
        Math.Sin(m_wanderer_rot_ang * 0.923f) + 
        Math.Cos(m_wanderer_rot_ang * 0.8745f) * 
        Math.Sin(m_wanderer_rot_ang * 2.343f)
      ),
      (float)Math.Sin(
        Math.Cos(m_wanderer_rot_ang * 2.193f) + 
        Math.Cos(m_wanderer_rot_ang * 1.2612f) * 
        Math.Sin(m_wanderer_rot_ang * 0.7539f)
      )) * 50f;

      DrawWanderer(output, m_wanderer_rot_ang, new Vector2(115f, 75f) + offs, 20f);
      // The right wanderer mirrors the left's base position and spins the other way.
      DrawWanderer(output, -m_wanderer_rot_ang, new Vector2(800f - 115f, 75f) + offs1, 20f);

      // A 600-thick line along y 300 covers the whole 800 by 600 area with 30% black. It dims the
      // backdrop under the menu, which is drawn after this method.
      output.Line(new Vector2(0, 300f), new Vector2(800, 300f), 600f, new Vector4(0f, 0f, 0f, 0.3f));

      LineFont.Write(output, new Vector2(30f, 600f - 30f), LineFont.Attrs.Left | LineFont.Attrs.Bottom, 4.0f, 2f, new Vector4(0.6f, 0.6f, 0.6f, 1.0f), GameVersion);
    }

    private void DrawWanderer (GameRenderOutput output, float rot_ang, Vector2 pos, float radius) {
      // Two overlaid LineCircle shapes, the second at 0.9 of the size and turning 2.9 times as
      // fast the opposite way.
      output.LineCircle(pos, radius, radius * 0.5f, 3, rot_ang, new Vector4(0.1f, 0.5f, 0.245f, 0.1f), true);
      output.LineCircle(pos, radius * 0.9f, radius * 0.5f, 3, -rot_ang * 2.9f, new Vector4(0.245f, 0.5f, 0.1f, 0.1f), true);
    }
  }
}
