/*
 * Aims spotlights at posToLightOn and keeps a circle under each beam. Show computes each light's
 * tilt from its offset to the target, fades lights and circles to firstOpacity and rotates the
 * lights to those angles. When a rotation finishes, iTween calls EnableSmallRotates, after which
 * Update gives each light a small wobble on its own random timer. While active, Update also slides
 * each circle along x to where its light's angle meets the target's height. Hide ends this and
 * restores rotations and full opacity.
 */
using System.Linq;
using UnityEngine;

public class SpotlightsControlller: MonoBehaviour
{
    public float timeForShowRotate = 0.5f;
    public float timeForShowFade = 1f;
    public float firstOpacity = 0.3f;
    public float minTimeToMove = 2f;
    public float maxTimeToMove = 5f;
    public float angleForSmallRotates = 5f;

    public GameObject[] lights;
    public GameObject[] lightCircles;
    public Transform posToLightOn;

    /// <summary>
    /// Name tag on the show and hide tweens so that Hide can cancel them with StopByName.
    /// </summary>
    private const string kRotateActionName = "RotateLightsAction";
    private Quaternion[] _defRotations;
    private float[] _r;
    private float[] _katets;
    private float[] _alphas;

    private float[] _timesForDelay;
    private float[] _timesToNextSmallRotate;
    private bool _smallRotatesEnabled;

    private bool _act;

    void Start()
    {
        // Allocated here because PrepareTimers fills _timesToNextSmallRotate without creating it,
        // so Show must not run before Start.
        _defRotations = new Quaternion[lights.Length];
        _timesToNextSmallRotate = new float[lights.Length];
      
        for (int i = 0; i < lights.Length; i++)
        {
            _defRotations[i] = lights[i].transform.localRotation;
        }
    }

