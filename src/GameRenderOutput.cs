using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Argon {
    /// <summary>
    /// One frame of drawing: filled by a game state on the state thread, then drawn by GameMain.
    /// Everything drawn is moved by screen_offset as it is added.
    /// </summary>
    public class GameRenderOutput {

        public List<Line> render_lines = new List<Line>();

        public Vector2 screen_offset;

        // Timings in milliseconds, shown by GameMain's debug text.
        public float time_game_update;
        public float time_game_gameupdate;
        public float time_game_gamecollisions_add;
        public float time_game_gamecollisions_do;
        public float time_game_gamecollisions_report;
        public float time_game_gamerender;

        public CollisionSystem.Stats stat_collisions;

        public void Clear() {
            render_lines.Clear();
            screen_offset = Vector2.Zero;
            time_game_update = 0f;
            time_game_gameupdate = 0f;
            time_game_gamecollisions_add = 0f;
            time_game_gamecollisions_do = 0f;
            time_game_gamecollisions_report = 0f;
            time_game_gamerender = 0f;
            stat_collisions.Clear();
        }

        public void Line( Vector2 from, Vector2 to, float thickness, Vector4 color ) {
            Line( from, to, thickness, color, false );
        }

        public void Line( Vector2 from, Vector2 to, float thickness, Vector4 color, bool additive ) {
            render_lines.Add( new Line( from + screen_offset, to + screen_offset, thickness, color, additive ) );
        }

        public void LineCircle( Vector2 center, float radius, float thickness, int segments, float rotation, Vector4 color ) {
            LineCircle( center, radius, thickness, segments, rotation, color, false );
        }

        /// <summary>
        /// A closed outline through segments points on the circle, the first at rotation.
        /// </summary>
        public void LineCircle( Vector2 center, float radius, float thickness, int segments, float rotation, Vector4 color, bool additive ) {
            Vector2 prev = center + MathUtil.AngleToDir( rotation ) * radius;
            for (int i = 1; i <= segments; i++) {
                Vector2 cur = center + MathUtil.AngleToDir( rotation + MathUtil.PI2 * i / segments ) * radius;
                Line( prev, cur, thickness, color, additive );
                prev = cur;
            }
        }

    }
}
