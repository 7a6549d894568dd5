/*
 * Returns an empty user id from the runtime callback override.
 */
using UnityEngine;

namespace TapjoyUnity
{
    public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
    {
        public override string GetFyberUserId()
        {
            return "";
        }
    }
}
