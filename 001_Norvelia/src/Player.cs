using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player in the game, local or remote: moves by its input, collects, scores, takes damage,
/// charges and releases its rampage, and runs the abilities it picks up.
/// </summary>
[Serializable]
public class Player
{
    /// <summary>
    /// The player this device controls.
    /// </summary>
    public static Player Local;

    public static int SpeedHash = Animator.StringToHash("Speed");

    public const int MaxHealth = 3;
    public const float AbilityTime = 10;
    public const float RampageTime = 8;
    public const float RespawnProtection = 2;
    /// <summary>
    /// Half the size of the box around the player in which the coin magnet takes coins.
    /// </summary>
    public const float MagnetRange = 20;

    public PlayerController Component { get; private set; }
    public IPlayerProperties props { get; private set; }
    public Transform transform => this.Component.transform;

    public GameObject nameTag;
    public Animator Anim;
    public int SelectedCharacter;
    public int ColorMod_Int;

    /// <summary>
    /// Ground speed in units a second, before boosts.
    /// </summary>
    public float BaseSpeed = 40;

    /// <summary>
    /// How strongly pushes move the player; the patrol walker sets it.
    /// </summary>
    public float NewtonInfluence = 1;

    public float FinalSpeed => this.BaseSpeed * (1 + this.props.SpeedAdd);

    /// <summary>
    /// Seconds this player has been in the game.
    /// </summary>
    public float TimeInGame;

    public int TutScore;

    /// <summary>
    /// While protected the player neither collides nor deals damage.
    /// </summary>
    public bool isVulnerable => this.props.InVulnerable > 0;

    /// <summary>
    /// The ability picked up last and the seconds it has left.
    /// </summary>
    public string ActiveAbility;
    public float AbilityTimeLeft;

    public readonly List<Collider> IterationHits = new List<Collider>();

    /// <summary>
    /// The rampage's hammer, the coin magnet's pile and the speed boost's shell, while they run.
    /// </summary>
    public HammerHeadController Hammer;
    public MagnetController Magnet;
    public BoostShell Shell;
    private Shatter.Collision.Args magnetField;
    private float rampageTimeLeft;

    private bool inRound;
    private CharacterController controller;

    public void Start(PlayerController component)
    {
        this.Component = component;
        this.controller = component.GetComponent<CharacterController>();
        this.props = new PlayerProperties(this);
        this.Anim = component.GetComponentInChildren<Animator>();
        this.nameTag = component.transform.Find("NameTag")?.gameObject;
        if (component.isLocalPlayer)
        {
            Local = this;
        }
        var messenger = component.messenger;
        messenger.AddRecieveEvent("RecieveCoins", this.RecieveCoins);
        messenger.AddRecieveEvent("RecieveScore", (sender, data) => this.Component.Score += data.Get<int>("Score"));
        messenger.AddRecieveEvent("RecieveAbility", (sender, data) => this.StartAbility(data.Get<string>("Ability")));
        messenger.AddRecieveEvent("RecieveDamage", this.RecieveDamage);
        messenger.AddRecieveEvent("SpawnEventParticle", this.SpawnEventParticle);
        messenger.AddRecieveEvent("DestoryedItem", (sender, data) => AudioManager.PlaySoundEffect(data.Get<string>("SFX_OneShot") ?? data.Get<string>("SFX_Loop"), this.Component.position));
    }

    /// <summary>
    /// The round starts.
    /// </summary>
    public void Begin()
    {
        this.inRound = true;
        this.TimeInGame = 0;
    }

    /// <summary>
    /// The round is over.
    /// </summary>
    public void TimeOutEnd(bool killed)
    {
        if (this.inRound)
        {
            this.inRound = false;
            this.EndAbility();
            this.EndRampage();
            this.props.EndGame();
        }
    }

    /// <summary>
    /// This client took over the player from one that left: its bot logic drives it from now.
    /// </summary>
    public void GainLocalControl()
    {
        if (this.Component.botLogic == null)
        {
            this.Component.botLogic = new BotLogic(this.Component, null);
        }
    }

