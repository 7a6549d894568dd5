/*
 * Two tests that start engine components and drive frames until those components reach the
 * expected state. The U42 test waits for a session, then reads the cloud "account" record and the
 * local "login" record. It then logs out and logs in again, and expects the same session id. The
 * JsonClientTest test replaces Debug.Logged with a collector and starts a server on a fixed port.
 * It waits for the echoed data in the log, stops the server, and then waits for the logged
 * disconnect.
 */
using System.Collections.Generic;
using System.Linq;
using Norvelia;
using Norvelia.Core.Shared.Models;
using Norvelia.StandIn.Server;
using UnityEngine;
using Xunit;

/// <summary>
/// The components the program starts from the engine, each on a GameObject of its own.
/// </summary>
public class ComponentTests : ServerTest
{
    [Fact]
    public void U42CreatesAnAnonymousAccountThenLogsInToItAgain()
    {
        var u42 = new GameObject("U42").AddComponent<U42>();
        U42.AccountData account = null;
        // The lambda polls once per frame. After a session exists, it asks for the cloud "account"
        // record on each poll until a callback fills account.
        Assert.True(Frames.RunUntil(() =>
        {
            if (Norvelia.Manager.GetSession() != null && account == null)
            {
                Data.Load<U42.AccountData>(Data.DataTypes.Cloud, "account", (c, a) => account = a);
            }
            return account != null;
        }));
        Assert.Equal("Player", account.Name);
        Assert.Equal(U42.AuthState.Authorized, U42.authState);
        var first = Norvelia.Manager.GetSession().Id;
        Assert.Equal((int)AuthenticationMethods.Anonymous, Await<U42.LoginInfo>(h => Data.Utils.LoadLocal<U42.LoginInfo>("login", (c, l) => h(l))).Method);

        // Await blocks until Logout calls back. The Login that follows must reach Authorized with
        // the session id that was saved before the logout.
        Await<Norvelia.Manager.ResponseTypes>(h => Accounts.Logout(h));
        u42.Login();
        Assert.True(Frames.RunUntil(() => U42.authState == U42.AuthState.Authorized));
        Assert.Equal(first, Norvelia.Manager.GetSession().Id);
    }

    [Fact]
    public void JsonClientTestLogsWhatComesBackAndTheDisconnect()
    {
        var lines = new List<string>();
        var console = Debug.Logged;
        // The collected lines are read and written only under their own lock. The previous logger
        // goes back in finally, even when an assert fails.
        Debug.Logged = (type, text) => { lock (lines) lines.Add(text); };
        try
        {
            using (var fixedPort = new StandInServer())
            {
                // JsonClientTest needs a server on port 11500. Leaving the using block disposes
                // that server, and the second wait expects this to be logged as a disconnect.
                fixedPort.Start(11500, 0);
                new GameObject("JsonClientTest").AddComponent<JsonClientTest>();
                Assert.True(Frames.RunUntil(() => { lock (lines) return lines.Any(l => l.Contains("\"Data\":\"qweqwe\"")); }));
            }
            Assert.True(Frames.RunUntil(() => { lock (lines) return lines.Contains("StateChanged: Disconnected"); }));
        }
        finally
        {
            Debug.Logged = console;
        }
    }
}
