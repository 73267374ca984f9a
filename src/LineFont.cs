#region Using Statements
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
#endregion

namespace Argon
{
	/// <summary>
	/// Static stroke font: each glyph is a list of line segments on a 3x5 point grid, scaled by the
	/// size argument and drawn through GameRenderOutput.Line.
	/// </summary>
	public static class LineFont
	{
		/// <summary>
		/// The character to use in the *font* string for the player ship.
		/// </summary>
		public const char SpecialCharShip = '耀';

		/// <summary>
		/// Multiplier for the space size.
		/// </summary>
		private const float SpaceSizeMul = 1.1f;

		/// <summary>
		/// X size of the font.
		/// </summary>
		private const float CharSizeX = 1f;

		/// <summary>
		/// Y size of the font.
		/// </summary>
		private const float CharSizeY = 1.5f;

		/// <summary>
		/// Info needed to draw the character font set.
		/// </summary>
		private class FontCharInfo
		{
			/// <summary>
			/// Character.
			/// </summary>
			public char ch;

			/// <summary>
			/// Array of lines, each encoded with the start point in byte 0 and the end point in byte 1.
			/// </summary>
			public int[] lines;

			/// <summary>
			/// Each int in line_defs is one segment, with the start point in the low byte and the
			/// end point in the next byte; higher bits are ignored.
			/// </summary>
			public FontCharInfo(char _ch, params int[] line_defs)
			{
				this.ch = _ch;
				this.lines = line_defs;
			}
		}

