using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Models.Client;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia
{
    /// <summary>
    /// Provides methods for working with localization, such as switching language or retrieving localized strings.
    /// </summary>
    public static class Localization
    {
        #region Fields
        //The currently loaded language.
        public static Languages CurrentLanguage = Languages.NONE;
        //All available languages.
        public static Dictionary<Languages, LanguageModel> LanguageInfo = new Dictionary<Languages, LanguageModel>();
        #endregion Fields

        #region Events
        /// <summary>
        /// Called when the language has been loaded. Use this to load your own data from local disk cache.
        /// </summary>
        public static event Action OnLanguageLoaded;
        #endregion Events

        #region Public Methods
        /// <summary>
        /// Loads the specified language and downloads any strings from the server not on the disk.
        /// Use the response handler to detect when your language is ready to use.
        /// *** Will download the language from the server. Should only be called when necessary, such as when the use changes the language in settings. ***
        /// </summary>
        /// <param name="language">The language to load.</param>
        /// <param name="responseHandler">Called when the operation is complete. Returns immediately if the specified language is already loaded.</param>
        public static void SetLanguage(Languages language, Action<bool> responseHandler)
        {
            // The language already current is reported loaded at once.
            if (CurrentLanguage == language)
            {
                if (responseHandler != null)
                    responseHandler(true);
                return;
            }

            // When online the language is always downloaded fresh, skipping any local copy; the
            // disk and resource copies are only used offline.
            if (Manager.Online)
                Utils.DownloadLanguage(language, responseHandler);
            else
                Utils.LoadLanguage(language, responseHandler);
        }

        /// <summary>
        /// Returns the language info for the language provided.
        /// *** May download language info the first time even if loading automatically if no local copy exists ***
        /// </summary>
        /// <param name="language">The language you want info for.</param>
        /// <param name="responseHandler">The response handler to retrieve the data.</param>
        public static void GetLanguageInfo(Languages language, Action<LanguageModel> responseHandler, bool loadIfNecessary = true)
        {
            //If we need to download the langauge info.
            if (LanguageInfo.Count == 0 && loadIfNecessary)
            {
                // Loads languages in order: disk cache, then the bundled resource, then the
                // server. Each branch calls back into this method with loadIfNecessary false so it
                // cannot loop.
                Data.Utils.LoadLocal<List<LanguageModel>>("langinfo", (container, data) =>
                {
                    //No local copy existed.
                    if (data == null)
                    {
                        //Check for a default in our resources.
                        var res = Resources.Load(string.Format("Data/{0}", container), typeof(TextAsset)) as TextAsset;

                        // No disk copy and no bundled default, so fetch from the server. The retry
                        // runs whether or not the download worked; if it failed, the lookup below
                        // finds an empty map.
                        if (res == null)
                        {
                            Localization.Utils.DownloadLanguageInfo((success) =>
                            {
                                // False stops a second round of loading even if LanguageInfo is
                                // still empty.
                                GetLanguageInfo(language, responseHandler, false);
                            });

                            return;
                        }

                        Debug.LogFormat("Deserializing default language info.");
                        // The bundled defaults are not written to disk here, so they are read
                        // again from resources on every load until a download saves a copy.
                        var defaults = CoreManager.Deserialize<List<LanguageModel>>(res.text);

                        LanguageInfo = new Dictionary<Languages, LanguageModel>();
                        // Add throws if two entries share an Id, so the source list must hold
                        // unique ids.
                        foreach (var d in defaults)
                            LanguageInfo.Add((Languages)d.Id, d);

                        GetLanguageInfo(language, responseHandler, false);
                        return;
                    }

                    //Load it.
                    LanguageInfo = new Dictionary<Languages, LanguageModel>();
                    foreach (var i in data)
                        LanguageInfo.Add((Languages)i.Id, i);

                    GetLanguageInfo(language, responseHandler, false);
                });

                return;
            }

            // This point is reached once LanguageInfo is filled, or once loadIfNecessary is false.
            if (LanguageInfo.ContainsKey(language))
            {
                if (responseHandler != null)
                    responseHandler(LanguageInfo[language]);
            }
            else
            {
                // A missing language falls back to the first entry; when the map is empty,
                // FirstOrDefault hands the handler null.
                Debug.LogErrorFormat("Failed to GetLanguageInfo for language [{0}] because the info does not exist. Returning default.", language.ToString());

                if (responseHandler != null)
                    responseHandler(LanguageInfo.Values.FirstOrDefault());
            }
        }
        #endregion Public Methods

        /// <summary>
        /// A set of utility methods to make interacting with Localization a little easier.
        /// </summary>
        public static class Utils
        {
            #region Fields
            //Lazy cache for language lines.
            private static Dictionary<int, string> loadedStrings = new Dictionary<int, string>();
            #endregion Fields

            #region Public Methods
            /// <summary>
            /// Used to retrieve string for the current language.
            /// *** Don't make calls of this method unless necessary: Cache your retrieved strings! ***
            /// </summary>
            /// <param name="id">The Id of the string you want.</param>
            public static string GetString(int id)
            {
                // Id 0 is treated as "no string" and returns empty without logging.
                if (id == 0)
                    return string.Empty;

                // Before any language has loaded every lookup returns empty, so strings read
                // during startup come back blank.
                if (CurrentLanguage == Languages.NONE)
                    return string.Empty;

                //Check that its loaded.
                if (!loadedStrings.ContainsKey(id))
                {
                    // An unknown id gives an empty string and an error log, never an exception.
                    Debug.LogErrorFormat("Failed to return string with Id [{0}] for Language [{1}]. Check that the Id is valid.", id, CurrentLanguage.ToString());
                    return string.Empty;
                }

                return loadedStrings[id];
            }

            /// <summary>
            /// Attempts to load the language locally.
            /// *** If no local copy, attempts to download ***
            /// </summary>
            /// <param name="language">The language to load.</param>
            /// <param name="responseHandler">Called when the language has finished loading or when it fails.</param>
            public static void LoadLanguage(Languages language, Action<bool> responseHandler)
            {
                responseHandler = responseHandler ?? (_ => { });
                // The cache key is "lexicon" plus the enum name, and the same key is used when
                // DownloadLanguage saves, so both paths share one local file.
                Data.Utils.LoadLocal<LocalizedAppStringsModel>(string.Format("lexicon{0}", language.ToString()), (container, data) =>
                {
                    //Check if we even have it.
                    if (data == null)
                    {
                        //Check for a default in our resources.
                        var res = Resources.Load(string.Format("Data/{0}", container), typeof(TextAsset)) as TextAsset;

                        // The download path runs Validate and can fail, so an offline load with no
                        // local or bundled copy reports false through the handler.
                        if (res == null)
                        {
                            //Attempt to download it.
                            DownloadLanguage(language, responseHandler);
                        }
                        else
                        {
                            Debug.LogFormat("Deserializing default [{0}] data", container);
                            // The bundled default is saved to disk and then loaded again, so the
                            // strings are only ever filled from the disk path below.
                            var d = CoreManager.Deserialize<LocalizedAppStringsModel>(res.text);

                            //Save it so we don't have to re-deserialize. We also need to save it so we can medify it with newly downloaded strings that don't exist.
                            Data.Utils.SaveLocal<LocalizedAppStringsModel>(container, d, (localContainer, success) =>
                            {
                                // A failed save reports false, as reloading would find nothing
                                // again.
                                if (success)
                                    LoadLanguage(language, responseHandler);
                                else
                                    responseHandler(false);
                            });
                        }

                        return;
                    }

                    //Cache out the strings.
                    loadedStrings = new Dictionary<int, string>();

                    // Duplicate string ids in the data make Add throw part way, leaving
                    // loadedStrings half filled while CurrentLanguage is still the old value.
                    foreach (var kvp in data.Strings)
                        loadedStrings.Add(kvp.Id, kvp.String);

                    //Set it as current.
                    CurrentLanguage = language;

                    //Notify.
                    if (OnLanguageLoaded != null)
                        OnLanguageLoaded();

                    responseHandler(true);

                });
            }

            /// <summary>
            /// Downloads the language from the server and caches it locally for faster loading in the future.
            /// </summary>
            /// <param name="language">The language to download.</param>
            /// <param name="responseHandler">Called when the operation has completed and returns success or failure.</param>
            public static void DownloadLanguage(Languages language, Action<bool> responseHandler)
            {
                responseHandler = responseHandler ?? (_ => { });
                // Online and a session are required but the socket is not; this goes through the
                // web API.
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    if (responseHandler != null)
                        responseHandler(false);

                    return;
                }

                var session = Manager.GetSession();
                if(session == null)
                {
                    Debug.LogErrorFormat("Unable to load language. Session is invalid.");
                    if (responseHandler != null)
                        responseHandler(false);

                    return;
                }

                // ApplicationId is sent both in the envelope and inside the request body.
                CoreManager.SendWebOp(new OpModel()
                {
                    Action = "Localization_Get_App_Strings"
                    ,
                    UserId = session.Id
                    ,
                    Token = session.SessionToken
                    ,
                    ApplicationId = CoreManager.Settings.ApplicationId
                    ,
                    OrganizationId = CoreManager.Settings.OrganizationId
                    ,
                    Data = CoreManager.Serialize(new AppStringsRequestModel()
                    {
                        ApplicationId = CoreManager.Settings.ApplicationId
                        ,
                        LanguageId = (int)language
                    })
                }, (success, response) =>
                {
                    // A null handler was replaced by one that does nothing, so the strings are
                    // still applied and saved.
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(false);
                            return;

                        }

                        //Load the model.
                        var data = CoreManager.Deserialize<LocalizedAppStringsModel>(response);

                        //Cache out the strings.
                        loadedStrings = new Dictionary<int, string>();

                        // Strings are applied and OnLanguageLoaded fires before the disk save, so
                        // a failed save still leaves the language usable even though the handler
                        // gets false.
                        foreach (var kvp in data.Strings)
                            loadedStrings.Add(kvp.Id, kvp.String);

                        //Set it as current.
                        CurrentLanguage = language;

                        //Notify.
                        if (OnLanguageLoaded != null)
                            OnLanguageLoaded();

                        //Save it locally.
                        Data.Utils.SaveLocal<LocalizedAppStringsModel>(string.Format("lexicon{0}", language.ToString()), data, (container, success2) =>
                        {
                            // False here means only the local copy was not written; the language
                            // itself is loaded.
                            if(!success2)
                            {
                                Debug.LogErrorFormat("Failed to save local copy for language [{0}].", language.ToString());
                                responseHandler(false);
                                return;
                            }

                            responseHandler(true);
                        });
                    }
                });
            }

            /// <summary>
            /// Downloads the language info for all available languages.
            /// </summary>
            /// <param name="responseHandler">The response handler for processing the operation's success.</param>
            public static void DownloadLanguageInfo(Action<bool> responseHandler)
            {
                // Same rules as DownloadLanguage: online and session required, socket optional.
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    if (responseHandler != null)
                        responseHandler(false);

                    return;
                }

                var session = Manager.GetSession();
                if(session == null)
                {
                    Debug.LogErrorFormat("Unable to load language. Session is invalid.");

                    if (responseHandler != null)
                        responseHandler(false);

                    return;
                }

                // The request body is the bare ApplicationId string, not a serialized model.
                CoreManager.SendWebOp(new OpModel()
                {
                    Action = "Localization_Get_App_Languages"
                    ,
                    UserId = session.Id
                    ,
                    Token = session.SessionToken
                    ,
                    ApplicationId = CoreManager.Settings.ApplicationId
                    ,
                    OrganizationId = CoreManager.Settings.OrganizationId
                    ,
                    Data = CoreManager.Settings.ApplicationId
                }, (success, response) =>
                {
                    // As with strings, a null handler means the downloaded info is never applied
                    // or saved.
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(false);
                            return;
                        }

                        var data = CoreManager.Deserialize<List<LanguageModel>>(response);

                        // The map is replaced before saving, so a failed save still leaves the
                        // fresh info in memory.
                        LanguageInfo = new Dictionary<Languages, LanguageModel>();
                        foreach (var d in data)
                            LanguageInfo.Add((Languages)d.Id, d);

                        Data.Utils.SaveLocal<List<LanguageModel>>("langinfo", data, (container, success2) =>
                        {
                            if(!success2)
                            {
                                Debug.LogErrorFormat("Failed to save local copy for language info.");
                                responseHandler(false);
                                return;
                            }

                            responseHandler(true);
                        });
                    }
                });
            }
            /// <summary>
            /// Returns the supported language that most closely matches the system language, falling back to English.
            /// </summary>
            /// <returns></returns>
            public static Languages GetSystemLanguage()
            {
                // Maps the device language to one of the supported ones. Languages without a
                // translation use English; some, for example Catalan to Spanish or Romanian to
                // German, go to a nearby supported one.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Afrikaans:
                    case SystemLanguage.Arabic:
                    case SystemLanguage.Belarusian:
                    case SystemLanguage.Bulgarian:
                    case SystemLanguage.Chinese:
                    case SystemLanguage.Czech:
                    case SystemLanguage.Danish:
                    case SystemLanguage.Dutch:
                    case SystemLanguage.English:
                    case SystemLanguage.Estonian:
                    case SystemLanguage.Finnish:
                    case SystemLanguage.Greek:
                    case SystemLanguage.Hebrew:
                    case SystemLanguage.Hungarian:
                    case SystemLanguage.Icelandic:
                    case SystemLanguage.Indonesian:
                    case SystemLanguage.Japanese:
                    case SystemLanguage.Korean:
                    case SystemLanguage.Latvian:
                    case SystemLanguage.Lithuanian:
                    case SystemLanguage.Norwegian:
                    case SystemLanguage.Polish:
                    case SystemLanguage.Russian:
                    case SystemLanguage.SerboCroatian:
                    case SystemLanguage.Slovak:
                    case SystemLanguage.Slovenian:
                    case SystemLanguage.Swedish:
                    case SystemLanguage.Thai:
                    case SystemLanguage.Turkish:
                    case SystemLanguage.Ukrainian:
                    case SystemLanguage.Vietnamese:
                    case SystemLanguage.ChineseSimplified:
                    case SystemLanguage.ChineseTraditional:
                        return Languages.English;
                    case SystemLanguage.Basque:
                    case SystemLanguage.Catalan:
                    case SystemLanguage.Spanish:
                        return Languages.Spanish;
                    case SystemLanguage.French:
                        return Languages.French;
                    case SystemLanguage.Italian:
                        return Languages.Italian;
                    case SystemLanguage.Faroese:
                    case SystemLanguage.German:
                    case SystemLanguage.Romanian:
                        return Languages.German;
                    case SystemLanguage.Portuguese:
                        return Languages.Portuguese;
                    // Unknown and any value added to the enum later fall through to English.
                    case SystemLanguage.Unknown:
                    default:
                        return Languages.English;
                }
            }
            #endregion Public Methods
        }
    }
}