    void Update()
    {
        if(_smallRotatesEnabled)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                _timesToNextSmallRotate[i] -= Time.deltaTime;
                // On expiry the timer restarts from the same delay, so each light wobbles at a
                // fixed random interval chosen by Show.
                if (_timesToNextSmallRotate[i] <= 0f)
                {
                    SmallRotate1(lights[i]);
                    _timesToNextSmallRotate[i] = _timesForDelay[i];
                }
            }
        }

        if (_act)
        {
            for (int i = 0; i < lights.Length; i++)
            {
                OnRotateLight(lights[i]);
            }
        }
    }


    public void Show()
    {
        _act = true;
        PrepareRadiuses();
        PrepareKatets();
        PrepareAlphas();
        PrepareTimers();
        MakeFirstRotateAndFade();
    }

    public void Hide()
    {
        DisableSmallRotates();

        for (int i = 0; i < lights.Length; i++)
        {
            // No new wobble starts because the flag was cleared above; the named show tweens are
            // cancelled before the rotation is reset.
            iTween.StopByName(lights[i], kRotateActionName);
            lights[i].transform.localRotation = _defRotations[i];
            // Realigns the circle for the reset angle, since Update stops moving circles once _act
            // is false.
            OnRotateLight(lights[i]);
            iTween.FadeTo(lights[i], iTween.Hash("alpha", 1f, "time", timeForShowRotate, "name", kRotateActionName));
            iTween.FadeTo(lightCircles[i], iTween.Hash("alpha", 1f, "time", timeForShowRotate, "name", kRotateActionName));
        }

        _act = false;
    }

    private void MakeFirstRotateAndFade()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            iTween.FadeTo(lights[i], iTween.Hash("alpha", firstOpacity, "time", timeForShowFade, "name", kRotateActionName));
            iTween.FadeTo(lightCircles[i], iTween.Hash("alpha", firstOpacity, "time", timeForShowFade, "name", kRotateActionName));
            // iTween reaches EnableSmallRotates by name on this object, so the private method
            // still receives the callback; it runs once per light and sets the same flag each
            // time.
            iTween.RotateTo(lights[i], iTween.Hash("z", _alphas[i], "time", timeForShowRotate, "name", kRotateActionName, "easetype", iTween.EaseType.easeOutBack, "oncomplete", "EnableSmallRotates", "oncompletetarget", gameObject));
        }
    }

    private void PrepareRadiuses()
    {
        _r = new float[lights.Length];

        for (int i = 0; i < lights.Length; i++)
        {
            _r[i] = Vector3.Distance(posToLightOn.position, lights[i].transform.position);
        }
    }

    private void PrepareTimers()
    {
        _timesForDelay = new float[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            _timesForDelay[i] = UnityEngine.Random.Range(minTimeToMove, maxTimeToMove);
            _timesToNextSmallRotate[i] = _timesForDelay[i];
        }
    }

    private void PrepareKatets()
    {
        _katets = new float[lights.Length];
        for (int i = 0; i < lights.Length; i++)
        {
            // Horizontal offset from the target to the light, measured at the target's height.
            _katets[i] = Vector3.Distance(posToLightOn.position, new Vector3(lights[i].transform.position.x, posToLightOn.position.y));
        }
    }

    private void PrepareAlphas()
    {
        _alphas = new float[lights.Length];
        // Tilt in degrees whose sine is offset over distance: an offset of 2 and a distance of 4
        // give 30.
        _alphas[0] = Mathf.Asin(_katets[0] / _r[0]) * Mathf.Rad2Deg;
        // Light 3 reuses light 0's values with the sign flipped; the method needs at least four
        // lights, and entries past index 3 stay 0.
        _alphas[3] = -Mathf.Asin(_katets[0] / _r[0]) * Mathf.Rad2Deg;

        _alphas[1] = Mathf.Asin(_katets[1] / _r[1]) * Mathf.Rad2Deg;

        _alphas[2] = -Mathf.Asin(_katets[2] / _r[2]) * Mathf.Rad2Deg;

    }

    private void SmallRotate1(GameObject lightToRotate)
    {
        // RotateBy takes fractions of a turn, so angle / 360 is angleForSmallRotates degrees; the
        // three chained steps turn -a, +2a and -a, ending where they started.
        iTween.RotateBy(lightToRotate, iTween.Hash("z", -angleForSmallRotates / 360, "time", 0.3f, "oncomplete", "SmallRotate2", "oncompleteparams", lightToRotate, "oncompletetarget", gameObject));
    }

    private void SmallRotate2(GameObject lightToRotate)
    {
        iTween.RotateBy(lightToRotate, iTween.Hash("z", (angleForSmallRotates / 360) * 2, "time", 0.5f, "oncomplete", "SmallRotate3", "oncompleteparams", lightToRotate, "oncompletetarget", gameObject));
    }

    private void SmallRotate3(GameObject lightToRotate)
    {
        iTween.RotateBy(lightToRotate, iTween.Hash("z", -angleForSmallRotates / 360, "time", 0.3f));
    }

    private void OnRotateLight(GameObject rotatingLight)
    {
        int _index = lights.ToList().IndexOf(rotatingLight);

        float x;

        GameObject lightCircle = lightCircles[_index];
        // Beam length down to the target height: the vertical drop divided by the cosine of the
        // tilt.
        float _hip = Vector3.Distance(rotatingLight.transform.position, new Vector2(rotatingLight.transform.position.x, posToLightOn.position.y)) / Mathf.Cos(Mathf.Abs(rotatingLight.transform.localEulerAngles.z * Mathf.Deg2Rad));
        // Horizontal reach equals the drop times the tangent of the tilt, so a drop of 3 at 30
        // degrees gives 1.732; a tilt of -30 is read as 330, whose negative sine sends the circle
        // left by the same amount.
        float _deltaX = Mathf.Sin(Mathf.Abs(rotatingLight.transform.localEulerAngles.z * Mathf.Deg2Rad)) * _hip;

        if (_index == 0 || _index == 1)
        {
            x = rotatingLight.transform.position.x + _deltaX;
        }
        else
        {
            x = rotatingLight.transform.position.x + _deltaX;
        }

        lightCircle.transform.position = new Vector3(x, lightCircle.transform.position.y);
    }

    private void EnableAll()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].SetActive(true);
        }

        for (int i = 0; i < lightCircles.Length; i++)
        {
            lightCircles[i].SetActive(true);
        }
    }

    private void DisableAll()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].SetActive(false);
        }

        for (int i = 0; i < lightCircles.Length; i++)
        {
            lightCircles[i].SetActive(false);
        }
    }

    private void EnableSmallRotates()
    {
        _smallRotatesEnabled = true;
    }

    private void DisableSmallRotates()
    {
        _smallRotatesEnabled = false;
    }
}
