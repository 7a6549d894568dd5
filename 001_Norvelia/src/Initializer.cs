/*
 * Drives an on-screen IMGUI demo of the Norvelia client: it starts the manager, signs in, loads
 * game metadata and account data, and shows everything in scaled panels above a running log. Start
 * calls Manager.Init, and the init callback reads any stored login and signs in with it. A
 * successful sign-in saves the credentials, then loads metadata, then loads or creates the cloud
 * account record. The isInitialized and isReady flags decide what OnGUI draws, and isReady is
 * cleared while a sign-in or logout request is waiting, so the account panel hides until a
 * callback sets it again. All layout uses a 1040-unit-wide space scaled by one ratio taken from
 * the screen width.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Norvelia;
using Norvelia.Core.Shared.Models;

public class Initializer : MonoBehaviour
{
    /// <summary>
    /// Set in the init callback and never cleared, not even by Shutdown, so the HUD stays drawn
    /// once the first init has answered.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// True once the last sign-in, logout or account step has answered; while false the account
    /// panel is hidden so its buttons cannot start a second request.
    /// </summary>
    private bool isReady = false;

    /// <summary>
    /// Log lines in the order they were added; DrawLog shows them newest first.
    /// </summary>
    List<string> info = new List<string>();
    /// <summary>
    /// These input fields persist across OnGUI calls because each IMGUI text field returns the
    /// edited text, which is stored back here every call.
    /// </summary>
    string login_email = "";
    string login_password = "";
    string login_custom = "";
    /// <summary>
    /// Credentials of the last sign-in started from a button, saved locally under "login" when it
    /// succeeds; at startup it is still null, so the automatic sign-in from stored info does not
    /// save them again.
    /// </summary>
    private LoginInfo cachedLogin;
    /// <summary>
    /// Cloud account record; the text fields edit it in place, Save Account writes it back, and a
    /// successful logout clears it.
    /// </summary>
    private ExampleAccountData cachedAccount;
    private ExampleGameMetadata cachedGameData;
    /// <summary>
    /// One parsed key/value map per DrawData key, built the first time that key is drawn and reused
    /// afterwards, so later changes to the source object are not shown.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> cachedKeys;
    private Vector2 scrollPosition = Vector2.zero;

    private GUIStyle _button;
    private GUIStyle _style_text;
    private GUIStyle _box;
    private GUIStyle _header;

    /// <summary>
    /// Zero means the ratio has not been computed yet.
    /// </summary>
    private float _cachedRatio;

    #region M - Automatic Properties ····························································
    /// <summary>
    /// Read from the manager on each access; null means no one is signed in, which switches the
    /// account panel between its login and main views.
    /// </summary>
    private Norvelia.Core.Shared.Models.Client.SessionModel currentSession { get { return Manager.GetSession(); } }
    /// <summary>
    /// Built on first use inside OnGUI, where the named skin style can be looked up; the font size
    /// is fixed at that moment from the cached ratio, e.g. 18 becomes 36 at ratio 2.
    /// </summary>
    private GUIStyle style_button
    {
        get
        {
            if (_button == null)
            {
                _button = new GUIStyle("button");
                _button.fontSize = Fitted(18);
                _button.wordWrap = true;
            }
            return _button;
        }
    }
    private GUIStyle style_text
    {
        get
        {
            if (_style_text == null)
            {
                _style_text = new GUIStyle();
                _style_text.fontSize = Fitted(15);
                _style_text.normal.textColor = Color.white;
            }
            return _style_text;
        }
    }
    private GUIStyle style_box
    {
        get
        {
            if (_box == null)
            {
                _box = new GUIStyle("box");
                _box.fontSize = Fitted(12);
                _box.alignment = TextAnchor.MiddleLeft;
                _box.wordWrap = true;
            }
            return _box;
        }
    }
    private GUIStyle style_header
    {
        get
        {
            if (_header == null)
            {
                _header = new GUIStyle("box");
                _header.fontSize = Fitted(18);
                _header.alignment = TextAnchor.UpperCenter;
                _header.wordWrap = true;
            }
            return _header;
        }
    }
    #endregion ---------------------------------------------------------------------

    /// <summary>
    /// Init is asynchronous; everything else starts from the callback passed here.
    /// </summary>
    private void Start()
    {
        Log("Initializing You42SDK");
        Manager.Init(OnYou42Initialized);
    }

    /// <summary>
    /// Uses OnAutoLogout, which keeps the stored login info, so the next start can sign in again
    /// without input; the Logout button goes through OnLogout, which deletes it.
    /// </summary>
    private void OnDestroy()
    {
        if (currentSession != null)
        {
            Accounts.Logout(OnAutoLogout);
        }
    }

    #region A - Drawing GUI ·····················································································
    /// <summary>
    /// IMGUI may call this several times per frame; the HUD and account panels appear only after
    /// init has answered, while the log is always drawn.
    /// </summary>
    private void OnGUI()
    {
        GUI.Box(ResizeGUI(10, 10, 1020, 340), "", new GUIStyle("box") { fontSize = Fitted(30) });

        if (isInitialized)
        {
            DrawHUD();

            if (isReady)
            {
                DrawAccount();
            }
        }

        DrawLog();
    }
    /// <summary>
    /// Computed once from the screen width, e.g. 2080 pixels gives 2080 / 1040 = 2; later screen
    /// size changes do not update it.
    /// </summary>
    private float cachedRatio => _cachedRatio == 0 ? _cachedRatio = Screen.width / 1040f : _cachedRatio;


    private Rect ResizeGUI(float x, float y, float width, float height)
    {
        return ResizeGUI(new Rect(x, y, width, height));
    }
    /// <summary>
    /// Scales position and size alike, e.g. (10, 10, 1020, 340) at ratio 2 becomes (20, 20, 2040,
    /// 680).
    /// </summary>
    private Rect ResizeGUI(Rect _rect)
    {
        return new Rect(_rect.x * cachedRatio, _rect.y * cachedRatio, _rect.width * cachedRatio, _rect.height * cachedRatio);
    }
    /// <summary>
    /// The cast truncates, e.g. at ratio 1.5, Fitted(15) gives 22 rather than 22.5.
    /// </summary>
    private int Fitted(int val)
    {
        return (int)(val * cachedRatio);
    }

    /// <summary>
    /// The text is a composite format string filled from args, so any literal brace in it must be
    /// doubled or string.Format throws a FormatException; each line goes both to the console and to
    /// the on-screen list.
    /// </summary>
    private void Log(string text, params object[] args)
    {
        Debug.LogFormat(text, args);
        info.Add(string.Format(text, args));
    }
    /// <summary>
    /// Metadata panel with core settings and game metadata, then a row of buttons for init or
    /// shutdown, an ad and a local notification.
    /// </summary>
    private void DrawHUD()
    {
        GUI.Box(ResizeGUI(20, 20, 340, 320), "Metadata", style_header);

        // The settings object is serialized here and parsed back by DrawData into a flat string
        // map for display.
        if (Norvelia.Core.Client.Modules.Manager.Settings != null)
        {
            DrawData(new Vector2(30, 50), "core", Norvelia.Core.Client.Modules.Manager.Serialize(Norvelia.Core.Client.Modules.Manager.Settings));
        }

        if (cachedGameData != null)
        {
            DrawData(new Vector2(30, 160), "metadata", Norvelia.Core.Client.Modules.Manager.Serialize(cachedGameData));
        }

        // Norvelia Init/Shutdown
        if (Manager.Initialized)
        {
            // Shutdown does not reset isInitialized, so this HUD stays visible and offers the Init
            // button again.
            if (GUI.Button(ResizeGUI(20, 360, 160, 60), "Shutdown", style_button))
            {
                Manager.Shutdown(null);
            }
        }
        else
        {
            if (GUI.Button(ResizeGUI(20, 360, 160, 60), "Init", style_button))
            {
                Manager.Init(OnYou42Initialized);
            }
        }

        // Show an Ad!
        if (GUI.Button(ResizeGUI(190, 360, 160, 60), "Show Ad", style_button))
        {
            // Both callbacks only log the ad state they receive.
            Ads.ShowAd(Ads.AdTypes.Unity, OnAdStarted, OnAdCompleted);
        }

        // Schedule Local Notification
        if (GUI.Button(ResizeGUI(360, 360, 160, 60), "Schedule Notification", style_button))
        {
            Log("Notification scheduled to appear in (5) seconds.");
            // DateTime.Now is local time, so the notification is due five seconds from the click.
            Events.ScheduleLocalNotification("Scheduled", "Hello World", DateTime.Now.AddSeconds(5));
        }
    }
    private void DrawAccount()
    {
        // Checked here because isInitialized stays true after a Shutdown.
        if(!Manager.Initialized)
        {
            return;
        }
        GUI.Box(ResizeGUI(370, 20, 650, 320), "", style_box);
        if(currentSession == null)
        {
            DrawAccount_Login();
            return;
        }
        DrawAccount_Main();
    }
    /// <summary>
    /// Email and custom buttons work only when their inputs pass the checks; otherwise plain boxes
    /// with the same labels stand in their place. Each request clears isReady and records
    /// cachedLogin before the call, so OnLogin can store the credentials on success.
    /// </summary>
    private void DrawAccount_Login()
    {
        GUIStyle bStyle = new GUIStyle("box");
        bStyle.fontSize = Fitted(18);

        GUI.Label(ResizeGUI(390, 30, 60, 20), "Email:", style_text);
        GUI.Label(ResizeGUI(390, 60, 60, 20), "Pass:", style_text);

        login_email = GUI.TextField(ResizeGUI(450, 30, 240, 20), login_email, style_box);
        login_password = GUI.PasswordField(ResizeGUI(450, 60, 240, 20), login_password, '*', style_box);

        bStyle.alignment = TextAnchor.MiddleCenter;
        // For example "a@b" with password "pass" enables the buttons, while "ab" or a
        // three-character password does not.
        if (login_email.Length > 2 && login_email.Contains("@") && login_password.Length > 3)
        {
            if (GUI.Button(ResizeGUI(390, 90, 300, 40), "Email - Create", style_button))
            {
                isReady = false;
                cachedLogin = new LoginInfo() { Email = login_email, Password = login_password, Method = (int)AuthenticationMethods.Email };

                Accounts.Create(login_email, login_password, OnLogin);
            }

            if (GUI.Button(ResizeGUI(390, 140, 300, 40), "Email - Login", style_button))
            {
                isReady = false;
                cachedLogin = new LoginInfo() { Email = login_email, Password = login_password, Method = (int)AuthenticationMethods.Email };

                Accounts.Login(login_email, login_password, OnLogin);
            }
        }
        else
        {
            GUI.Box(ResizeGUI(390, 90, 300, 40), "Email - Create", bStyle);
            GUI.Box(ResizeGUI(390, 140, 300, 40), "Email - Login", bStyle);
        }

        // Device and the remaining social method need no input, so their buttons are always
        // enabled.
        if (GUI.Button(ResizeGUI(390, 190, 300, 40), "Device - Create", style_button))
        {
            isReady = false;
            cachedLogin = new LoginInfo() { Method = (int)AuthenticationMethods.Device };

            Accounts.Create(AuthenticationMethods.Device, OnLogin);
        }

        if (GUI.Button(ResizeGUI(390, 240, 300, 40), "Device - Login", style_button))
        {
            isReady = false;
            cachedLogin = new LoginInfo() { Method = (int)AuthenticationMethods.Device };

            Accounts.Login(AuthenticationMethods.Device, OnLogin);
        }


        GUI.Label(ResizeGUI(700, 30, 300, 20), "Custom Login Identifier:", style_text);

        login_custom = GUI.TextField(ResizeGUI(700, 60, 300, 20), login_custom, style_box);

        bStyle.alignment = TextAnchor.MiddleCenter;
        // Any non-empty identifier enables the custom buttons.
        if (login_custom.Length > 0)
        {
            if (GUI.Button(ResizeGUI(700, 90, 300, 40), "Custom - Create", style_button))
            {
                isReady = false;
                cachedLogin = new LoginInfo() { Token = login_custom, Method = (int)AuthenticationMethods.Custom };

                Accounts.Create(login_custom, OnLogin);
            }

            if (GUI.Button(ResizeGUI(700, 140, 300, 40), "Custom - Login", style_button))
            {
                isReady = false;
                cachedLogin = new LoginInfo() { Token = login_custom, Method = (int)AuthenticationMethods.Custom };

                Accounts.Login(login_custom, OnLogin);
            }
        }
        else
        {
            GUI.Box(ResizeGUI(700, 90, 300, 40), "Custom - Create", bStyle);
            GUI.Box(ResizeGUI(700, 140, 300, 40), "Custom - Login", bStyle);
        }

        if (GUI.Button(ResizeGUI(700, 190, 300, 40), "Facebook - Create", style_button))
        {
            isReady = false;
            cachedLogin = new LoginInfo() { Method = (int)AuthenticationMethods.Facebook };

            Accounts.Create(AuthenticationMethods.Facebook, OnLogin);
        }

        if (GUI.Button(ResizeGUI(700, 240, 300, 40), "Facebook - Login", style_button))
        {
            isReady = false;
            cachedLogin = new LoginInfo() { Method = (int)AuthenticationMethods.Facebook };

            Accounts.Login(AuthenticationMethods.Facebook, OnLogin);
        }
    }
    /// <summary>
    /// Signed-in view: editable account fields, save/reload/logout, and per-method bind or unbind
    /// buttons.
    /// </summary>
    private void DrawAccount_Main()
    {
        GUI.Label(ResizeGUI(390, 30, 240, 40), "Login Success!", style_text);

        if (GUI.Button(ResizeGUI(390, 185, 300, 40), "Reload Account", style_button))
        {
            // The loaded record replaces cachedAccount, discarding edits that were not saved.
            Data.Load<ExampleAccountData>(Data.DataTypes.Cloud, "account", OnAccountLoaded);
        }

        // The fields and the Save button appear only once a record has loaded.
        if (cachedAccount != null)
        {
            if (GUI.Button(ResizeGUI(390, 235, 300, 40), "Save Account", style_button))
            {
                Data.Save<ExampleAccountData>(Data.DataTypes.Cloud, "account", cachedAccount, OnAccountSaved);
            }

            GUI.Label(ResizeGUI(390, 60, 60, 20), "Name:", style_text);
            GUI.Label(ResizeGUI(390, 90, 60, 20), "Level:", style_text);
            GUI.Label(ResizeGUI(390, 120, 60, 20), "EXP:", style_text);
            GUI.Label(ResizeGUI(390, 150, 60, 20), "Trophies:", style_text);
            cachedAccount.Name = GUI.TextField(ResizeGUI(450, 60, 240, 20), cachedAccount.Name, style_box);
            // A field left empty or holding no number keeps the value it had.
            cachedAccount.Level = int.TryParse(GUI.TextField(ResizeGUI(450, 90, 240, 20), cachedAccount.Level.ToString(), style_box), out int level) ? level : cachedAccount.Level;
            cachedAccount.EXP = float.TryParse(GUI.TextField(ResizeGUI(450, 120, 240, 20), cachedAccount.EXP.ToString(), style_box), out float exp) ? exp : cachedAccount.EXP;
            cachedAccount.Trophies = int.TryParse(GUI.TextField(ResizeGUI(450, 150, 240, 20), cachedAccount.Trophies.ToString(), style_box), out int trophies) ? trophies : cachedAccount.Trophies;
        }

        if (GUI.Button(ResizeGUI(390, 285, 300, 40), "Logout", style_button))
        {
            // Clearing isReady hides this panel until OnLogout answers.
            isReady = false;
            Accounts.Logout(OnLogout);
        }

        // Each binding is an int cast to its method name and followed by a comma, e.g. "Bindings
        // [2]: Email,Device,".
        StringBuilder strBindings = new StringBuilder();
        strBindings.AppendFormat("Bindings [{0}]: ", currentSession.Bindings.Count);
        foreach (int binding in currentSession.Bindings)
        {
            AuthenticationMethods auth = (AuthenticationMethods)binding;
            strBindings.Append(auth.ToString() + ",");
        }
        GUI.Label(ResizeGUI(700, 90, 300, 25), strBindings.ToString(), style_text);

        GUI.Label(ResizeGUI(700, 120, 60, 20), "Email:", style_text);
        GUI.Label(ResizeGUI(700, 150, 60, 20), "Pass:", style_text);
        // These reuse the login panel's email and password, and Bind Email sends whatever they
        // hold.
        login_email = GUI.TextField(ResizeGUI(760, 120, 240, 20), login_email, style_box);
        login_password = GUI.PasswordField(ResizeGUI(760, 150, 240, 20), login_password, '*', style_box);

        // Each of the three methods shows Unbind when the session already lists it and Bind
        // otherwise; the responses are only logged.
        if (currentSession.Bindings.Contains((int)AuthenticationMethods.Email))
        {
            if (GUI.Button(ResizeGUI(700, 185, 300, 40), "Unbind Email", style_button))
            {
                Accounts.Unbind(AuthenticationMethods.Email, OnLoginUnbound);
            }
        }
        else
        {
            if (GUI.Button(ResizeGUI(700, 185, 300, 40), "Bind Email", style_button))
            {
                Accounts.Bind(login_email, login_password, OnLoginBound);
            }
        }

        if (currentSession.Bindings.Contains((int)AuthenticationMethods.Facebook))
        {
            if (GUI.Button(ResizeGUI(700, 235, 300, 40), "Unbind Facebook", style_button))
            {
                Accounts.Unbind(AuthenticationMethods.Facebook, OnLoginUnbound);
            }
        }
        else
        {
            if (GUI.Button(ResizeGUI(700, 235, 300, 40), "Bind Facebook", style_button))
            {
                Accounts.Bind(AuthenticationMethods.Facebook, OnLoginBound);
            }
        }

        if (currentSession.Bindings.Contains((int)AuthenticationMethods.Device))
        {
            if (GUI.Button(ResizeGUI(700, 285, 300, 40), "Unbind Device", style_button))
            {
                Accounts.Unbind(AuthenticationMethods.Device, OnLoginUnbound);
            }
        }
        else
        {
            if (GUI.Button(ResizeGUI(700, 285, 300, 40), "Bind Device", style_button))
            {
                Accounts.Bind(AuthenticationMethods.Device, OnLoginBound);
            }
        }
    }
    /// <summary>
    /// Lists the log newest first in a box of fixed size 1000 by 1000 inside a 1020 by 360 scroll
    /// view, both scaled.
    /// </summary>
    private void DrawLog()
    {
        if (info == null)
        {
            return;
        }

        GUIStyle bStyle = new GUIStyle("box");
        bStyle.alignment = TextAnchor.UpperLeft;
        bStyle.wordWrap = true;
        bStyle.fontSize = Fitted(15);

        StringBuilder str = new StringBuilder();
        // Walks backwards so the most recent entry comes first.
        for (int i = info.Count - 1; i >= 0; i--)
        {
            str.AppendLine(info[i]);
        }

        scrollPosition = GUI.BeginScrollView(ResizeGUI(10, 430, 1020, 360), scrollPosition, ResizeGUI(0, 0, 1000, 1000));
        GUI.Box(ResizeGUI(0, 0, 1000, 1000), str.ToString(), bStyle);
        GUI.EndScrollView();
    }
    /// <summary>
    /// Parses the serialized data into a string map once per key, then draws one label per entry,
    /// 20 units apart and offset 20 from position. Example: from (30, 50), the third shown entry
    /// lands at y = 50 + 20 + 2 * 20 = 110 before scaling.
    /// </summary>
    private void DrawData(Vector2 position, string key, string data)
    {
        if (cachedKeys == null)
        {
            cachedKeys = new Dictionary<string, Dictionary<string, string>>();
        }

        if (!cachedKeys.ContainsKey(key))
        {
            cachedKeys.Add(key, Norvelia.Core.Client.Modules.Manager.Deserialize<Dictionary<string, string>>(data));
        }

        int index = 0;
        foreach (KeyValuePair<string, string> kvp in cachedKeys[key])
        {
            // These two keys are left out, and index does not advance for them, so no gap appears.
            if (kvp.Key == "name" || kvp.Key == "hideFlags")
            {
                continue;
            }
            GUI.Label(ResizeGUI(position.x + 20, position.y + 20 + (index * 20), 200, 20), string.Format("{0}: {1}", kvp.Key, kvp.Value), style_text);
            index++;
        }
    }
    #endregion ---------------------------------------------------------------------

    #region H - Callbacks/Handlers ······························································
    /// <summary>
    /// Runs after each successful init, from Start or the Init button, and starts the automatic
    /// sign-in by loading the stored login info.
    /// </summary>
    private void OnYou42Initialized()
    {
        Log("Norvelia Initialized!");
        isInitialized = true;

        Data.Utils.LoadLocal<LoginInfo>("login", OnLoginInfoLoaded);

        #region ····· Notification Callbacks set in OnYou42Initialized, which is set in Init
        // The notification handlers are registered again on every init.
        Norvelia.Events.SetReceiver(HandleNotificationReceived);
        Norvelia.Events.SetClickHandler(HandleNotificationClicked);
        #endregion ····· 

    }
    /// <summary>
    /// On success the credentials from a button sign-in are stored and cloud metadata is loaded,
    /// and isReady stays false until the account step answers; on failure isReady is set so the
    /// login panel returns.
    /// </summary>
    private void OnLogin(Accounts.AuthenticationResponseModel response)
    {
        Log("Login Response returned with status [{0}]", response.Status.ToString());

        if (response.Status == Manager.ResponseTypes.SUCCESS)
        {
            if (cachedLogin != null)
            {
                Data.Utils.SaveLocal("login", cachedLogin, OnLoginInfoSaved);
            }
            Data.Utils.LoadMetadata<ExampleGameMetadata>(Data.DataTypes.Cloud, "metadata", OnCloudMetadataLoaded);
            return;
        }
        isReady = true;
    }
    private void OnLoginBound(Accounts.AuthenticationResponseModel response)
    {
        Log("Binding Response returned with status [{0}]", response.Status.ToString());
    }
    private void OnLoginUnbound(Accounts.AuthenticationResponseModel response)
    {
        Log("Unbinding Response returned with status [{0}]", response.Status.ToString());
    }
    /// <summary>
    /// A successful logout drops the account record and deletes the stored login so the next start
    /// does not sign in automatically; isReady is set either way.
    /// </summary>
    private void OnLogout(Manager.ResponseTypes response)
    {
        Log("Logout Response returned with status [{0}]", response.ToString());
        if (response == Manager.ResponseTypes.SUCCESS)
        {
            cachedAccount = null;
            Data.Utils.DeleteLocal("login", OnLoginInfoDeleted);
        }
        isReady = true;
    }
    private void OnAutoLogout(Manager.ResponseTypes response)
    {
        Log("Auto Logout Response returned with status [{0}]", response.ToString());
        isReady = true;
    }

    private void OnAdStarted(Ads.AdState result)
    {
        Log("OnAdStarted called with result [{0}]", result.ToString());
    }
    private void OnAdCompleted(Ads.AdState result)
    {
        Log("OnAdCompleted called with result [{0}]", result.ToString());
    }

    /// <summary>
    /// If no cloud metadata arrives, local metadata is tried next.
    /// </summary>
    private void OnCloudMetadataLoaded(string container, ExampleGameMetadata data)
    {
        if (data == null)
        {
            Debug.LogWarning("Cloud Game Data failed to load. Have you uploaded it to the server? Use Norvelia -> Metadata to upload metadata.");
            Data.Utils.LoadMetadata<ExampleGameMetadata>(Data.DataTypes.Local, "metadata", OnLocalMetadataLoaded);
            return;
        }
        cachedGameData = data;
        OnMetadataLoaded();
    }
    /// <summary>
    /// Continues even when data is null, so account loading is not blocked; DrawHUD then skips the
    /// metadata section.
    /// </summary>
    private void OnLocalMetadataLoaded(string container, ExampleGameMetadata data)
    {
        if (data == null)
        {
            Debug.LogWarning("Local Game Data failed to load. No local file exists. Use Norvelia -> Metadata to upload metadata.");
        }
        cachedGameData = data;
        OnMetadataLoaded();
    }

    /// <summary>
    /// New accounts get a default record; existing ones load theirs from the cloud.
    /// </summary>
    private void OnMetadataLoaded()
    {
        if (currentSession.IsNewAccount)
        {
            CreateNewAccountData();
        }
        else
        {
            Data.Load<ExampleAccountData>(Data.DataTypes.Cloud, "account", OnAccountLoaded);
        }
    }

    /// <summary>
    /// Defaults are Name "New Name", Level 1, EXP 0 and Trophies 0; OnNewAccountSaved loads the
    /// record back after a successful save.
    /// </summary>
    private void CreateNewAccountData()
    {
        //Save New Data
        Debug.LogFormat("CreateNewAccountData called for account [{0}]", currentSession.Id);
        ExampleAccountData data = new ExampleAccountData();
        data.Name = "New Name";
        data.Level = 1;
        data.EXP = 0;
        data.Trophies = 0;

        Data.Save<ExampleAccountData>(Data.DataTypes.Cloud, "account", data, OnNewAccountSaved);
    }
    /// <summary>
    /// A null record means nothing was stored, so the login panel is shown. Otherwise the stored
    /// method picks the Login overload: token for custom, email and password for email, the method
    /// alone for every other value.
    /// </summary>
    private void OnLoginInfoLoaded(string container, LoginInfo info)
    {
        if (info == null)
        {
            Debug.Log("No default Login info exists.");
            isReady = true;
            return;
        }

        switch ((AuthenticationMethods)info.Method)
        {
            case AuthenticationMethods.Custom:
                Accounts.Login(info.Token, OnLogin);
                break;
            case AuthenticationMethods.Email:
                Accounts.Login(info.Email, info.Password, OnLogin);
                break;
            default:
                Accounts.Login((AuthenticationMethods)info.Method, OnLogin);
                break;
        }
    }
    private void OnLoginInfoSaved(string container, bool success)
    {
        if (success)
        {
            Log("Login Info successfully stored!");
            return;
        }
        Log("Login Info failed to write.");
    }
    private void OnLoginInfoDeleted(string container, bool success)
    {
        if (success)
        {
            Log("Login Info successfully deleted!");
            return;
        }
        Log("Login Info failed to delete.");
    }
    /// <summary>
    /// isReady is set first so the panel returns on both paths. A null record is replaced by a new
    /// default one, which is saved and then loaded back.
    /// </summary>
    private void OnAccountLoaded(string container, ExampleAccountData account)
    {
        isReady = true;

        if (account == null)
        {
            //Save New Data
            CreateNewAccountData();
            return;
        }

        cachedAccount = account;
        Log("OnAccountLoaded called with account:  Name [{0}] Level [{1}] EXP [{2}] Trophies [{3}]", account.Name, account.Level, account.EXP, account.Trophies);

        //Work with Account Data here.
    }

    /// <summary>
    /// A failed save leaves cachedAccount null, so only Reload Account and Logout show in the
    /// account panel.
    /// </summary>
    private void OnNewAccountSaved(string container, bool success)
    {
        isReady = true;
        Log("Account Save [{0}]", success ? "Success" : "Failed");
        if (success)
        {
            Data.Load<ExampleAccountData>(Data.DataTypes.Cloud, "account", OnAccountLoaded);
        }
    }
    private void OnAccountSaved(string container, bool success)
    {
        isReady = true;
        Log("Account Save [{0}]", success ? "Success" : "Failed");
    }

    /// <summary>
    /// Serializes the notification's data payload so it fits in one log line.
    /// </summary>
    private void HandleNotificationReceived(Events.NotificationData data)
    {
        Log("Push Received:\nTitle [{0}]\nMessage [{1}]\nData [{2}]", data.Title, data.Text, Norvelia.Core.Client.Modules.Manager.Serialize(data.Data));
    }
    private void HandleNotificationClicked(Events.NotificationData data)
    {

        Log("Push Clicked:\nTitle [{0}]\nMessage [{1}]\nData [{2}]", data.Title, data.Text, Norvelia.Core.Client.Modules.Manager.Serialize(data.Data));
    }
    #endregion ---------------------------------------------------------------------
}
