/*
 * Serves star-chest rewards from a database of named cohorts, each holding weighted coin amounts
 * and weighted booster rewards. Awake registers the singleton and, when the download manager
 * returns a local path for the versioned file name, replaces the inspector database with a new one
 * filled from that encrypted JSON file. Each GetGold or GetBoosters call first selects the cohort
 * named by the STARCHEST_REWARD_COHORT constant, then builds a weighted raffle from that cohort's
 * entries and rolls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuameVio;
using UnityEngine;

[System.Serializable]
    public class StarChestRewardDatabase : ScriptableObject
    {
        public List<StarChestRewardCohort> cohorts = new List<StarChestRewardCohort>();
    }

    [System.Serializable]
    public class CoinTouple
    {
        /// <summary>
        /// Relative chance of this entry in the coin raffle, passed to the raffle as its weight.
        /// </summary>
        public float dropWeight;
        public int coinCount;

        public CoinTouple() { }
        public CoinTouple(CoinTouple other)
        {
            this.dropWeight = other.dropWeight;
            this.coinCount = other.coinCount;
        }
    }

    [System.Serializable]
    public class BoosterRewardTouple
    {
        public float dropWeight;
        public float quantity;
        public QuameVio.ZallaVan.GenericRewardType reward;

        public BoosterRewardTouple() { }
        /// <summary>
        /// Copies the three fields into a new object, so edits to the copy's quantity or weight
        /// leave the source entry unchanged.
        /// </summary>
        public BoosterRewardTouple(BoosterRewardTouple other)
        {
            this.dropWeight = other.dropWeight;
            this.quantity = other.quantity;
            this.reward = other.reward;
        }
    }

    [System.Serializable]
    public class StarChestRewardCohort
    {
        /// <summary>
        /// Matched against the STARCHEST_REWARD_COHORT constant by SetCohort; defaults to CONTROL.
        /// </summary>
        public string name = "CONTROL";
        public List<CoinTouple> coinRewards = new List<CoinTouple>();
        public List<BoosterRewardTouple> boosterRewards = new List<BoosterRewardTouple>();
    }

public class StarChestRewardSystem : MonoBehaviour
{
    public static StarChestRewardSystem instance
    {
        get { return m_instance; }
    }
    public StarChestRewardDatabase database;
    /// <summary>
    /// For version 1.4.2 this gives StarChestRewardDatabase_1.4.json; if the version string cannot
    /// be parsed, the exception is written to the console and the full version string is used
    /// instead.
    /// </summary>
    public static string FileName
    {
        get
        {
            try
            {
                Version version = new Version(Application.version);
                return "StarChestRewardDatabase_" + version.Major + "." + version.Minor + ".json";
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return "StarChestRewardDatabase_" + Application.version + ".json";
        }
    }

    [SerializeField]
    private bool forceLocal;

    private static StarChestRewardSystem m_instance;

    private void Awake()
    {
        m_instance = this;
        // Cleared before the check below, so the serialized value never keeps the inspector
        // database in place.
        forceLocal = false;
        // load database
        string json = QuameVio.ServerService.DownloadManager.Instance.GetLocalPath(FileName);
        // The returned string is used as a file path by LoadFromJson; when it is null or empty the
        // database assigned in the inspector stays in use.
        if (!string.IsNullOrEmpty(json) && !forceLocal)
        {
            database = ScriptableObject.CreateInstance<StarChestRewardDatabase>();
            LoadFromJson(json);
        }
    }

    public int GetGold()
    {
        SetCohort(GameConstants.strings["STARCHEST_REWARD_COHORT"]);
        QuameVio.WeightedRaffle<CoinTouple> raffle = new QuameVio.WeightedRaffle<CoinTouple>();

        for (int i = 0; i < currentCohort.coinRewards.Count; ++i)
        {
            raffle.Add(currentCohort.coinRewards[i], currentCohort.coinRewards[i].dropWeight);
        }

        return raffle.Roll(true).coinCount;
    }

    public List<BoosterRewardTouple> GetBoosters(int quantity)
    {
        SetCohort(GameConstants.strings["STARCHEST_REWARD_COHORT"]);
        QuameVio.WeightedRaffle<BoosterRewardTouple> raffle = new QuameVio.WeightedRaffle<BoosterRewardTouple>();
        List<BoosterRewardTouple> rewards = new List<BoosterRewardTouple>();

        for (int i = 0; i < currentCohort.boosterRewards.Count; ++i)
        {
            raffle.Add(currentCohort.boosterRewards[i], currentCohort.boosterRewards[i].dropWeight);
        }

        // The count is taken once before rolling, and at most that many boosters are returned:
        // asking for 5 from 3 entries yields 3.
        int availableCount = raffle.Count;

        for (int i = 0; i < quantity && i < availableCount; ++i)
        {
            // Each rolled entry is copied, so callers can change the result without altering the
            // cohort data.
            rewards.Add(new BoosterRewardTouple(raffle.Roll(true)));

        }

        return rewards;
    }

    StarChestRewardCohort currentCohort;
    /// <summary>
    /// Falls back to the first cohort when no name matches; with no cohorts the previous selection,
    /// possibly null, is kept.
    /// </summary>
    public void SetCohort(string name)
    {
        if (database.cohorts.Count > 0)
        {
            currentCohort = database.cohorts[0];
        }
        for (int i = 0; i < database.cohorts.Count; i++)
        {
            if (database.cohorts[i].name == name)
            {
                currentCohort = database.cohorts[i];
                return;
            }
        }
    }

    public static void SaveToJson(string filename, StarChestRewardDatabase data)
    {
        string json = JsonUtility.ToJson(data);
        json = QuameVio.Encryption.Encrypt(json);
        File.WriteAllText(filename, json);
    }

    /// <summary>
    /// Reads the file, decrypts it and fills the existing database in place; fields absent from the
    /// JSON keep their current values.
    /// </summary>
    public void LoadFromJson(string filename)
    {
        string json = File.ReadAllText(filename);
        json = QuameVio.Encryption.Decrypt(json);
        JsonUtility.FromJsonOverwrite(json, database);
    }
}
