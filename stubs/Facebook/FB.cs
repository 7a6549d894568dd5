// Stand-in for the Facebook SDK for Unity: sign-in, answered at once as the local player of this
// machine, who is always signed in, and app events, which are logged and kept. Nothing is sent.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public string TokenString { get; set; }

        public string UserId { get; set; }
    }

    public static class FB
    {
        /// <summary>
        /// Signs in the local player: the user id is the same on one machine, the token new each
        /// time.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("facebook:" + Environment.MachineName)));
            callback?.Invoke(new LoginResult { AccessToken = new AccessToken { UserId = id, TokenString = Guid.NewGuid().ToString("N") } });
        }

        /// <summary>
        /// Every app event and purchase logged.
        /// </summary>
        public static readonly List<string> Logged = new List<string>();

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Log(logEvent + " " + valueToSum, parameters);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            Log("purchase " + logPurchase + " " + currency, parameters);
        }

        private static void Log(string logged, Dictionary<string, object> parameters)
        {
            logged = logged.TrimEnd() + (parameters == null ? "" : " " + string.Join(", ", parameters));
            Logged.Add(logged);
            Console.WriteLine("Facebook: " + logged);
        }

        private class LoginResult : ILoginResult
        {
            public string Error => null;

            public bool Cancelled => false;

            public AccessToken AccessToken { get; set; }
        }
    }
}
