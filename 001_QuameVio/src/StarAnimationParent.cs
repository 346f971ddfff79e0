/*
 * Holds three star animators. OnStartFlyTo passes the transform of star 1, 2 or 3 to the
 * StartFlyTo callback; any other number does nothing.
 */
using System;
using UnityEngine;

public class StarAnimationParent : MonoBehaviour
{
    public Animator star1;
    public Animator star2;
    public Animator star3;

    public Action<Transform> StartFlyTo;

    public void OnStartFlyTo(int star)
    {
        switch(star)
        {
            case 1:
                StartFlyTo(star1.transform);
                break;
            case 2:
                StartFlyTo(star2.transform);
                break;
            case 3:
                StartFlyTo(star3.transform);
                break;
        }
    }
}
