/*
 * Returns a canvas's size as the sizeDelta of its RectTransform.
 */
using UnityEngine;

public class thezoom : MonoBehaviour
{
    public Vector2 getcanvasextents(Canvas canvas)
    {
        RectTransform rc = canvas.GetComponent<RectTransform>();
        return rc.sizeDelta;
    }
}