		/// <summary>
		/// Data for the font.
		/// The reason to not just define encoded strings of data is to support special characters
		/// going in the same position as regular characters, like the symbol for the player ship.
		/// </summary>
		private static FontCharInfo[] FontDefs = new FontCharInfo[] {
			new FontCharInfo('A', 0x4020, 0x2001, 0x0122, 0x2242, 0x3032),
			new FontCharInfo('B', 0x4000, 0x0001, 0x0112, 0x1221, 0x2120, 0x2132, 0x3241, 0x4140),
			new FontCharInfo('C', 0x0200, 0x0040, 0x4042),
			new FontCharInfo('D', 0x0040, 0x4041, 0x4132, 0x3212, 0x1201, 0x0100),
			new FontCharInfo('E', 0x0200, 0x0040, 0x4042, 0x2021),
			new FontCharInfo('F', 0x0200, 0x0040, 0x2021),
			new FontCharInfo('G', 0x0200, 0x0040, 0x4042, 0x4222),
			new FontCharInfo('H', 0x0040, 0x0242, 0x2022),
			new FontCharInfo('I', 0x0141),
			new FontCharInfo('J', 0x0242, 0x4240, 0x4030),
			new FontCharInfo('K', 0x0040, 0x2021, 0x2102, 0x2142),
			new FontCharInfo('L', 0x0040, 0x4042),
			new FontCharInfo('M', 0x0040, 0x0021, 0x2102, 0x0242),
			new FontCharInfo('N', 0x0040, 0x0042, 0x0242),
			new FontCharInfo('O', 0x0002, 0x0040, 0x4042, 0x0242),
			new FontCharInfo('P', 0x0040, 0x0001, 0x0112, 0x1221, 0x2120),
			new FontCharInfo('Q', 0x0002, 0x0030, 0x3032, 0x0232, 0x3142),
			new FontCharInfo('R', 0x0040, 0x0001, 0x0112, 0x1221, 0x2120, 0x2142),
			new FontCharInfo('S', 0x0002, 0x0020, 0x2022, 0x2242, 0x4240),
			new FontCharInfo('T', 0x0002, 0x0141),
			new FontCharInfo('U', 0x0040, 0x4042, 0x0242),
			new FontCharInfo('V', 0x0041, 0x4102),
			new FontCharInfo('W', 0x0040, 0x4031, 0x3142, 0x0242),
			new FontCharInfo('X', 0x0042, 0x0240),
			new FontCharInfo('Y', 0x0021, 0x0221, 0x2141),
			new FontCharInfo('Z', 0x0002, 0x0240, 0x4042),
			new FontCharInfo('Å', 0x4030, 0x3011, 0x1132, 0x3242, 0x3032, 0x0101),
			new FontCharInfo('Ä', 0x4030, 0x3011, 0x1132, 0x3242, 0x3032, 0x0000, 0x0202),
			new FontCharInfo('Ö', 0x1122, 0x2232, 0x3241, 0x4130, 0x3020, 0x2011, 0x0000, 0x0202),
			new FontCharInfo('0', 0x0002, 0x0040, 0x4042, 0x0242),
			new FontCharInfo('1', 0x0141),
			new FontCharInfo('2', 0x0002, 0x0222, 0x2220, 0x2040, 0x4042),
			new FontCharInfo('3', 0x0002, 0x0242, 0x4042, 0x2022),
			new FontCharInfo('4', 0x0020, 0x2022, 0x0242),
			new FontCharInfo('5', 0x0002, 0x0020, 0x2022, 0x2242, 0x4240),
			new FontCharInfo('6', 0x0002, 0x0040, 0x2022, 0x2242, 0x4240),
			new FontCharInfo('7', 0x0002, 0x0221, 0x2141),
			new FontCharInfo('8', 0x0002, 0x0040, 0x4042, 0x0242, 0x2022),
			new FontCharInfo('9', 0x0002, 0x0242, 0x0020, 0x2022, 0x4240),
			new FontCharInfo('.', 0x4141),
			new FontCharInfo(',', 0x3140),
			new FontCharInfo(':', 0x4141, 0x0101),
			new FontCharInfo(';', 0x3140, 0x0101),
			new FontCharInfo('!', 0x0131, 0x4141),
			new FontCharInfo('?', 0x1001, 0x0112, 0x1221, 0x2131, 0x4141),
			new FontCharInfo('-', 0x2022),
			new FontCharInfo('+', 0x2022, 0x1131),
			new FontCharInfo('=', 0x1012, 0x3032),
			new FontCharInfo('*', 0x1032, 0x1230),
			new FontCharInfo('_', 0x4042),
			new FontCharInfo('(', 0x0211, 0x1131, 0x3142),
			new FontCharInfo(')', 0x0011, 0x1131, 0x3140),
			new FontCharInfo('{', 0x0211, 0x1131, 0x3142, 0x2120),
			new FontCharInfo('}', 0x0011, 0x1131, 0x3140, 0x2122),
			new FontCharInfo('[', 0x0201, 0x0141, 0x4142),
			new FontCharInfo(']', 0x0001, 0x0141, 0x4140),
			new FontCharInfo('<', 0x0220, 0x2042),
			new FontCharInfo('>', 0x0022, 0x2240),
			new FontCharInfo('/', 0x0240),
			new FontCharInfo('\\', 0x0042),
			new FontCharInfo('\'', 0x0111),
			new FontCharInfo('"', 0x0010, 0x0212),
			new FontCharInfo('#', 0x0140, 0x0241, 0x1012, 0x3032),
			new FontCharInfo('%', 0x0240, 0x0000, 0x4242),
			new FontCharInfo('&', 0x4210, 0x1001, 0x0112, 0x1230, 0x3041, 0x4132),
			new FontCharInfo('|', 0x0141),
			new FontCharInfo(SpecialCharShip, 0x0141, 0x1130, 0x2130, 0x3130, 0x4130, 0x1132, 0x2132, 0x3132, 0x4132)
		};

		/// <summary>
		/// Get the size of the text based on size parameter
		/// </summary>
		public static Vector2 GetTextSize(float size, string txt)
		{
			// Width counts a full gap after every character but the last, so one char is size wide
			// and two chars are 2*size + 1.1*size. An empty string gives a negative width of
			// -1.1*size.
			float width = (txt.Length * size * CharSizeX) + ((txt.Length - 1) * (size * SpaceSizeMul));
			return new Vector2(width, size * CharSizeY);
		}

		/// <summary>
		/// Write a string to the game output.
		/// </summary>
		public static void Write(GameRenderOutput output, Vector2 pos, Attrs attrs,
								 float size, float thickness, Vector4 color, string txt, params object[] args)
		{
			// txt is a composite format string, so literal braces in it must be doubled or
			// string.Format throws.
			Write(output, pos, attrs, size, thickness, color, string.Format(txt, args));
		}

