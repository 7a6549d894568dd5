using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norvelia;
using Norvelia.Core.Client.TCP;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.StandIn.Server;
using UnityEngine;
using Xunit;
using static Norvelia.Manager;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

/// <summary>
/// The SDK's jobs through Norvelia.*, against the stand-in server.
/// </summary>
public class SdkTests : ServerTest
{
    /// <summary>
    /// Payload type for saved containers; the Version compared in the cloud test comes from the
    /// base Object, not from this class.
    /// </summary>
    public class Progress : Norvelia.Core.Client.Object
    {
        public string Name { get; set; }
        public int Level { get; set; }
    }

    [Fact]
    public void InitLoadsEveryModuleThenShutdownCallsBack()
    {
        Start();
        Assert.True(Norvelia.Manager.Initialized);
        Assert.Equal("norvelia", CoreManager.Settings.ApplicationId);
        // Walks every value of the Modules enum, so a new module kind with nothing registered for
        // it fails here.
        foreach (Norvelia.Core.Client.Modules.Modules type in Enum.GetValues<Norvelia.Core.Client.Modules.Modules>())
        {
            Assert.NotEmpty(Norvelia.Manager.GetModules(type));
        }

        // Shutdown reports through a callback, so awaiting it makes the following checks see the
        // finished teardown.
        Await<bool>(done => Norvelia.Manager.Shutdown(() => done(true)));
        Assert.False(Norvelia.Manager.Initialized);
        Assert.Null(CoreManager.instance);
    }

