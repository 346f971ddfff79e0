using UnityEngine;

public class UnloadUnusedAssets : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
        // Runs once on Start. The returned async operation is not awaited.
        Resources.UnloadUnusedAssets();
	}
}
