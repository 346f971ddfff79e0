/*
 * While the scene's BubbleLauncher is aiming, moves a named descendant transform toward the
 * pointer, keeping it on a circle of the given radius around center. Otherwise it eases the
 * transform back to defaultPosition. Both the target and the launcher are looked up lazily, and
 * the lookup repeats every frame while either is still missing.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

public class EyeController : MonoBehaviour
{
	public string targetName;

	private Transform m_target;
	private Transform target
	{
		get
		{
			if (m_target == null)
				m_target = SearchHierarchyForBone (transform, targetName);
			return m_target;
		}
	}

	/// <summary>
	/// Static, so every EyeController shares one launcher reference and only the first miss
	/// triggers a scene search.
	/// </summary>
	private static BubbleLauncher s_bubbleLauncher;
	private BubbleLauncher bubbleLauncher
	{
		get 
		{ 
			if (s_bubbleLauncher == null)
				s_bubbleLauncher = FindObjectOfType<BubbleLauncher>();
			return s_bubbleLauncher; 
		}
	}

	public Vector3 center;
	public Vector3 defaultPosition;
	public float radius = 1f;
	public float lerpMultiplier = 10f;

	void Update()
	{
		if (bubbleLauncher == null || target == null)
			return;

		if (bubbleLauncher.isAiming)
		{
			// The pointer is converted into the target's parent space, so center, radius and the
			// local position all use one space.
			Vector3 mousePosition = target.transform.parent.InverseTransformPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));
			Vector3 direction = mousePosition - center;
			// Example: center (0,0,0), pointer (3,4,5) and radius 1 give a direction of
			// (0.6,0.8,0), so the goal is (0.6,0.8,0).
			direction.z = 0f;
			direction.Normalize();

			Vector3 newPosition = center + (radius * direction);

			// The step fraction is lerpMultiplier times deltaTime, about 0.17 of the remaining gap
			// per frame at 10 and 60 fps.
			target.transform.localPosition = Vector3.Lerp(target.transform.localPosition, newPosition, lerpMultiplier * Time.deltaTime);
		}
		else
		{
			Vector3 newPosition = defaultPosition;
			target.transform.localPosition = Vector3.Lerp(target.transform.localPosition, newPosition, lerpMultiplier * Time.deltaTime);
		}
	}

	/// <summary>
	/// Depth-first search that tests the current node before its children and returns the first
	/// match, or null if nothing matches.
	/// </summary>
	public Transform SearchHierarchyForBone(Transform current, string name)
	{
		if (current.name == name)
			return current;
		
		for(int i = 0 ; i < current.GetChildCount() ; ++i)
		{
			Transform found = SearchHierarchyForBone(current.GetChild(i), name);
			if(found != null)
			{
				return found;
			}
		}
		return null;
	}
}
