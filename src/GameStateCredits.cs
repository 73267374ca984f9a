/*
 * Shows a scrolling credits screen built from a static list of lines, where a leading "@" and a
 * digit pick a size and color style. The static constructor parses these prefixes once into
 * parallel text, scale and color arrays. Each Update moves the text up and writes every line at
 * stacked heights. It switches to the main menu when the last line has scrolled away or the player
 * presses select or start.
 */
using Microsoft.Xna.Framework;

namespace Argon
{
    public class GameStateCredits : GameState
    {
        const float FontBaseSize = 10.0f;

        static string[] RawLines = new string[]
        {
            "@2" + GameConfig.GameName,
            "",
            "",
            "",
            "",

            "@1Development team",
            "Alex \"Nightowl\" Example",
            "Sam Placeholder",
            "Robin Sample",
            "Kim Demo",
            "",
            "",
            "",
            "@1WWW",
            "http://www.studio.example/",
            "",
            "",
            "",
            "@1Greetings",
            "Pixelcrew", "Nullbyte", "Gridwave", "Fakegames", "Demofolk",
        };

        static string[] Lines;
        static float[] LineScale;
        static Vector4[] LineColors;

        float m_txt_y;

        static GameStateCredits()
        {
            Lines = new string[RawLines.Length];
            LineScale = new float[RawLines.Length];
            LineColors = new Vector4[RawLines.Length];

            // parse our lines..
            for (int i = 0; i < RawLines.Length; i++)
            {
                string cur_line = RawLines[i];
                int font_type = 0;

                // Only one digit is read, and digits with no matching case get the default style;
                // empty lines fail the length check and also stay default.
                if (cur_line.Length >= 2 && cur_line[0] == '@' && char.IsDigit(cur_line[1]))
                {
                    // "@2" gives type 2, which means scale 4 and a font size of 40.
                    font_type = cur_line[1] - '0';
                    cur_line = cur_line.Substring(2);
                }

                Lines[i] = cur_line;

                switch (font_type)
                {
                    default:
                        LineScale[i] = 1.0f;
                        LineColors[i] = new Vector4(0.3251f, 0.8125f, 1.3f, 1.0f);
                        break;
                    case 1:
                        LineScale[i] = 2.0f;
                        LineColors[i] = new Vector4(1.3251f, 1.6125f, 1.2f, 1.0f);
                        break;
                    case 2:
                        LineScale[i] = 4.0f;
                        LineColors[i] = new Vector4(1.1251f, 1.1125f, 1.15f, 1.0f);
                        break;
                }
            }
        }

        public GameStateCredits()
        {
            // Text starts at y 620 and rises 100 units per second.
            m_txt_y = 620.0f;
        }

        public void Deinit()
        {
            
        }

        public void Update(GameStateInput input, GameRenderOutput output)
        {
            m_txt_y -= input.delta_t * 100.0f;
            float y = m_txt_y;

            for(int i = 0; i < Lines.Length;i++)
            {
                string line = Lines[i];
                float font_size = FontBaseSize * LineScale[i];
                Vector4 color = LineColors[i];

                LineFont.Write(output, new Vector2(400, y),
                    LineFont.Attrs.HCenter | LineFont.Attrs.Top, font_size, font_size*0.7f, color,
                    line);

                // Each line moves y down by twice its text height, which leaves a gap between
                // lines.
                float size_y = LineFont.GetTextSize(font_size, line).Y*2.0f;
                y += size_y;
            }


            // After the loop, y is just below the last line, so a value under -50 means everything
            // has scrolled past the top. Throwing the change exception hands control to the new
            // state.
            if (y < -50 || input.m_event_move_select || input.m_event_move_start)
            {
                throw new GameStateChangeException(new GameStateMainMenu());
            }

        }
    }
}
