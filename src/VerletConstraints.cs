using Microsoft.Xna.Framework;

namespace Argon {
  public static class VerletConstraints {
    /// <summary>
    /// Moves both points equally toward the rest length; fix_amt 1 corrects fully, e.g. length 12
    /// with rest 10 pulls each end 1 inward. Coincident points have no direction and are left as
    /// they are.
    /// </summary>
    public static void SoftDistanceConstraint (ref Vector2 v1, ref Vector2 v2, float rest_length, float fix_amt) {
      Vector2 diff = v2 - v1;
      float diff_len = diff.Length();
      if (diff_len == 0)
        return;
      float diff_len_diff = (diff_len - rest_length) / diff_len;
      diff_len_diff = diff_len_diff * 0.5f * fix_amt;
      v1 = v1 + diff * diff_len_diff;
      v2 = v2 - diff * diff_len_diff;
    }

    /// <summary>
    /// Only pushes points apart when closer than rest_length; longer distances are left as they
    /// are, and so are coincident points, which have no direction.
    /// </summary>
    public static void SoftDistanceConstraintMin (ref Vector2 v1, ref Vector2 v2, float rest_length, float fix_amt) {
      Vector2 diff = v2 - v1;
      float diff_len = diff.Length();
      if (diff_len >= rest_length || diff_len == 0)
        return;

      float diff_len_diff = (diff_len - rest_length) / diff_len;
      diff_len_diff = diff_len_diff * 0.5f * fix_amt;
      v1 = v1 + diff * diff_len_diff;
      v2 = v2 - diff * diff_len_diff;
    }
  }
}
