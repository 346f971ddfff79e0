/*
 * Sets Unity's app-wide multi-touch switch from this inspector flag during Awake.
 */
using UnityEngine;

public class EnableMultiTouch : MonoBehaviour {

    public bool enableMultitouch;

	void Awake () {
        Input.multiTouchEnabled = enableMultitouch;
	}

}
