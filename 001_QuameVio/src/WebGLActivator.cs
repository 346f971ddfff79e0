/*
 * A component with one serialized flag, m_setActive, and an empty Awake method.
 */
using UnityEngine;

public class WebGLActivator : MonoBehaviour
{
    [SerializeField]
    private bool m_setActive;

    private void Awake ()
    {
	}
}
