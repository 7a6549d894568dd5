using System;
using System.IO;
using Norvelia.Core.Client.Modules;
using UnityEngine;
using Xunit;

/// <summary>
/// The SDK as the game starts it: Init under the engine's frame loop, against the stand-in server.
/// </summary>
public class SdkTests : IDisposable
{
    public SdkTests()
    {
        var data = Path.Combine(Path.GetTempPath(), "norvelia-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("NORVELIA_PERSISTENT_DATA", data);
        PlayerPrefs.Reload();
        Frames.Boot();
    }

    public void Dispose()
    {
        Norvelia.Manager.Shutdown();
        Frames.Quit();
    }

    [Fact]
    public void InitLoadsEveryModuleThenShutdownCallsBack()
    {
        bool ready = false;
        Norvelia.Manager.Init(() => ready = true);
        Frames.Step();

        Assert.True(ready);
        Assert.True(Norvelia.Manager.Initialized);
        Assert.Equal("norvelia", Manager.Settings.ApplicationId);
        foreach (Modules type in Enum.GetValues<Modules>())
        {
            Assert.NotEmpty(Norvelia.Manager.GetModules(type));
        }

        bool done = false;
        Norvelia.Manager.Shutdown(() => done = true);
        Frames.Step();
        Assert.True(done);
        Assert.False(Norvelia.Manager.Initialized);
        Assert.Null(Manager.instance);
    }
}
