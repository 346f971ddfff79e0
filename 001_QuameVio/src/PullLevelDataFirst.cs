/*
 * Requests numbered level files from the CDN at high priority, starting at level 61 and counting
 * up, and stops at the first level that is missing in both the .bytes and the .txt form.
 */
using UnityEngine;
using System.Collections;

public class PullLevelDataFirst : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		StartCoroutine (PrioritizeLevels ());
	}

	IEnumerator PrioritizeLevels ()
	{
		int currentLevel = 61;

		bool moreLevels = true;
		while( moreLevels )
		{
			CdnRequest res = new CdnRequest("level_"+currentLevel+".bytes", Priority.High);
			yield return res;
			LogIt.Tom (res.Error);
			moreLevels = string.IsNullOrEmpty(res.Error);

			if (!string.IsNullOrEmpty (res.Error)) 
			{
				res = new CdnRequest("level_"+currentLevel+".txt", Priority.High);
				yield return res;
				LogIt.Tom (res.Error);
				// The .txt result is OR-ed in, so a level that exists only as .txt keeps the loop
				// going.
				moreLevels |= string.IsNullOrEmpty(res.Error);
			}

			currentLevel++;
		}
	}
}
