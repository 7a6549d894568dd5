using UnityEngine;

namespace Norvelia.Core.Client.Modules
{
    /// <summary>
    /// A part of the SDK that the Manager loads at Init and unloads at Shutdown.
    /// </summary>
    public interface IModule
    {
        void OnLoad();

        void OnUnload();
    }

    /// <summary>
    /// The kinds of module the Manager keeps.
    /// </summary>
    public enum Modules
    {
        Accounts,
        Data,
        Ads,
        Analytics,
        Events
    }

    /// <summary>
    /// Base of the settings assets that modules load from Resources.
    /// </summary>
    public class ModuleSettings : ScriptableObject
    {
    }
}
