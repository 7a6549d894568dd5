using System.Linq;
using UnityEngine;

/// <summary>
/// Steers a bot by its personality: it goes for a building within its search range, turns on a
/// player within its aggro range by its odds, is now and then distracted onto an input path, and
/// with nothing to go for wanders along input paths, turning back near the edge of the loaded
/// world. Targets are aimed at with some noise, and the input turns toward them by the
/// personality's lerp; a rampaging bot uses the rampage variants.
/// </summary>
public class BotLogic
{
    private readonly PlayerController player;
    private readonly System.Random random;
    private readonly BotSettings settings;
    private readonly BotPersonality personality;
    private readonly float speed;
    private InputPath path;
    private float pathTime;
    private Vector3 pathInput;
    private Vector3 input = Vector3.forward;

    private Shatter_COR building;
    private PlayerController prey;
    private Vector3 noise;
    private float aggroWait;
    private float distractionWait;
    private float distractionLeft;
    private float noiseWait;

    /// <summary>
    /// With no generator given, the engine's random numbers choose.
    /// </summary>
    public BotLogic(PlayerController player, System.Random random)
    {
        this.player = player;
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
        this.personality = this.personality ?? new BotPersonality();
        this.speed = this.Range(this.personality.speedMultiplierMin, this.personality.speedMultiplierMax);
        this.distractionWait = this.Range(this.personality.advanced.distractionRerollMin, this.personality.advanced.distractionRerollMax);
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
        var names = this.settings.names.Concat(this.personality.uniqueNames).ToList();
        return names.Count == 0 ? "Bot" : names[r.Next(names.Count)];
    }

    /// <summary>
    /// This frame's movement input.
    /// </summary>
    public Vector3 RunLogic()
    {
        var advanced = this.personality.advanced;
        float delta = TimeController.AITime;
        bool rampage = this.player.props.IsRampaging;
        Vector3 position = this.player.position;

        this.Aggro(delta, rampage, position);
        this.Distract(delta);
        if (this.prey == null && this.distractionLeft <= 0 && !(this.Standing(this.building) && Shatter.Collision.Manager.AllActive.Contains(this.building) && Distance(this.building, position) <= this.personality.maxBuildingSearchRange))
        {
            this.building = this.FindBuilding(position);
        }

        if (this.distractionLeft <= 0 && (this.prey != null || this.building != null))
        {
            this.path = null;
            Vector3 target = this.prey != null ? this.prey.position : this.building.Instance.AverageCenter();
            Vector3 toward = Flat(target + this.Noise(delta) * (rampage ? advanced.rampageNoiseMultiplier : 1) - position).normalized;
            this.input = Vector3.Lerp(this.input, toward, advanced.inputLerp * (rampage ? advanced.rampageInputLerpMultiplier : 1));
        }
        else if (this.settings.communalInputPaths.Count + this.personality.uniquePaths.Length > 0)
        {
            if (this.path == null || this.pathTime > this.path.totalTime)
            {
                this.pathInput = this.path == null ? this.input : this.pathInput;
                this.path = this.personality.RetrieveInputPath(this.settings);
                this.pathTime = 0;
            }
            this.pathTime += delta;
            this.pathInput = this.path.GetNextInput(this.pathInput, this.pathTime, delta);
            this.TurnBack(position);
            this.input = Vector3.Lerp(this.input, this.pathInput, advanced.pathInputLerp);
        }
        return this.input.normalized * this.speed;
    }

    private static Vector3 Flat(Vector3 v)
    {
        return new Vector3(v.x, 0, v.z);
    }

    /// <summary>
    /// When its wait is over the bot rolls its aggro odds; on success it turns on the first player
    /// in its aggro range, by priority (nearness, plus score by the personality's multiplier),
    /// that passes the per-player odds, and keeps it for a cooldown; otherwise it rolls again after
    /// a reroll wait.
    /// </summary>
    private void Aggro(float delta, bool rampage, Vector3 position)
    {
        var advanced = this.personality.advanced;
        float range = this.personality.playerAggroRange;
        if (this.prey != null && (this.prey.props.isDead || Flat(this.prey.position - position).magnitude > range))
        {
            this.prey = null;
        }
        this.aggroWait -= delta;
        if (this.aggroWait > 0)
        {
            return;
        }
        this.prey = null;
        if (this.Range(0, 1) < (rampage ? advanced.rampageAggroInitialOdds : this.personality.initialAggroOdds))
        {
            var odds = rampage ? advanced.rampagePerPlayerAggroOdds : advanced.perPlayerAggroOdds;
            this.prey = Shatter.Collision.Manager.Colliders.OfType<PlayerController>()
                .Where(p => p != this.player && p.Player?.props != null && !p.props.isDead)
                .Select(p => (Player: p, Near: 1 - Flat(p.position - position).magnitude / range))
                .Where(p => p.Near >= 0)
                .OrderByDescending(p => p.Near + this.personality.aggroScoreTargetMultiplier * p.Player.Score)
                .FirstOrDefault(p => this.Range(0, 1) < odds.Evaluate(p.Near)).Player;
        }
        this.aggroWait = this.prey != null
            ? (rampage ? this.Range(advanced.rampageAggroCooldownMin, advanced.rampageAggroCooldownMax) : this.Range(advanced.playerAggroCooldownMin, advanced.playerAggroCooldownMax))
            : (rampage ? this.Range(advanced.rampageAggroRerollMin, advanced.rampageAggroRerollMax) : this.Range(advanced.playerAggroRerollMin, advanced.playerAggroRerollMax));
    }

