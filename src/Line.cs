/*
 * Drawing record for one thick, coloured segment, with a flag for additive blending.
 */
using Microsoft.Xna.Framework;

namespace Argon
{
	public struct Line
	{
		public Vector2 from;
		public Vector2 to;
		public float thickness;
		public Vector4 color;
		public bool additive;

		public Line(Vector2 _from, Vector2 _to, float _thickness, Vector4 _color, bool _additive)
		{
			from = _from;
			to = _to;
			thickness = _thickness;
			color = _color;
			additive = _additive;
		}
	}
}
