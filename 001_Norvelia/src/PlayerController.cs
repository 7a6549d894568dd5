/*
 * Drives a Player each frame from input read on the keyboard and GameInput or produced by
 * BotLogic. It registers itself with the Shatter collision manager and its messenger while
 * enabled. Start builds a single base collider. In a non-network game Start also calls
 * SetupAsSingle, which sets up the camera, bot logic and a coroutine that waits for level
 * generation before placing the player. In a network game SetupAsNet is called from outside
 * instead. Controller hits send damage events with the player's current damage type. The
 * serializable Net types carry score, rampage and target data under one-letter JSON keys.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

using Shatter.Collision;

public class PlayerController : MonoBehaviour, IHavePlayer, IMessenger, ICollideWithShatter
{      
    public byte ID = 0;
    public int CharacterID = 0;
    public BotLogic botLogic;
    public int PlayerColorID = 0;
      
    public List<string> OwnerList = new List<string>();
	private string cachedName = "";

    /// <summary>
    /// This is true when the player is the local one, when no arena exists, or when the current
    /// owner matches the arena's own ID. Because CurrentOwner falls back to that ID, an empty
    /// OwnerList also counts as locally controlled.
    /// </summary>
    public bool locallyControlled { get { return isLocalPlayer || ArenaController.self == null || CurrentOwner.FastEquals(ArenaController.self.MyID); } }
    public string Name { 
        get { return cachedName; }
        set { 
            cachedName = value;
            // The name is cached even when there is no name tag. Inactive children are searched
            // for the text component.
            if(Player.nameTag)
            {
                TMPro.TextMeshProUGUI tag = Player.nameTag.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
                if (tag)
                {
                    tag.text = value;
                }
            }
        } 
    }
    public float Score
    {
        get { return Player.props.Score; }
        set 
		{ 
			Player.props.Score = value;

            // The stored score always changes, but the on-screen value is only pushed while a game
            // menu is active.
            if (GameMenuInstance.active != null)
            {
                GameMenuInstance.active.SetCurrentScore(this, value);
            }
		}
    }

    public bool isLocalPlayer { get; set; }

    public Player _Player;
    public Player Player { get { return _Player; } private set { _Player = value; } }
    public IPlayerProperties props { get { return Player.props; } }
    public Vector3 position { get { return transform.position; } set { transform.position = value; } }
    public MonoBehaviour Behaviour { get { return this; } }

    private Messenger _messenger;
    /// <summary>
    /// The messenger is created lazily because Unity calls OnEnable before Start, and OnEnable
    /// already needs it.
    /// </summary>
    public Messenger messenger { 
        get {
            if(_messenger == null)
            {
                _messenger = new Messenger(this);
            }
            return _messenger;
        }
    }

    public bool ColliderEnabled {
        get {
            // The collider only takes part in collisions while props.InVulnerable equals 0.
            return Player.props.InVulnerable == 0;
        }
    }

    public List<Shatter.Collision.Args> Colliders { get; set; }
    public Shatter.Collision.Args BaseCollision { get; set; }
    /// <summary>
    /// The first OwnerList entry is the owner. When the list is empty, this reads
    /// ArenaController.self, which must then be non-null.
    /// </summary>
    public string CurrentOwner { get { if (OwnerList.Count > 0) { return OwnerList[0]; } return ArenaController.self.MyID; } }

    public void RecieveNetData(Net_Data data, ref Shatter.DefinitionCollection.CreateOnRangeLink[] Collection)
    {
        Net_Target[] targets = data.Targets;
        for (int i = 0; i < data.Targets.Length; i++)
        {
            if (Collection.Length > targets[i].index)
            {
                Shatter.DefinitionCollection.CreateOnRangeLink link = Collection[targets[i].index];
            }
        }
        // The score goes through the Score setter, so the menu display is refreshed too.
        Score = data.Score;
    }

    public void BoomBlast(bool RampageReady = false)
    {
        // The rampage is filled before Discharge so the discharge sees a full meter.
        if(RampageReady)
            Player.FillRampage();

        Player.Discharge();
    }

    public void Begin()
    {
        Player.Begin();
    }

    void Start()
    {
        BaseCollision = new Shatter.Collision.Args()
        {
            CollisionScale = new Vector3(5f, 10f, 5f),
            CollideType = ColliderType.None,
            Consume = true,
            Source = this
        };
        // The center is read through BaseCollision on each call, so it tracks later position and
        // scale changes. With the default scale it sits 10 units above the transform.
        BaseCollision.SetGetCenter(() => { return transform.position + Vector3.up * BaseCollision.CollisionScale.y; });
        Colliders = new List<Shatter.Collision.Args>() { BaseCollision };

        // Network games skip this step and are configured later through SetupAsNet.
        if (!EventBroadcaster.isNetwork)
        {
            SetupAsSingle();
        }
    }

    public void OnEnable()
    {
        messenger.OnEnable();
        Shatter.Collision.Manager.Colliders.Add(this);
    }
    public void OnDisable()
    {
        messenger.OnDisable();
        Shatter.Collision.Manager.Colliders.Remove(this);
    }

    void Update()
    {
        //Default Input
        Vector3 movementInput = Vector3.zero;

        //Handle Input Locally
        if (locallyControlled)
        {
            if (isLocalPlayer)
            {
                movementInput = LocalInput();
            }
            else
            {
                // A locally controlled player that is not the local one is a bot, and its movement
                // comes from BotLogic.
                movementInput = BotInput();
            }
        }
        else
        {
            throw new System.Exception("Remote input NYI");
        }

        //Update player
        Player.Update(isLocalPlayer, movementInput);
    }

    private Vector3 BotInput()
    {
        return botLogic.RunLogic();
    }

    private Vector3 LocalInput() {
        // Space triggers BoomBlast without filling the rampage. Movement is zero unless
        // GameInput.current exists and game time is above 0; otherwise it is mapped through the
        // main camera's local-to-world matrix.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            BoomBlast();
        }
        if(GameInput.current && TimeController.Game > 0)
            return GameInput.current.getMovement(Camera.main.transform.localToWorldMatrix);
        return Vector3.zero;
    }

    public void SetupAsSingle()
    {
        isLocalPlayer = true;
        Player.Start(this);
        CameraRampage.Instance.lookAt = (this);
        if (ProceduralGridMover.active)
            ProceduralGridMover.active.target = transform;
        botLogic = new BotLogic(this, null);
        // Spawn placement is deferred to the coroutine because the generator may still be loading.
        StartCoroutine(WaitForGeneratorLoad());
    }

    public void SetupAsNet(System.Random r)
    {
        // Character and color are assigned before Player.Start is called. Non-local players then
        // get a name drawn from the shared Random r.
        Player.SelectedCharacter = CharacterID;
        Player.ColorMod_Int = PlayerColorID;
        Player.Start(this);
        botLogic = new BotLogic(this, r);

        if (!isLocalPlayer)
        {
            Name = botLogic.RandomName(r);
        }
    }

    public void GainLocalControl()
    {
        Player.GainLocalControl();
    }
    
    private IEnumerator WaitForGeneratorLoad()
    {
        // The coroutine yields one frame at a time until no generator loaders remain, then claims
        // a start position. The camera snap runs last, after the move.
        while (Generator.active.Loaders > 0)
        {
            yield return 0;
        }

        transform.position = Generator.active.ClaimStartPosition();

        if(SceneManager.GetActiveScene().name == "Main")
            gameObject.AddComponent<PlayerPather>().Begin(this);

        CameraRampage.Instance.ForceSnap();
    }

    public List<int> ItemsHitSinceLastNetworkMessage = new List<int>();
    void OnControllerColliderHit(ControllerColliderHit other)
    {
        // Hits on objects in the player's own hierarchy are ignored.
        if (other.gameObject.transform.root == gameObject.transform.root)
        {
            return;
        }
        if (Player.isVulnerable)
        {
            return;
        }

        // Only the local player records the collider, and only when the other object is on layer
        // 22 and the damage type is the mini-rampage one.
        if (isLocalPlayer && other.gameObject.layer == 22 && Player.props.DamageType.FastEquals("Collide_PlayerMiniRampage"))
        {
            Player.AddIterationHit(other.collider);
        }
        messenger.SendEvent(other.gameObject, Messenger.Events.RecieveDamage.Build(1, Player.props.DamageType));
    }
}

/// <summary>
/// Envelopes are serialized by Newtonsoft.Json under the keys "a" and "b".
/// </summary>
[Serializable]
public class GameMessage
{
    [Newtonsoft.Json.JsonProperty("a")]
    public string Action { get; set; }
    [Newtonsoft.Json.JsonProperty("b")]
    public Net_Data[] Data { get; set; }
}

[Serializable]
public class Net_Data
{
    [Newtonsoft.Json.JsonProperty("i")]
    public byte ID { get; set; }
    [Newtonsoft.Json.JsonProperty("s")]
    public float Score { get; set; }
    [Newtonsoft.Json.JsonProperty("r")]
    public bool RampageReady { get; set; }
    [Newtonsoft.Json.JsonProperty("t")]
    public Net_Target[] Targets;
}

public class Net_Target
{
    [Newtonsoft.Json.JsonProperty("i")]
    public int index { get; set; }
}
