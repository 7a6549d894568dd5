/*
 * Holds one bot personality's tuning values and picks a weighted random input path for that bot.
 * The top-level fields and the nested Advanced class are plain serialized settings that the code
 * here does not read. RetrieveInputPath reads a BotSettings on its first call: it merges that
 * object's communal paths with this personality's unique paths, caches the result, and then draws
 * one path at random with probability proportional to its chooseOdds. Because the cache is only
 * built while empty, later changes to either path list or to the odds multiplier do not reach it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BotPersonality
{
    //General
    public string tag;


    [Tooltip("Odds this personality will be chosen, normalized with the other personalities")]
    public float chooseOdds = 0.5f;
    [Tooltip("multiplier applied to the bot's movement speed")]
    public float speedMultiplierMin = 0.65f;
    [Tooltip("multiplier applied to the bot's movement speed")]
    public float speedMultiplierMax = 0.75f;
    [Tooltip("Priority list modifier to help determine how the applicable player list is sorted (multiplied by the player's current score, 0 will ignore the score completely). Used to have bots be mroe likely to target high score players over low score players")]
    public float aggroScoreTargetMultiplier = 0.0f;
    [Tooltip("How far from the bot that it'll search for buildings to consume (Yellow circles in Bot Debug Mode)")]
    public float minBuildingSearchRange = 25.0f;
    [Tooltip("How far from the bot that it'll search for buildings to consume (Yellow circles in Bot Debug Mode)")]
    public float maxBuildingSearchRange = 75.0f;
    [Tooltip("How close to the bot players have to get to be targeted by the bot (Red circle in Bot Debug Mode)")]
    public float playerAggroRange = 10.0f;
    [Tooltip("Initial Odds check for if the bot should even bother trying to look for players to aggro. If it fails this check it will wait a bit before rerolling (how long can be set in 'Advanced')")]
    public float initialAggroOdds = 0.5f;
    [Tooltip("For determining the Odds of the bot being 'distracted' (for now, just won't do new inputs for 'distractionTime'). Like aggro it'll wait a bit before rerolling (can also be set in 'Advanced')")]
    public float distractionOdds = 0.2f;
    [Tooltip("For determining the Odds of the bot being 'distracted' (for now, just won't do new inputs for 'distractionTime'). Like aggro it'll wait a bit before rerolling (can also be set in 'Advanced')")]
    public float distractionTimeMin = 0.25f;
    [Tooltip("For determining the Odds of the bot being 'distracted' (for now, just won't do new inputs for 'distractionTime'). Like aggro it'll wait a bit before rerolling (can also be set in 'Advanced')")]
    public float distractionTimeMax = 0.5f;
    [Tooltip("Names unique to this Personality")]
    public string[] uniqueNames = new string[0];
    [Tooltip("Input Paths unique to this Personality")]
    public InputPath[] uniquePaths = new InputPath[0];

    //Advanced Settings
    public Advanced advanced = new Advanced();

    /// <summary>
    /// Nested group of tuning values. Each default curve is built from Keyframe(time, value,
    /// inTangent, outTangent). noiseDistribution has no initializer, unlike the other curves.
    /// </summary>
    [Serializable]
    public class Advanced
    {
        //Input Settings
        [Tooltip(
            "x: a Random input from the Bot between 0 and 1\n" +
            "y: The magnitude of the noise to use where '0' is 0 and '1' is equal to the 'targetNoise'"
            )]
        public AnimationCurve noiseDistribution;
        [Tooltip("When switching directions, this value is used to determine how quickly the change happens")]
        public float inputLerp = 0.1f;
        [Tooltip("When switching directions, this value is used to determine how quickly the change happens")]
        public float pathInputLerp = 0.5f;
        [Tooltip("A Multiplier applied to this personality's unique Input Paths' 'ChooseOdds'")]
        public float inputPathOddsMultiplier = 1.0f;
        //Noise
        [Tooltip("Used to offset the bot's target position to make it seem a bit more human")]
        public float targetNoise = 1.0f;
        [Tooltip("Used to offset the bot's target position to make it seem a bit more human")]
        public float noiseRerollMin = 0.5f;
        [Tooltip("Used to offset the bot's target position to make it seem a bit more human")]
        public float noiseRerollMax = 0.5f;
        //Rampage Modifiers
        [Tooltip("Applied when the bot is rampaging")]
        public float rampageInputLerpMultiplier = 0.5f;
        [Tooltip("Applied when the bot is rampaging")]
        public float rampageNoiseMultiplier = 3.0f;
        [Tooltip("Applied when the bot is rampaging")]
        public float rampageAggroInitialOdds = 0.8f;
        //Building Target Heuristic
        [Tooltip(
            "Used in modifying the value of buildings based on distance\n" +
            "x: normalized distance from player where 0 = the object is right under the player and 1 = the object is at the edge or beyond the search range\n" +
            "y: multiplier applied to the building's remaining score in determining it's value to the bot"
        )]
        public AnimationCurve buildingDistHeuristic = new AnimationCurve(new Keyframe(0.0f, 0, 1, 1), new Keyframe(1.0f, 1, 1, 1));
        //Player Aggroing
        //Per Player Aggro Odds (distance from player)
        [Tooltip(
            "After the InitialAggroOdds, this is used to determine the odds of targeting on a per player basis\n" +
            "x: normalized distance from player where 0 = the other player is at the edge of the aggro range and 1 = the other player is on top of the bot\n" +
            "y: Odds of targeting the other player"
            )]
        public AnimationCurve perPlayerAggroOdds = new AnimationCurve(new Keyframe(0.0f, 0, 1, 1), new Keyframe(1.0f, 1, 1, 1));
        [Tooltip(
            "After the InitialAggroOdds, this is used to determine the odds of targeting on a per player basis\n" +
            "x: normalized distance from player where 0 = the other player is at the edge of the aggro range and 1 = the other player is on top of the bot\n" +
            "y: Odds of targeting the other player"
            )]
        public AnimationCurve rampagePerPlayerAggroOdds = new AnimationCurve(new Keyframe(0.0f, 0, 1, 1), new Keyframe(1.0f, 1, 1, 1));
        //Delay of Aggro Checks
        //Reroll Checks
        [Tooltip("Time until the bot will try another aggro Odds check if the check fails")]
        public float playerAggroRerollMin = 1.0f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check fails")]
        public float playerAggroRerollMax = 1.0f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check fails")]
        public float rampageAggroRerollMin = 0.1f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check fails")]
        public float rampageAggroRerollMax = 0.2f;
        //Cooldown Checks
        [Tooltip("Time until the bot will try another aggro Odds check if the check succeeds")]
        public float playerAggroCooldownMin = 5.0f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check succeeds")]
        public float playerAggroCooldownMax = 10.0f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check succeeds")]
        public float rampageAggroCooldownMin = 0.1f;
        [Tooltip("Time until the bot will try another aggro Odds check if the check succeeds")]
        public float rampageAggroCooldownMax = 0.2f;
        //Distraction Delay
        [Tooltip("Time until the bot will try another distraction check")]
        public float distractionRerollMin = 5.0f;
        [Tooltip("Time until the bot will try another distraction check")]
        public float distractionRerollMax = 5.0f;
        //World Wander Bounds Modifications
        [Tooltip("Using the 'levelWanderBounds' as a base this determines the point the bot will start running Odds checks to reflect its input to turn back")]
        public Vector2 wanderBoundLimitOffset = new Vector2(25, 25);
        [Tooltip("For determining the Odds the bot will reflect. This is run on a per frame basis as opposed to a cooldown like aggro (every frame the bot is within the 'wanderBoundLimitOffset' using Input Paths) so it's recommended to use an exponentional curve (shallow at the start)\n" +
            "x: 0 = at the edge of the 'wanderBoundLimitOffset'; 1 = at the edge of the 'levelWanderBounds'\n" +
            "y: Odds of reflecting input")]
        public AnimationCurve wanderInputReflectOdds = new AnimationCurve(new Keyframe(0.0f, 0, 0, 0), new Keyframe(1.0f, 1, 1, 1));
    }


    /// <summary>
    /// Holds the merged path list. It is not serialized, so it starts empty on each new instance
    /// and is filled by the first RetrieveInputPath call. The code expects at least one communal or
    /// unique path; if there are none, the cache stays empty and the merge runs again on every
    /// call.
    /// </summary>
    [NonSerialized]
    private InputPath[] cachedPaths = new InputPath[0];
    public InputPath RetrieveInputPath(BotSettings settingsRef)
    {
        if (cachedPaths.Length == 0)
        {
            // Communal paths are added as the same objects. Each unique path is copied into a new
            // InputPath, so the odds multiplier never changes the serialized original. The copy
            // shares the original's fullPath array but not its tag. Its tTime starts at -1, so its
            // totalTime is summed again from the shared actions.
            var TempPath = new List<InputPath>();
            TempPath.AddRange(settingsRef.communalInputPaths);
            foreach (var personalPath in uniquePaths)
            {
                var ModdedPath = new InputPath();
                // Example: a unique path with chooseOdds 2 and a multiplier of 1.5 enters the draw
                // with weight 3.
                ModdedPath.chooseOdds = personalPath.chooseOdds * advanced.inputPathOddsMultiplier;
                ModdedPath.fullPath = personalPath.fullPath;
                TempPath.Add(ModdedPath);
            }
            cachedPaths = TempPath.ToArray();
        }

        // Roulette-wheel selection. Sum all weights, pick Rand in [0, sum] (Unity's float
        // Random.Range includes both ends), then walk the running total until it reaches Rand.
        // Example: weights 1 and 3 give a sum of 4; Rand = 2.5 passes the first path (total 1) and
        // returns the second (total 4).
        float OddSum = 0.0f;
        for (int c = 0; c < cachedPaths.Length; c++) OddSum += cachedPaths[c].chooseOdds;
        float Rand = UnityEngine.Random.Range(0.0f, OddSum);
        float OddLevel = 0.0f;
        for (int c = 0; c < cachedPaths.Length; c++)
        {
            OddLevel += cachedPaths[c].chooseOdds;
            // Because the test is >=, a zero-weight path at the front of the list is returned only
            // when Rand is exactly 0.
            if (OddLevel >= Rand) return cachedPaths[c];
        }
        // Reached only if no running total reached Rand during the walk; it then returns the first
        // cached path.
        return cachedPaths[0];
    }
}