    public void Update(bool isLocal, Vector3 input)
    {
        float delta = TimeController.PlayerTime;
        this.TimeInGame += delta;
        this.props.input = input;
        this.props.InVulnerable = Mathf.Max(0, this.props.InVulnerable - delta);
        if (this.AbilityTimeLeft > 0)
        {
            this.AbilityTimeLeft -= delta;
            if (this.AbilityTimeLeft <= 0)
            {
                this.props.AbilityEndLocal(false);
            }
        }
        if (this.rampageTimeLeft > 0)
        {
            this.rampageTimeLeft -= delta;
            this.Hammer?.UpdateTime(Mathf.Max(0, this.rampageTimeLeft));
            if (this.rampageTimeLeft <= 0)
            {
                this.EndRampage();
            }
        }
        var move = new Vector3(input.x, 0, input.z);
        if (move.sqrMagnitude > 0 && !this.props.isDead)
        {
            this.controller.Move(move * this.FinalSpeed * delta);
            this.transform.rotation = Quaternion.LookRotation(move);
        }
        this.props.position = this.Component.position;
        if (isLocal)
        {
            Generator.active?.UpdatePlayerPosition(this.Component.position);
        }
        this.Anim?.SetFloat(SpeedHash, move.magnitude);
    }

    public void AddRampage(int amount)
    {
        this.props.RampageMeterTotal = Mathf.Min(1, this.props.RampageMeterTotal + amount / 100f);
        this.props.NotifyRampageMeter(this.props.RampageMeterTotal);
    }

    public void FillRampage()
    {
        this.AddRampage(100);
    }

    /// <summary>
    /// Releases the charge in a blast around the player: a full meter is a rampage, anything less
    /// a small blast.
    /// </summary>
    public void Discharge()
    {
        bool rampage = this.props.RampageMeterTotal >= 1;
        float radius = rampage ? 40 : 10;
        var center = this.Component.position;
        Messenger.Global.SendMessageInRange(center, radius, this.Component, Messenger.Events.RecieveDamage.Build(1, center, radius, rampage ? 20 : 5, rampage ? "Explosion_Rampage" : "MiniRampage"));
        this.props.RampageMeterTotal = 0;
        this.props.Charge = 0;
        this.props.NotifyRampageMeter(0);
        if (rampage)
        {
            this.StartRampage();
        }
    }

    /// <summary>
    /// A rampage swings the hammer: it breaks what it touches and sheds its chunks as the time
    /// runs out.
    /// </summary>
    private void StartRampage()
    {
        this.EndRampage();
        this.props.IsRampaging = true;
        this.props.DamageType = "Collide_PlayerRampage";
        this.rampageTimeLeft = RampageTime;
        this.Hammer = this.AbilityObject<HammerHeadController>("HammerHead");
        if (this.Hammer != null)
        {
            this.Hammer.runTime = RampageTime;
            this.Hammer.UpdateTime(RampageTime);
        }
    }

    private void EndRampage()
    {
        this.props.IsRampaging = false;
        this.props.DamageType = "Collide_Player";
        this.rampageTimeLeft = 0;
        this.Hammer?.Deactivate();
        this.Hammer = null;
    }

    /// <summary>
    /// The ability's prefab from Resources/GameAssets/Prefabs/Abilities, on the player; null
    /// where its art is missing.
    /// </summary>
    private T AbilityObject<T>(string name) where T : Component
    {
        var prefab = Resources.Load<GameObject>("GameAssets/Prefabs/Abilities/" + name);
        return prefab == null ? null : UnityEngine.Object.Instantiate(prefab, this.transform).GetComponentInChildren<T>();
    }

    public void AddIterationHit(Collider hit)
    {
        this.IterationHits.Add(hit);
    }

    /// <summary>
    /// Invulnerability protects, SpeedBoost adds speed, CoinMagnet draws coins in, each for a
    /// while; InstantRampage fills the meter.
    /// </summary>
    public void StartAbility(string ability)
    {
        if (ability == "InstantRampage")
        {
            this.FillRampage();
            return;
        }
        this.EndAbility();
        this.ActiveAbility = ability;
        this.AbilityTimeLeft = AbilityTime;
        if (ability == "Invulnerability")
        {
            this.props.InVulnerable = AbilityTime;
        }
        else if (ability == "SpeedBoost")
        {
            this.props.SpeedAdd = 0.5f;
            this.Shell = this.AbilityObject<BoostShell>("BoostShell");
            this.Shell?.Link(new Bounds(Vector3.zero, new Vector3(4, 4, 4)), this, Shatter.Collision.ColliderType.None, "Collide_PlayerBoost");
        }
        else if (ability == "CoinMagnet")
        {
            this.Magnet = this.AbilityObject<MagnetController>("CoinMagnet");
            this.magnetField = new Shatter.Collision.Args { CollideType = Shatter.Collision.ColliderType.CoinMagnet, Consume = true, CollisionScale = Vector3.one * MagnetRange, Source = this.Component };
            this.Component.Colliders = new List<Shatter.Collision.Args>(this.Component.Colliders) { this.magnetField };
        }
        GameMenuInstance.active?.SetAbilityTimer(this.Component, AbilityTime, 0);
    }

