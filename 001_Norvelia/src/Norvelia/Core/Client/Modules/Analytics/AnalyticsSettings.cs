/*
 * Shared analytics settings, loaded from Settings/Analytics by both analytics modules, whose
 * OnLoad reads DebugMode.
 */
using UnityEngine;

namespace Norvelia.Core.Client.Modules.Analytics
{
    public class AnalyticsSettings : ModuleSettings
    {
        public bool DebugMode;

        public bool UnityAnalyticsEnabled;
        public bool GoogleAnalyticsEnabled;

        public string GoogleTrackingId;
	}
}
