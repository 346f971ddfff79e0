/*
 * A debug tool that runs on release of the A key. It goes through a list of user ids, sets each
 * one as the DeltaDNA user id in turn, and sends a userProperties event with isTester set to true.
 * Events go out 0.1 seconds apart.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Sony;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

public class TesterFlagger : MonoBehaviour 
{
	/// <summary>
	/// Ids that appear twice still get their own event. Only the count of distinct ids is logged.
	/// </summary>
	private string[] ids = new string[]
	{

	};


	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyUp(KeyCode.A))
		{
			// Each key release starts a new coroutine, so pressing A twice runs two passes at the
			// same time.
			StartCoroutine(Impersonate());
		}
	}

	IEnumerator Impersonate()
	{

		// Both counts are logged at error level: first the total number of ids, then the number of
		// distinct ids.
		Debug.LogError ( ids.Length );

		List<string> count = new List<string> ();
		for(int i = 0; i < ids.Length; i++)
		{
			if(!count.Contains(ids[i]))
			{
				count.Add ( ids[i] );	
			}
		}

		Debug.LogError(count.Count);

		int max = ids.Length;
		for(int i = 0; i < max; i++)
		{
			SonyLog.Log(this, "Sending event as " + ids[i]);
			// The user id is not restored afterward, so it stays set to the last id in the list.
			DeltaDNA.DDNA.Instance.UserID = ids[i];
			Sony.Analytics.Custom_Event("userProperties", new Dictionary<string, object> { { "isTester", true }});
			// This is the 0.1-second wait between events.
			yield return new WaitForSeconds(0.1f);

		}

		SonyLog.Log(this, "COMPLETE");
	}
}
