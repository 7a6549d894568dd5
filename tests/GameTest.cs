using System;
using System.Collections.Generic;
using Shatter;
using UnityEngine;

/// <summary>
/// A single-player game scene of the tests' own, with its data in a folder of its own; the
/// buildings a test makes are taken down after it.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly List<BasicController> buildings = new List<BasicController>();

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("NORVELIA_PERSISTENT_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norvelia-tests-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("NORVELIA_SCENE", "Test");
        PlayerPrefs.Reload();
        Frames.Boot();
        EventBroadcaster.active = new EventBroadcaster.SinglePlayerBroadcaster();
    }

    protected T Built<T>(T building) where T : BasicController
    {
        this.buildings.Add(building);
        return building;
    }

    public void Dispose()
    {
        this.buildings.ForEach(b => b.Destroy());
        Generator.active?.Dispose();
        Frames.UnloadScene();
        Player.Local = null;
    }
}