    public void EndAbility()
    {
        if (this.ActiveAbility == "SpeedBoost")
        {
            this.props.SpeedAdd = 0;
        }
        if (this.Shell != null)
        {
            UnityEngine.Object.Destroy(this.Shell.gameObject);
            this.Shell = null;
        }
        this.Magnet?.Deactivate();
        this.Magnet = null;
        if (this.magnetField != null)
        {
            this.Component.Colliders = this.Component.Colliders.FindAll(c => c != this.magnetField);
            this.magnetField = null;
        }
        this.ActiveAbility = null;
        this.AbilityTimeLeft = 0;
    }

    private void RecieveCoins(IMessenger sender, EasyDictionary data)
    {
        int amount = data.Get<int>("Amount");
        this.props.Coins += amount;
        this.Magnet?.IncrementCoinCount(amount);
        if (this.Component.isLocalPlayer)
        {
            SaveData.Coins += amount;
        }
        GameMenuInstance.active?.SetCoins(this.Component, this.props.Coins);
    }

    private void RecieveDamage(IMessenger sender, EasyDictionary data)
    {
        if (sender == (IMessenger)this.Component || this.isVulnerable || this.props.isDead)
        {
            return;
        }
        this.props.DamageType = data.Get<string>("DamageType", "");
        this.props.Health = data.Get<bool>("InstantKill") ? 0 : this.props.Health - data.Get<int>("Amount", 1);
        GameMenuInstance.active?.OnHealthUpdated(this.Component, this.props.Health);
        if (this.props.Health <= 0)
        {
            this.props.DoDeath(new DeathArgs());
        }
    }

    private void SpawnEventParticle(IMessenger sender, EasyDictionary data)
    {
        foreach (var shard in data.Get<List<ShardOptions>>("Options") ?? new List<ShardOptions>())
        {
            Rampage_Tools.SpawnParticle(shard.Keyword, shard.WorldPosition, Quaternion.identity);
        }
    }
}

/// <summary>
/// A player's state as the HUD and the network see it.
/// </summary>
public class PlayerProperties : IPlayerProperties
{
    private readonly Player player;

    public PlayerProperties(Player player)
    {
        this.player = player;
    }

    public Vector3 position { get; set; }
    public Vector3 input { get; set; }
    public string DamageType { get; set; } = "Collide_Player";
    public bool isDead { get; set; }
    public int Coins { get; set; }
    public float Score { get; set; }
    public int Health { get; set; } = Player.MaxHealth;
    public float InVulnerable { get; set; }
    public bool FingerDown { get; set; }
    public float RampageMeterTotal { get; set; }
    public bool IsRampaging { get; set; }
    public float Charge { get; set; }
    public float SpeedAdd { get; set; }
    public bool IsShielding { get; set; }

    public void AbilityEndLocal(bool killed)
    {
        this.player.EndAbility();
    }

    public void TempAbilityEndLocal(string lookup, bool killed)
    {
        if (this.player.ActiveAbility == lookup)
        {
            this.player.EndAbility();
        }
    }

    public void Discharge()
    {
        this.player.Discharge();
    }

    public void OnModelLoaded(GameObject Model)
    {
        this.player.Anim = Model.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Each funnel of charge adds a tenth of the meter.
    /// </summary>
    public void AddChargeFunnel()
    {
        this.Charge = Mathf.Min(1, this.Charge + 0.1f);
    }

    public void NotifyRampageMeter(float r)
    {
        GameMenuInstance.active?.SetRampageMeter(this.player.Component, r);
    }

    /// <summary>
    /// Back in the game at pos, whole and protected for a moment.
    /// </summary>
    public void Respawn(Vector3 pos)
    {
        this.player.Component.position = pos;
        this.isDead = false;
        this.Health = Player.MaxHealth;
        GameMenuInstance.active?.OnHealthUpdated(this.player.Component, this.Health);
        this.InVulnerable = Player.RespawnProtection;
    }

    /// <summary>
    /// Dies and comes back at a start position of the world, or where it fell.
    /// </summary>
    public void DoDeath(DeathArgs args)
    {
        this.isDead = true;
        this.player.EndAbility();
        this.Respawn(Generator.active != null ? Generator.active.ClaimStartPosition() : this.position);
    }

    public void EndGame()
    {
        GameMenuInstance.active?.Finish();
    }
}
