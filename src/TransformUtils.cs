/*
 * Extension that changes only a RectTransform's anchored y, leaving x as it was.
 */
using UnityEngine;

public static class TransformUtils
{
    public static void SetAnchoredY(this RectTransform transform, float y)
    {
        var temp = transform.anchoredPosition;
        temp.y = y;
        transform.anchoredPosition = temp;
    }
}
