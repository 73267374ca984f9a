/*
 * Static helpers for random values, angle wrapping and differences, clamped range mapping and
 * vector conversions, all drawing on one shared Random.
 */
using Microsoft.Xna.Framework;
using System;

namespace Argon {
  public static class MathUtil {
    public static Random random = new Random();

    public const float PI = 3.1415926535897932384626433832795f;
    public const float PI2 = 6.2831853071795864769252867665590f;

    public static float RandFloat (float min, float max) {
      // Returns a value in [min, max), since NextDouble is below 1.
      return min + (float)random.NextDouble() * (max - min);
    }

    public static float RandFloat () {
      return (float)random.NextDouble();
    }

    public static Vector2 RandPointInSphere (Vector2 center, float radius) {
      // The distance is uniform along the radius, so points gather toward the centre.
      return center + RandDir() * RandFloat(0, radius);
    }

    /// <summary>
    /// Shifts by whole periods into [min, max); for example, 370 in [0, 360) gives 10, and -30
    /// gives 330.
    /// </summary>
    public static float WrapRange (float val, float min, float max) {
      float len = max - min;
      while (val < min) val += len;
      while (val >= max) val -= len;
      return val;
    }

    /// <summary>
    /// Clamps the result to the target range: 5.5 mapped from [1, 10] to [1, 2] gives 1.5, and 20
    /// gives 2. A reversed source range still maps from_min to to_min, and one narrower than 0.001
    /// yields to_min.
    /// </summary>
    public static float MapRange (float val, float from_min, float from_max, float to_min, float to_max) {
      float lerped_val = 0f;
      float from_range = from_max - from_min;
      if (Math.Abs(from_range) > 0.001f) {
        if (from_range > 0f) {
          lerped_val = (val - from_min) / from_range;
        }
        else {
          lerped_val = 1f - (val - from_max) / -from_range;
        }
      }
      lerped_val = MathHelper.Clamp(lerped_val, 0f, 1f);
      return to_min + lerped_val * (to_max - to_min);
    }

    public static Vector2 RandDir () {
      float ang = RandFloat(0f, MathUtil.PI2);
      return AngleToDir(ang);
    }

    public static Vector2 AngleToDir (float ang) {
      return new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));
    }

    public static float DirToAngle (Vector2 dir) {
      return (float)Math.Atan2(dir.Y, dir.X);
    }

    public static float AngleDiffDeg (float from, float to) {
      from = WrapRange(from, 0f, 360f);
      to = WrapRange(to, 0f, 360f);
      return MathUtil.WrapRange(to - from, -180, 180f);
    }

    /// <summary>
    /// Gives the signed shorter turn in [-PI, PI); from 0.1 to 6.2 this is about -0.18.
    /// </summary>
    public static float AngleDiffRad (float from, float to) {
      from = WrapRange(from, 0f, PI2);
      to = WrapRange(to, 0f, PI2);
      return MathUtil.WrapRange(to - from, -MathUtil.PI, MathUtil.PI);
    }

    /// <summary>
    /// Turns along the shorter arc and returns a unit vector whatever the input lengths.
    /// </summary>
    public static Vector2 AngularLerp (Vector2 from, Vector2 to, float t) {
      float from_ang = DirToAngle(from);
      float to_ang = DirToAngle(to);
      from_ang += AngleDiffRad(from_ang, to_ang) * t;
      return MathUtil.AngleToDir(from_ang);
    }

    /// <summary>
    /// Rotates a quarter turn, so (1, 0) gives (0, -1).
    /// </summary>
    public static Vector2 GetNormal (Vector2 v) {
      return new Vector2(v.Y, -v.X);
    }

    /// <summary>
    /// Truncation rounds toward zero, so negatives take one off unless they are already whole,
    /// e.g. -2.5 gives -3 and -2 gives -2.
    /// </summary>
    public static int FloatFloor (float v) {
      if (v < 0)
        return (int)v == v ? (int)v : (int)v - 1; // don't do floor and cast, as that's slower
      return (int)v; // same
    }
  }
}
