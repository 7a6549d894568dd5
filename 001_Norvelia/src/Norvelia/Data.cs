/*
 * Reads, writes and syncs named data containers through Local and Cloud data modules registered
 * with the module manager. Each operation first calls Manager.Validate and, when it does not
 * return SUCCESS, answers the handler at once with a null, false or -1 result. Otherwise it
 * forwards to modules chosen either by an exact Local or Cloud match or by type.Has. Update and
 * Utils.UpdateMetadata chain these calls asynchronously: get the cloud version, load the local
 * copy, fetch from the cloud only if the local copy is missing or older, then stamp and save it
 * locally before answering. That last step lets the next call find an up-to-date local copy.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Client;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Data;
using UnityEngine;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Shared.Utilities;

namespace Norvelia
{
    public static class Data
    {
        #region Enumerations
        
        /// <summary>
        /// Local and Cloud are separate bits, so Local | Cloud selects both kinds of module in the
        /// Has-filtered methods.
        /// </summary>
        [Flags]
        public enum DataTypes
        {
            Local = 1 << 0,
            Cloud = 1 << 1
        }

        #endregion
        public static class Utils
        {
            #region Private Members

            /// <summary>
            /// A static field, so one value is shared by every caller in the process.
            /// </summary>
            private static string _localUserId = "";

            #endregion

            #region Properties

            public static string LocalUserId
            {
                get { return _localUserId; }
                set { _localUserId = value; }
            }

            #endregion

            #region Local Methods

            /// <summary>
            /// Selects modules by exact equality with Local, so only Local modules are used. On a
            /// failed validation the handler gets (container, null) before any module is called.
            /// </summary>
            public static void LoadLocal<T>(string container, Action<string, T> responseHandler) where T : class
            {
                // All three options are Optional here, the loosest check used in this file; the
                // cloud-version methods pass Required for some options.
                if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, null);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Local)
                    {
                        continue;
                    }

                    module.LoadContainer(container, responseHandler);
                }
            }    

            /// <summary>
            /// A failed validation reports false for the container and nothing is saved.
            /// </summary>
            public static void SaveLocal<T>(string container, T data, Action<string, bool> responseHandler) where T : class
            {
                if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, false);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Local)
                    {
                        continue;
                    }

                    module.SaveContainer(container, data, responseHandler);
                }
            }

            /// <summary>
            /// Deletes from the Local modules only; a failed validation reports false.
            /// </summary>
            public static void DeleteLocal(string container, Action<string, bool> responseHandler)
            {
                if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, false);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Local)
                    {
                        continue;
                    }

                    module.DeleteContainer(container, responseHandler);
                }
            }

            #endregion

            #region Cloud Methods

            /// <summary>
            /// Uses the module overload that takes an explicit userId and applicationId, so other
            /// users' or applications' containers can be loaded. Modules are chosen by type.Has,
            /// not by exact match.
            /// </summary>
            public static void LoadCustom<T>(DataTypes type, string userId, string applicationId, string container, Action<string, T> responseHandler) where T : class
            {
                if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, null);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LoadContainer(userId, applicationId, container, responseHandler);
                }
            }

            /// <summary>
            /// Loads through LoadMetaContainer, a separate store from LoadContainer. UpdateMetadata
            /// calls this with Local and then with Cloud.
            /// </summary>
            public static void LoadMetadata<T>(DataTypes type, string container, Action<string, T> responseHandler) where T : class
            {
                if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, null);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LoadMetaContainer(container, responseHandler);
                }
            }

            /// <summary>
            /// Answers with the freshest metadata, chosen by comparing the Version of the local
            /// copy with the cloud version number. A cloud copy that is newer, or that is the only
            /// copy, gets its Version set to the cloud number and is saved locally before the
            /// handler runs.
            /// </summary>
            public static void UpdateMetadata<T>(string container, Action<string, T> responseHandler) where T : Norvelia.Core.Client.Object
            {
                // With no handler the result would go nowhere, so none of the version checks or
                // loads are started.
                if (responseHandler == null)
                {
                    return;
                }
                
                // A cloud version below zero is treated as meaning there is no cloud copy;
                // GetCloudMetadataVersion also reports -1 when validation fails.
                GetCloudMetadataVersion(container, (cloudContainerVersionName, cloudContainerVersion) =>
                {
                    LoadMetadata<T>(DataTypes.Local, container, (localContainer, localData) =>
                    {  
                        // local data doesn't exist, so we need to load it from the cloud.
                        if (localData == null)
                        {
                            // if the cloud container doesn't exist, just return empty.
                            if (cloudContainerVersion < 0)
                            {
                                responseHandler(localContainer, null);
                                return;
                            }

                            LoadMetadata<T>(DataTypes.Cloud, localContainer, (cloudContainer, cloudData) =>
                            {
                                // if cloud data is not null, save it to local.
                                if (cloudData != null)
                                {
                                    // Stamping the cloud version onto the data means the saved
                                    // local copy compares equal next time. For example, a cloud
                                    // version of 7 is saved as local 7, and the next call takes
                                    // the 7 >= 7 branch and returns the local copy without
                                    // fetching.
                                    cloudData.Version = cloudContainerVersion;
                                    // The save's success flag is ignored; the handler gets the
                                    // cloud data whether or not the local save worked.
                                    SaveLocal(cloudContainer, cloudData, (cloudContainerSave, success) =>
                                    {
                                        responseHandler(cloudContainer, cloudData);
                                    });
                                }

                                // if cloud data is null, return empty.
                                else
                                {
                                    responseHandler(cloudContainer, null);
                                }
                            });
                            return;
                        }

                        // at this point we know that local data exists, so check version.

                        // local data is equal to or newer than cloud data, so return it.
                        if (localData.Version >= cloudContainerVersion)
                        {
                            // For example, local 4 against cloud 4 returns the local copy. A cloud
                            // version of -1 from failed validation also lands here whenever the
                            // local Version is at least -1.
                            responseHandler(localContainer, localData);
                            return;
                        }
                        
                        // at this point we know that the local version is older than the cloud, so we need to get newer version from the cloud.
                        
                        LoadMetadata<T>(DataTypes.Cloud, localContainer, (cloudContainer, cloudData) =>
                        {
                            if (cloudData != null)
                            {
                                cloudData.Version = cloudContainerVersion;
                                SaveLocal(cloudContainer, cloudData, (cloudContainerSave, success) =>
                                {
                                    responseHandler(cloudContainer, cloudData);          
                                });
                            }
                            else
                            {
                                // If the cloud fetch gives nothing, the stale local copy is
                                // returned with a warning instead of null, so the caller still
                                // gets data.
                                Debug.LogWarningFormat("Local Metadata returned for container [{0}] but it may be outdated.", cloudContainer);
                                responseHandler(cloudContainer, localData);
                            }
                        });
                    });
                });
            }

            /// <summary>
            /// Requires the first two validation options, unlike the local methods. It answers -1
            /// on failure and asks only the modules whose Type is exactly Cloud.
            /// </summary>
            public static void GetCloudVersion(string container, Action<string, int> responseHandler)
            {
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, -1);
                    return;
                }
                
                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Cloud)
                    {
                        continue;
                    }

                    module.GetVersion(container, responseHandler);
                }
            }

            /// <summary>
            /// Placeholder entries are built first, one per name with Version -1. They are
            /// delivered only when validation fails; otherwise the modules receive the original
            /// name list and answer the handler themselves.
            /// </summary>
            public static void GetCloudVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
            {
                var container = new List<ContainerModel>();
                foreach (string model in containers)
                {
                    container.Add(new ContainerModel()
                    {
                        Name = model,
                        UserId = "",
                        Version = -1
                    });
                }
                
                // A null containers list would already have thrown in the foreach above, before
                // this check is reached.
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container);
                    return;
                }
                
                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Cloud)
                    {
                        continue;
                    }

                    module.GetVersions(containers, responseHandler);
                }
            }
            
            /// <summary>
            /// Only the first validation option is Required here, a looser check than
            /// GetCloudVersion uses for data containers.
            /// </summary>
            public static void GetCloudMetadataVersion(string container, Action<string, int> responseHandler)
            {
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container, -1);
                    return;
                }

                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Cloud)
                    {
                        continue;
                    }

                    module.GetMetadataVersion(container, responseHandler);
                }
            }

            /// <summary>
            /// Same placeholder-then-validate pattern as GetCloudVersions, but for metadata. The
            /// placeholders are again used only when validation fails.
            /// </summary>
            public static void GetCloudMetadataVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
            {
                var container = new List<ContainerModel>();
                foreach (string model in containers)
                {
                    container.Add(new ContainerModel()
                    {
                        Name = model,
                        UserId = "0",
                        Version = -1
                    });
                }
                
                if (Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
                {
                    responseHandler?.Invoke(container);
                    return;
                }
                
                List<IData> modules = GetModules();
                foreach (IData module in modules)
                {
                    if (module.Type != DataTypes.Cloud)
                    {
                        continue;
                    }

                    module.GetMetadataVersions(containers, responseHandler);
                }
            }

            #endregion
            
            #region Module Methods

            /// <summary>
            /// Returns a fresh list, or an empty one when the manager has no Data modules. A
            /// registered module that is not IData makes the cast throw.
            /// </summary>
            public static List<IData> GetModules()
            {
                var list = new List<IData>();
                List<IModule> modules = global::Norvelia.Core.Client.Modules.Manager.GetModules(Modules.Data);
                if (modules == null)
                {
                    return list;
                }
                
                foreach (IModule module in modules)
                {
                    list.Add((IData)module);
                }

                return list;
            }
            
            /// <summary>
            /// Because Enum.GetValues returns values in ascending order, LocalData is created
            /// before CloudData. Exactly one of each is created.
            /// </summary>
            public static List<IModule> LoadModules()
            {
                var list = new List<IModule>();
                Array types = Enum.GetValues(typeof(DataTypes));
                foreach (DataTypes dataType in types)
                {
                    switch (dataType)
                    {
                        case DataTypes.Local: list.Add(new LocalData()); break;
                        case DataTypes.Cloud: list.Add(new CloudData()); break;
                    }
                }

                return list;
            }

            #endregion
        }

        /// <summary>
        /// T must derive from Norvelia.Core.Client.Object, which carries the Version that Update
        /// compares. Every module passing type.Has receives the same handler.
        /// </summary>
        public static void Load<T>(DataTypes type, string container, Action<string, T> responseHandler) where T : Norvelia.Core.Client.Object
        {
            if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional,
                Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
            {
                responseHandler?.Invoke(container, null);
                return;
            }

            List<IData> modules = Utils.GetModules();
            foreach (IData module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                module.LoadContainer(container, responseHandler);
            }
        }

        /// <summary>
        /// Saves data to each module that passes type.Has. A failed validation answers false
        /// without touching any module.
        /// </summary>
        public static void Save<T>(DataTypes type, string container, T data, Action<string, bool> responseHandler) where T : class
        {
            if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional,
                Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
            {
                responseHandler?.Invoke(container, false);
                return;
            }

            List<IData> modules = Utils.GetModules();
            foreach (IData module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                module.SaveContainer(container, data, responseHandler);
            }
        }

        /// <summary>
        /// Deletes from each module that passes type.Has. A failed validation answers false.
        /// </summary>
        public static void Delete(DataTypes type, string container, Action<string, bool> responseHandler)
        {
            if (Manager.Validate(Manager.ValidationOptions.Optional, Manager.ValidationOptions.Optional,
                Manager.ValidationOptions.Optional) != Manager.ResponseTypes.SUCCESS)
            {
                responseHandler?.Invoke(container, false);
                return;
            }

            List<IData> modules = Utils.GetModules();
            foreach (IData module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                module.DeleteContainer(container, responseHandler);
            }
        }

        /// <summary>
        /// Same version-sync flow as Utils.UpdateMetadata, but for data containers: it uses
        /// GetCloudVersion, LoadLocal and Load with Cloud. The handler always gets the caller's
        /// container name rather than a name from a callback.
        /// </summary>
        public static void Update<T>(string container, Action<string, T> responseHandler) where T : Norvelia.Core.Client.Object
        {
            if (responseHandler == null)
            {
                return;
            }
                
            Utils.GetCloudVersion(container, (cloudContainerVersionName, cloudContainerVersion) =>
            {  
                Utils.LoadLocal<T>(container, (localContainer, localData) =>
                {  
                    // local data doesn't exist, so we need to load it from the cloud.
                    if (localData == null)
                    {
                        // if the cloud container doesn't exist, just return empty.
                        if (cloudContainerVersion < 0)
                        {
                            // No local copy and no cloud version, so there is nothing to load.
                            responseHandler(container, null);
                            return;
                        }

                        Load<T>(DataTypes.Cloud, container, (cloudContainer, cloudData) =>
                        {
                            // if cloud data is not null, save it to local.
                            if (cloudData != null)
                            {
                                // Stamping the cloud version makes the next Update see local and
                                // cloud as equal and skip the cloud fetch.
                                cloudData.Version = cloudContainerVersion;
                                Utils.SaveLocal(container, cloudData, (cloudContainerSave, success) =>
                                {
                                    responseHandler(container, cloudData);
                                });
                            }
                                    
                            // if cloud data is null, return empty.
                            else
                            {
                                responseHandler(container, null);
                            }
                        });
                        return;
                    }

                    // at this point we know that local data exists, so check version.

                    // local data is equal to or newer than cloud data, so return it.
                    if (localData.Version >= cloudContainerVersion)
                    {
                        // For example, local 6 against cloud 6 returns local without a fetch, and
                        // local 3 against cloud 6 falls through to the cloud load.
                        responseHandler(container, localData);
                        return;
                    }
                        
                    // at this point we know that the local version is older than the cloud, so we need to get newer version from the cloud.
                        
                    Load<T>(DataTypes.Cloud, container, (cloudContainer, cloudData) =>
                    {
                        if (cloudData != null)
                        {
                            cloudData.Version = cloudContainerVersion;
                            Utils.SaveLocal(container, cloudData, (cloudContainerSave, success) =>
                            {
                                responseHandler(container, cloudData);
                            });
                        }
                        else
                        {
                            // The cloud load gave nothing, so the older local copy is returned
                            // with a warning rather than null.
                            Debug.LogWarningFormat("Local Data returned for container [{0}] but it may be outdated.", container);
                            responseHandler(container, localData);
                        }
                    });
                });
            });
        }
    }
}
