/*
 * Turns a held mouse-button drag into at most one swipe event per press. Once the pointer has
 * moved past a threshold from where the button went down, the dominant axis and its sign choose
 * which of four events is raised. No further event fires until the button is released.
 */
using System;
using UnityEngine;

public class SwipeDetectorController : MonoBehaviour
{ 
    private bool _wasSwipe;
    private Vector3 _startPos;
    /// <summary>
    /// Set in OnEnable as a fraction of the main camera's pixel height: 1920 × 0.05 = 96 pixels.
    /// </summary>
    private float minPixelPath;

    [SerializeField] private float _minVertScreenPart = 0.05f;

    public event Action onLeftSwipe;
    public event Action onRightSwipe;
    public event Action onUpSwipe;
    public event Action onDownSwipe;


    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _startPos = Input.mousePosition;
        }

        if (Input.GetMouseButton(0) && _wasSwipe == false)
        {
            Vector3 offset = Input.mousePosition - _startPos;

            // The threshold applies to the larger axis component, not to the straight-line length.
            if (Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.y)) > minPixelPath)
            {
                _wasSwipe = true;
                TestTouchPathAndMakeAction(offset);
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            _wasSwipe = false;
        }
    }

    private void OnEnable()
    {
        minPixelPath = Camera.main.pixelHeight * _minVertScreenPart;
    }

    private void OnDisable()
    {
        _wasSwipe = false;
    }

    private void TestTouchPathAndMakeAction(Vector3 offset)
    {
        // A tie between the axes counts as vertical; an offset of (100, 40) is a right swipe and
        // (-30, -120) a down swipe.
        if (Mathf.Abs(offset.x) > Mathf.Abs(offset.y))
        {
            if (offset.x > 0)
            {
                ActionSwipedRight();
            }
            else
            {
                ActionSwipedLeft();
            }
        }
        else
        {
            if (offset.y > 0)
            {
                ActionSwipedUp();
            }
            else
            {
                ActionSwipedDown();
            }
        }
    }

    private void ActionSwipedLeft()
    {
        onLeftSwipe?.Invoke();
    }

    private void ActionSwipedRight()
    {
        onRightSwipe?.Invoke();
    }

    private void ActionSwipedUp()
    {
        onUpSwipe?.Invoke();
    }

    private void ActionSwipedDown()
    {
        onDownSwipe?.Invoke();
    }
}
