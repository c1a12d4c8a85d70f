/*
 * Sets one edge of a RectTransform. SetRight stores its inset negated in offsetMax.x, so 10 gives
 * -10.
 */
using UnityEngine;

public static class recttransformextensions
{
    public static void SetLeft(this RectTransform rc, float left)
    {
        rc.offsetMin = new Vector2(left, rc.offsetMin.y);
    }

    public static void SetRight(this RectTransform rc, float right)
    {
        rc.offsetMax = new Vector2(-right, rc.offsetMax.y);
    }
}
