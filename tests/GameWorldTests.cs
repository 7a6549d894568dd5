/*
 * Exercises the world generators, the viewer, the older building component, the bots and the three
 * abilities by building small scenes in code and asserting on positions, meshes and counts. Frames
 * are advanced with Frames.Step, Frames.Run and Frames.RunUntil. Buildings made through Building
 * go into the base class's list, so they are destroyed when the test is disposed. Ability prefabs
 * are registered under their resource paths just before the ability starts. Bots come from Bot,
 * which replaces the active broadcaster with the arena's. WithPersonality swaps in temporary bot
 * settings and puts the loaded asset back in a finally block, even when the body throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shatter;
using Shatter.Chunks.Properties;
using UnityEngine;
using Xunit;

/// <summary>
/// The world drivers, the older building component, bots' personalities and the three abilities.
/// </summary>
public class GameWorldTests : GameTest
{
    /// <summary>
    /// Passing the controller through Built records it, so Dispose destroys it after the test. Its
    /// definition comes from GameCoreTests.Building for the same path, and it is placed by a pure
    /// translation to at.
    /// </summary>
    private BasicController Building(string path, Vector3 at)
    {
        return this.Built(new BasicController(GameCoreTests.Reference(path), 0, GameCoreTests.Building(path, 0, Vector3.zero, Vector3.up), Matrix4x4.Translate(at)));
    }

    /// <summary>
    /// The buffer is sized by FileSize before Serialize fills it. Serialize starts at index 0 and
    /// moves index forward through the ref argument.
    /// </summary>
    private static byte[] Bytes(Definition definition)
    {
        var bytes = new byte[definition.FileSize];
        int index = 0;
        definition.Serialize(bytes, ref index);
        return bytes;
    }

    [Fact]
    public void TheTutorialAndOpenWorldGeneratorsLoadTheirBlock()
    {
        // One tutorial block is prepared before the loop, and both drivers load it at coordinate
        // (0, 0).
        GameCoreTests.TutorialBlock();
        foreach (var driver in new[] { typeof(TutorialGenerator), typeof(OpenWorldGenerator) })
        {
            var host = new GameObject(driver.Name);
            host.AddComponent(driver);
            var generator = Generator.active;
            // The wait ends once no loaders remain. The assertion checks that this happened before
            // RunUntil gave up.
            Assert.True(Frames.RunUntil(() => generator.Loaders == 0));
            Assert.NotNull(generator.CurrentLoadedGrid[new Generator.Coord(0, 0)].CreatedBlock);
            // Destroying the host must clear Generator.active. The next line checks this, and the
            // second pass of the loop relies on it to start with no generator left from the first.
            UnityEngine.Object.DestroyImmediate(host);
            Assert.Null(Generator.active);
        }
    }

    [Fact]
    public void TheSubBlocksAroundTheLocalPlayerCreateTheirItems()
    {
        // The item definition is registered first, because the tutorial block on the next line
        // places it at (12, 0, 12).
        GameCoreTests.Building("Test/Item", 0, Vector3.zero);
        GameCoreTests.TutorialBlock("Test/Item", new Vector3(12, 0, 12));
        new GameObject("TutorialGenerator").AddComponent<TutorialGenerator>();
        var player = GameCoreTests.LocalPlayer(Vector3.zero);
        var block = Generator.active.CurrentLoadedGrid[new Generator.Coord(0, 0)];
        // The null-conditionals cover frames where the block or its instance does not exist yet.
        // The wait succeeds once the first Cors entry becomes a valid target while the player
        // stands at the origin.
        Assert.True(Frames.RunUntil(() => block.CreatedBlock?.Instance?.Cors[0].ValidTarget == true));
    }

    [Fact]
    public void TheMenuPatrolWalksFromNodeToNode()
    {
        // This is set before any component is added, so this test runs under the scene name Main
        // instead of the Test name set by the base constructor.
        Environment.SetEnvironmentVariable("NORVELIA_SCENE", "Main");
        GameCoreTests.TutorialBlock();
        new GameObject("TutorialGenerator").AddComponent<TutorialGenerator>();
        var patrol = new GameObject("Patrol").AddComponent<PatrolManager>();
        patrol.nodes.AddRange(new[] { new PNode { pos = new Vector3(0, 0, 0) }, new PNode { pos = new Vector3(0, 0, 30) } });
        // The link is created only for its effect on the two nodes, which lie 30 units apart along
        // z.
        new PLink(patrol.nodes[0], patrol.nodes[1]);
        var player = GameCoreTests.LocalPlayer(Vector3.zero);
        player.Player.Anim = player.gameObject.AddComponent<Animator>();
        Assert.True(Frames.RunUntil(() => player.GetComponent<PlayerPather>() != null));

        var seen = new List<float>();
        // The condition never holds, so this only samples the player's z each frame until the
        // limit of 3 runs out. Its result is ignored.
        Frames.RunUntil(() => { seen.Add(player.position.z); return false; }, 3);
        // Allowing a thousandth of slack at each end, the player must never leave the segment
        // between the two nodes.
        Assert.All(seen, z => Assert.InRange(z, -1e-3f, 30.001f));
        int far = seen.FindIndex(z => z > 29);
        // The first sample past 29 must not be the first sample overall, and a later sample must
        // drop under 2. Together these mean the player reached the far node and walked back.
        Assert.True(far > 0 && seen.Skip(far).Any(z => z < 2));
    }

    [Fact]
    public void TheViewerBuildsADefinitionsMeshAndTakesItApart()
    {
        var definition = GameCoreTests.Building("Test/Viewed", 0, new Vector3(2, 0, 0), new Vector3(2, 1, 0));
        var viewer = new GameObject("Viewer").AddComponent<Viewer>();
        var bytes = Bytes(definition);
        // LoadBytes reads from index and moves it forward, so index starts at 0 here and is reset
        // again before the same bytes are parsed a second time.
        int index = 0;
        viewer.LoadBytes(bytes, ref index);
        var mesh = viewer.GetComponent<MeshFilter>().sharedMesh;
        // The loaded definition must give a mesh of 8 vertices, with vertex 3 at (3, 1, 1).
        Assert.Equal(8, mesh.vertexCount);
        Assert.Equal(new Vector3(3, 1, 1), mesh.vertices[3]);

        // Taking the mesh apart by 0.5 moves vertex 3 from (3, 1, 1) to (5, 1, 1) and puts vertex
        // 7 at (5, 3, 1), as the next assertions require.
        viewer.TestTakeApart(0.5f);
        Assert.Equal(new Vector3(5, 1, 1), mesh.vertices[3]);
        Assert.Equal(new Vector3(5, 3, 1), mesh.vertices[7]);

        index = 0;
        var shared = new Definition(bytes, ref index);
        viewer.LoadDefinition(shared);
        // Turning the component off and on again runs its disable and enable path on a viewer that
        // was loaded from a Definition object.
        viewer.enabled = false;
        viewer.enabled = true;
        var second = new GameObject("Second").AddComponent<Viewer>();
        second.LoadDefinition(shared);
        // Two viewers loaded from one Definition must each get their own mesh. Otherwise taking
        // one apart would also move the other's vertices.
        Assert.NotSame(viewer.GetComponent<MeshFilter>().sharedMesh, second.GetComponent<MeshFilter>().sharedMesh);
        UnityEngine.Object.DestroyImmediate(viewer.gameObject);
    }

    /// <summary>
    /// A ranged building wakes in view and breaks what enters its trigger; an item link not yet
    /// woken takes a respawn call.
    /// </summary>
    [Fact]
    public void ARangedBuildingWakesInViewAndBreaksWhatEntersItsTrigger()
    {
        GameCoreTests.Building("Test/Ranged", 0, Vector3.zero);
        // The camera is tagged MainCamera and placed 20 units in front of the building, so the
        // building starts out in view.
        var camera = new GameObject("Camera", typeof(CameraRampage)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0.5f, 0.5f, -20);
        var building = new GameObject("Ranged");
        // The object is inactive while Reference is set. Unity defers Awake and OnEnable until the
        // object is activated, so by then the component already has its reference.
        building.SetActive(false);
        var ranged = building.AddComponent<CreateOnRangeShatter>();
        ranged.Reference = GameCoreTests.Reference("Test/Ranged");
        building.SetActive(true);
        Frames.Step();

        // CheckToggle reports that a toggle is due. Once DoToggle applies it, the collider is a
        // trigger and the mesh has distinct vertices 0 and 3.
        Assert.True(ranged.CheckToggle());
        ranged.DoToggle();
        Assert.True(ranged.GetComponent<BoxCollider>().isTrigger);
        var mesh = ranged.GetComponent<MeshFilter>().sharedMesh;
        Assert.NotEqual(mesh.vertices[0], mesh.vertices[3]);

        var visitor = new GameObject("Visitor", typeof(BoxCollider));
        visitor.transform.position = new Vector3(0.5f, 0.5f, 0.5f);
        // A box collider placed inside the trigger must break the building within the limit of 2,
        // which collapses vertices 0 and 3 onto one point.
        Assert.True(Frames.RunUntil(() => mesh.vertices[0] == mesh.vertices[3], 2));
        // Moving the camera 5000 units away puts the building out of view, and another toggle
        // becomes due.
        camera.transform.position = new Vector3(0, 0, 5000);
        Assert.True(ranged.CheckToggle());

        // The link covers a 1000-unit box but has not been woken. A Respawn call must leave it
        // without a valid target.
        var link = new DefinitionCollection.CreateOnRangeLink(GameCoreTests.Reference("Test/Ranged"), new Bounds(Vector3.zero, Vector3.one * 1000), Matrix4x4.identity, 1);
        link.RemoteCall("Respawn");
        Assert.False(link.ValidTarget);
        link.Clean();
    }

    [Fact]
    public void ABotsPersonalityPicksPathsByTheirWeights()
    {
        var settings = ScriptableObject.CreateInstance<BotSettings>();
        settings.communalInputPaths.Add(new InputPath { tag = "never", chooseOdds = 0 });
        settings.communalInputPaths.Add(new InputPath { tag = "shared", chooseOdds = 1 });
        var personality = new BotPersonality { uniquePaths = new[] { new InputPath { tag = "own", chooseOdds = 3 } } };
        personality.advanced.inputPathOddsMultiplier = 1;

        // With the multiplier at 1, the shared path has odds 1 and the unique path has odds 3. The
        // unique path should therefore take about 3 in 4 of the 400 picks, roughly 300, and the
        // allowed range is 240 to 360. A path with odds 0 must never be picked.
        var picks = Enumerable.Range(0, 400).Select(_ => personality.RetrieveInputPath(settings)).ToList();
        Assert.DoesNotContain(picks, p => p.tag == "never");
        int own = picks.Count(p => p.tag == null);
        Assert.InRange(own, 240, 360);
    }

    /// <summary>
    /// A bot, set up as the arena sets up its players.
    /// </summary>
    private static PlayerController Bot(Vector3 at, int seed)
    {
        // Each call replaces the broadcaster set by the base constructor, so every bot made after
        // this one also runs under the arena's broadcaster.
        EventBroadcaster.active = new ArenaController.NetBroad();
        var bot = new GameObject("Bot", typeof(CharacterController)).AddComponent<PlayerController>();
        bot.position = at;
        // Each bot gets its own fixed seed, which makes its random choices the same from run to
        // run.
        bot.SetupAsNet(new System.Random(seed));
        return bot;
    }

    /// <summary>
    /// Runs the body with the bots' settings holding only this personality and a path that goes
    /// straight on.
    /// </summary>
    private static void WithPersonality(BotPersonality personality, Action body)
    {
        // The loaded asset is kept here so the finally block can register it again after the body
        // has run.
        var shipped = Resources.Load<BotSettings>("Settings/Bots");
        var settings = ScriptableObject.CreateInstance<BotSettings>();
        settings.personalities.Add(personality);
        // This is the only communal path. It holds one action, with a rotation time of 1 and a
        // wait time of 10.
        settings.communalInputPaths.Add(new InputPath { fullPath = new[] { new InputPath.PathAction { rotationTime = 1, waitTime = 10 } } });
        Resources.Register("Settings/Bots", settings);
        try
        {
            body();
        }
        finally
        {
            Resources.Register("Settings/Bots", shipped);
        }
    }

    [Fact]
    public void BotsGoForABuildingInTheirSearchRangeAndBreakIt()
    {
        var tower = this.Building("Test/BotTower", Vector3.zero);
        // Three bots start 30 units from the tower, on three different sides of it.
        var bots = new[] { Bot(new Vector3(30, 0, 0), 1), Bot(new Vector3(-30, 0, 0), 2), Bot(new Vector3(0, 0, -30), 3) };
        var closest = bots.Select(b => float.MaxValue).ToArray();
        Assert.True(Frames.RunUntil(() =>
        {
            for (int i = 0; i < bots.Length; i++)
            {
                // The y component is zeroed, so only horizontal distance counts. Each bot keeps
                // the smallest distance it reached before the tower lost all its attached parts.
                closest[i] = Mathf.Min(closest[i], new Vector3(bots[i].position.x, 0, bots[i].position.z).magnitude);
            }
            return tower.instance.Instance.CountAttached() == 0;
        }, 5));
        // Every bot must have come within 10 units of the tower, not just the bot that broke it.
        Assert.All(closest, d => Assert.True(d < 10));
    }

    [Fact]
    public void ABotTurnsOnAPlayerInItsAggroRangeByItsRampageOdds()
    {
        // An initial aggro chance of 0 keeps the bot from turning on the player at first. The
        // first phase therefore expects it to move away, from z 8 to beyond z 12.
        var personality = new BotPersonality { playerAggroRange = 50, initialAggroOdds = 0 };
        personality.advanced.rampageAggroInitialOdds = 1;
        personality.advanced.rampagePerPlayerAggroOdds = AnimationCurve.Linear(0, 1, 1, 1);
        WithPersonality(personality, () =>
        {
            var player = GameCoreTests.LocalPlayer(Vector3.zero);
            var bot = Bot(new Vector3(0, 0, 8), 1);
            Frames.Run(20);
            Assert.True(bot.position.z > 12);

            // Once the bot is rampaging, the rampage odds of 1 and a per-player curve that stays
            // at 1 from 0 to 1 make it go for the player within 3 units.
            bot.props.IsRampaging = true;
            Assert.True(Frames.RunUntil(() => (bot.position - player.position).magnitude < 3, 3));
        });
    }

    [Fact]
    public void ADistractedBotFollowsItsPathInsteadOfTheBuilding()
    {
        this.Building("Test/Passed", new Vector3(0, 0, -20));
        // A distraction chance of 1, a fixed time of 10 and a reroll of 0 keep the bot on its
        // straight path. It passes z 10 instead of turning back to the building 20 units behind
        // it.
        var personality = new BotPersonality { distractionOdds = 1, distractionTimeMin = 10, distractionTimeMax = 10 };
        personality.advanced.distractionRerollMin = personality.advanced.distractionRerollMax = 0;
        WithPersonality(personality, () =>
        {
            var bot = Bot(Vector3.zero, 1);
            Frames.Run(30);
            Assert.True(bot.position.z > 10);
        });
    }

    [Fact]
    public void ABotWanderingTurnsBackAtTheEdgeOfTheWorld()
    {
        GameCoreTests.TutorialBlock();
        // Seed 7 generates one block at (0, 0), marked First. The wait lets it finish loading
        // before the bot appears.
        var generator = new Generator(7);
        generator.BeginLoadBlock(new Generator.BlockGenArgs { position = new Generator.Coord(0, 0), First = true });
        Assert.True(Frames.RunUntil(() => generator.Loaders == 0));
        WithPersonality(new BotPersonality(), () =>
        {
            var bot = Bot(new Vector3(0, 0, 250), 1);
            var seen = new List<float>();
            Frames.RunUntil(() => { seen.Add(bot.position.z); return false; }, 3);
            // The bot starts at z 250. It must get somewhere between 275 and 300, and its last
            // sample must be at least 10 below that peak, meaning it turned back.
            Assert.InRange(seen.Max(), 275, 300);
            Assert.True(seen.Last() < seen.Max() - 10);
        });
    }

    private static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name);
        // The prefab is deactivated before its components are added. Unity defers Awake on
        // inactive objects, so the components on the template itself never start.
        prefab.SetActive(false);
        foreach (var component in components)
        {
            prefab.AddComponent(component);
        }
        return prefab;
    }

    [Fact]
    public void TheRampageHammerBreaksWhatItTouchesAndShedsItsChunksUntilItsTimeIsUp()
    {
        var prefab = Prefab("HammerHead", typeof(BoxCollider), typeof(AnimationEventListener), typeof(HammerHeadController));
        var hammer = prefab.GetComponent<HammerHeadController>();
        // The chunking curve runs linearly from 0 at time 0 to 1 at time 1, and there are four
        // chunks for the hammer to shed.
        hammer.chunkingCurve = AnimationCurve.Linear(0, 0, 1, 1);
        hammer.impactPoint = prefab.transform;
        hammer.baseHammer = new GameObject("Base").transform;
        hammer.baseHammer.SetParent(prefab.transform);
        for (int i = 0; i < 4; i++)
        {
            var chunk = new GameObject("Chunk" + i);
            chunk.transform.SetParent(prefab.transform);
            hammer.chunks.Add(chunk);
        }
        Resources.Register("GameAssets/Prefabs/Abilities/HammerHead", prefab);
        var player = GameCoreTests.LocalPlayer(new Vector3(50, 0.5f, 50));
        // The player is given a large invulnerability value, so the player survives its own
        // ability.
        player.props.InVulnerable = 1000;

        player.BoomBlast(true);
        var swung = player.Player.Hammer;
        Assert.NotNull(swung);
        // The building goes at (49.5, 0, 49.5), right beside the player at (50, 0.5, 50), so the
        // swing reaches it.
        var building = this.Building("Test/Hammered", new Vector3(49.5f, 0, 49.5f));
        Assert.True(Frames.RunUntil(() => building.instance.Instance.CountAttached() == 0, 2));

        var listener = swung.GetComponent<AnimationEventListener>();
        var shown = new List<int>();
        // Each pass fires one Impact event, records how many chunks remain and then lets 30 frames
        // pass. The loop ends once the player no longer holds the hammer.
        while (player.Player.Hammer != null)
        {
            listener.Trigger(new AnimationEvent { stringParameter = "Impact" });
            shown.Add(swung.chunks.Count);
            Frames.Run(30);
        }
        Assert.Equal(4, shown.First());
        // The chunk count must start at 4, must never rise between consecutive impacts and must
        // end below 4. After that the list must be empty and the component disabled.
        Assert.True(shown.Zip(shown.Skip(1), (a, b) => a >= b).All(x => x));
        Assert.True(shown.Last() < 4);
        Assert.Empty(swung.chunks);
        Assert.False(swung.enabled);
    }

    [Fact]
    public void TheBoostShellBreaksWhatItTouches()
    {
        Resources.Register("GameAssets/Prefabs/Abilities/BoostShell", Prefab("BoostShell", typeof(BoxCollider), typeof(BoostShell)));
        var player = GameCoreTests.LocalPlayer(new Vector3(-50, 0.5f, 50));
        player.props.InVulnerable = 1000;
        player.Player.StartAbility("SpeedBoost");
        Assert.NotNull(player.Player.Shell);

        // The building sits half a unit from the player on x and z, inside the reach of the shell.
        var building = this.Building("Test/Boosted", new Vector3(-50.5f, 0, 49.5f));
        Assert.True(Frames.RunUntil(() => building.instance.Instance.CountAttached() == 0, 2));
    }

    /// <summary>
    /// This gives the test a sender that is not a player, so coins can be given to the player
    /// through its messenger.
    /// </summary>
    private class Giver : IMessenger
    {
        public Giver()
        {
            this.messenger = new Messenger(this);
        }

        public string name => "giver";
        public Vector3 position => Vector3.zero;
        public Messenger messenger { get; }
    }

    [Fact]
    public void TheMagnetFillsItsPileAsCoinsComeAndEmptiesItAtTheEnd()
    {
        var prefab = Prefab("CoinMagnet", typeof(MagnetController));
        // The pile shows at most 3 coins, and each coin hides after a delay of 0.01 to 0.02.
        var layer = new MagnetController.CoinLayer { maxCoins = 3, AppearanceCurve = AnimationCurve.Linear(0, 0, 1, 1), coinHideDelayMin = 0.01f, coinHideDelayMax = 0.02f };
        layer.coins = Enumerable.Range(0, 3).Select(i => new GameObject("Coin" + i)).ToArray();
        foreach (var coin in layer.coins)
        {
            coin.transform.SetParent(prefab.transform);
        }
        prefab.GetComponent<MagnetController>().Layers = new[] { layer };
        Resources.Register("GameAssets/Prefabs/Abilities/CoinMagnet", prefab);
        var player = GameCoreTests.LocalPlayer(new Vector3(0, 0.5f, -50));
        player.Player.StartAbility("CoinMagnet");
        var pile = player.Player.Magnet;
        // One frame lets the magnet set up its layer, and then no coin may be visible yet.
        Frames.Step();
        Func<int> shown = () => pile.Layers[0].coins.Count(c => c.activeSelf);
        Assert.Equal(0, shown());

        // The coin is placed 15 units along x from the player, and its chunk flies as a coin.
        var drawn = this.Built(new CoinController(GameCoreTests.Reference("Test/MagnetCoin"), new CoinPlaceholder { Coin = GameCoreTests.Building("Test/MagnetCoin", 0, new PropertyFly { id = Property.ID.Array, Type = PropertyFly.FlyType.Coin }, Vector3.zero) }, 1, Matrix4x4.Translate(new Vector3(15, 0, -50))));
        Assert.True(Frames.RunUntil(() => player.props.Coins == 1, 2));
        Assert.Equal(1, shown());
        var chunk = drawn.instance.Instance.Nodes[0];
        // Once the coin has been collected, its chunk must be drawn in until its x falls below 5,
        // starting from 15.
        Assert.True(Frames.RunUntil(() => chunk.World.GetPosition().x < 5, 4));

        var giver = new Giver();
        giver.messenger.SendEvent(player, Messenger.Events.RecieveCoins.Build(2, 0));
        // Receiving 2 more coins brings the total to 3, the layer's maximum. All three coins must
        // show at once, with no frame in between.
        Assert.Equal(3, shown());

        player.props.AbilityEndLocal(false);
        // Ending the ability must hide every coin in the pile within the limit of 2.
        Assert.True(Frames.RunUntil(() => shown() == 0, 2));
    }
}
