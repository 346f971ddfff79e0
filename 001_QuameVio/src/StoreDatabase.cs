/*
 * Store configuration asset holding cohorts of store item subsets and cohorts of rotating bonus
 * boosters, saved and loaded as encrypted JSON. SetStoreCohort and SetBonusCohort pick the active
 * cohort by name, falling back to the first, and must run before the subset getters or
 * GetBonusIndex read it.
 */
using System;
using System.IO;
using QuameVio;
using QuameVio.ZallaVan;
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

[System.Serializable]
public class StoreBonusCohort
{
    /// <summary>
    /// NonSerialized keeps this flag out of the JSON written by SaveToJson.
    /// </summary>
    [System.NonSerialized]
    public bool drawer;
    public string name;
    public int bonusRotationTime;
    public List<StoreBonusItem> items = new List<StoreBonusItem>();
}
[System.Serializable]
public class StoreBonusItem
{
    public TrackedBoosterType itemIndex;
}

[System.Serializable]
public class StoreCohorts
{
    [System.NonSerialized]
    public bool drawer;
    public string name;
    public List<StoreSubset> subsets = new List<StoreSubset>();
}    

public class StoreDatabase : ScriptableObject
{
    public static string FileName
    {
        get
        {
            try
            {
                Version version = new Version(Application.version);
                return "StoreDatabase_" + version.Major + "." + version.Minor + ".json";
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return "StoreDatabase_" + Application.version + ".json";
        }
    }    

    public int bonusRotationTime;
    public List<StoreCohorts> cohorts = new List<StoreCohorts>();
    StoreCohorts currentCohort;

    public void SetStoreCohort(string name)
    {
        if (cohorts.Count > 0)
        {
            currentCohort = cohorts[0];
        }
        for (int i = 0; i < cohorts.Count; i++)
        {
            if (cohorts[i].name == name)
            {
                currentCohort = cohorts[i];
                return;
            }
        }
    }

    /// <summary>
    /// Subsets are positional: an advanced store uses indexes 0 and 1 and a basic store 2 and 3, so
    /// each cohort needs four subsets for the basic case.
    /// </summary>
    public StoreSubset getLesserStore(bool advancedStore)
    {
        return currentCohort.subsets[advancedStore ? 0 : 2];
    }
    public StoreSubset getExpandedStore(bool advancedStore)
    {
        return currentCohort.subsets[advancedStore ? 1 : 3];
    }

    public List<StoreBonusCohort> bonusCohorts = new List<StoreBonusCohort>();
    StoreBonusCohort currentBonusCohort;

    public void SetBonusCohort(string name)
    {
        if (bonusCohorts.Count > 0)
        {
            currentBonusCohort = bonusCohorts[0];
        }
        for (int i = 0; i < bonusCohorts.Count; i++)
        {
            if (bonusCohorts[i].name == name)
            {
                currentBonusCohort = bonusCohorts[i];
                return;
            }
        }
    }

    public TrackedBoosterType GetBonusIndex()
    {
        // Server time in seconds is integer-divided by 360, then by the cohort's rotation time,
        // then wrapped by item count: 7200 seconds gives 20, rotation time 5 gives 4, and 3 items
        // picks index 1. A rotation time of 0 or an empty item list throws DivideByZeroException.
        int index = ((int)Utilities.TotalSeconds(ServerTime.GetCurrentServerDateTime()) / 360) / currentBonusCohort.bonusRotationTime % currentBonusCohort.items.Count;
        return currentBonusCohort.items[index].itemIndex;
    }

    /// <summary>
    /// Serializes this asset, encrypts the text and writes it, replacing any existing file.
    /// </summary>
    public void SaveToJson(string filename)
    {
        string json = JsonUtility.ToJson(this);
        json = QuameVio.Encryption.Encrypt(json);
        File.WriteAllText(filename, json);
    }

    /// <summary>
    /// Overwrites this asset's fields in place from the decrypted file; fields missing from the
    /// JSON keep their current values.
    /// </summary>
    public void LoadFromJson(string filename)
    {
        string json = File.ReadAllText(filename);
        json = QuameVio.Encryption.Decrypt(json);
        JsonUtility.FromJsonOverwrite(json, this);
    }
}

[System.Serializable]
public class StoreItem
{
    public int coinValue;
    public string skuKey;
    public StoreFlag flagging;
    public int coinIconIndex;
}

[System.Serializable]
public class StoreSubset
{
    [System.NonSerialized]
    public bool drawer;
    public List<StoreItem> items = new List<StoreItem>();
}
