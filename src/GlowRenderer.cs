using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Argon {
  /// <summary>
  /// Makes the bright lines of the frame just drawn glow. The frame is read back from the back
  /// buffer (XNA 4 has no resolve), blurred at a quarter of its size with the glow effect, once
  /// across and once down, and drawn back with the blur added over it.
  /// </summary>
  public class GlowRenderer {
    const int Downscale = 4;

    /// <summary>
    /// Taps of the blur, in texels of the small targets.
    /// </summary>
    const float BlurSpread = 1.5f;

    GraphicsDevice m_graphics;
    Effect m_glow_fx;
    EffectParameter m_fxparam_blur_step;
    SpriteBatch m_sprite_batch;

    Color[] m_frame_data;
    Texture2D m_frame;
    RenderTarget2D m_blur_across;
    RenderTarget2D m_blur_down;

    public GlowRenderer (GraphicsDevice graphics, Effect glow_fx) {
      m_graphics = graphics;
      m_glow_fx = glow_fx;
      m_fxparam_blur_step = m_glow_fx.Parameters["BlurStep"];
      m_sprite_batch = new SpriteBatch(graphics);
    }

    public void RenderGlow () {
      int w = m_graphics.PresentationParameters.BackBufferWidth;
      int h = m_graphics.PresentationParameters.BackBufferHeight;
      if (m_frame == null || m_frame.Width != w || m_frame.Height != h) {
        CreateTargets(w, h);
      }

      m_graphics.GetBackBufferData(m_frame_data);
      m_frame.SetData(m_frame_data);

      Blur(m_frame, m_blur_across, new Vector2(BlurSpread / m_blur_across.Width, 0f));
      Blur(m_blur_across, m_blur_down, new Vector2(0f, BlurSpread / m_blur_down.Height));

      // Setting the back buffer again may discard it, so the frame is drawn back first.
      m_graphics.SetRenderTarget(null);
      m_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
      m_sprite_batch.Draw(m_frame, Vector2.Zero, Color.White);
      m_sprite_batch.End();

      m_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, null);
      m_sprite_batch.Draw(m_blur_down, new Rectangle(0, 0, w, h), Color.White);
      m_sprite_batch.End();
    }

    void Blur (Texture2D source, RenderTarget2D target, Vector2 step) {
      m_graphics.SetRenderTarget(target);
      m_fxparam_blur_step.SetValue(step);
      m_sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, m_glow_fx);
      m_sprite_batch.Draw(source, new Rectangle(0, 0, target.Width, target.Height), Color.White);
      m_sprite_batch.End();
    }

    void CreateTargets (int w, int h) {
      m_frame_data = new Color[w * h];
      m_frame = new Texture2D(m_graphics, w, h);
      m_blur_across = new RenderTarget2D(m_graphics, w / Downscale, h / Downscale);
      m_blur_down = new RenderTarget2D(m_graphics, w / Downscale, h / Downscale);
    }
  }
}
