/*
 * A component that only exposes a list of GameObjects, set in the inspector or by other code.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContainerList : MonoBehaviour
{
	public List<GameObject> children;
}
