/*
 * Pings one IPv6 and one IPv4 address once the game loads and sets Result from which of them
 * replied within three seconds of Time.time; AsyncTcpClient reads Result to choose its socket
 * family. The check is a ThreadedDelegate update loop polled once a frame, so Result holds None
 * until IsComplete turns true.
 */
using UnityEngine;
using System.Net.Sockets;
using Norvelia.Core.Client.Utilities;
using TorlaNex.Networking.Client.Networking;

namespace Norvelia.Core.Client
{
    public static class IPv6Detection
    {
        public static IPv6SupportType Result { get; set; }
        public static bool IsComplete { get; set; }

        /// <summary>
        /// Unity calls this once when the game loads; ExecuteUpdateLoop below creates the
        /// ThreadedDelegate component if none exists yet.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void GetCurrentIpVersion()
        {
            Result = IPv6SupportType.None;

            try
            {
                var ipv6Ping = new Ping("2001:4860:4860::8888"); // Google's IPv6 DNS server (anycast ping)
                var ipv4Ping = new Ping("8.8.8.8"); // Google's IPv4 DNS server (anycast ping)
                var timeout = Time.time + 3f;

                try
                {
                    // Returning true keeps this delegate in ThreadedDelegate's per-frame list and
                    // false removes it; every finishing path returns false.
                    ThreadedDelegate.ExecuteUpdateLoop(delegate
                    {
                        // Keeps waiting while either ping is still pending and the deadline hasn't
                        // passed; once both are done it goes straight to classification.
                        if (!ipv4Ping.isDone || !ipv6Ping.isDone)
                        {
                            if (Time.time < timeout)
                            {
                                return true;
                            }
                        }

                        // Only when both pings are still pending past the deadline; if just one
                        // answered, the other's negative time lets the code below classify from
                        // the single reply.
                        if (!ipv4Ping.isDone && !ipv6Ping.isDone && Time.time > timeout) // If both took to long, timeout
                        {
                            Debug.Log("IPv6Detection timed out");
                            Result = IPv6SupportType.None; // Fall back to IPv4
                            IsComplete = true;

                            return false;
                        }

                        // Ping.time is the round trip in milliseconds and -1 without a reply, so 0
                        // or more counts as a reply, however fast.
                        if (ipv6Ping.time >= 0 && ipv4Ping.time >= 0)
                        {
                            Result = IPv6SupportType.IPv4and6;
                        }
                        else if (ipv6Ping.time >= 0 && ipv4Ping.time < 0)
                        {
                            Result = IPv6SupportType.IPv6;
                            Debug.Log("IPv4 test failed");
                        }
                        else if (ipv4Ping.time >= 0 && ipv6Ping.time < 0)
                        {
                            Result = IPv6SupportType.IPv4;
                            Debug.Log("IPv6 test failed");
                        }
                        else
                        {
                            Result = IPv6SupportType.None;
                        }

                        if (Result != IPv6SupportType.None)
                        {
                            Result = IPv6SupportType.IPv4;
                        }

                        Debug.LogFormat("Connection supports: {0}", Result);
                        IsComplete = true;

                        return false;
                    });
                }
                catch
                {
                    // An exception while registering the loop ends detection with None and marks
                    // it complete.
                    Result = IPv6SupportType.None; // Fall back to IPv4
                    IsComplete = true;
                }
            }
            catch
            {
                Result = IPv6SupportType.None; // Fall back to IPv4
            }
        }
    }
}