    /// <summary>
    /// Every reroll wait the bot rolls its distraction odds; a distracted bot follows an input
    /// path for the distraction time.
    /// </summary>
    private void Distract(float delta)
    {
        if (this.distractionLeft > 0)
        {
            this.distractionLeft -= delta;
            return;
        }
        this.distractionWait -= delta;
        if (this.distractionWait <= 0)
        {
            if (this.Range(0, 1) < this.personality.distractionOdds)
            {
                this.distractionLeft = this.Range(this.personality.distractionTimeMin, this.personality.distractionTimeMax);
            }
            this.distractionWait = this.Range(this.personality.advanced.distractionRerollMin, this.personality.advanced.distractionRerollMax);
        }
    }

    /// <summary>
    /// The offset from the target, drawn anew every noise reroll: a random way, as far as the
    /// noise distribution makes of a random number, times the target noise.
    /// </summary>
    private Vector3 Noise(float delta)
    {
        var advanced = this.personality.advanced;
        this.noiseWait -= delta;
        if (this.noiseWait <= 0)
        {
            this.noiseWait = this.Range(advanced.noiseRerollMin, advanced.noiseRerollMax);
            float r = this.Range(0, 1);
            float magnitude = (advanced.noiseDistribution != null ? advanced.noiseDistribution.Evaluate(r) : r) * advanced.targetNoise;
            this.noise = Quaternion.AngleAxis(this.Range(0, 360), Vector3.up) * Vector3.forward * magnitude;
        }
        return this.noise;
    }

    /// <summary>
    /// Whether a building is breakable and has chunks left.
    /// </summary>
    private bool Standing(Shatter_COR target)
    {
        return target != null
            && (target.LoadedDefinition.PropertyMask & Shatter.Definition.BuildingType.Indestructable) == 0
            && target.Instance.CountAttached() > 0;
    }

    private static float Distance(Shatter_COR target, Vector3 position)
    {
        return Flat(target.Instance.AverageCenter() - position).magnitude;
    }

    /// <summary>
    /// The building of most value within the smaller search range, else within the larger one:
    /// its remaining score weighed by the distance heuristic, the nearest of equal value.
    /// </summary>
    private Shatter_COR FindBuilding(Vector3 position)
    {
        var inRange = Shatter.Collision.Manager.AllActive
            .Where(this.Standing)
            .Select(b => (Building: b, Distance: Distance(b, position)))
            .Where(b => b.Distance <= this.personality.maxBuildingSearchRange)
            .ToList();
        var near = inRange.Where(b => b.Distance <= this.personality.minBuildingSearchRange).ToList();
        return (near.Count > 0 ? near : inRange)
            .OrderByDescending(b => b.Building.LoadedDefinition.ScorePerChunk * b.Building.Instance.CountAttached() * this.personality.advanced.buildingDistHeuristic.Evaluate(Mathf.Clamp01(b.Distance / this.personality.maxBuildingSearchRange)))
            .ThenBy(b => b.Distance)
            .FirstOrDefault().Building;
    }

    /// <summary>
    /// Within the wander bound offset of the loaded world's edge the bot rolls, each frame, the
    /// odds of reflecting its input back inward; the odds grow toward the edge.
    /// </summary>
    private void TurnBack(Vector3 position)
    {
        var generator = Generator.active;
        var blocks = generator?.CurrentLoadedGrid.Where(b => b.Value.CreatedBlock != null).Select(b => b.Key).ToList();
        if (blocks == null || blocks.Count == 0)
        {
            return;
        }
        var offset = this.personality.advanced.wanderBoundLimitOffset;
        float half = Generator.GridConversionScale / 2;
        var min = new Vector2(blocks.Min(b => b.x), blocks.Min(b => b.y)) * Generator.GridConversionScale - new Vector2(half, half);
        var max = new Vector2(blocks.Max(b => b.x), blocks.Max(b => b.y)) * Generator.GridConversionScale + new Vector2(half, half);
        // How far into the band at each edge, 0 at its inner limit and 1 at the world's edge.
        float right = (position.x - (max.x - offset.x)) / offset.x, left = (min.x + offset.x - position.x) / offset.x;
        float top = (position.z - (max.y - offset.y)) / offset.y, bottom = (min.y + offset.y - position.z) / offset.y;
        float depth = Mathf.Max(Mathf.Max(right, left), Mathf.Max(top, bottom));
        if (depth <= 0 || this.Range(0, 1) >= this.personality.advanced.wanderInputReflectOdds.Evaluate(Mathf.Clamp01(depth)))
        {
            return;
        }
        if ((right > 0 && this.pathInput.x > 0) || (left > 0 && this.pathInput.x < 0))
        {
            this.pathInput.x = -this.pathInput.x;
        }
        if ((top > 0 && this.pathInput.z > 0) || (bottom > 0 && this.pathInput.z < 0))
        {
            this.pathInput.z = -this.pathInput.z;
        }
    }
}
