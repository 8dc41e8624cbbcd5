/*
 * At Start, copies the parent Renderer's sorting layer and order onto this object's Renderer.
 */
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    void Start()
    {
        var _parentRenderer = transform.parent.GetComponent<Renderer>();
        var _renderer = GetComponent<Renderer>();

        _renderer.sortingLayerID = _parentRenderer.sortingLayerID;
        _renderer.sortingOrder = _parentRenderer.sortingOrder;
    }
}
