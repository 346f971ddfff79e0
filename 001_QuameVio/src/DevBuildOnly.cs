/*
 * Destroys its own GameObject, and its children, as soon as it awakes.
 */
using UnityEngine;

public class DevBuildOnly : MonoBehaviour
{
	void Awake()
	{
		Destroy(gameObject);
	}
}
