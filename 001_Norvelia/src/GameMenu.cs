/*
 * Declares the shared contracts for game plugins, players, messaging and remote calls, plus a few
 * enums. GameMenuInstance.active is one static slot that holds the current IRecievePlayerStatus;
 * as a static reference field it stays null until something assigns it. IHavePlayer extends
 * IMessenger and exposes an IPlayerProperties, and each IRecievePlayerStatus update takes an
 * IHavePlayer, so the receiver can tell which player a score, coin or health change belongs to.
 */
using System.Collections;
using UnityEngine;


public static class GameMenuInstance {

    public static IRecievePlayerStatus active;

}

public enum AssetCategories {

    /// <summary>
    /// Each member is a single bit, so categories can be combined by bitwise OR. ALL is 1|2|4|8 =
    /// 15, so masking any single category with ALL gives that category back.
    /// </summary>
    PREFAB          = 0x0001,
    PARTICLE_SYSTEM = 0x0002,
    AUDIO_CLIP      = 0x0004,
    MESH            = 0x0008,
    ALL             = 0x000F,
}

public enum AudioType {

    /// <summary>
    /// With no explicit values, SFX is 0 and Ambient is 1.
    /// </summary>
    SFX,
    Ambient,
}

public enum CharacterCategory {

    /// <summary>
    /// Unlike AssetCategories, 1 to 6 are consecutive values rather than single bits; for example,
    /// Category03 equals Category01|Category02.
    /// </summary>
    Category01 = 0x0001,
    Category02 = 0x0002,
    Category03 = 0x0003,
    Category04 = 0x0004,
    Category05 = 0x0005,
    Category06 = 0x0006,
    CategoryA  = 0x7FFFFFE6,
    /// <summary>
    /// With no explicit value, C# gives this member the previous value plus one, 0x7FFFFFE7.
    /// </summary>
    CategoryB,

}

/// <summary>
/// Provides behaviour for a plugin that can be dynamically initalized.
/// </summary>
public interface IPluginInitalize {

    string Name { get; }

    InitalizeState InitalizeState { get; }

    void InitalizePlugin();

}

public interface IAnalytics : IPluginInitalize {

    void ValidateReceipt(string productId, decimal price, string isoCurrencyCode, string receipt, string signature);

    void TrackPurchase(UnityEngine.Purchasing.Product purchasedProduct, string productName, string productType, string purchaseContext);

}


public interface ICreateOnRange {

    void SetThreadSub(bool active);

    bool CheckToggle();

    void DoToggle();

}

public interface IDeserialize {

    string name { get; set; }

    /// <summary>
    /// Index is passed by ref, so an implementation can move the caller's read position past the
    /// bytes it consumed, and several objects can be read one after another from the same buffer.
    /// </summary>
    void Deserialize(byte[] stream, ref int index);

}

public interface IDetachable {

    GameObject BaseObject { get; }

    /// <summary>
    /// The lowercase name matches Component.gameObject, so a MonoBehaviour that implements this
    /// interface already supplies it through the inherited property.
    /// </summary>
    GameObject gameObject { get; }

    void OnDetach(EasyDictionary args);

}

public interface IHaveBounds {

    Bounds bounds { get; }

}

public interface IHavePlayer : IMessenger {

	Player Player { get; }

	IPlayerProperties props { get; }

	bool isLocalPlayer { get; }

}

public interface IHaveTheme {

	string BaseTheme { get; set; }


}

public interface IMessenger {

	string name { get; }

	Vector3 position { get; }

	Messenger messenger { get; }

}

public interface IPair {

    object One { get; set; }

    object Two { get; set; }

}

public interface IParameterWindowEnabled {

    IDictionary      GetParameterWindowHash();

    void             SetParameterWindowHash(IDictionary data);

}

public interface IPlayerProperties {

	Vector3    position        { get; set; }

	Vector3    input           { get; set; }

	string     DamageType      { get; set; }

	bool       isDead          { get; set; }

	int        Coins           { get; set; }

	float      Score           { get; set; }

	int        Health          { get; set; }

    float      InVulnerable    { get; set; }

    bool       FingerDown      { get; set; }

    float      RampageMeterTotal  { get; set; }

    bool       IsRampaging     { get; set; }

	float      Charge          { get; set; }

    float      SpeedAdd        { get; set; }

    bool       IsShielding     { get; set; }

    void        AbilityEndLocal(bool killed);

    void        TempAbilityEndLocal(string lookup, bool killed);

    void        Discharge();

    void        OnModelLoaded(GameObject Model);

    void        AddChargeFunnel();

    void        NotifyRampageMeter(float r);

    void        Respawn(Vector3 pos);

    void        DoDeath(DeathArgs args);

    void        EndGame();

}

public interface IPluginPause {

    void OnApplicationPause(bool isPaused);

}

public interface IRecievePlayerStatus {

	void EnableRampageMeter(IHavePlayer player);

	void SetCurrentScore(IHavePlayer player, float score);

	void SetRampageMeter(IHavePlayer player, float ratio);

	void SetCoins(IHavePlayer player, int coins);

    void SetAbilityTimer(IHavePlayer player, float time, int colorMod);

	void OnHealthUpdated(IHavePlayer player, int Health);

    void TryShock(Vector3 pos, float magnitude);

    void ToggleLoad(bool open); 

    void Finish();

}

public interface IRemoteCall {

    /// <summary>
    /// As a ushort, the id ranges from 0 to 65535.
    /// </summary>
    ushort id { get; }

    Vector3 position { get; }

    void RemoteCall(string command, ushort InnerID, IMessenger player, IDictionary data);

}