		/// <summary>
		/// Write a string to the game output.
		/// </summary>
		public static void Write(GameRenderOutput output, Vector2 pos, Attrs attrs,
								 float size, float thickness, Vector4 color, string txt)
		{
			// Size comes from the raw string length, so spaces and unknown characters take the
			// same width as drawn glyphs.
			Vector2 text_size = GetTextSize(size, txt);
			bool additive = (attrs & Attrs.Additive) != 0;

			// Justify the input position based on the attributes.
			if ((attrs & Attrs.HCenter) != 0) { pos.X -= text_size.X * 0.5f; }
			else if ((attrs & Attrs.Right) != 0) { pos.X -= text_size.X; }

			// Horizontal and vertical flags are tested separately; if both HCenter and Right are
			// set, HCenter wins, and likewise VCenter over Bottom. Left and Top need no shift.
			if ((attrs & Attrs.VCenter) != 0) { pos.Y -= text_size.Y * 0.5f; }
			else if ((attrs & Attrs.Bottom) != 0) { pos.Y -= text_size.Y; }

			float space_size = size * SpaceSizeMul;
			for (int i = 0; i < txt.Length; ++i)
			{
				// Input is upper-cased because the table holds only upper-case letters; the ship
				// symbol has no case mapping and passes through unchanged.
				char ch = char.ToUpper(txt[i]);
				// A space draws nothing but still advances the pen below.
				if (ch == ' ') { }
				else
				{
					// Convert this char to lines.
					Vector2[] lines;
					bool found = FontLines.TryGetValue(ch, out lines);
					// Unknown characters fall back to the '?' glyph, which is always in the table.
					if (!found) { ch = '?'; }

					// On the first lookup's success the second is skipped, so lines already holds
					// the glyph.
					if (found || FontLines.TryGetValue(ch, out lines))
					{
						// lines stores start and end points in pairs, so the array length is
						// always even.
						for (int j = 0; j < lines.Length; j += 2)
						{
							output.Line(pos + (lines[j] * size), pos + (lines[j + 1] * size), thickness, color, additive);
						}
					}
				}

				// Advance is one glyph width plus the gap, e.g. size 10 moves 10 + 11 = 21 units
				// per character.
				pos.X += (size * CharSizeX) + space_size;
			}
		}

		/// <summary>
		/// Defined each character in lines and caches that definition so we don't have to re-define the characters every time.
		/// </summary>
		private static Dictionary<char, Vector2[]> FontLines = new Dictionary<char, Vector2[]>();
		/// <summary>
		/// Flags are combined with bitwise or; Left and Top are the defaults and are never tested.
		/// </summary>
		[Flags]
		public enum Attrs
		{
			/// <summary>
			/// X position is Left justified. (Default value)
			/// </summary>
			Left = 1,
			/// <summary>
			/// X position is centered.
			/// </summary>
			HCenter = 2,
			/// <summary>
			/// X position is Right justified.
			/// </summary>
			Right = 4,
			/// <summary>
			/// Y position is Top justified.
			/// </summary>
			Top = 16,
			/// <summary>
			/// Y position is VCenter justified.
			/// </summary>
			VCenter = 32,
			/// <summary>
			/// Y position is Bottom justified.
			/// </summary>
			Bottom = 64,

			/// <summary>
			/// Render additively.
			/// </summary>
			Additive = 256,
		}

		/// <summary>
		/// Decodes FontDefs once into FontLines. Dictionary.Add throws on a duplicate character, so
		/// each glyph may appear only once in FontDefs.
		/// </summary>
		static LineFont()
		{
			// One list is reused for every glyph; ToArray copies it before Clear, so each entry
			// owns its own array.
			List<Vector2> lines = new List<Vector2>();
			for (int i = 0; i < FontDefs.Length; ++i)
			{
				FontCharInfo info = FontDefs[i];
				lines.Clear();

				for (int j = 0; j < info.lines.Length; ++j)
				{
					// Each int 'line' is encoded with Line Start = byte 0, Line End = byte 1.
					int line = info.lines[j];
					lines.Add(FontCoordToVector2(line & 0xff));
					lines.Add(FontCoordToVector2((line >> 8) & 0xff));
				}

				FontLines.Add(info.ch, lines.ToArray());
			}
		}

		/// <summary>
		/// Low nibble is x, next nibble is y. A grid step of 0.5 by 0.375 maps x 0..2 onto 0..1 and
		/// y 0..4 onto 0..1.5, matching CharSizeX and CharSizeY. For example, 0x42 becomes (1,
		/// 1.5).
		/// </summary>
		private static Vector2 FontCoordToVector2(int coord)
		{
			int xx = coord & 0x0f;
			int yy = (coord >> 4) & 0x0f;

			return new Vector2(xx * 0.5f, yy * 0.375f);
		}
	}
}
