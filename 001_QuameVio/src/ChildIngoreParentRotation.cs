using UnityEngine;

/// <summary>
/// Keeps this object upright in world space whatever its parent's rotation.
/// </summary>
public class ChildIngoreParentRotation : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        
        // This is reapplied every frame, because the parent can rotate at any time.
        this.transform.rotation = Quaternion.identity;
    }
}
