using System;
using System.IO;
using Norvelia.StandIn.Server;
using UnityEngine;
using Xunit;

/// <summary>
/// The program as the engine runs it, against the stand-in server on free ports of this machine,
/// with its data in a folder of its own.
/// </summary>
public abstract class ServerTest : IDisposable
{
    protected readonly StandInServer server = new StandInServer();

    protected ServerTest()
    {
        Environment.SetEnvironmentVariable("NORVELIA_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "norvelia-tests-" + Guid.NewGuid().ToString("N")));
        PlayerPrefs.Reload();
        this.server.Start(0, 0);
        Environment.SetEnvironmentVariable("NORVELIA_SOCKET_PORT", this.server.SocketPort.ToString());
        Environment.SetEnvironmentVariable("NORVELIA_WEB_PORT", this.server.WebPort.ToString());
        Frames.Boot();
    }

    public void Dispose()
    {
        Norvelia.Manager.Shutdown();
        Norvelia.Localization.CurrentLanguage = Norvelia.Core.Shared.Models.Client.Languages.NONE;
        Frames.UnloadScene();
        this.server.Dispose();
    }

    /// <summary>
    /// Calls and runs frames until the handler answers.
    /// </summary>
    public static T Await<T>(Action<Action<T>> call)
    {
        T result = default(T);
        bool answered = false;
        call(value => { result = value; answered = true; });
        Assert.True(Frames.RunUntil(() => answered), "no answer");
        return result;
    }

    public static void Start()
    {
        Await<bool>(done => Norvelia.Manager.Init(() => done(true)));
    }
}
