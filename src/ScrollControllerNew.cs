/*
 * Runs a looping horizontal carousel of the items in _objects, whose array index is also the
 * character index in the persister's chars. Drag callbacks shift every item by the pointer delta.
 * On release, a fast enough last delta starts a spin that slows each frame in Update; otherwise,
 * and once the spin slows enough, the item nearest the centre is snapped onto it. After each
 * shift, items are scaled by their distance to the centre, and a change of nearest item plays a
 * sound and raises onCharChangedInShop. Items past a border are moved to the other end to keep the
 * loop.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ScrollControllerNew : MonoBehaviour
{
    [Header("Scroll settings")]
    [SerializeField] private float _speedToStartSpin = 5;
    /// <summary>
    /// The spin stops and snaps once the per-frame speed falls below this value.
    /// </summary>
    [SerializeField] private float _speedToStopSpin = 1; 
    /// <summary>
    /// Multiplies the spin speed every frame: from a speed of 20 with 0.95 and a stop speed of 1,
    /// the strip moves 59 frames before snapping.
    /// </summary>
    [SerializeField] private float _decelerationFactor = 0.95f;
    [SerializeField] private float _spacing = 16;
    [SerializeField, Space] private float _centerObjectScale = 2;
    [SerializeField] private float _procentWidthToStartScale = 0.25f;

    /// <summary>
    /// Array order is the character index used by the event, UpdateColors and the persister, and
    /// the shown code never reorders it; it must hold at least one item.
    /// </summary>
    [SerializeField, Space] private RectTransform[] _objects;
    [SerializeField, Space] private Material _bwMaterial;

    public event Action<int> onCharChangedInShop;

    private enum ScrollState { Drugging, Spinnig, Stabilizing, Nothing }
    private ScrollState _scrollState = ScrollState.Nothing;

    private int _currentShopCharIndex;

    private SoundManager _sm;
    private StatePersister _sp;

    // parameters of objects
    private float _elementWidth;
    // parameters of self
    private float _selfWidth;
    private float _allObjectsWidth;

    //spining value
    private float _spiningSpeed;

    /// <summary>
    /// Holds the same items as _objects, kept ordered left to right so that the first and last
    /// entries are the ends of the strip for wrapping.
    /// </summary>
    private List<RectTransform> _objectsPositionList;

    private float _leftBorder;
    private float _rightBorder;

    private float _dragFactor;

    #region SYSTEM_FUNCTIONS
    void Awake()
    {
        _sm = Singleton<Toolbox>.Instance.soundManager;
        _sp = Singleton<Toolbox>.Instance.statePersister;

        _elementWidth = _objects[0].GetComponent<LayoutElement>().minWidth;

        // This is the width of the root canvas, not of this object; half of it is the x the
        // carousel centres items on.
        _selfWidth = GetComponent<RectTransform>().root.GetComponent<RectTransform>().sizeDelta.x;

        _allObjectsWidth = (_elementWidth * _objects.Length + _spacing * (_objects.Length - 1));
    }

    void Start() 
    {
        _objectsPositionList = _objects.ToList();

        // With a strip of 1712 (8 items of 200, spacing 16), a root width of 1080 and an item
        // width of 200: the left border is -632 + 540 = -92 and the right border is 1080 + 632 -
        // 100 = 1612.
        _leftBorder = 0 - (_allObjectsWidth - _selfWidth) + _selfWidth / 2;
        _rightBorder = _selfWidth + (_allObjectsWidth - _selfWidth) - _elementWidth / 2;

        // Screen pixels per canvas unit: 2160 / 1080 = 2, so a 40-pixel drag moves items 20 units.
        _dragFactor = Screen.width / (GetComponent<RectTransform>().root.GetComponent<CanvasScaler>().referenceResolution.x);

        // Seeded before the first move so that centring on the current character neither raises
        // onCharChangedInShop nor plays the slider sound.
        _currentShopCharIndex = _sp.CurrentCharIndex;

        // OnEnable runs before Start while the list is still null, so the first centring happens
        // here.
        UpdateMoveToObject();
    }

    void Update()
    {
        if (_scrollState == ScrollState.Drugging || _scrollState == ScrollState.Spinnig)
            CheckAndTransferElementOnMove();

        if (_scrollState == ScrollState.Spinnig)
            Spin();     
    }

    private void OnEnable()
    {
        UpdateColors();
        UpdateMoveToObject();
    }
    #endregion

    private void UpdateMoveToObject()
    {
        if (_objectsPositionList == null) return;

        if (_sp.FirstCharOfferIndex > -1)
        {
            MoveToObject(_sp.FirstCharOfferIndex);
            return;
        }
        MoveToObject(_sp.CurrentCharIndex);
    }

    #region DRAGGING
    public void OnBeginDrag(BaseEventData data)
    {
        // A new drag may interrupt a spin, which then stops because Update spins only in the
        // Spinnig state.
        if (_scrollState != ScrollState.Nothing && _scrollState != ScrollState.Spinnig)
            return;

        _scrollState = ScrollState.Drugging;
    }

    public void OnDrag(BaseEventData data)
    {
        if (_scrollState != ScrollState.Drugging) return;

        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            float offset = pointerData.delta.x;
            MoveObjects(offset / _dragFactor);
        }
    }

    public void OnEndDrug(BaseEventData data)
    {
        if (_scrollState != ScrollState.Drugging) return;

        _scrollState = ScrollState.Nothing;

        var pointerData = data as PointerEventData;
        if (pointerData != null)
        {
            // Only the last frame's delta counts as the release speed; it stays in screen pixels
            // and is not divided by _dragFactor.
            float offset = pointerData.delta.x;
            if (Mathf.Abs(offset) > _speedToStartSpin)
            {
                // The speed is clamped to 4% of the screen width, keeping its sign: on a
                // 1080-pixel screen a delta of -90 becomes -43.2.
                if(Mathf.Abs(offset) > Screen.width * 0.04f)
                {
                    if (offset < 0)
                        offset = Screen.width * -0.04f;
                    else
                        offset = Screen.width * 0.04f;
                }

                _spiningSpeed = offset;
                _scrollState = ScrollState.Spinnig;
            }
            else
                StabilizeOnNearest();
        }
    }
    #endregion

    public void UpdateColors()
    {
        if(_bwMaterial == null)
            return;

        if(_sp == null)
            return;

        // Item i is matched with _sp.chars[i], so chars needs at least as many entries; locked
        // characters get the black-and-white material, and a null material restores the Image
        // default.
        for (int i = 0; i < _objects.Length; i++)
        {
            var _image = _objects[i].GetComponent<Image>();
            if (!_sp.CharOpened(_sp.chars[i]))
                _image.material = _bwMaterial;
            else
                _image.material = null;
        }
    }

    /// <summary>
    /// Otletatel... BEGIT!!!
    /// </summary>
    private void Spin()
    {
        MoveObjects(_spiningSpeed);
        _spiningSpeed *= _decelerationFactor;

        if (Mathf.Abs(_spiningSpeed) < _speedToStopSpin)
        {
            _scrollState = ScrollState.Nothing;
            StabilizeOnNearest();
        }
    }

    /// <summary>
    /// Checks the condition and moves element on the opposite side
    /// </summary>
    private void CheckAndTransferElementOnMove()
    {
        // Each pass takes the leftmost item, if it lies left of _leftBorder, and puts it one step
        // of width plus spacing to the right of the rightmost item. For example, with the
        // rightmost at 1500, a leftmost at -100 moves to 1716.
        for (var index = 0; index < _objectsPositionList.Count; index++)
        {
            var obj = _objectsPositionList[0];
            var lastObj = _objectsPositionList[_objectsPositionList.Count - 1];

            if (obj.anchoredPosition.x >= _leftBorder) break;

            var lastXPosition = lastObj.anchoredPosition.x;

            var pos = obj.anchoredPosition;
            pos.x = lastXPosition + _elementWidth + _spacing;
            obj.anchoredPosition = pos;

            _objectsPositionList.Remove(obj);
            _objectsPositionList.Add(obj);
        }

        for (var i = _objectsPositionList.Count - 1; i >= 0; i--)
        {
            var obj = _objectsPositionList[0];
            var lastObj = _objectsPositionList[_objectsPositionList.Count - 1];

            if (lastObj.anchoredPosition.x <= _rightBorder) break;

            var firstObjpPos = obj.anchoredPosition.x;

            var pos = lastObj.anchoredPosition;
            pos.x = firstObjpPos - _elementWidth - _spacing;
            lastObj.anchoredPosition = pos;

            _objectsPositionList.Remove(lastObj);
            _objectsPositionList.Insert(0, lastObj);
        }
    }

    private void MoveObjects(float offset)
    {
        for (int i = 0; i < _objects.Length; i++)
        {
            var _rectTransform = _objects[i];
            var pos = _rectTransform.anchoredPosition;
            pos.x += offset;
            _rectTransform.anchoredPosition = pos;
        }

        ScaleElements();

        // A drag passing over three items raises the event and the slider sound three times, once
        // per change of nearest item.
        var nearestIndex = GetNearestToCenterCharIndex();
        if (_currentShopCharIndex != nearestIndex)
        {
            _sm.PlaySliderSound();

            _currentShopCharIndex = nearestIndex;
            onCharChangedInShop?.Invoke(_currentShopCharIndex);
        }
    }

    private void ScaleElements()
    {
        // Scale falls linearly from _centerObjectScale at the centre to 1 at distanceToStartScale:
        // with width 1080, fraction 0.25 and centre scale 2, an item 135 from the centre gets (1 -
        // 135/270) * 1 + 1 = 1.5.
        var centerPosition = _selfWidth / 2;
        var distanceToStartScale = _selfWidth * _procentWidthToStartScale;

        for (int i = 0; i < _objectsPositionList.Count; i++)
        {
            var distanceToCeneter = Mathf.Abs(centerPosition - _objectsPositionList[i].anchoredPosition.x);

            if (distanceToCeneter < distanceToStartScale)
            {
                var scale = (1 - distanceToCeneter / distanceToStartScale) * (_centerObjectScale - 1) + 1;
                _objectsPositionList[i].localScale = new Vector3(scale, scale, 1);
            }
            else
            {
                _objectsPositionList[i].localScale = Vector3.one;
            }
        }
    }

    private void StabilizeOnNearest()
    {
        var objectIndex = GetNearestToCenterCharIndex();

        MoveToObject(objectIndex, true);
    }

    private void MoveToObject(int objectIndex, bool afterStabilization = false)
    {
        // The jump happens within this call, not over frames: with the centre at 540 and the
        // target at 972, every item shifts by -432.
        _scrollState = ScrollState.Stabilizing;

        float center = _selfWidth / 2;

        var distance = center - _objects[objectIndex].anchoredPosition.x;

        MoveObjects(distance);
        // Needed because Update wraps items only during a drag or spin, and a large jump can leave
        // items past a border.
        CheckAndTransferElementOnMove();

        _scrollState = ScrollState.Nothing;

        // Only a snap after a drag or spin plays the character's own slider sound; centring from
        // UpdateMoveToObject does not.
        if (afterStabilization)
            _sm.PlaySound(_sp.chars[objectIndex].sliderSound);
    }

    private int GetNearestToCenterCharIndex()
    {
        var distance = float.MaxValue;
        int minimalIndex = 0;

        for (var index = 0; index < _objects.Length; index++)
        {
            var item = _objects[index];

            var objectDistance = _selfWidth / 2 - item.anchoredPosition.x;

            var newMin = Mathf.Abs(objectDistance);
            var currentMinimal = Mathf.Abs(distance);

            if (newMin < currentMinimal)
            {
                minimalIndex = index;
                distance = objectDistance;
            }
        }

        return minimalIndex;
    }
}
