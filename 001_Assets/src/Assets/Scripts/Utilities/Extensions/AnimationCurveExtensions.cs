/*
 * Returns the time of the curve's last key; a curve with no keys indexes -1.
 */
using UnityEngine;

namespace Assets.Scripts.Utilities.Extensions
{
    public static class AnimationCurveExtensions
    {
        public static float Duration(this AnimationCurve curve)
        {
            return curve[curve.length - 1].time;
        }
    }
}
