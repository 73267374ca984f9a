/*
 * Draws capsule-shaped lines on the GPU in batches of up to 40 per draw call. The constructor
 * builds one capsule mesh, copies it 40 times into static vertex and index buffers with each
 * copy's slot number in its texture coordinate, and looks up the effect parameters. Render fills
 * per-slot arrays of centre, direction, thickness, length and colour from the line list, uploads
 * them, and draws only as many mesh copies as the batch holds. The buffers are never rewritten
 * after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Argon {
  public class LineRenderer {
    const int MAX_LINE_COUNT = 40;

    GraphicsDevice m_graphics;
    Effect m_line_fx;
    Matrix m_proj_mtx;

    VertexBuffer m_line_vb;
    IndexBuffer m_line_ib;
    VertexDeclaration m_line_vdecl;
    int m_line_verts;
    int m_line_tris;

    EffectParameter m_fxparam_projection;
    EffectParameter m_fxparam_colors;
    EffectParameter m_fxparam_center_and_dir;
    EffectParameter m_fxparam_radius_and_length;

    Vector4[] color_array = new Vector4[MAX_LINE_COUNT];
    Vector4[] center_and_dir_array = new Vector4[MAX_LINE_COUNT];
    Vector2[] radius_and_length_array = new Vector2[MAX_LINE_COUNT];

    public LineRenderer (GraphicsDevice graphics, Effect line_fx, int area_w, int area_h) {
      m_graphics = graphics;
      m_line_fx = line_fx;
      // Top and bottom are swapped, so y grows downward in pixel units from the top-left corner.
      m_proj_mtx = Matrix.CreateOrthographicOffCenter(0, area_w, area_h, 0, -10, 10);

      CreateLineBuffers();

      m_fxparam_projection = m_line_fx.Parameters["Projection"];
      m_fxparam_colors = m_line_fx.Parameters["Colors"];
      m_fxparam_center_and_dir = m_line_fx.Parameters["CenterAndDir"];
      m_fxparam_radius_and_length = m_line_fx.Parameters["RadiusAndLength"];
    }

    public void Render (List<Line> lines) {
      m_graphics.RasterizerState = RasterizerState.CullNone;
      m_graphics.DepthStencilState = DepthStencilState.None;
      m_graphics.BlendState = BlendState.NonPremultiplied;

      m_graphics.SetVertexBuffer(m_line_vb);
      m_graphics.Indices = m_line_ib;

      m_fxparam_projection.SetValue(m_proj_mtx);

      m_line_fx.CurrentTechnique = m_line_fx.Techniques[0];
      for (int i = 0; i < m_line_fx.CurrentTechnique.Passes.Count; ++i) {
        var pass = m_line_fx.CurrentTechnique.Passes[i];
        // For example, 100 lines of one blend mode draw as batches of 40, 40 and 20. A change of
        // additive flag at the eleventh line ends the first batch after ten.
        for (int b = 0; b < lines.Count;) {
          int rem = Math.Min(lines.Count - b, MAX_LINE_COUNT);

          bool first_additive = lines[b].additive;
          for (int l = b; l < (b + rem); ++l) {
            Line ln = lines[l];

            // since each batch has a uniform setting of additive, we have to split the batches if this needs to change
            if (first_additive != ln.additive) {
              rem = l - b;
              break;
            }


            Vector2 dir = ln.to - ln.from;
            float len = dir.Length();
            // Near-zero lengths get length 0 and a fixed unit direction, so a zero vector is never
            // normalised.
            if (len < 0.01f) {
              len = 0f;
              dir = new Vector2(1.0f, 0.0f);
            }
            else {
              dir.Normalize();
            }

            Vector2 center = (ln.from + ln.to) * 0.5f;
            int idx = l - b;
            center_and_dir_array[idx] = new Vector4(center.X, center.Y, dir.X, dir.Y);
            radius_and_length_array[idx] = new Vector2(ln.thickness, len);
            color_array[idx] = ln.color * 0.5f;
          }

          // Whole arrays are uploaded. Slots past rem keep older values, but no mesh copy for them
          // is drawn.
          if (rem > 0) {
            m_fxparam_colors.SetValue(color_array);
            m_fxparam_center_and_dir.SetValue(center_and_dir_array);
            m_fxparam_radius_and_length.SetValue(radius_and_length_array);
            pass.Apply();

            if (lines[b].additive) {
              m_graphics.BlendState = BlendState.Additive;
            }
            else {
              m_graphics.BlendState = BlendState.NonPremultiplied;
            }
            // Draws the first rem mesh copies, which sit at the start of both buffers.
            m_graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_line_verts * rem, 0, m_line_tris * rem);
          }

          b += rem;
        }
      }
    }

    /// <summary>
    /// Builds a capsule from two half circles of 13 rim vertices, on opposite sides, at z -0.5 and
    /// z 0.5. Each is fanned from a centre tip and joined to the other by four triangles, giving 28
    /// vertices and 28 triangles per copy. Z marks which end a vertex belongs to, and texture X is
    /// 1 at the tips and 0 on the rims.
    /// </summary>
    void CreateLineBuffers () {
      List<VertexPositionTexture> vertex_data = new List<VertexPositionTexture>();
      List<int> index_data = new List<int>();

      int s_tip1 = vertex_data.Count;
      vertex_data.Add(new VertexPositionTexture(new Vector3(0.0f, 0.0f, -0.5f), new Vector2(1.0f, 0)));
      int s_line1a = vertex_data.Count;
      int segs = 12;
      for (int i = 0; i <= segs; ++i) {
        float ang = MathHelper.Pi * i / segs;
        float x = (float)-Math.Sin(ang) * 0.5f;
        float y = (float)-Math.Cos(ang) * 0.5f;
        vertex_data.Add(new VertexPositionTexture(new Vector3(x, y, -0.5f), new Vector2(0, 0)));
      }
      int s_line1b = vertex_data.Count - 1;
      int s_line2a = vertex_data.Count;
      for (int i = 0; i <= segs; ++i) {
        float ang = MathHelper.Pi * i / segs;
        float x = (float)Math.Sin(ang) * 0.5f;
        float y = (float)-Math.Cos(ang) * 0.5f;
        vertex_data.Add(new VertexPositionTexture(new Vector3(x, y, 0.5f), new Vector2(0, 0)));
      }
      int s_line2b = vertex_data.Count - 1;
      int s_tip2 = vertex_data.Count;
      vertex_data.Add(new VertexPositionTexture(new Vector3(0.0f, 0.0f, 0.5f), new Vector2(1.0f, 0)));

      for (int i = s_line1a; i < s_line1b; ++i) {

        index_data.Add(s_tip1);
        index_data.Add(i);
        index_data.Add(i + 1);
      }

      index_data.Add(s_tip1);
      index_data.Add(s_line1a);
      index_data.Add(s_tip2);

      index_data.Add(s_line1a);
      index_data.Add(s_line2a);
      index_data.Add(s_tip2);

      index_data.Add(s_tip1);
      index_data.Add(s_line1b);
      index_data.Add(s_tip2);

      index_data.Add(s_line1b);
      index_data.Add(s_line2b);
      index_data.Add(s_tip2);

      for (int i = s_line2a; i < s_line2b; ++i) {
        index_data.Add(s_tip2);
        index_data.Add(i);
        index_data.Add(i + 1);
      }

      m_line_vdecl = VertexPositionTexture.VertexDeclaration;
      int vbcount = MAX_LINE_COUNT * vertex_data.Count;
      m_line_vb = new VertexBuffer(m_graphics, typeof(VertexPositionTexture), vbcount, BufferUsage.WriteOnly);
      int ibcount = MAX_LINE_COUNT * index_data.Count;
      m_line_ib = new IndexBuffer(m_graphics, typeof(int), ibcount, BufferUsage.WriteOnly);

      // Each copy stores its slot number in texture Y. Indices are then shifted by one copy's
      // vertex count so the next copy refers to its own vertices. Index offsets are in bytes, 4
      // per int.
      for (int j = 0; j < MAX_LINE_COUNT; ++j) {
        for (int i = 0; i < vertex_data.Count; ++i) {
          var vtx = vertex_data[i];
          vtx.TextureCoordinate.Y = j;
          vertex_data[i] = vtx;
        }
        int vertoffs = j * vertex_data.Count;
        m_line_vb.SetData<VertexPositionTexture>(m_line_vdecl.VertexStride * vertoffs, vertex_data.ToArray(), 0, vertex_data.Count, m_line_vdecl.VertexStride);

        int indiceoffs = j * index_data.Count;
        m_line_ib.SetData<int>(indiceoffs * 4, index_data.ToArray(), 0, index_data.Count);

        for (int i = 0; i < index_data.Count; ++i) {
          index_data[i] = index_data[i] + vertex_data.Count;
        }
      }
      m_line_verts = vertex_data.Count;
      // These are per-copy counts: index_data holds one copy's indices even after shifting.
      m_line_tris = index_data.Count / 3;
    }
  }
}
