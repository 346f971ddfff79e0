/*
 * Holds the selected buddy name in a static cache backed by the PlayerPrefs key
 * "CurrentBuddyIndex", defaulting to dogName when nothing is stored. SwapBuddy() toggles between
 * the dog and cat names and saves the result. SwapBuddy(bool) changes and saves only when the
 * requested kind differs from the current one.
 */
using UnityEngine;

namespace QuameVio.ZallaVan {
    public static class BuddyManager {
        public const string playerPrefsString = "CurrentBuddyIndex";

        public const string catName = "Stella";
        public const string dogName = "Thunder";

        private static string m_currentBuddyName;
        public static string currentBuddyName {
            get {
                if(m_currentBuddyName == null) 
                    m_currentBuddyName = PlayerPrefs.GetString(playerPrefsString, dogName);
                
                return m_currentBuddyName;
            }
        }

        public static string SwapBuddy() {
            if (m_currentBuddyName == null)
                m_currentBuddyName = PlayerPrefs.GetString(playerPrefsString, dogName);
            
            // Any stored name other than dogName, including an unknown string, becomes dogName.
            m_currentBuddyName = m_currentBuddyName == dogName ? catName : dogName;
            
            PlayerPrefs.SetString(playerPrefsString, m_currentBuddyName);
            
            return m_currentBuddyName;
        }

        public static string SwapBuddy(bool isDog) {
            if (m_currentBuddyName == null)
                m_currentBuddyName = PlayerPrefs.GetString(playerPrefsString, dogName);

            // Any name other than dogName counts as not a dog, so with an unknown stored name,
            // isDog false leaves that name unchanged and unsaved.
            bool currentIsDog = m_currentBuddyName == dogName;
            if (isDog != currentIsDog) {
                m_currentBuddyName = currentIsDog ? catName : dogName;

                PlayerPrefs.SetString(playerPrefsString, m_currentBuddyName);
            }

            return m_currentBuddyName;
        }
    }
}
