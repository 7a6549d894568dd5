/*
 * Exercises the game's small shared building blocks without a scene: the object pool, name-keyed
 * messages sent directly or by range, scaled game time, timed input paths and plane culling of
 * bounds. Each test builds its own inputs and checks the results straight away. Two pieces of
 * static state are touched: the global messenger, which stops reaching a listener once it is
 * disabled, and the game time scale, which a finally block puts back to 1.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using Xunit;

/// <summary>
/// The pieces every part of the game rests on: pools, messages, game time, paths and bounds.
/// </summary>
public class GameCommonTests
{
    /// <summary>
    /// Counts OnPopFromPool calls, so the pool test can check that the hook runs once per take and
    /// not on give-back.
    /// </summary>
    private class Counted : PoolItem
    {
        public int pops;

        public override void OnPopFromPool()
        {
            this.pops++;
        }
    }

    private class Listener : IMessenger
    {
        public Listener(string name, Vector3 position)
        {
            this.name = name;
            this.position = position;
            this.messenger = new Messenger(this);
        }

        public string name { get; }
        public Vector3 position { get; }
        public Messenger messenger { get; }
    }

    [Fact]
    public void AnItemGivenBackToItsPoolIsTakenAgain()
    {
        var pool = new Pool<Counted>();
        var item = new Counted { OwningPool = pool };
        Assert.Null(pool.GetNext());

        // Giving the item back goes through its OwningPool. IsPooled stays true until the pool
        // hands the item out again.
        item.PoolObject();
        Assert.True(item.IsPooled);
        Assert.Same(item, pool.GetNext());
        Assert.False(item.IsPooled);
        // The pop hook ran exactly once, and the pool is empty again, so each give-back yields
        // only one take.
        Assert.Equal(1, item.pops);
        Assert.Null(pool.GetNext());
    }

    [Fact]
    public void MessagesReachTheHandlerOfTheirNameAndOnlyTheListenersInRange()
    {
        var sender = new Listener("sender", Vector3.zero);
        var near = new Listener("near", new Vector3(3, 0, 0));
        var far = new Listener("far", new Vector3(30, 0, 0));
        var heard = new List<string>();
        foreach (var listener in new[] { sender, near, far })
        {
            var l = listener;
            l.messenger.AddRecieveEvent("RecieveDamage", (from, data) => heard.Add(l.name + " hurt by " + from.name + " " + data.Get<string>("DamageType")));
            l.messenger.AddRecieveEvent("RecieveCoins", (from, data) => heard.Add(l.name + " got " + data.Get<int>("Amount")));
            l.messenger.OnEnable();
        }

        // A direct send reaches far at 30 units, so range plays no part in SendEvent.
        sender.messenger.SendEvent(far, Messenger.Events.RecieveCoins.Build(2, 0));
        // A radius of 5 about the origin takes in near at 3 units and leaves out far at 30. The
        // expected list has no sender entry, so the sender does not hear its own ranged message.
        Messenger.Global.SendMessageInRange(Vector3.zero, 5, sender, Messenger.Events.RecieveDamage.Build(1, Vector3.zero, 5, 10, "Explosion"));
        far.messenger.OnDisable();
        near.messenger.OnDisable();
        // With near and far disabled, a radius of 100 would reach all three, yet nothing is added:
        // disabled listeners drop out and the sender still hears nothing.
        Messenger.Global.SendMessageInRange(Vector3.zero, 100, sender, Messenger.Events.RecieveDamage.Build(1, "Collide"));
        sender.messenger.OnDisable();

        Assert.Equal(new[] { "far got 2", "near hurt by sender Explosion" }, heard);
        Assert.Equal(sender, Messenger.Events.Tools.ExtractFirstSender(new EasyDictionary(), sender));
        Assert.Equal(near, Messenger.Events.Tools.ExtractFirstSender(new EasyDictionary { { "Source", near } }, sender));
    }

    [Fact]
    public void PausingStopsGameTimeButNotThePlayersOwnScale()
    {
        Frames.Step();
        System.Threading.Thread.Sleep(20);
        Frames.Step();
        TimeController.Game_TimeScale = 0;
        try
        {
            Assert.True(Time.deltaTime > 0);
            Assert.Equal(0, TimeController.GameTime);
            Assert.Equal(0, TimeController.PlayerTime);
            Assert.Equal(0, TimeController.AITime);
            // A game scale of 0 zeroes every scaled clock, but DeltaTime with an explicit scale of
            // 1 still returns the raw frame time.
            Assert.Equal(Time.deltaTime, TimeController.DeltaTime(1));
        }
        finally
        {
            TimeController.Game_TimeScale = 1;
        }
    }

    [Fact]
    public void AnInputPathTurnsThenWaits()
    {
        var path = new InputPath { fullPath = new[] { new InputPath.PathAction { rotationAngle = 90, rotationTime = 0.5f, waitTime = 1 } } };
        // The total time is the turn plus the wait: 0.5 + 1 = 1.5.
        Assert.Equal(1.5f, path.totalTime);

        // At 0.25 s the turn is half done, 90 × 0.25 / 0.5 = 45 degrees, measured through the dot
        // product with forward to 3 decimals.
        var turned = path.GetNextInput(Vector3.forward, 0.25f, 0.25f);
        Assert.Equal(45, System.Math.Acos(Vector3.Dot(Vector3.forward, turned.normalized)) * Mathf.Rad2Deg, 3);
        // At 1 s the path is in its wait and at 2 s it is past its end. Both give forward,
        // unturned.
        Assert.Equal(Vector3.forward, path.GetNextInput(Vector3.forward, 1, 0.25f));
        Assert.Equal(Vector3.forward, path.GetNextInput(Vector3.forward, 2, 0.25f));
    }

    [Fact]
    public void BoundsOutsideAnyPlaneAreCulled()
    {
        // Together the planes keep x between -10 and 10: the first faces +x through -10, the
        // second faces -x through +10.
        var planes = new NativeArray<Plane>(new[] { new Plane(Vector3.right, new Vector3(-10, 0, 0)), new Plane(-Vector3.right, new Vector3(10, 0, 0)) }, Allocator.Temp);
        Assert.True(BoundsTest.Evaluate(ref planes, new Bounds(Vector3.zero, Vector3.one)));
        // Size 4 about x = 10 spans 8 to 12, across the second plane, so it straddles the plane
        // and is kept.
        Assert.True(BoundsTest.Evaluate(ref planes, new Bounds(new Vector3(10, 0, 0), Vector3.one * 4)));
        Assert.False(BoundsTest.Evaluate(ref planes, new Bounds(new Vector3(20, 0, 0), Vector3.one)));
        var min = new Vector3(9, 0, 0);
        var max = new Vector3(11, 1, 1);
        Assert.Equal(BoundsTest.TestPlanesResults.Intersect, BoundsTest.TestPlanesAABBInternalFast(ref planes, ref min, ref max, true));
        var none = new NativeArray<Plane>(0, Allocator.Temp);
        // With no planes at all, Evaluate reports false.
        Assert.False(BoundsTest.Evaluate(ref none, new Bounds(Vector3.zero, Vector3.one)));
    }
}
