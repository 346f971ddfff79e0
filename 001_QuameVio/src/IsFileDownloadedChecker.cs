/*
 * Watches for a named file to become available locally, then passes its full path to a callback.
 * On load, a hidden object is created that persists across scenes, and the static entry point
 * forwards to it. The component starts watching the localization file itself when it starts. Each
 * watch runs as its own coroutine, and all of them stop when the object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IsFileDownloadedChecker : MonoBehaviour
{
    private static IsFileDownloadedChecker m_instance;

	/// <summary>
	/// AddFileToWatch uses m_instance without checking it, so a call made before this method has
	/// run fails.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
    static void CreateInstance()
    {
        var rootGameObject = new GameObject("IsFileDownloadedChecker");
        m_instance = rootGameObject.AddComponent<IsFileDownloadedChecker>();
        DontDestroyOnLoad(rootGameObject);
    }

	public static void AddFileToWatch(string fileName, Action<string> callback, float updateFrequency = 2.0f, float initialWaitTime = 0.5f)
	{
		m_instance.StartFileToWatch(fileName, callback, updateFrequency, initialWaitTime);
	}

	void Start() 
	{
		StartFileToWatch("Localization.csv", UpdateLocalization);
    }

	void UpdateLocalization(string fullPath) 
	{
        QuameVio.Frameworks.Localization.Localization.ApplyServerFile(fullPath);
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}

	public void StartFileToWatch(string fileName, Action<string> callback, float updateFrequency = 2.0f, float initialWaitTime = 0.5f)
	{
		StartCoroutine(DoStartFileToWatch(fileName, callback, updateFrequency, initialWaitTime));
	}

	IEnumerator DoStartFileToWatch(string fileName, Action<string> callback, float updateFrequency, float initialWaitTime) 
	{
		if (initialWaitTime > 0)
		{
			yield return new WaitForSeconds(initialWaitTime);
		}

	    bool doneYet = false;
		string path = string.Empty;
	   	// Polls with no limit, so if the path never appears the coroutine waits until the object
	   	// is destroyed.
	   	while (!doneYet)
	   	{
			path = QuameVio.ServerService.DownloadManager.Instance.GetLocalPath(fileName);
			if (!String.IsNullOrEmpty(path))
			{
				doneYet = true;
			}
			else
			{
				doneYet = false;
			}
			if (!doneYet)
			{
	       		yield return new WaitForSeconds(updateFrequency);
			}
	   	}
	   	callback(path);
	}
}
