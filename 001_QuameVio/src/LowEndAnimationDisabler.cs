/*
 * On low-end devices, Start turns off every Animation component on this object and its children,
 * once.
 */
using UnityEngine;

public class LowEndAnimationDisabler : MonoBehaviour {
	void Start () {
		
		if (QualitySettingsService.IsLowEndDevice)
		{
			Animation[] animations =  gameObject.GetComponentsInChildren<Animation>();
			if (animations != null && animations.Length > 0)
			{
				for(int i = 0; i< animations.Length; i++)
				{
					animations[i].enabled = false;
				}
			}
		}
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
