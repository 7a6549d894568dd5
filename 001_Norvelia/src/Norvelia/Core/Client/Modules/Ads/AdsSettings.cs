/*
 * Settings for the Ads module; UnityAds reads LoadTimeOut in seconds.
 */
using UnityEngine;

namespace Norvelia.Core.Client.Modules.Ads
{
    public class AdsSettings : ModuleSettings
    {
        public float LoadTimeOut;
	}
}
