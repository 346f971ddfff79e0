using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = BubbleShooter.Debug;
using QuameVio.ZallaVan;


/// <summary>
/// To use this cheat do the following; 
/// Open the wheel scene, swipe/drag the mouse around the screen in a circular motion, one contiguous motion.
/// </summary>
public class CircleGestureDetector : MonoBehaviour 
{
    [SerializeField]
    private AudioClip m_cheatActiveClip;

    private bool m_active = false;
    private List<Vector2> m_touchLocations = new List<Vector2>();
    private Vector2 m_lastPostion = new Vector2(-9999, -9999);      // a position that will never be hit anytime soon
    private bool m_didReportToAnalytics = false;

	private void Start () 
    {

	}
	
	// Update is called once per frame
	private void Update () 
    {
        // A new first touch starts a fresh stroke and drops the samples from the one before.
        if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
        {
            m_lastPostion = new Vector2(-9999, -9999);
            m_touchLocations.Clear();
            m_active = true;
        }

        // Release closes the stroke, adds one last sample and evaluates it.
        if (Input.GetMouseButtonUp(0))
        {
            if (Input.touchCount > 0)
            {
                m_touchLocations.Add(new Vector2(Input.touches[0].position.x, Input.touches[0].position.y));
            }
            m_active = false;
            DoCalculation();
        }

        if (m_active)
        {
            // One sample per frame while active, so point density follows the frame rate.
            m_touchLocations.Add(new Vector2(Input.touches[0].position.x, Input.touches[0].position.y));
            m_lastPostion = new Vector2(Input.touches[0].position.x, Input.touches[0].position.y);
        }

        // Reports at most once per component instance. A tester flag saved in an earlier session
        // is reported on the first Update.
        if ((m_didReportToAnalytics == false) && (SaveService.instance.playerData.isTester == true))
        {
            // player per save data was an tester
            ReportToAnalytics();
        }
	}

    private void DoCalculation()
    {
        // At least three samples are needed to form an arc.
        if (m_touchLocations.Count > 2)
        {
            // calc bounding box
            float minYTouch = 9999f;
            float maxYTouch = -9999f;
            float minXTouch = 9999f;
            float maxXTouch = -9999f;

            for (int i = 0; i < m_touchLocations.Count; i++)
            {
                if (m_touchLocations[i].y < minYTouch)
                {
                    minYTouch = m_touchLocations[i].y;
                }
                if (m_touchLocations[i].y > maxYTouch)
                {
                    maxYTouch = m_touchLocations[i].y;
                }

                if (m_touchLocations[i].x < minXTouch)
                {
                    minXTouch = m_touchLocations[i].x;
                }
                if (m_touchLocations[i].x > maxXTouch)
                {
                    maxXTouch = m_touchLocations[i].x;
                }
            }

            // calc the center
            Vector2 center = new Vector2((minXTouch + maxXTouch) / 2f, (minYTouch + maxYTouch) / 2f);

            // calc the radius
            float radius = ((maxXTouch - minXTouch) + (maxYTouch - minYTouch)) / 2f;

            // calc max and min distances allowed from center
            float maxRadius = radius * 1.0f;
            // The "radius" is the mean of width and height. A 200 by 100 box gives 150, so points
            // must lie 15 to 150 from the box center.
            float minRadius = radius * 0.1f;

            float minPointsPercentageToHalfCircle = 0f;

            // sum up arc distances on all points
            for (int i = 0; i < m_touchLocations.Count - 2; i++)
            {
                Vector2 pointOne = new Vector2(m_touchLocations[i].x, m_touchLocations[i].y);
                Vector2 pointTwo = new Vector2(m_touchLocations[i + 1].x, m_touchLocations[i + 1].y);

                float distanceToCenterToPointOne = Vector2.Distance(center, pointOne);
                float distanceToCenterToPointTwo = Vector2.Distance(center, pointTwo);

                if (distanceToCenterToPointOne >= minRadius && distanceToCenterToPointOne <= maxRadius && distanceToCenterToPointTwo >= minRadius && distanceToCenterToPointTwo <= maxRadius)
                {
                    // Cosine of the angle between the two positions, taken as vectors from the
                    // circle center.
                    Vector2 fromCenterOne = pointOne - center;
                    Vector2 fromCenterTwo = pointTwo - center;
                    float dotCalc = Vector2.Dot(fromCenterOne, fromCenterTwo) / (fromCenterOne.magnitude * fromCenterTwo.magnitude);
                    // Skips values of 1 or more, where Acos gives zero or NaN.
                    if (dotCalc < 1f)
                    {
                        float arcDistance = Mathf.Acos(dotCalc);
                        minPointsPercentageToHalfCircle += arcDistance;
                    }
                }
                else
                {
                    // Any sample outside the ring ends the loop and zeroes the sum, so the stroke
                    // fails.
                    i = m_touchLocations.Count + 1;
                    minPointsPercentageToHalfCircle = 0;
                }
            }

            // normalize to a full circle
            float percentOfCircle = minPointsPercentageToHalfCircle / (2f * Mathf.PI);

            // The summed angle must exceed 2π, which is more than one full turn.
            if (percentOfCircle > 1f)
            {
                StartCoroutine(PlaySoundEffectSequence());

                MarkThisUserAsTester();
            } 
        }
    }

    private void MarkThisUserAsTester()
    {
        // Saved at once so the flag survives a restart.
        SaveService.instance.playerData.isTester = true;
        SaveService.instance.Save();

        // We want to track users that played the game in a test mode so we will send this to analytics
        ReportToAnalytics();
    }

    private void ReportToAnalytics()
    {
        // Set before sending so Update does not report again on the next frame.
        m_didReportToAnalytics = true;

        // Send up a custom event (this is how you do that)
        System.Collections.Generic.Dictionary<string, object> customEventData = new System.Collections.Generic.Dictionary<string, object>()
        {
            { "isTester", true }
        };

        Sony.Analytics.Custom_Event("userProperties", customEventData);
    }

    /// <summary>
    /// Five plays spaced 0.3, 0.2, 0.1 and 0.1 seconds apart.
    /// </summary>
    private IEnumerator PlaySoundEffectSequence()
    {
        // play audio effect
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);

        yield return new WaitForSeconds(0.3f);

        // play audio effect
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);

        yield return new WaitForSeconds(0.2f);

        // play audio effect
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);

        yield return new WaitForSeconds(0.1f);

        // play audio effect
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);

        yield return new WaitForSeconds(0.1f);

        // play audio effect
        AudioManager.instance.PlaySoundEffect(m_cheatActiveClip);
    }
}
