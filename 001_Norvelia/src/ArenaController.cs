/*
 * Runs a networked arena match with nine player slots. SetData builds the slots from the group's
 * shared seed and member list, and bots fill any slots left over. BeginGame starts a 120-second
 * clock. Update then ends the match when the clock reaches zero, ticks respawns and, about once a
 * second, sends the score and hit items of each slot this client owns to the group. Incoming
 * "Data" and "Discharge" messages change a slot only when its current owner sent them. NetBroad,
 * installed in Awake, adds hit items to the outgoing list and to the RespawnCollection, which
 * reaches the arena through the static self.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Client.Modules;

public class ArenaController : MonoBehaviour {

    private const int playersPerMatch = 9;
    public const float MessagesPerSecond = 1f;
    public const float MessageSendThreshold = 1f;

    public Bounds worldBounds = new Bounds(Vector3.zero, new Vector3(600, 50, 600));
    public List<Vector3> StartPositions = new List<Vector3>();
    public RespawnCollection Respawner = new RespawnCollection();
    public GroupModel GameConfig { get; private set; }
    /// <summary>
    /// SetData adds each slot at the position equal to its ID, so incoming Net_Data.ID indexes this
    /// list directly.
    /// </summary>
    [HideInInspector] public List<PlayerController> Players = new List<PlayerController>();
    public string MyID { get; private set; }
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. NetBroad and RespawnCollection reach the arena
    /// through it, so they need it to be set.
    /// </summary>
    public static ArenaController self;
    /// <summary>
    /// Countdown to the next outgoing Data message. It starts at 0.2, so the first send comes about
    /// 0.2 s into a connected match, and each send adds 1 s.
    /// </summary>
    private float UpdateThreshold = 0.2f;

    public void SpawnArena()
    {
        Arena = GameObject.Instantiate(Resources.Load<GameObject>("Networking/ArenaGenerator"));
        Arena.GetComponent<ArenaGenerator>().Init(0);
    }
    
    public void SetData(GroupModel group, string MyID)
    {
        GameConfig = group;
        // Keeps the generator block at (0,0) in B. Incoming Data messages later pass its created
        // instance's Cors to each player.
        Generator.active.GetBlock(new Generator.Coord(0, 0), out B);
        // The seed comes from the group's shared data, so clients with the same group draw the
        // same sequence from R, as long as they make their draws in the same order.
        System.Random R = new System.Random(Manager.Deserialize<EnvironmentData>(group.SharedData).Seed);
        this.MyID = MyID;
        
        List<Vector3> LocalStartPositions = new List<Vector3>();
        List<Vector3> PossiblePositions = new List<Vector3>();
        for (int i = 0; i < 9; i++)
            PossiblePositions.Add(Generator.active.GetStartPositionIndex(Vector3.zero, i));
        // Each pass takes a random remaining position and removes it until none are left, which
        // shuffles the nine start positions.
        while (PossiblePositions.Count > 0)
        {
            int Index = Tools_Shared.Range(R, 0, PossiblePositions.Count);
            LocalStartPositions.Add(PossiblePositions[Index]);
            PossiblePositions.RemoveAt(Index);
        }

        List<int> CommonFactors = new List<int>();
        for (int i = 2; i <= 9; i++)
            if (9 % i == 0)
                CommonFactors.Add(i);

        int span = Tools_Shared.Range(R, 10 , 11930464);

        while(true)
        {
            bool Proccess = true;

            foreach(int Factor in CommonFactors)
            {
                if(span % Factor == 0)
                {
                    Proccess = false;
                    break;
                }
            }
            if (Proccess)
                break;
            span++;
        }

        int Offset = Tools_Shared.Range(R, 0, 9);

        GameObject PlayerPrefab = Resources.Load<GameObject>("GameAssets/Prefabs/Players/OmniPlayer");

        // playerIndex walks the member list once for human slots. When it wraps, bots becomes true
        // and every later slot becomes a bot. With 3 members, slots 0-2 go to members 0-2 and
        // slots 3-8 are bots.
        int playerIndex = 0;
        bool bots = false;
        for (int i = 0; i < 9; i++)
        {
            PlayerController playerInstance = GameObject.Instantiate(PlayerPrefab, LocalStartPositions[i], Quaternion.identity).GetComponent<PlayerController>();
            playerInstance.PlayerColorID = i;
            playerInstance.OwnerList = new List<string>();
            if(bots)
            {
                // Picks a random allowed bot character and looks it up by its three-digit string,
                // so 5 becomes "005".
                playerInstance.CharacterID = CharacterManager.FindCharacter(AllowedBotCharacters[Tools_Shared.Range(R, 0, AllowedBotCharacters.Count)].ToString("000")).myIndex;
            }
            else
            {
                PlayerData CurrentPlayerData = Manager.Deserialize<PlayerData>(group.Members[playerIndex].Data);
                playerInstance.CharacterID = CurrentPlayerData.CharacterID;
                playerInstance.Name = CurrentPlayerData.Name;
            }

            int CurrentPlayerIndex = playerIndex;
            
            // Lists every member as an owner, starting at this slot's member and wrapping around,
            // and stops when the next member is already listed. With members A, B and C, slot 1
            // gets B, C, A and bot slot 3 gets A, B, C, so when an owner leaves the next member in
            // the list follows.
            do
            {
                playerInstance.OwnerList.Add(GameConfig.Members[CurrentPlayerIndex].Id);
                // Only a human slot whose first owner is this client is marked local here. Bot
                // slots are not marked, even when MyID heads their list.
                if(!bots && playerInstance.OwnerList.Count == 1 && playerInstance.OwnerList[0] == MyID)
                {
                    playerInstance.isLocalPlayer = true;
                }
                CurrentPlayerIndex++;
                if (CurrentPlayerIndex >= GameConfig.Members.Count)
                    CurrentPlayerIndex = 0;
            } while (playerInstance.OwnerList.Contains(GameConfig.Members[CurrentPlayerIndex].Id) == false);
            playerInstance.ID = (byte)i;
            // Passes R so the player's setup can keep drawing from the same seeded sequence.
            playerInstance.SetupAsNet(R);
            Players.Add(playerInstance);
            playerIndex++;
            if(playerIndex >= GameConfig.Members.Count)
            {
                playerIndex = 0;
                bots = true;
            }
        }
    }

    static List<int> AllowedBotCharacters = new List<int>(
        new int[]
        {
            2,
3,
5,
6,
7,
8,
14,
16,
18,
21,
26,
30,
33,
34,
35,
38,
39,
42,
43,
46,
47,
49,
50,
51,
52,
58,
64,
66,
68,
71,
72,
74,
75,
80,
81,
82,
85,
90
        });

    /// <summary>
    /// Tells the group that slot ID discharged, along with its rampage flag. Receivers apply it
    /// only if this client is that slot's current owner. When disconnected, nothing is sent.
    /// </summary>
    public void BoomBlast(byte ID, bool Rampage)
    {
        if (Norvelia.Manager.Connected)
        {
            string Message = GameConfig.Id;

            GameMessage msg = new GameMessage();
            msg.Action = "Discharge";
            msg.Data = new Net_Data[]
            {
                new Net_Data()
                {
                    ID = ID,
                    RampageReady = Rampage
                }
            };

            Norvelia.Groups.SendMessage(Message, Manager.Serialize(msg));
        }
    }

    /// <summary>
    /// Starts the clock from local time and begins each player. SecondsLeft counts down from this
    /// moment.
    /// </summary>
    public void BeginGame()
    {
        isActiveMatch = true;
        TimeStarted = System.DateTime.Now;
        foreach (PlayerController P in Players)
        {
            P.Begin();
        }
    }

    public float secondsPerRound
    {
        get { return 120f; }
    }

    /// <summary>
    /// Clearing isActiveMatch first stops Update from calling this again, so each player's
    /// TimeOutEnd runs once per match.
    /// </summary>
    void EndMatch()
    {
        isActiveMatch = false;
        foreach (PlayerController P in Players)
        {
            P.Player.TimeOutEnd(false);
        }
    }

    DateTime TimeStarted;
    public float SecondsLeft
    {
        // Remaining time is clamped at zero. For example, 130 s after BeginGame it returns 0
        // rather than -10, and Update tests for exactly that value.
        get { return Mathf.Max(0f, secondsPerRound - (float)(DateTime.Now - TimeStarted).TotalSeconds); }
    }

    /// <summary>
    /// For each broadcast item, records whether a locally owned player hit it and queues it for
    /// respawn. It then forwards the event with no player or data.
    /// </summary>
    public class NetBroad : EventBroadcaster
    {
        public override void Broadcast(IRemoteCall item, string Event, ushort InnerID, IMessenger player, System.Collections.IDictionary data)
        {
            if(player is PlayerController)
            {
                PlayerController P = player as PlayerController;
                if(P.CurrentOwner == self.MyID)
                {
                    // Each item ID is listed once per send interval. Update turns the list into
                    // Targets and then clears it.
                    if(P.ItemsHitSinceLastNetworkMessage.Contains((int)item.id) == false)
                        P.ItemsHitSinceLastNetworkMessage.Add((int)item.id);
                }
            }
            self.Respawner.Add(item.id, item.position);
            base.Broadcast(item, Event, InnerID, null, null);
        }
        public override void BroadcastWithLocal(IRemoteCall item, string Event, ushort InnerID, IMessenger player = null, IDictionary data = null)
        {
            // Runs the call on this client first, then broadcasts it through the override above.
            item.RemoteCall(Event, InnerID, player, data);
            this.Broadcast(item, Event, InnerID, player, data);
        }
    }

	// Use this for initialization
	void Awake()
    {
        self = this;
        EventBroadcaster.active = new NetBroad();
        Norvelia.Groups.OnGroupMessageReceived += Groups_OnGroupMessageReceived;
        Norvelia.Groups.OnGroupMemberExited += Groups_OnGroupMemberExited;
        Norvelia.Groups.OnGroupClosed += Groups_OnGroupClosed;
    }

    void OnDestroy()
    {
        self = null;
        Norvelia.Groups.OnGroupMessageReceived -= Groups_OnGroupMessageReceived;
        Norvelia.Groups.OnGroupMemberExited -= Groups_OnGroupMemberExited;
        Norvelia.Groups.OnGroupClosed -= Groups_OnGroupClosed;
        // Disconnects from the network when the arena is destroyed.
        Norvelia.Manager.Disconnect();
    }

    private void Groups_OnGroupMessageReceived(string groupId, string senderId, string message)
    {
        // Messages that fail to parse or carry no Data are ignored, and actions other than the two
        // below do nothing.
        GameMessage msg = Manager.Deserialize<GameMessage>(message);
        if (msg == null || msg.Data == null)
            return;
        switch (msg.Action)
        {
            case "Data":
                foreach (Net_Data D in msg.Data)
                {
                    if (D == null || !IsPlayerIndex(D.ID))
                        continue;
                    // Only the slot's current owner may update it, so updates from any other
                    // member are dropped.
                    if(Tools_Shared.FastEquals(Players[D.ID].CurrentOwner, senderId))
                        Players[D.ID].RecieveNetData(D, ref B.CreatedBlock.Instance.Cors);
                }
                break;
            case "Discharge":
                foreach (Net_Data D in msg.Data)
                {
                    if (D == null || !IsPlayerIndex(D.ID))
                        continue;
                    if (Tools_Shared.FastEquals(Players[D.ID].CurrentOwner, senderId))
                        Players[D.ID].BoomBlast(D.RampageReady);
                }
                break;
        }
    }

    private bool IsPlayerIndex(int id)
    {
        return id >= 0 && id < Players.Count;
    }

    private void Groups_OnGroupMemberExited(string groupId, string senderId)
    {
        // Ignores exits from other groups.
        if (GameConfig.Id != groupId)
            return;
        foreach(PlayerController player in Players)
        {
            // Checks ownership before and after removing the leaver, so GainLocalControl runs only
            // for slots this client has just gained.
            bool cached = Tools_Shared.FastEquals(player.CurrentOwner, MyID);
            player.OwnerList.Remove(senderId);
            if(!cached && Tools_Shared.FastEquals(player.CurrentOwner, MyID))
            {
                player.GainLocalControl();
            }
        }
    }

    private void Groups_OnGroupClosed(string groupId)
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (isActiveMatch)
        {
            // SecondsLeft is clamped, so exactly 0 means time is up.
            if (SecondsLeft == 0)
            {
                EndMatch();
            }
            Respawner.Update();
            if (Norvelia.Manager.Connected)
            {
                UpdateThreshold -= Time.deltaTime;
                // Adding 1 instead of resetting keeps the leftover time, so the average interval
                // stays one second even when frame times vary.
                if(UpdateThreshold < 0)
                {
                    UpdateThreshold += 1f;
                    List<Net_Data> Data = new List<Net_Data>();
                    foreach (PlayerController P in Players)
                    {
                        if (Tools_Shared.FastEquals(P.CurrentOwner, MyID))
                        {
                            Net_Data nD = new Net_Data()
                            {
                                ID = P.ID,
                                Score = P.Score,
                                Targets = new Net_Target[P.ItemsHitSinceLastNetworkMessage.Count]
                            };
                            for(int i = 0; i < P.ItemsHitSinceLastNetworkMessage.Count; i++)
                            {
                                nD.Targets[i] = new Net_Target() { index = P.ItemsHitSinceLastNetworkMessage[i] };
                            }
                            P.ItemsHitSinceLastNetworkMessage.Clear();
                            Data.Add(nD);
                        }
                    }
                    // Sent every interval, with an empty Data array when this client owns no
                    // slots.
                    Norvelia.Groups.SendMessage(GameConfig.Id, Manager.Serialize(new GameMessage()
                    {
                        Action = "Data",
                        Data = Data.ToArray()
                    }));
                }
            }
        }
    }

    BurroughHolder B;
    GameObject Arena;
    bool isActiveMatch = false;
    /// <summary>
    /// Holds hit items for 15 seconds, then respawns each one once every player is more than 75
    /// units from its position. Items with a player too close stay queued and are retried every
    /// frame.
    /// </summary>
    public class RespawnCollection
    {
        class RespawnItem
        {
            public RespawnItem(int ID, Vector3 position)
            {
                TimeLeft = 15;
                this.ID = ID;
                this.position = position;
            }
            public float TimeLeft;
            public int ID;
            public Vector3 position;
        }
        Shatter.DefinitionCollection.Instance _instance;
        /// <summary>
        /// Looked up lazily because the block at (0,0) may not exist yet. Until the block is
        /// created it stays null and is looked up again on each access.
        /// </summary>
        Shatter.DefinitionCollection.Instance Instance
        {
            get
            {
                if(_instance == null)
                {
                    BurroughHolder B;
                    Generator.active.GetBlock(new Generator.Coord(0,0), out B);
                    if(B.CreatedBlock != null)
                    {
                        _instance = B.CreatedBlock.Instance;
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Stored squared so it can be compared with sqrMagnitude without a square root: 75 units
        /// becomes 5625.
        /// </summary>
        private const float RespawnRange = 75f * 75f;
        public void Update()
        {
            // Iterates backwards so RemoveAt does not skip the next item.
            for(int i = Items.Count-1; i >= 0; i--)
            {
                Items[i].TimeLeft = Mathf.Max(Items[i].TimeLeft - Time.deltaTime, 0f);
                if (Items[i].TimeLeft == 0f)
                {
                    if (Respawn(Items[i]))
                    {
                        Items.RemoveAt(i);
                    }
                }
            }
        }
        public void Add(int ID, Vector3 position)
        {
            // Duplicate IDs are ignored, so an item already waiting keeps its original timer.
            if (Contains(ID))
                return;
            Items.Add(new RespawnItem(ID, position));
        }
        bool Contains(int ID)
        {
            for(int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ID == ID)
                    return true;
            }
            return false;
        }
        bool Respawn(RespawnItem item)
        {
            bool CanSpawn = true;
            foreach(PlayerController P in self.Players)
            {
                CanSpawn = CanSpawn && (P.position - item.position).sqrMagnitude > RespawnRange;
            }
            // The item leaves the queue whenever the players are far enough away. If the instance
            // is missing or the ID is outside Cors, nothing respawns.
            if (CanSpawn && Instance != null)
            {
                if (Instance.Cors.Length > item.ID)
                    Instance.Cors[item.ID].RemoteCall("Respawn");
            }
            return CanSpawn;
        }
        List<RespawnItem> Items = new List<RespawnItem>();
    }

    [System.Serializable]
    public class EnvironmentData
    {
        /// <summary>
        /// Read from the group's SharedData under the JSON key "s"; SetData seeds the shared Random
        /// with it.
        /// </summary>
        [JsonProperty("s")]
        public int Seed;
    }
    [System.Serializable]
    public class PlayerData
    {
        /// <summary>
        /// Read from each member's Data under the keys "c" and "n".
        /// </summary>
        [JsonProperty("c")]
        public int CharacterID;
        [JsonProperty("n")]
        public string Name;
    }
}
