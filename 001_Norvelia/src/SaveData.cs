using System;
using UnityEngine;

/// <summary>
/// The player's saved state, kept in PlayerPrefs: every change is written at once.
/// </summary>
public static class SaveData
{
    /// <summary>
    /// Raised when the tutorial level changes.
    /// </summary>
    public static event Action OnTutorialLevelChange;

    public static int TutorialLevel
    {
        get { return PlayerPrefs.GetInt("TutorialLevel", 0); }
        set
        {
            if (value == TutorialLevel)
            {
                return;
            }
            PlayerPrefs.SetInt("TutorialLevel", value);
            OnTutorialLevelChange?.Invoke();
        }
    }

    public static int Coins
    {
        get { return PlayerPrefs.GetInt("Coins", 0); }
        set { PlayerPrefs.SetInt("Coins", value); }
    }

    public static bool NoAds
    {
        get { return PlayerPrefs.GetInt("NoAds", 0) == 1; }
        set { PlayerPrefs.SetInt("NoAds", value ? 1 : 0); }
    }

    /// <summary>
    /// Known once whether the player is subject to GDPR has been stored.
    /// </summary>
    public static bool GDPRStatusKnown
    {
        get { return PlayerPrefs.HasKey("GDPRConsentRequired"); }
    }

    public static bool GDPRConsentRequired
    {
        get { return PlayerPrefs.GetInt("GDPRConsentRequired", 0) == 1; }
        set { PlayerPrefs.SetInt("GDPRConsentRequired", value ? 1 : 0); }
    }

    public static bool GDPRConsentGiven
    {
        get { return PlayerPrefs.GetInt("GDPRConsentGiven", 0) == 1; }
        set { PlayerPrefs.SetInt("GDPRConsentGiven", value ? 1 : 0); }
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Counts over the life of the install.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// How many times the game has started, this start included.
        /// </summary>
        public static int AppOpens { get; private set; }

        static Statistics()
        {
            AppOpens = PlayerPrefs.GetInt("AppOpens", 0) + 1;
            PlayerPrefs.SetInt("AppOpens", AppOpens);
        }
    }
}
