using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The playable characters, from Resources/Data/Characters; the selected one is kept in
/// PlayerPrefs.
/// </summary>
public static class CharacterManager
{
    public class Character
    {
        /// <summary>
        /// The three-digit id, then the character's name.
        /// </summary>
        public string devName;
        public float uiScaler = 1;

        [JsonIgnore]
        public int myIndex;

        /// <summary>
        /// The character's model, or null where its art is missing.
        /// </summary>
        public GameObject GetResource()
        {
            return Resources.Load<GameObject>("GameAssets/Prefabs/Characters/" + this.devName);
        }
    }

    public static event Action onCharacterChange;

    private static List<Character> characters;

    private static List<Character> Characters
    {
        get
        {
            if (characters == null)
            {
                var asset = Resources.Load<TextAsset>("Data/Characters");
                characters = asset == null ? new List<Character>() : JsonConvert.DeserializeObject<List<Character>>(asset.text);
                for (int i = 0; i < characters.Count; i++)
                {
                    characters[i].myIndex = i;
                }
            }
            return characters;
        }
    }

    public static Character Current
    {
        get
        {
            int index = PlayerPrefs.GetInt("Character", 0);
            return index < Characters.Count ? Characters[index] : null;
        }
    }

    /// <summary>
    /// The character whose name starts with the id, or null.
    /// </summary>
    public static Character FindCharacter(string id)
    {
        return Characters.Find(c => c.devName == id || c.devName.StartsWith(id + "_", StringComparison.Ordinal));
    }
}

/// <summary>
/// A limited-time character event: its collectable replaces some coins.
/// </summary>
public static class CharacterEventManager
{
    public class CharacterEvent
    {
        public string resource;
        public Shatter.Definition ResourceDef;
    }

    /// <summary>
    /// The event running now; none runs unless one is started.
    /// </summary>
    public static CharacterEvent ActiveEvent;
}

/// <summary>
/// Characters that unlock by progress: the TV set counts the rewarded videos watched while its
/// unlock is on.
/// </summary>
public static class CharacterUnlockManager
{
    public class Progress
    {
        public bool enabled = true;
        public int currentValue;
    }

    public static readonly Progress TVsetUnlock = new Progress();
}

/// <summary>
/// Challenges the player works through: each counts the buildings of its stage that are broken.
/// </summary>
public static class ChallengeManager
{
    /// <summary>
    /// The tutorial level from which the in-game hints show.
    /// </summary>
    public static int TutUnlockPoint = 0;

    public static int ActiveTier;

    public static readonly List<ChallengeRefData> Challenges = new List<ChallengeRefData>();

    public static readonly List<ChallengeData> allChallengeData;

    static ChallengeManager()
    {
        var asset = Resources.Load<TextAsset>("Data/Challenges");
        allChallengeData = asset == null ? new List<ChallengeData>() : JsonConvert.DeserializeObject<List<ChallengeData>>(asset.text);
        Shatter_COR.ChallengeManagerCall += OnStageBroken;
    }

    private static void OnStageBroken(string stageName, EasyDictionary data)
    {
        foreach (var challenge in Challenges)
        {
            var stage = allChallengeData[challenge.refIndex].Stage;
            if (string.IsNullOrEmpty(stage) || stage == stageName)
            {
                challenge.progress++;
            }
        }
    }
}

/// <summary>
/// What a challenge asks: a verb, a noun and, when set, the stage whose buildings count.
/// </summary>
public class ChallengeData
{
    public delegate void ChallengeEvent(string stageName, EasyDictionary data);

    public string Verb;
    public string Noun;
    public string Stage;

    /// <summary>
    /// The whole sentence, or nothing when verb and noun are shown on their own.
    /// </summary>
    public string GenerateString(bool whole)
    {
        return whole ? this.Verb + " " + this.Noun : string.Empty;
    }
}

/// <summary>
/// One challenge taken on: which one, how far it has got, and how many it needs.
/// </summary>
public class ChallengeRefData
{
    public int refIndex;
    public int progress;
    public int goal;
    public int tier;

    public ChallengeRefData(int refIndex, int progress, int goal)
    {
        this.refIndex = refIndex;
        this.progress = progress;
        this.goal = goal;
    }

    /// <summary>
    /// Takes the challenge on in that tier.
    /// </summary>
    public void Enable(int tier)
    {
        this.tier = tier;
        if (!ChallengeManager.Challenges.Contains(this))
        {
            ChallengeManager.Challenges.Add(this);
        }
    }
}
