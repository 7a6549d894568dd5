using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The data of what a tally banner counts.
/// </summary>
public class TallyBannerData
{
    public object cachedData;
}

/// <summary>
/// A banner that counts something up; each kind shows its data in its dynamic text.
/// </summary>
public class TallyBanner : MonoBehaviour
{
    public TextMeshProUGUI dynamicText;

    public virtual void LoadInData(TallyBannerData data)
    {
    }
}

/// <summary>
/// Fits a character model into a screen: scaled by the character's UI scale.
/// </summary>
public class CharacterUIMod : MonoBehaviour
{
    public float uiScaler = 1;

    public static CharacterUIMod CreateAndLink(GameObject model, float uiScaler)
    {
        var mod = model.GetComponent<CharacterUIMod>() ?? model.AddComponent<CharacterUIMod>();
        mod.uiScaler = uiScaler;
        model.transform.localScale = Vector3.one * uiScaler;
        return mod;
    }
}

/// <summary>
/// Watches how the device is held and tells when that changes.
/// </summary>
public class DeviceChange : MonoBehaviour
{
    private static DeviceChange _instance;

    public static DeviceOrientation orientation = DeviceOrientation.Unknown;

    public event Action<DeviceOrientation> OnOrientationChange;

    public static DeviceChange instance
    {
        get
        {
            if (_instance == null)
            {
                var watcher = new GameObject("Device Change");
                DontDestroyOnLoad(watcher);
                _instance = watcher.AddComponent<DeviceChange>();
            }
            return _instance;
        }
    }

    private void Update()
    {
        if (Input.deviceOrientation != orientation)
        {
            orientation = Input.deviceOrientation;
            this.OnOrientationChange?.Invoke(orientation);
        }
    }
}

/// <summary>
/// The splash screen's logo: exploding bursts it and clears the splash away.
/// </summary>
public class Splash : MonoBehaviour
{
    public float explodeTime = 0.5f;

    public IEnumerator Explode()
    {
        Rampage_Tools.SpawnParticle("Splash_Explode", this.transform.position, Quaternion.identity);
        yield return new WaitForSeconds(this.explodeTime);
        this.gameObject.SetActive(false);
    }
}
