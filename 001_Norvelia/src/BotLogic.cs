using System.Linq;
using UnityEngine;

/// <summary>
/// Steers a bot: it takes a personality, follows one input path after another, and moves at the
/// personality's speed.
/// </summary>
public class BotLogic
{
    private readonly System.Random random;
    private readonly BotSettings settings;
    private readonly BotPersonality personality;
    private readonly float speed;
    private InputPath path;
    private float pathTime;
    private Vector3 input = Vector3.forward;

    /// <summary>
    /// With no generator given, the engine's random numbers choose.
    /// </summary>
    public BotLogic(PlayerController player, System.Random random)
    {
        this.random = random;
        this.settings = Resources.Load<BotSettings>("Settings/Bots") ?? ScriptableObject.CreateInstance<BotSettings>();
        float pick = this.Range(0, this.settings.personalities.Sum(p => p.chooseOdds));
        foreach (var candidate in this.settings.personalities)
        {
            this.personality = candidate;
            pick -= candidate.chooseOdds;
            if (pick <= 0)
            {
                break;
            }
        }
        this.speed = this.personality == null ? 1 : this.Range(this.personality.speedMultiplierMin, this.personality.speedMultiplierMax);
    }

    private float Range(float min, float max)
    {
        return this.random == null ? Random.Range(min, max) : min + (float)this.random.NextDouble() * (max - min);
    }

    /// <summary>
    /// A name from the shared list or the personality's own.
    /// </summary>
    public string RandomName(System.Random r)
    {
        var names = this.settings.names.Concat(this.personality?.uniqueNames ?? new string[0]).ToList();
        return names.Count == 0 ? "Bot" : names[r.Next(names.Count)];
    }

    /// <summary>
    /// This frame's movement input.
    /// </summary>
    public Vector3 RunLogic()
    {
        if (this.personality != null && (this.path == null || this.pathTime > this.path.totalTime))
        {
            this.path = this.personality.RetrieveInputPath(this.settings);
            this.pathTime = 0;
        }
        float delta = TimeController.AITime;
        if (this.path != null)
        {
            this.pathTime += delta;
            this.input = this.path.GetNextInput(this.input, this.pathTime, delta);
        }
        return this.input.normalized * this.speed;
    }
}
