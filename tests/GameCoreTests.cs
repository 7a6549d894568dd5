/*
 * Drives the game core end to end from data the tests write themselves: buildings serialized into
 * byte assets and registered as resources, a synthetic height map and layout for the tutorial
 * block, and game objects assembled in place of prefabs. Shared builders produce references,
 * buildings, the local player with its camera and score popup, and the tutorial block. The tests
 * then step frames and watch chunks detach and fall, coins and ability boxes pay out, players
 * collide and respawn, the generator answer queries, bots steer and an arena play a full round.
 * The log sink and ability odds are restored in finally blocks, and the active menu is cleared at
 * the end of the tests that set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvelia.Core.Shared.Models.Client;
using Shatter;
using Shatter.Chunks;
using Shatter.Chunks.Properties;
using UnityEngine;
using Xunit;

/// <summary>
/// The game core on inputs the tests make: buildings written by the project's serializers, a
/// height map, and objects built in place of the scene's prefabs.
/// </summary>
public class GameCoreTests : GameTest
{
    /// <summary>
    /// Builds a weak reference by writing the path twice, back to back, into a buffer sized for two
    /// copies, then reading from index 0. Include advances index past each copy, which is why it is
    /// reset before the read.
    /// </summary>
    public static global::WeakReference Reference(string path)
    {
        var bytes = new byte[Converter.SizeOf_string(path) * 2];
        int index = 0;
        bytes.Include(path, ref index);
        bytes.Include(path, ref index);
        index = 0;
        return new global::WeakReference(bytes, ref index);
    }

    /// <summary>
    /// A building of unit cubes at the given places, whose chunks drop when they detach, written
    /// and loaded as the game loads one; scorePerChunk rides in its definition-wide override.
    /// </summary>
    public static Definition Building(string path, float scorePerChunk, params Vector3[] cubes)
    {
        return Building(path, scorePerChunk, null, cubes);
    }

    /// <summary>
    /// The same, with a property every chunk also gets when it detaches.
    /// </summary>
    public static Definition Building(string path, float scorePerChunk, Property always, params Vector3[] cubes)
    {
        var config = new Config(cubes.Select(c => ShatterDataTests.Cube(c, new Color32(200, 10, 10, 255))).ToArray());
        var onDetach = new PropertyOnDetach();
        ((PropertyArray)onDetach.Default).Add(new PropertyFly { id = Property.ID.Array, Type = PropertyFly.FlyType.Drop });
        if (always != null)
        {
            ((PropertyArray)onDetach.Always).Add(always);
        }
        config.DefaultProperties.Add(onDetach);
        var configBytes = new byte[config.FileSize];
        int index = 0;
        config.Serialize(configBytes, ref index);
        // The config is registered under path + "_Config". The definition below points to it
        // through a reference and places it once at the origin, with no rotation and unit scale.
        Resources.Register(path + "_Config", new TextAsset(null, configBytes));

        var definition = new Definition(new[] { new Definition.ConfigInstance(Reference(path + "_Config"), Vector3.zero, Vector3.zero, Vector3.one) });
        var overall = new PropertyOverrides { Index = 255 };
        overall.property.Add(new Property_Float(Property.ID.ScorePerChunk, scorePerChunk));
        // The overrides are serialized straight after the definition in the same buffer, so the
        // buffer is sized as the sum of both FileSize values. Between the two, the last byte the
        // definition wrote is set to 1.
        var bytes = new byte[definition.FileSize + overall.FileSize];
        index = 0;
        definition.Serialize(bytes, ref index);
        bytes[index - 1] = 1;
        overall.Serialize(bytes, ref index);
        Resources.Register(path, new TextAsset(null, bytes));
        // Loading through a reference to the registered path returns the definition as read back
        // from these bytes, not an object built in memory.
        return (Definition)global::WeakReference.getObject<IDeserialize>(Reference(path));
    }

    /// <summary>
    /// The local player with a small collision box, and the camera that follows it.
    /// </summary>
    public static PlayerController LocalPlayer(Vector3 at)
    {
        new GameObject("Camera", typeof(CameraRampage)) { tag = "MainCamera" };
        GameServicesTests.ScoreHandlePrefab();
        var body = new GameObject("Player", typeof(CharacterController));
        // The body starts at (1000, 0, 1000) and is moved to its place only after a frame has run
        // and its collision box has been shrunk to 0.3.
        body.transform.position = new Vector3(1000, 0, 1000);
        var player = body.AddComponent<PlayerController>();
        Frames.Step();
        player.BaseCollision.CollisionScale = Vector3.one * 0.3f;
        // The target is lowered by 0.3, the same amount as the collision scale. For example, a
        // target of (0.5, 1.5, 0.5) puts the player at y 1.2.
        player.position = at - Vector3.up * 0.3f;
        return player;
    }

    [Fact]
    public void AHitChunkDetachesTheOnesAboveFallAndTheScoreReachesThePlayer()
    {
        // Three unit cubes are stacked at y 0, 1 and 2, worth 10 score per chunk. Only the bottom
        // one, index 0, is a support chunk.
        var tower = this.Built(new BasicController(Reference("Test/Tower"), 0, Building("Test/Tower", 10, new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 2, 0)), Matrix4x4.identity));
        var nodes = tower.instance.Instance.Nodes;
        Assert.Equal(new List<int> { 0 }, tower.instance.Instance.Base.SupportChunks);
        Assert.All(nodes, n => Assert.True(n.enabled));

        // The player is put at the middle cube, and RunUntil waits for that node to leave
        // Attached.
        var player = LocalPlayer(new Vector3(0.5f, 1.5f, 0.5f));
        float topStart = nodes[2].World.GetPosition().y;
        Assert.True(Frames.RunUntil(() => nodes[1].mExistance != Definition.NodeInfo.Existance.Attached, 3));
        player.position = new Vector3(100, 0, 100);
        Frames.Run(20);

        // The base stays, while the top cube is Free and lower than before. The score is 10, one
        // chunk's worth, even though two chunks left the tower.
        Assert.Equal(Definition.NodeInfo.Existance.Attached, nodes[0].mExistance);
        Assert.Equal(Definition.NodeInfo.Existance.Free, nodes[2].mExistance);
        Assert.True(nodes[2].World.GetPosition().y < topStart);
        Assert.Equal(1, tower.instance.Instance.CountAttached());
        Assert.Equal(10, player.Score);
    }

    [Fact]
    public void ACoinTouchedGivesOneCoin()
    {
        this.Built(new CoinController(Reference("Test/CoinShape"), new CoinPlaceholder { Coin = Building("Test/CoinShape", 0, Vector3.zero) }, 1, Matrix4x4.Translate(new Vector3(0, 0, 30))));
        var player = LocalPlayer(new Vector3(0.5f, 0.5f, 30.5f));
        int before = SaveData.Coins;

        // Five more frames after the first coin leave the count at 1, so touching the coin pays
        // once, and the saved total rises by that same 1.
        Assert.True(Frames.RunUntil(() => player.props.Coins == 1, 3));
        Frames.Run(5);
        Assert.Equal(1, player.props.Coins);
        Assert.Equal(before + 1, SaveData.Coins);
    }

    [Fact]
    public void AnAbilityBoxBrokenGivesAnAbilityAndShowsItsBannerButNotWhenABlastOpensIt()
    {
        var placeholder = new AbilityBoxPlaceholder { Box = Building("Test/BoxShape", 0, Vector3.zero) };
        this.Built(new AbilityBoxController(Reference("Test/BoxShape"), placeholder, 2, Matrix4x4.Translate(new Vector3(-20, 0, 0))));
        // BoomBlast breaks the box 5 units away at x = -60. The box at -20 is 35 units away.
        var blasted = this.Built(new AbilityBoxController(Reference("Test/BoxShape"), placeholder, 3, Matrix4x4.Translate(new Vector3(-60, 0, 0))));
        var player = LocalPlayer(new Vector3(-55, 0.5f, 0.5f));
        player.BoomBlast();
        Frames.Run(3);
        Assert.NotEqual(Definition.NodeInfo.Existance.Attached, blasted.instance.Instance.Nodes[0].mExistance);
        // A box opened by a blast grants no ability and adds nothing to the rampage meter.
        Assert.Null(player.Player.ActiveAbility);
        Assert.Equal(0, player.props.RampageMeterTotal);

        var lines = new List<string>();
        var console = Debug.Logged;
        // Log lines are captured so the banner text can be found. The static ability odds are set
        // so that Rampage is the only pick. Both are restored in finally because later tests share
        // them.
        Debug.Logged = (type, text) => lines.Add(text);
        var odds = AbilityBoxPlaceholder.randomAbilityPool.Select(p => p.chooseOdds).ToArray();
        try
        {
            foreach (var p in AbilityBoxPlaceholder.randomAbilityPool)
                p.chooseOdds = p.ability == AbilityBoxPlaceholder.PowerUpAbility.Rampage ? 1 : 0;
            // The player now walks into the untouched box at x = -20, whose break must either
            // start an ability or fill the meter.
            player.position = new Vector3(-19.5f, 0.2f, 0.5f);
            Assert.True(Frames.RunUntil(() => player.Player.ActiveAbility != null || player.props.RampageMeterTotal > 0, 3));
        }
        finally
        {
            Debug.Logged = console;
            for (int i = 0; i < odds.Length; i++)
                AbilityBoxPlaceholder.randomAbilityPool[i].chooseOdds = odds[i];
        }
        Assert.Contains("Banner: Rampage!", lines);
    }

    [Fact]
    public void APlayerRunningIntoAnotherHurtsItAndTheHudShowsItWholeAfterItsRespawn()
    {
        new GameObject("Pad").AddComponent<Forward>();
        var hud = new GameObject("Hud").AddComponent<Hud>();
        GameMenuInstance.active = hud;
        var player = LocalPlayer(new Vector3(0, 0, 100));
        EventBroadcaster.active = new ArenaController.NetBroad();
        var other = new GameObject("Other", typeof(CharacterController)).AddComponent<PlayerController>();
        // The other player stands 5 units ahead along z, the direction in which the Forward input
        // drives the local player.
        other.position = new Vector3(0, 0, 105);
        other.SetupAsNet(new System.Random(3));
        // At speed 0 it stays put, and with 1 health it can be knocked down to 0.
        other.Player.BaseSpeed = 0;
        other.props.Health = 1;

        Func<IEnumerable<int>> shown = () => hud.health.Where(h => h.Item1 == other).Select(h => h.Item2);
        Assert.True(Frames.RunUntil(() => shown().Count() == 2, 3));
        // The HUD saw exactly two health reports for it: 0 when it was hit, then MaxHealth after
        // its respawn, by which time it can be hurt again.
        Assert.Equal(new[] { 0, Player.MaxHealth }, shown());
        Assert.True(other.Player.isVulnerable);
        GameMenuInstance.active = null;
    }

    private class Forward : GameInput
    {
        public override Vector3 getMovement(Matrix4x4 camera)
        {
            return Vector3.forward;
        }
    }

    private class Hud : MonoBehaviour, IRecievePlayerStatus
    {
        public int finished;
        public void EnableRampageMeter(IHavePlayer player) { }
        public void SetCurrentScore(IHavePlayer player, float score) { }
        public void SetRampageMeter(IHavePlayer player, float ratio) { }
        public void SetCoins(IHavePlayer player, int coins) { }
        public void SetAbilityTimer(IHavePlayer player, float time, int colorMod) { }
        public readonly List<(IHavePlayer, int)> health = new List<(IHavePlayer, int)>();
        public void OnHealthUpdated(IHavePlayer player, int Health) { this.health.Add((player, Health)); }
        public void TryShock(Vector3 pos, float magnitude) { }
        public void ToggleLoad(bool open) { }
        public void Finish() { this.finished++; }
    }

    /// <summary>
    /// The tutorial block: its layout with start positions (and the item at the path given, at
    /// itemAt), its prefab and a height map of 600 x 600 cells whose height is x / 10 + y / 1000.
    /// </summary>
    public static void TutorialBlock(string item = null, Vector3 itemAt = default)
    {
        // With no item, the layout has no items and no references. With one, a single item with
        // unit bounds sits at itemAt.
        var items = item == null ? new DefinitionCollection.Item[0] : new[] { new DefinitionCollection.Item { bounds = new Bounds(Vector3.zero, Vector3.one), TRS = Matrix4x4.Translate(itemAt) } };
        var layout = new DefinitionCollection { StartPosition = new[] { new Vector3(10, 0, 0), new Vector3(0, 0, 20) }, Items = items, ItemReferences = item == null ? new global::WeakReference[0] : new[] { Reference(item) }, Groups = new DefinitionCollection.Group[0] };
        var bytes = new byte[layout.FileSize];
        int index = 0;
        layout.Serialize(bytes, ref index);
        // The key carries the item path, so each item gets its own layout asset. With no item, the
        // key is the bare prefix.
        Resources.Register("Test/TutorialLayout" + item, new TextAsset(null, bytes));
        var prefab = new GameObject("Burrough_Tutorial");
        // Kept inactive so the Burrough component has its Reference, marked as a Collection,
        // before it wakes.
        prefab.SetActive(false);
        var reference = Reference("Test/TutorialLayout" + item);
        reference.type = global::WeakReference.Type.Collection;
        prefab.AddComponent<Burrough>().Reference = reference;
        Resources.Register("GameAssets/Prefabs/Burroughs/Burrough_Tutorial", prefab);

        var heights = new System.IO.MemoryStream();
        var writer = new System.IO.BinaryWriter(heights);
        // Heights are written as 4-byte floats with x in the outer loop, so cell (x, y) is float
        // number x × 600 + y, and there are 360,000 floats in all.
        for (int x = 0; x < 600; x++)
        {
            for (int y = 0; y < 600; y++)
            {
                writer.Write(x / 10f + y / 1000f);
            }
        }
        Resources.Register("Cache/HeightMap/Burrough_Tutorial", new TextAsset(null, heights.ToArray()));
    }

    [Fact]
    public void TheGeneratorAnswersHeightsAndWalkabilityAndHandsOutStartPositions()
    {
        TutorialBlock();
        var generator = new Generator(7);
        generator.BeginLoadBlock(new Generator.BlockGenArgs { position = new Generator.Coord(0, 0), First = true });
        Assert.True(Frames.RunUntil(() => generator.Loaders == 0));

        // The expected 30.3 is a height the map holds, for example at cell (300, 300), the middle
        // of the grid: 300 / 10 + 300 / 1000 = 30.3.
        Assert.Equal(30.3f, generator.getHeight(Vector3.zero), 3);
        Assert.Equal(-76f, generator.getHeight(new Vector3(1000, 0, 0)));
        Assert.True(generator.getNode(Vector3.zero).walkable);
        // Marking a 10-unit box about the origin unwalkable flips the node there, while a node 50
        // units away on x and z stays walkable.
        generator.MarkBounds(new Bounds(Vector3.zero, new Vector3(10, 10, 10)), false, false);
        Assert.False(generator.getNode(Vector3.zero).walkable);
        Assert.True(generator.getNode(new Vector3(50, 0, 50)).walkable);

        var start = generator.ClaimStartPosition();
        Assert.True((start - new Vector3(0, 0, 10)).magnitude < 1e-3f, start.ToString());
    }

    [Fact]
    public void APlayerMovesWithItsInputAndABotsLogicSteersIt()
    {
        new GameObject("Pad").AddComponent<Forward>();
        var player = LocalPlayer(new Vector3(0, 0, 300));
        var from = player.position;
        Frames.Run(10);
        Assert.True(player.position.z - from.z > 1, player.position.ToString());
        Assert.True(Mathf.Abs(player.position.x - from.x) < 1e-3f);

        EventBroadcaster.active = new ArenaController.NetBroad();
        var bot = new GameObject("Bot", typeof(CharacterController)).AddComponent<PlayerController>();
        bot.position = new Vector3(300, 0, 300);
        bot.SetupAsNet(new System.Random(3));
        var headings = new List<Vector3>();
        for (int i = 0; i < 30; i++)
        {
            var before = bot.position;
            // There are thirty samples of 4 frames each. A normalized zero move has length 0, so a
            // sqrMagnitude over 0.5 means the bot moved in every sample. More than one distinct
            // heading means it turned.
            Frames.Run(4);
            headings.Add((bot.position - before).normalized);
        }
        Assert.Contains(bot.Name, new[] { "Rex", "Kaiju", "Stomper", "Crusher" });
        Assert.All(headings, h => Assert.True(h.sqrMagnitude > 0.5f));
        Assert.True(headings.Distinct().Count() > 1);
    }

    [Fact]
    public void AnArenaSpawnsItsPlayersFromTheGroupAndPlaysTheRoundToItsEnd()
    {
        var prefab = new GameObject("OmniPlayer");
        prefab.SetActive(false);
        prefab.AddComponent<CharacterController>();
        prefab.AddComponent<PlayerController>();
        Resources.Register("GameAssets/Prefabs/Players/OmniPlayer", prefab);
        var hud = new GameObject("Hud").AddComponent<Hud>();
        GameMenuInstance.active = hud;
        new Generator(1);
        var arena = new GameObject("Arena").AddComponent<ArenaController>();
        var group = new GroupModel { Id = "g1", SharedData = "{\"s\":5}", Members = new List<GroupMemberModel> { new GroupMemberModel { Id = "me", Data = "{\"c\":3,\"n\":\"Ada\"}" } } };

        // A single group member yields 9 players in all. The first is the local one, named from
        // the member data, and every player is owned by that member's id.
        arena.SetData(group, "me");
        Assert.Equal(9, arena.Players.Count);
        Assert.Equal("Ada", arena.Players[0].Name);
        Assert.True(arena.Players[0].isLocalPlayer);
        Assert.Single(arena.Players, p => p.isLocalPlayer);
        Assert.All(arena.Players, p => Assert.Equal("me", p.CurrentOwner));

        arena.BeginGame();
        // Frames are stepped against the wall clock, sleeping 100 ms per step, until all 9 players
        // report Finish to the HUD or the round length plus 10 seconds has passed.
        var deadline = DateTime.Now.AddSeconds(arena.secondsPerRound + 10);
        while (hud.finished < 9 && DateTime.Now < deadline)
        {
            Frames.Step();
            System.Threading.Thread.Sleep(100);
        }
        Assert.Equal(9, hud.finished);
        Assert.Equal(0, arena.SecondsLeft);
        GameMenuInstance.active = null;
    }
}
