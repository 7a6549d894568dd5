/*
 * Reads and writes named containers on a remote service. Each request builds an OpModel with an
 * action name, the signed-in user's id and session token, the application and organization ids and
 * a Data payload, and hands it to Manager.SendWebOp. The caller's handler is answered from the
 * (success, response) callback. Without Manager.activeSession a call logs an error and answers at
 * once with a fallback: -1, a list of -1 defaults, null or false. UserId "0" stands for the global
 * meta container. The static CachedVersions list, written only by GetMetadataVersions, lets the
 * single-container version lookups answer without a request.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Data;

namespace Norvelia.Core.Client.Modules.Data
{
    public class CloudData : IData, IModule
    {
        DataTypes IData.Type { get { return DataTypes.Cloud; } }

        /// <summary>
        /// Shared by every instance, since it is static. An entry matches only when both its Name
        /// and its UserId equal the ones asked for. The list starts empty, so single lookups go to
        /// the network until GetMetadataVersions has succeeded.
        /// </summary>
        static List<ContainerModel> CachedVersions = new List<ContainerModel>();

        #region Public Functions

        /// <summary>
        /// Gets the version of one of the signed-in user's containers in the configured application
        /// and passes it to responseHandler with the container name. The session is checked before
        /// the cache here because the cache match needs session.Id.
        /// </summary>
        public void GetVersion(string container, Action<string, int> responseHandler)
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    // Answered synchronously, before any request is sent; with a null handler
                    // nothing is logged either.
                    responseHandler(container, -1);
                }

                return;
            }

            // do we have cached version to use?
            foreach (var i in CachedVersions)
            {
                // Example: an entry {Name "inv", UserId session.Id, Version 4} answers
                // GetVersion("inv", h) with h("inv", 4), and no request is sent.
                if (i.Name == container && i.UserId == session.Id)
                {
                    responseHandler(container, i.Version);
                    return;
                }
            }

            // Data names the container and its owner as a serialized ContainerModel; only UserId
            // and Name are set on it.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Version",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel{ UserId = session.Id, Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        // An empty reply, a container with no version yet, gives -1 as in
                        // GetMetadataVersion; Convert.ToInt32 throws on any other non-integer.
                        if (!success || response.Length == 0)
                        {
                            responseHandler(container, -1);
                            return;
                        }

                        responseHandler(container, Convert.ToInt32(response));
                    }
                }
            );
        }

		// special version to allow specifying user and application id
		// incase another game/app has set public data
        public void GetVersion(string userId, string applicationId, string container, Action<string, int> responseHandler)
        {
			// do we have cached version to use?
            foreach (var i in CachedVersions)
            {
                // Here the cache is checked before the session, so a cached entry for userId
                // answers even when no one is signed in.
                if (i.Name == container && i.UserId == userId)
                {
                    responseHandler(container, i.Version);
                    return;
                }
            }

            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    responseHandler(container, -1);
                }

                return;
            }

            // OpModel's UserId and Token stay the signed-in user's, so the request is made as that
            // user. The target userId goes only inside Data, and applicationId replaces the
            // configured one.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Version",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = applicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel { UserId = userId, Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        // Same fallback as the other overload: failure or an empty reply gives -1,
                        // and any other reply is parsed with Convert.ToInt32.
                        if (!success || response.Length == 0)
                        {
                            responseHandler(container, -1);
                            return;
                        }

                        responseHandler(container, Convert.ToInt32(response));
                    }
                }
            );
        }

        /// <summary>
        /// Gets versions for several of the signed-in user's containers in one request. The reply
        /// is a list of ContainerModel rather than a single int, and nothing is read from or
        /// written to CachedVersions.
        /// </summary>
        public void GetVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
        {
            // create defaults
            List<ContainerModel> defaults = new List<ContainerModel>();

            // The defaults are built first so every failure path can hand back one entry per
            // requested name with Version -1. They also serve as the request payload.
            foreach (var i in containers)
            {
                // UserId starts as "0" and is replaced below once a session is known, so the
                // no-session fallback carries "0". Example: ["a", "b"] with no session gives [{a,
                // "0", -1}, {b, "0", -1}].
                defaults.Add(new ContainerModel { Name = i, UserId = "0", Version = -1 });
            }

            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    responseHandler(defaults);
                }

                return;
            }

            // update defaults
            foreach (var i in defaults)
            {
                // With a session the same objects are updated in place, so the request and the
                // failure fallback both name the signed-in user.
                i.UserId = session.Id;
            }

            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Versions",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(defaults)
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        // Unlike GetVersion there is no empty-reply check: any successful reply
                        // goes to Manager.Deserialize.
                        if (!success)
                        {
                            responseHandler(defaults);
                            return;
                        }

                        // On success the reply replaces the defaults outright, so names the
                        // service leaves out are not added back with -1.
                        responseHandler(Manager.Deserialize<List<ContainerModel>>(response));
                    }
                }
            );
        }

		// special version to allow specifying user and application id
		// incase another game/app has set public data
        public void GetVersions(string userId, string applicationId, List<string> containers, Action<List<ContainerModel>> responseHandler)
        {
            // create defaults
            List<ContainerModel> defaults = new List<ContainerModel>();

            foreach (var i in containers)
            {
                // Here the defaults take the given userId from the start, and it stays in both the
                // request and the fallback.
                defaults.Add(new ContainerModel { Name = i, UserId = userId, Version = -1 });
            }

            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    responseHandler(defaults);
                }

                return;
            }

            // Sent as the signed-in user with the given applicationId, as in the matching
            // GetVersion overload.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Versions",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = applicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(defaults)
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(defaults);
                            return;
                        }

                        responseHandler(Manager.Deserialize<List<ContainerModel>>(response));
                    }
                }
            );
        }

        /// <summary>
        /// Gets the version of a global container, the one stored under UserId "0". The cache is
        /// tried before the session, so once GetMetadataVersions has run this can answer without a
        /// session or a request.
        /// </summary>
        public void GetMetadataVersion(string container, Action<string, int> responseHandler)
        {
            // do we have cached version to use?
            foreach (var i in CachedVersions)
            {
                if (i.Name == container && i.UserId == "0") // global
                {
                    responseHandler(container, i.Version);
                    return;
                }
            }

            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    responseHandler(container, -1);
                }

                return;
            }
            
            // The request differs from GetVersion only in the "0" owner inside Data.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Version",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel { UserId = "0", Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        if (!success || response.Length == 0)
                        {
                            responseHandler(container, -1);
                            return;
                        }

                        responseHandler(container, Convert.ToInt32(response));
                    }
                }
            );
        }

        /// <summary>
        /// Gets versions of several global containers. It is the only method that fills
        /// CachedVersions, so calling it early lets later GetMetadataVersion calls skip the
        /// network.
        /// </summary>
        public void GetMetadataVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
        {
            // create defaults
            List<ContainerModel> defaults = new List<ContainerModel>();

            foreach (var i in containers)
            {
                defaults.Add(new ContainerModel { Name = i, UserId = "0", Version = -1 });
            }

            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to retrieve container versions without being authenticated.");
                    responseHandler(defaults);
                }
                return;
            }

            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Get_Versions",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(defaults)
                },
                delegate(bool success, string response)
                {
                    // The reply replaces the cache outright, with or without a handler. Names not
                    // in this reply drop out of the cache.
                    if (success)
                        CachedVersions = Manager.Deserialize<List<ContainerModel>>(response);

                    if (responseHandler != null)
                    {
                        // On failure the cache is left as it was and the handler gets the -1
                        // defaults.
                        if (!success)
                        {
                            responseHandler(defaults);
                            return;
                        }

                        // The handler gets the cache list itself, not a copy, so adding to it or
                        // changing it also changes what later lookups find.
                        responseHandler(CachedVersions);
                    }
                }
            );
        }

        /// <summary>
        /// Loads the container named container, owned by userId in applicationId, and deserializes
        /// it into T. Failure or a missing session gives null, which the class constraint on T
        /// allows.
        /// </summary>
        public void LoadContainer<T>(string userId, string applicationId, string container, Action<string, T> responseHandler) where T : class
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to Load containers without being authenticated. Try using Utils.LoadLocal instead.");
                    responseHandler(container, null);
                }
                return;
            }

            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Load",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = applicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel{ UserId = userId, Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(container, null);
                            return;
                        }
                        // The reply text goes straight to Manager.Deserialize<T>, so T must match
                        // the shape the data was saved in.
                        responseHandler(container, Manager.Deserialize<T>(response));
                    }
                }
            );
        }

        /// <summary>
        /// Same as the overload above, with the signed-in user's id and the configured application
        /// id filled in.
        /// </summary>
        public void LoadContainer<T>(string container, Action<string, T> responseHandler) where T : class
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to Load containers without being authenticated. Try using Utils.LoadLocal instead.");
                    responseHandler(container, null);
                }
                return;
            }

            Manager.SendWebOp(

                new OpModel
                {
                    Action = "Container_Load",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel{ UserId = session.Id, Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(container, null);
                            return;
                        }
                        responseHandler(container, Manager.Deserialize<T>(response));
                    }
                }
            );
        }

        /// <summary>
        /// Get data from the globally shared meta container.
        /// </summary>
        public void LoadMetaContainer<T>(string container, Action<string, T> responseHandler) where T : class
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to Load containers without being authenticated. Try using Utils.LoadLocal instead.");
                    responseHandler(container, null);
                }
                return;
            }

            // Differs from LoadContainer only in the "0" owner inside Data.
            Manager.SendWebOp(

                new OpModel
                {
                    Action = "Container_Load",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel{ UserId = "0", Name = container })
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        if (!success)
                        {
                            responseHandler(container, null);
                            return;
                        }
                        responseHandler(container, Manager.Deserialize<T>(response));
                    }
                }
            );
        }

        /// <summary>
        /// Saves data as a container of the signed-in user in the configured application. The
        /// handler gets only the success flag, and the response body is ignored.
        /// </summary>
        public void SaveContainer<T>(string container, T data, Action<string, bool> responseHandler) where T : class
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to Save containers without being authenticated. Try using Utils.LoadLocal instead.");
                    responseHandler(container, false);
                }
                return;
            }

            // data is serialized twice: first to a string placed in ContainerModel.Data, then the
            // whole model for OpModel.Data. No UserId is set in the model, so the only user id
            // sent is OpModel's.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Save",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = Manager.Serialize(new ContainerModel{ Name = container, Data = Manager.Serialize(data) }),
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        responseHandler(container, success);
                    }
                }
            );
        }

        public void DeleteContainer(string container, Action<string, bool> responseHandler)
        {
            var session = Manager.activeSession;

            if (session == null)
            {
                if (responseHandler != null)
                {
                    Debug.LogErrorFormat("Unable to Delete containers without being authenticated. Try using Utils.LoadLocal instead.");
                    responseHandler(container, false);
                }
                return;
            }

            // Unlike the other requests, Data here is the bare container name, not a serialized
            // ContainerModel.
            Manager.SendWebOp(
                new OpModel
                {
                    Action = "Container_Delete",
                    UserId = session.Id,
                    Token = session.SessionToken,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    Data = container,
                },
                delegate(bool success, string response)
                {
                    if (responseHandler != null)
                    {
                        responseHandler(container, success);
                    }
                }
            );
        }

		#endregion // Public Functions

        #region IModule Functions

        /// <summary>
        /// No setup is needed: the only state is the static CachedVersions, which starts empty.
        /// </summary>
        public void OnLoad() { }

        public void OnUnload() { }

		#endregion // IModule Functions
    }
}
