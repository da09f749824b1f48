using UnityEngine;

namespace Assets.Scripts.Utilities
{
    public static class UIUtil
    {
        /// <summary> Moves the anchors toward the targets; true once both are reached. </summary>
        public static bool RectLerp(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, float speed)
        {
            rect.anchorMin = Vector2.MoveTowards(rect.anchorMin, anchorMin, speed * Time.deltaTime);
            rect.anchorMax = Vector2.MoveTowards(rect.anchorMax, anchorMax, speed * Time.deltaTime);
            return rect.anchorMin == anchorMin && rect.anchorMax == anchorMax;
        }
    }
}
