/*
 * Brings up the Norvelia account service once and keeps its object alive across scenes. The U42
 * handle's chain runs in order: Manager.Init, then loading the stored login locally, then
 * U42.Login. On success it continues with cloud metadata (falling back to local), then either
 * creates new account data or loads existing account data into cachedAccount. A failed-data login
 * response triggers anonymous account creation and the same chain. U42 mirrors the login outcome
 * in the static authState. A static flag stops any second handle from initialising.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Norvelia;
using Norvelia.Core.Client;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;

using Newtonsoft.Json;

/// <summary>
/// Singleton wrapper for the Norvelia account service. It initialises once, persists across scene
/// loads, and logs out when destroyed.
/// </summary>
public class U42 : MonoBehaviour
{
    /// <summary>
    /// authState is set to Authorizing by Init and Login and resolved by OnLogin.
    /// </summary>
    public enum AuthState : int
    {
        NotAuthorized = 0,
        Authorizing = 1,
        Authorized = 2
    }

    private static U42 _instance;
    public static U42 instance {
        get
        {
            // _instance is assigned only here, so this getter creates a clone of the "U42"
            // resource prefab whenever none has been made, and the clone's Awake runs Init.
            if (!_instance)
                _instance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("U42").GetComponent<U42>());
            return _instance;
        }
    }

    private U42_Handle<LoginInfo, MetaData, AccountData> u42_Handle;
    private bool isInit = false;
    public static AuthState authState;
    public void Init()
    {
        // Awake and outside callers can both reach Init, and the flag makes every call after the
        // first do nothing.
        if (this.isInit)
            return;

        this.isInit = true;

        //Initialize Norvelia
        authState = AuthState.Authorizing;
        DontDestroyOnLoad(this.gameObject);
        u42_Handle = new U42_Handle<LoginInfo, MetaData, AccountData>();
        u42_Handle.HandleNotificationClicked += NotificationClicked;
        u42_Handle.HandleNotificationReceived += NotificationRecieved;
        u42_Handle.OnLogin += OnLogin;

        // Login is passed as the callback, so it runs only after the SDK has initialised and the
        // stored login has been read.
        u42_Handle.Initalize(Login);
    }

    void Awake()
    {
        Init();
    }

    public void Login()
    {
        authState = AuthState.Authorizing;
        // With no stored login, anonymous authentication is used.
        if (u42_Handle.LoginInfo == null)
        {
            u42_Handle.LoginInfo = new LoginInfo()
            {
                Method = (int)AuthenticationMethods.Anonymous
            };
        }
        u42_Handle.Login();
    }

    private void OnLogin(Manager.ResponseTypes responce)
    {
        // On the failed-data path OnLogin can fire twice, so authState holds whichever call
        // arrives last.
        authState = Manager.Authenticated ? AuthState.Authorized : AuthState.NotAuthorized;
    }

    private void NotificationClicked(Events.NotificationData data) {}
    private void NotificationRecieved(Events.NotificationData data) {}

    void OnDestroy()
    {
        if (u42_Handle != null)
        {
            u42_Handle.Logout();
        }
    }

    private void SetExp(int a)
    {
        // cachedAccount stays null until an account load has finished.
        u42_Handle.cachedAccount.EXP = a;
        u42_Handle.PushAccount();
    }

    [Serializable]
    public class LoginInfo : IYou42Login
    {
        public int Method { get; set; }
        public string Token;
    }

    [Serializable]
    public class AccountData : Norvelia.Core.Client.Object
    {
        [JsonProperty("n")]
        public string Name { get; set; }
        [JsonProperty("e")]
        public int EXP { get; set; }
        [JsonProperty("h")]
        public float HighScore { get; set; }
        [JsonProperty("a")]
        public bool NoAds { get; set; }
        public AccountData()
        {
            // Freshly created accounts start with the name "Player".
            Name = "Player";
        }
    }

    [Serializable]
    public class MetaData : Norvelia.Core.Client.Object
    {
        public int MaxEXP { get; set; }
    }
}

/// <summary>
/// Handles the basic overhead of norvelia accounts and data. 
/// Reccomended you call this via OnStart in your MonoBehavior
/// </summary>
/// <typeparam name="LoginData">Data serializable to store login information for repeat sessions</typeparam>
/// <typeparam name="MetaData">Read only data relating to game constants</typeparam>
/// <typeparam name="AccountData">Data about the player and game state</typeparam>
public class U42_Handle<LoginData, MetaData, AccountData>
    where LoginData : class, IYou42Login, new()
    where MetaData : Norvelia.Core.Client.Object
    where AccountData : Norvelia.Core.Client.Object, new()
{
    public LoginData LoginInfo;
    public MetaData cachedGameData;
    public AccountData cachedAccount;

    private List<string> info = new List<string>();
    /// <summary>
    /// The flag is static, so only the first handle in the process initialises. Later Initalize
    /// calls return without running their callback.
    /// </summary>
    private static bool InstanceCreated = false;

    /// <summary>
    /// Set to true when an account save or load callback arrives, whether it succeeded or failed.
    /// </summary>
    private bool isReady = false; //Internal

    /// <summary>
    /// Call Push Account for any time you wish to store data about the player.
    /// </summary>
    public void PushAccount()
    {
        // The account is saved to the cloud container "account", and the callback only logs the
        // result.
        Data.Save<AccountData>(Data.DataTypes.Cloud, "account", cachedAccount, (string r, bool s) =>
        {
            Debug.Log("Pushed Account " + r + " : " + s);
        });
    }
    
    /// <summary>
    /// The session is fetched from Manager on every access.
    /// </summary>
    private SessionModel currentSession => Manager.GetSession();

    private event System.Action OnInitalize;
    public event System.Action<Manager.ResponseTypes> OnLogin;
    public event Action<Events.NotificationData> HandleNotificationReceived;
    public event Action<Events.NotificationData> HandleNotificationClicked;
    
    /// <summary>
    /// Handles account initialization and data loading
    /// </summary>
    public void Initalize(Action OnInitalize)
    {
        if (InstanceCreated)
            return;
        InstanceCreated = true;

        this.OnInitalize = OnInitalize;

        UnityEngine.Debug.Log("Initializing You42SDK");
        Manager.Init(OnYou42Initialized);
    }

    public void Login(LoginData login = null)
    {
        if (login == null)
            login = LoginInfo;
        // With no login data and at least one subscriber, FAILED_BAD_DATA is reported instead of
        // calling Accounts.
        if (login == null && OnLogin != null)
        {
            OnLogin(Manager.ResponseTypes.FAILED_BAD_DATA);
            return;
        }
        Accounts.Login((AuthenticationMethods)login.Method, OnLoginResponce);
    }

    public void Logout()
    {
        // Logout runs only when a session exists, and it passes no callback.
        if (currentSession != null)
            Accounts.Logout(null);
    }
    
    void OnYou42Initialized()
    {
        Log("Initalization Completed");

        // Notification handlers are bound right after the local login load is started.
        Data.Utils.LoadLocal<LoginData>("login", OnLoginInfoLoaded);

        //Bind Handles
        Events.SetReceiver(HandleNotificationReceived);
        Events.SetClickHandler(HandleNotificationClicked);
    }

    private void OnLoginInfoLoaded(string container, LoginData info)
    {
        // A missing stored login keeps the existing LoginInfo, and initialisation still completes.
        if (info != null)
            LoginInfo = info;
        if (OnInitalize != null)
            OnInitalize();
    }

    void OnLoginResponce(Accounts.AuthenticationResponseModel response)
    {
        UnityEngine.Debug.Log( String.Format("Login Response returned with status [{0}]", response.Status.ToString()) );
        // On success the login is persisted locally before metadata is fetched.
        if (response.Status == Manager.ResponseTypes.SUCCESS)
        {
            if (LoginInfo != null)
            {
                Data.Utils.SaveLocal("login", LoginInfo, null);
            }

            //Download or Create Data
            Data.Utils.LoadMetadata<MetaData>(Data.DataTypes.Cloud, "metadata", OnCloudMetadataLoaded);
        }
        else if(response.Status == Manager.ResponseTypes.FAILED_BAD_DATA)
        {
            // After a failed-data response an anonymous account is created, and on success it
            // follows the same path as a normal login.
            Accounts.Create(AuthenticationMethods.Anonymous, (Accounts.AuthenticationResponseModel r) =>
            {
                if (r.Status == Manager.ResponseTypes.SUCCESS)
                {
                    if (LoginInfo != null)
                    {
                        Data.Utils.SaveLocal("login", LoginInfo, null);
                    }

                    //Download or Create Data
                    Data.Utils.LoadMetadata<MetaData>(Data.DataTypes.Cloud, "metadata", OnCloudMetadataLoaded);
                }
                // Subscribers hear again once the created account is signed in, or not.
                OnLogin(r.Status);
            });
        }
        // This runs for every status, including FAILED_BAD_DATA before account creation answers.
        OnLogin(response.Status);
    }
    
    void OnCloudMetadataLoaded(string container, MetaData data)
    {
        // Missing cloud metadata falls back to the local copy. If that is also null,
        // cachedGameData stays null and the account step still runs.
        if (data == null)
        {
            UnityEngine.Debug.LogWarning("Cloud Game Data failed to load. Have you uploaded it to the server? Use Norvelia -> Metadata to upload metadata.");
            Data.Utils.LoadMetadata<MetaData>(Data.DataTypes.Local, "metadata", OnLocalMetadataLoaded);
            return;
        }
        cachedGameData = data;
        OnMetadataLoaded();
    }

    void OnLocalMetadataLoaded(string container, MetaData data)
    {
        if(data == null)
        {
            UnityEngine.Debug.LogWarning("Local Game Data failed to load. No local file exists. Use Norvelia -> Metadata to upload metadata.");
        }
        cachedGameData = data;
        OnMetadataLoaded();
    }

    void OnMetadataLoaded()
    {
        // A new account gets default data saved to the cloud, and an existing one is loaded.
        if (currentSession.IsNewAccount)
        {
            CreateNewAccountData();
        }
        else
        {
            Data.Load<AccountData>(Data.DataTypes.Cloud, "account", OnAccountLoaded);
        }
    }

    void CreateNewAccountData()
    {
        UnityEngine.Debug.LogFormat("CreateNewAccountData called for account [{0}]", currentSession.Id);
        AccountData new_data = new AccountData();
        Data.Save<AccountData>(Data.DataTypes.Cloud, "account", new_data, OnNewAccountSaved);
    }

    void OnNewAccountSaved(string container, bool success)
    {
        isReady = true;
        Log("Account Save [{0}]", success ? "Success" : "Failed");
        // After a successful save the account is reloaded so cachedAccount comes from the cloud
        // copy. After a failed save cachedAccount is left as it was.
        if (success)
        {
            Data.Load<AccountData>(Data.DataTypes.Cloud, "account", OnAccountLoaded);
        }
    }
    void OnAccountSaved(string container, bool success)
    {
        isReady = true;
        Log("Account Save [{0}]", success ? "Success" : "Failed");
    }

    void OnAccountLoaded(string container, AccountData account)
    {
        isReady = true;
        // A null account is treated as missing and recreated, which leads back through save and
        // load.
        if(account == null)
        {
            CreateNewAccountData();
            return;
        }
        cachedAccount = account;
    }

    void Log(string text, params object[] args)
    {
        UnityEngine.Debug.LogFormat(text, args);
        // Every message also goes into the info list as a formatted copy.
        info.Add(String.Format(text, args));
    }
}
