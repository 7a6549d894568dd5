using System;
using static Norvelia.Ads;

namespace Norvelia.Core.Client.Modules.Ads
{
    /// <summary>
    /// An ad module: loads and shows ads of one network, reporting their state.
    /// </summary>
    public interface IAds
    {
        AdTypes Type { get; }

        float timeout { get; set; }

        bool IsSupported();

        bool IsReady(string zone = null);

        void LoadAd(string zone = null, Action<AdState> responseHandler = null);

        void ShowAd(string zone = null, Action<AdState> responseHandler = null);
    }
}
