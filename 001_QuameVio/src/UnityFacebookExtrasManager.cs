/*
 * Exposes a static SetNativeAppValue(bool) hook; calling it does no work.
 */
using UnityEngine;
using Facebook.Unity;

public class UnityFacebookExtrasManager
{

    public static void SetNativeAppValue(bool tempVal)
    {
    }
}
