/*
 * Shows a tutorial overlay with one animated hand for a swipe direction. Each Show method turns
 * the shadow on, destroys any hand left from an earlier call, and spawns that direction's prefab
 * at its marker position as a child of this object. Only one hand is tracked at a time, in
 * _animationHand; HideAllTutorial destroys it and turns the shadow off.
 */
using UnityEngine;

public class TutorialShadowController : MonoBehaviour
{
    [SerializeField] private GameObject _tutorialShadow;

    [SerializeField, Space] private GameObject _animationLeftHandPrefab;
    [SerializeField] private GameObject _animationRightHandPrefab;
    [SerializeField] private GameObject _animationUpHandPrefab;
    [SerializeField] private GameObject _animationDownHandPrefab;

    [SerializeField, Space] private Transform _animationHandLeftPosition;
    [SerializeField] private Transform _animationHandRightPosition;
    [SerializeField] private Transform _animationHandUpPosition;
    [SerializeField] private Transform _animationHandDownPosition;

    private GameObject _animationHand;

    public void ShowTutorialLeft()
    {
        _tutorialShadow.SetActive(true);

        if (_animationHand != null)
        {
            Destroy(_animationHand);
        }

        _animationHand = Instantiate(_animationLeftHandPrefab, _animationHandLeftPosition.position, Quaternion.identity);
        // SetParent keeps the world position by default, so the hand stays at the marker while
        // following this object afterwards.
        _animationHand.transform.SetParent(transform);
    }

    public void ShowTutorialRight()
    {
        _tutorialShadow.SetActive(true);

        if (_animationHand != null)
        {
            Destroy(_animationHand);
        }

        _animationHand = Instantiate(_animationRightHandPrefab, _animationHandRightPosition.position, Quaternion.identity);
        _animationHand.transform.SetParent(transform);
    }

    public void ShowTutorialUp()
    {
        _tutorialShadow.SetActive(true);

        if (_animationHand != null)
        {
            Destroy(_animationHand);
        }

        _animationHand = Instantiate(_animationUpHandPrefab, _animationHandUpPosition.position, Quaternion.identity);
        _animationHand.transform.SetParent(transform);
    }

    public void ShowTutorialDown()
    {
        _tutorialShadow.SetActive(true);

        if (_animationHand != null)
        {
            Destroy(_animationHand);
        }

        _animationHand = Instantiate(_animationDownHandPrefab, _animationHandDownPosition.position, Quaternion.identity);
        _animationHand.transform.SetParent(transform);
    }

    public void HideAllTutorial()
    {
        // The field is not cleared, but Unity's null check reports a destroyed hand as null, so
        // later calls skip it.
        if (_animationHand != null)
        {
            Destroy(_animationHand);
        }

        _tutorialShadow.SetActive(false);
    }
}
