// Stand-in for the Firebase SDK for Unity (app, analytics, messaging): the dependency check
// answers that the app is available on the next frame, events are logged and kept, and no
// message or token ever arrives.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        /// <summary>
        /// This stub has two statuses and answers only Available; the Firebase SDK has several
        /// other Unavailable values for failed checks.
        /// </summary>
        Available, UnavailableOther
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            var check = new GameObject("Firebase Dependency Check").AddComponent<DependencyCheck>();
            UnityEngine.Object.DontDestroyOnLoad(check.gameObject);
            return check.Status.Task;
        }

        private class DependencyCheck : MonoBehaviour
        {
            public readonly TaskCompletionSource<DependencyStatus> Status = new TaskCompletionSource<DependencyStatus>();

            private void Update()
            {
                this.Status.TrySetResult(DependencyStatus.Available);
                Destroy(this.gameObject);
            }
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Every event logged, with its parameters.
        /// </summary>
        public static readonly List<KeyValuePair<string, Parameter[]>> Logged = new List<KeyValuePair<string, Parameter[]>>();

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            // The integer becomes text here; the Firebase SDK keeps it as a numeric parameter.
            LogEvent(name, new Parameter(parameterName, parameterValue.ToString()));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            lock (Logged)
            {
                Logged.Add(new KeyValuePair<string, Parameter[]>(name, parameters));
            }
            Debug.Log("Firebase: " + name);
        }
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; set; }
    }

    public class FirebaseMessage
    {
        public string From { get; set; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
