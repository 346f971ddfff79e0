using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using QuameVio.ZallaVan;
using UnityEngine;

/// <summary>
/// Removes cached level files whose names are no longer in the server's file list, then destroys
/// itself.
/// </summary>
public class DeleteLevelsNotOnCdn : MonoBehaviour
{
    /// <summary>
    /// Created after the first scene has loaded, so DownloadManager.Instance is expected to be
    /// available.
    /// </summary>
    [RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void CreateInstance()
    {
        //Don't destroy this game object. It'll be destroyed when the CDN file check is complete.
        GameObject deleteLevelObject = new GameObject("DeleteLevelsNotOnCdn");
        LogIt.Log("DeleteLevelsNotOnCdn", "DeleteLevelsNotOnCdn is starting.");
        deleteLevelObject.AddComponent<DeleteLevelsNotOnCdn>();
        DontDestroyOnLoad(deleteLevelObject);
    }

    private void Start () 
    {
        StartCoroutine(CheckAndDeleteRoutine());
	}

    private IEnumerator CheckAndDeleteRoutine()
    {
        string[] filenameArray = null;
        // Polls every 5 seconds until a list arrives.
        while (filenameArray == null || filenameArray.Length <= 0)
        {
            filenameArray = DownloadManager.Instance.GetAllFilesOnCdn();

            if (filenameArray == null || filenameArray.Length <= 0)
            {
                yield return new WaitForSeconds(5);
            }
        }

        // Matching is exact and case-sensitive on the bare file name.
        HashSet<string> allCdnFiles = new HashSet<string>(filenameArray);

        try
        {
            string cachePath = DownloadManager.Instance.CachePath;
            string skippedFilesString = string.Empty;
            if (Directory.Exists(cachePath))
            {
                // Only files directly in the cache folder are checked, not subfolders.
                string[] levelJsonFilesInCache = Directory.GetFiles(cachePath);
                if (levelJsonFilesInCache == null)
                {
                    yield break;
                }

                for (int i = 0; i < levelJsonFilesInCache.Length; i++)
                {
                    if(string.IsNullOrEmpty(levelJsonFilesInCache[i]))
                    {
                        continue;
                    }

                    string filenameWithoutPath = Path.GetFileName(levelJsonFilesInCache[i]);
                    if (string.IsNullOrEmpty(filenameWithoutPath))
                    {
                        continue;
                    }
                    //We need to make sure we're only messing with level json files in the cache.
                    if (!filenameWithoutPath.ToLower().StartsWith("level"))
                    {
                        continue;
                    }

                    // A file that vanished between listing and deletion is counted as skipped.
                    if (!allCdnFiles.Contains(filenameWithoutPath) && File.Exists(levelJsonFilesInCache[i]))
                    {
                        //Delete this file because it isn't on the CDN.
                        LogIt.Garth(this, "deleting " + levelJsonFilesInCache[i]);
                        File.Delete(levelJsonFilesInCache[i]);
                    }
                    else
                    {
                        skippedFilesString += levelJsonFilesInCache[i] + "\n";
                    }
                }
                LogIt.Log(this, "Skipped these files because they are on the CDN:\n" + skippedFilesString);
            }
        }
        catch(Exception e)
        {
            // Any IO failure ends the pass, but the object is still destroyed below.
            LogIt.Error(this, "Received " + e + ": " + e.Message);
        }

        //We're done with this object now, so destroy it.
        if (gameObject != null)
        {
            LogIt.Log("DeleteLevelsNotOnCdn", "Finished, so destroying gameObject.");
            Destroy(gameObject);
        }
    }

}
