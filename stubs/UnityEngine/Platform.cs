// Stand-in for the Unity engine: the application, the device and what is stored on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        /// <summary>
        /// The folder NORVELIA_PERSISTENT_DATA names, else one under the user's local data.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("NORVELIA_PERSISTENT_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Norvelia");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Fixed here; Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Always English in this stub; Unity reports the language of the device's operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        /// <summary>
        /// A fixed string here, where Unity gives the version set for the build.
        /// </summary>
        public static string version => "1.0";

        /// <summary>
        /// No browser is attached: the address is logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Open URL: " + url);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            // Goes through Json.NET, which also writes public properties; Unity's JsonUtility
            // writes only the fields it can serialize.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Stable on one machine: a hash of its name.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>
        /// A fixed name; Unity gives the device's model as the system reports it.
        /// </summary>
        public static string deviceModel => "Stand-in";
    }

    /// <summary>
    /// Kept in PlayerPrefs.json under persistentDataPath, written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value) { Set(key, value); }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static void SetFloat(string key, float value) { Set(key, value); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToString(value) : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToInt32(value) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) ? Convert.ToSingle(value) : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        /// <summary>
        /// Forgets what was read, so the next call reads the file again (a test points the
        /// data folder elsewhere).
        /// </summary>
        public static void Reload()
        {
            values = null;
        }
    }

    /// <summary>
    /// Sends nothing: this machine has no route outside. It completes at once, failed.
    /// </summary>
    public sealed class Ping
    {
        public Ping(string address)
        {
            this.ip = address;
        }

        public string ip { get; }

        public bool isDone => true;

        public int time => -1;

        public void DestroyPing()
        {
        }
    }
}