    [Fact]
    public void DeviceAccountCreatesLogsInBindsUnbindsAndLogsOut()
    {
        var lines = new List<string>();
        // Keeps the existing log hook and calls it from the wrapper, so output still reaches the
        // console while every line is also captured.
        var console = Debug.Logged;
        Debug.Logged = (type, text) => { lines.Add(text); console(type, text); };
        Start();
        // Before any account exists, a device login fails with FAILED_BAD_DATA rather than
        // creating one.
        Assert.Equal(ResponseTypes.FAILED_BAD_DATA, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Login(AuthenticationMethods.Device, h)).Status);
        var created = Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create(AuthenticationMethods.Device, h));
        Assert.Equal(ResponseTypes.SUCCESS, created.Status);
        Assert.True(created.Session.IsNewAccount);
        // While a session is open, a further login is refused with FAILED_SESSION_EXISTS.
        Assert.Equal(ResponseTypes.FAILED_SESSION_EXISTS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Login(AuthenticationMethods.Device, h)).Status);

        Assert.Equal(ResponseTypes.SUCCESS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Bind("player@example.org", "secret", h)).Status);
        // Bindings holds methods as ints; sorting them makes the check independent of the order
        // the server returns them in.
        Assert.Equal(new[] { (int)AuthenticationMethods.Device, (int)AuthenticationMethods.Email }, Norvelia.Manager.GetSession().Bindings.OrderBy(b => b));
        Assert.Equal(ResponseTypes.SUCCESS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Unbind(AuthenticationMethods.Email, h)).Status);
        Assert.Equal(ResponseTypes.SUCCESS, Await<ResponseTypes>(h => Accounts.Logout(h)));
        Assert.Null(Norvelia.Manager.GetSession());

        // After logout the same device finds the account it created: same Id, and IsNewAccount is
        // now false.
        var again = Await<Accounts.AuthenticationResponseModel>(h => Accounts.Login(AuthenticationMethods.Device, h));
        Assert.Equal(ResponseTypes.SUCCESS, again.Status);
        Assert.Equal(created.Session.Id, again.Session.Id);
        Assert.False(again.Session.IsNewAccount);
        // The hook is restored before the check, so the captured lines cover the whole account
        // flow.
        Debug.Logged = console;
        Assert.DoesNotContain(lines, l => l.Contains(SystemInfo.deviceUniqueIdentifier));
    }

    [Fact]
    public void EmailAccountRefusesADuplicateAndAWrongPassword()
    {
        Start();
        Assert.Equal(ResponseTypes.SUCCESS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create("a@example.org", "right", h)).Status);
        // With a session open, binding an empty email and password comes back as
        // FAILED_SERVER_ERROR.
        Assert.Equal(ResponseTypes.FAILED_SERVER_ERROR, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Bind("", "", h)).Status);
        Await<ResponseTypes>(h => Accounts.Logout(h));

        // A second account for the same email is refused even with a different password.
        Assert.Equal(ResponseTypes.FAILED_USER_EXISTS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create("a@example.org", "other", h)).Status);
        Assert.Equal(ResponseTypes.FAILED_INVALID_PASSWORD, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Login("a@example.org", "wrong", h)).Status);
        Assert.Equal(ResponseTypes.SUCCESS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Login("a@example.org", "right", h)).Status);
        // The account already has an email binding, so binding another email gives
        // FAILED_BINDING_EXISTS.
        Assert.Equal(ResponseTypes.FAILED_BINDING_EXISTS, Await<Accounts.AuthenticationResponseModel>(h => Accounts.Bind("b@example.org", "x", h)).Status);
    }

    [Fact]
    public void CustomGameCenterAndFacebookAccountsCreateThenLogIn()
    {
        Start();
        // Each method maps to its login call; Custom logs in with an id string, the others by
        // method alone.
        var logins = new Dictionary<AuthenticationMethods, Action<Action<Accounts.AuthenticationResponseModel>>>
        {
            [AuthenticationMethods.Custom] = h => Accounts.Login("custom-7", h),
            [AuthenticationMethods.GAMECENTER] = h => Accounts.Login(AuthenticationMethods.GAMECENTER, h),
            [AuthenticationMethods.Facebook] = h => Accounts.Login(AuthenticationMethods.Facebook, h)
        };
        foreach (var method in logins.Keys)
        {
            Assert.Equal(ResponseTypes.FAILED_BAD_DATA, Await(logins[method]).Status);
            // The ternary picks the Create overload; casting one side to Action gives both lambdas
            // a common type, and the trailing () invokes the chosen one.
            var created = Await<Accounts.AuthenticationResponseModel>(h => (method == AuthenticationMethods.Custom ? (Action)(() => Accounts.Create("custom-7", h)) : () => Accounts.Create(method, h))());
            Assert.Equal(ResponseTypes.SUCCESS, created.Status);
            Await<ResponseTypes>(h => Accounts.Logout(h));
            var login = Await<Accounts.AuthenticationResponseModel>(logins[method]);
            Assert.Equal(ResponseTypes.SUCCESS, login.Status);
            Assert.Equal(created.Session.Id, login.Session.Id);
            // The session records how it was opened as the method's int value.
            Assert.Equal((int)method, login.Session.AuthenticationMethod);
            // Logs out so that the next round's first login runs with no open session.
            Await<ResponseTypes>(h => Accounts.Logout(h));
        }
    }

    [Fact]
    public void LocalContainersAreSavedEncryptedLoadedAndDeleted()
    {
        Start();
        Assert.True(Await<bool>(h => Data.Save(Data.DataTypes.Local, "progress", new Progress { Name = "Ada", Level = 3 }, (c, ok) => h(ok))));
        // ServerTest points persistentDataPath at a fresh folder, so exactly one .kiz file means
        // this save wrote it.
        var file = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "*.kiz"));
        // The saved name does not appear in the file text, so the container is not stored as plain
        // text.
        Assert.DoesNotContain("Ada", File.ReadAllText(file));

        Assert.Equal("Ada", Await<Progress>(h => Data.Load<Progress>(Data.DataTypes.Local, "progress", (c, p) => h(p))).Name);
        Assert.True(Await<bool>(h => Data.Delete(Data.DataTypes.Local, "progress", (c, ok) => h(ok))));
        // After Delete, Load answers with null instead of failing to call back.
        Assert.Null(Await<Progress>(h => Data.Load<Progress>(Data.DataTypes.Local, "progress", (c, p) => h(p))));
    }

    [Fact]
    public void CloudContainersKeepVersionsAndUpdateTheLocalCopy()
    {
        Start();
        // A first account saves its own cloud container; its Id is kept so that container can be
        // read later from another account.
        var other = Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create("other-player", h)).Session.Id;
        Assert.True(Await<bool>(h => Data.Save(Data.DataTypes.Cloud, "progress", new Progress { Name = "Other", Level = 9 }, (c, ok) => h(ok))));
        Await<ResponseTypes>(h => Accounts.Logout(h));
        // A fresh device account, so the container name "progress" is unused for this user.
        Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create(AuthenticationMethods.Device, h));

        // A container never saved reports version -1.
        Assert.Equal(-1, Await<int>(h => Data.Utils.GetCloudVersion("progress", (c, v) => h(v))));
        Await<bool>(h => Data.Save(Data.DataTypes.Cloud, "progress", new Progress { Name = "Ada", Level = 1 }, (c, ok) => h(ok)));
        Await<bool>(h => Data.Save(Data.DataTypes.Cloud, "progress", new Progress { Name = "Ada", Level = 2 }, (c, ok) => h(ok)));
        // Two saves give version 2: the first save is version 1 and each later one adds one.
        Assert.Equal(2, Await<int>(h => Data.Utils.GetCloudVersion("progress", (c, v) => h(v))));
        // The batch answer keeps the request order, and a missing name reports -1 as the single
        // query does.
        Assert.Equal(new[] { 2, -1 }, Await<List<ContainerModel>>(h => Data.Utils.GetCloudVersions(new List<string> { "progress", "missing" }, h)).Select(m => m.Version));

        // LoadCustom reads a container of another user by user id and application id.
        Assert.Equal("Other", Await<Progress>(h => Data.Utils.LoadCustom<Progress>(Data.DataTypes.Cloud, other, "norvelia", "progress", (c, p) => h(p))).Name);

        var updated = Await<Progress>(h => Data.Update<Progress>("progress", (c, p) => h(p)));
        // Update returns the cloud copy (Level 2, Version 2) and writes it locally, as the next
        // line checks.
        Assert.Equal((2, 2), (updated.Level, updated.Version));
        Assert.Equal(2, Await<Progress>(h => Data.Load<Progress>(Data.DataTypes.Local, "progress", (c, p) => h(p))).Version);

        Assert.True(Await<bool>(h => Data.Delete(Data.DataTypes.Cloud, "progress", (c, ok) => h(ok))));
        // After the cloud copy is deleted, a cloud load answers with null.
        Assert.Null(Await<Progress>(h => Data.Load<Progress>(Data.DataTypes.Cloud, "progress", (c, p) => h(p))));
    }

    public class Metadata : Norvelia.Core.Client.Object
    {
        public int MaxLevel { get; set; }
    }

    [Fact]
    public void MetadataComesFromTheCloudAndFallsBackToTheLocalCopy()
    {
        Start();
        Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create(AuthenticationMethods.Device, h));
        // Version 1 without the test saving anything, so the server provides this metadata itself.
        Assert.Equal(1, Await<int>(h => Data.Utils.GetCloudMetadataVersion("metadata", (c, v) => h(v))));
        // UpdateMetadata fetches from the server and also stores a local copy, which the Local
        // load below reads.
        Assert.Equal(50, Await<Metadata>(h => Data.Utils.UpdateMetadata<Metadata>("metadata", (c, m) => h(m))).MaxLevel);

        // With the server gone, a cloud load answers null but the local copy still serves the
        // value.
        this.server.Dispose();
        Assert.Null(Await<Metadata>(h => Data.Utils.LoadMetadata<Metadata>(Data.DataTypes.Cloud, "metadata", (c, m) => h(m))));
        Assert.Equal(50, Await<Metadata>(h => Data.Utils.LoadMetadata<Metadata>(Data.DataTypes.Local, "metadata", (c, m) => h(m))).MaxLevel);
    }

    [Fact]
    public void LanguagesReportsAndTransactionsGoThroughTheWebApi()
    {
        Start();
        Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create(AuthenticationMethods.Device, h));

        Assert.True(Await<bool>(h => Norvelia.Localization.SetLanguage(Languages.Spanish, h)));
        Assert.Equal(Languages.Spanish, Norvelia.Localization.CurrentLanguage);
        Assert.Equal("Jugar", Norvelia.Localization.Utils.GetString(1));
        // Setting the language already in use still answers true.
        Assert.True(Await<bool>(h => Norvelia.Localization.SetLanguage(Languages.Spanish, h)));
        // A null callback is allowed; the switch finishes on later frames, so the check below
        // polls for the English string.
        Norvelia.Localization.SetLanguage(Languages.English, null);
        Assert.True(Frames.RunUntil(() => Norvelia.Localization.Utils.GetString(1) == "Play"));
        // LoadLanguage for French reads the lexicon registered at this resource path, not the
        // server.
        Resources.Register("Data/lexiconFrench", new TextAsset("{\"Strings\":[{\"Id\":1,\"String\":\"Jouer\"}]}", null));
        Assert.True(Await<bool>(h => Norvelia.Localization.Utils.LoadLanguage(Languages.French, h)));
        Assert.Equal("Jouer", Norvelia.Localization.Utils.GetString(1));
        Resources.Register("Data/langinfo", new TextAsset("[{\"Id\":3}]", null));
        // The language info comes from the registered asset.
        Assert.Equal(3, Await<LanguageModel>(h => Norvelia.Localization.GetLanguageInfo(Languages.French, h)).Id);

        Assert.True(Await<bool>(h => Reports.Submit(ReportType.Bug, "the tower did not fall", "a@example.org", h)));
        // The server keeps each report; exactly one was received and it carries the submitted
        // text.
        Assert.Contains("the tower did not fall", Assert.Single(this.server.Reports));

        // This transaction is not validated, so the callback answers false.
        Assert.False(Await<bool>(h => Transactions.Validate("t-1", "coins_100", 0.99m, h)));
    }

    [Fact]
    public void TwoClientsInAGroupExchangeMessagesAndHearALeave()
    {
        Start();
        // A second user is created through a raw web op, leaving the SDK's own session free for
        // the device account below.
        var friendAccount = new CreateUserModel { AuthenticationInfo = new AuthenticationModel { Id = "friend", Method = (int)AuthenticationMethods.Custom } };
        // The response body is a SessionModel whose Id and SessionToken let the raw socket client
        // act as this user.
        var friend = CoreManager.Deserialize<SessionModel>(Await<string>(h => CoreManager.SendWebOp(new OpModel { Action = "User_Create", ApplicationId = "norvelia", Data = CoreManager.Serialize(friendAccount) }, (ok, body) => h(body))));
        var me = Await<Accounts.AuthenticationResponseModel>(h => Accounts.Create(AuthenticationMethods.Device, h)).Session;
        // The handler is attached before Connect so the connection event cannot come before anyone
        // is listening.
        Await<bool>(h => { Norvelia.Manager.OnClientConnected += () => h(true); Norvelia.Manager.Connect(); });

        var heard = new List<string>();
        Groups.OnGroupQueued += id => heard.Add("queued");
        Groups.OnGroupJoined += id => heard.Add("joined " + Groups.Utils.GetGroup(id).Members.Count);
        Groups.OnGroupMessageReceived += (id, sender, text) => heard.Add(sender + ": " + text);
        Groups.OnGroupMemberExited += (id, member) => heard.Add(member + " left");
        // Minimum capacity is 2 and only this client has asked, so the group is queued rather than
        // joined.
        Groups.Join(new JoinGroupModel { Name = "arena", Capacity_Minimum = 2, Capacity_Maximum = 4, UserData = "me" });
        Assert.True(Frames.RunUntil(() => heard.Contains("queued")));

        var second = new JsonTCPClient<SocketOpModel>();
        var secondHeard = new List<SocketOpModel>();
        second.OnMessageRecieved = op => secondHeard.Add(op);
        second.Connect("127.0.0.1", this.server.SocketPort);
        // Builds socket ops stamped with the second user's id and token; instance is the group id,
        // empty before one exists.
        Func<SocketOpCodes, string, string, SocketOpModel> op = (code, instance, data) => new SocketOpModel { Action = (int)code, UserId = friend.Id, Token = friend.SessionToken, ApplicationId = "norvelia", Instance = instance, Data = data };
        Assert.True(Frames.RunUntil(() => { second.Update(); return second.isConnected; }));
        // The second client asks for the same name and capacities, so the group reaches two
        // members. The first client hears "joined 2" and the second gets one message whose
        // Instance is the group id.
        second.SendMessage(op(SocketOpCodes.GroupCreate, "", CoreManager.Serialize(new JoinGroupModel { Name = "arena", Capacity_Minimum = 2, Capacity_Maximum = 4 })));
        Assert.True(Frames.RunUntil(() => { second.Update(); return heard.Contains("joined 2") && secondHeard.Count == 1; }));
        var group = secondHeard[0].Instance;

        Groups.SendMessage(group, "hello");
        second.SendMessage(op(SocketOpCodes.GroupMessage, group, "hi back"));
        Assert.True(Frames.RunUntil(() => { second.Update(); return heard.Contains(friend.Id + ": hi back") && secondHeard.Count == 2; }));
        // The second client's second message is the first client's text, tagged with that client's
        // user id.
        Assert.Equal((me.Id, "hello"), (secondHeard[1].UserId, secondHeard[1].Data));

        second.SendMessage(op(SocketOpCodes.GroupLeave, group, ""));
        Assert.True(Frames.RunUntil(() => { second.Update(); return heard.Contains(friend.Id + " left"); }));
        // After the second user leaves, the group seen by this client keeps a single member.
        Assert.Single(Groups.Utils.GetGroup(group).Members);
        second.Disconnect();
    }

    /// <summary>
    /// A socket client connected again reads every message of the new connection, and nothing
    /// of a frame the old one left half read.
    /// </summary>
    [Fact]
    public void ASocketClientConnectedAgainReadsTheNewConnectionWhole()
    {
        // Port 0 lets the system pick a free loopback port; the client reads the real one from
        // LocalEndpoint.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var client = new JsonTCPClient<SocketOpModel>();
        var heard = new List<string>();
        client.OnMessageRecieved = op => heard.Add(op.Data);
        // A frame is the UTF-8 JSON body preceded by its length as four bytes from BitConverter,
        // in this machine's byte order.
        Func<string, byte[]> frame = data => { var body = System.Text.Encoding.UTF8.GetBytes(CoreManager.Serialize(new SocketOpModel { Data = data })); return BitConverter.GetBytes(body.Length).Concat(body).ToArray(); };
        foreach (var round in new[] { "first", "second" })
        {
            client.Connect("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
            // using var closes the server side at the end of each round.
            using var peer = listener.AcceptTcpClient();
            Assert.True(Frames.RunUntil(() => { client.Update(); return client.isConnected; }));
            peer.GetStream().Write(frame(round + " 1"));
            Assert.True(Frames.RunUntil(() => { client.Update(); return heard.Contains(round + " 1"); }));
            peer.GetStream().Write(frame(round + " 2"));
            Assert.True(Frames.RunUntil(() => { client.Update(); return heard.Contains(round + " 2"); }));
            // Sends only the first 10 bytes of a frame (the length and part of the body). The
            // frames let the client read them, and the disconnect leaves that frame unfinished.
            peer.GetStream().Write(frame("never whole").Take(10).ToArray());
            Frames.Run(5);
            client.Disconnect();
        }
        // Exactly these four, in order: the half frame is never delivered, and the second
        // connection's frames are not read as its continuation.
        Assert.Equal(new[] { "first 1", "first 2", "second 1", "second 2" }, heard);
        listener.Stop();
    }

    [Fact]
    public void NotificationsAnalyticsAndAdsReachTheirServices()
    {
        Start();
        Events.NotificationData received = null;
        Events.SetReceiver(n => received = n);
        // Due 0.3 seconds ahead; one frame later nothing has arrived, and when it does arrive the
        // due time has passed.
        var due = DateTime.Now.AddSeconds(0.3);
        Events.ScheduleLocalNotification("Scheduled", "Hello World", due);
        Frames.Step();
        Assert.Null(received);
        Assert.True(Frames.RunUntil(() => received != null));
        Assert.True(DateTime.Now >= due);
        Assert.Equal("Hello World", received.Text);

        UnityEngine.Analytics.Analytics.Recorded.Clear();
        Analytics.LogEvent(Analytics.AnalyticsTypes.Unity, "level", "won", "tower", 3);
        Analytics.LogTransaction(Analytics.AnalyticsTypes.Unity, "coins_100", 0.99f, "USD");
        Assert.Equal(new[] { "tower", "transaction" }, UnityEngine.Analytics.Analytics.Recorded.Select(e => e.Key));

        var states = new List<Ads.AdState>();
        // Both callbacks append the state; the states are checked with no frames run, so they were
        // reported during the call.
        Ads.ShowAd(Ads.AdTypes.Unity, states.Add, states.Add);
        Assert.Equal(new[] { Ads.AdState.Ready, Ads.AdState.Finished }, states);
    }
}
