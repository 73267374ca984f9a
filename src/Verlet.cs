/*
 * Position-based Verlet state in which velocity is implied by the difference between the current
 * and previous positions.
 */
using Microsoft.Xna.Framework;

namespace Argon
{
	public class Verlet
	{
		public Vector2 cur;
		public Vector2 prev;

		public Vector2 Momentum
		{
			get
			{
				return cur - prev;
			}
			// Setting Momentum moves prev and leaves cur in place.
			set
			{
				prev = cur - value;
			}
		}

		public Verlet()
		{
			Reset(new Vector2(0, 0));
		}

		public Verlet(Vector2 pos)
		{
			Reset(pos);
		}

		/// <summary>
		/// Equal positions mean zero momentum.
		/// </summary>
		public void Reset(Vector2 pos)
		{
			cur = prev = pos;
		}

		/// <summary>
		/// Advances by the current momentum; Integrate(velocity_mul) scales that step, so 0.9 keeps
		/// 90% of the momentum each call.
		/// </summary>
		public void Integrate()
		{
			Vector2 temp = cur;
			cur = 2 * cur - prev;
			prev = temp;
		}

		public void Integrate(float velocity_mul)
		{
			Vector2 temp = cur;
			cur = cur + velocity_mul * (cur - prev);
			prev = temp;
		}
	}
}
