/*
 * Contract for one storage backend of named containers, local or cloud. Every call answers through
 * a handler that also receives the container name, so one handler can serve several requests. The
 * version methods have default bodies, so a backend without versions does not have to implement
 * them.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Data;

namespace Norvelia.Core.Client.Modules.Data
{
    /// <summary>
    /// A data module: containers kept locally or in the cloud.
    /// </summary>
    public interface IData
    {
        DataTypes Type { get; }

        void LoadContainer<T>(string container, Action<string, T> responseHandler) where T : class;

        /// <summary>
        /// This overload names the owning user and application explicitly; the shorter one leaves
        /// that to the module.
        /// </summary>
        void LoadContainer<T>(string userId, string applicationId, string container, Action<string, T> responseHandler) where T : class;

        void LoadMetaContainer<T>(string container, Action<string, T> responseHandler) where T : class;

        void SaveContainer<T>(string container, T data, Action<string, bool> responseHandler) where T : class;

        void DeleteContainer(string container, Action<string, bool> responseHandler);

        /// <summary>
        /// Versions are kept in the cloud only; elsewhere a container has none (-1).
        /// </summary>
        void GetVersion(string container, Action<string, int> responseHandler)
        {
            responseHandler?.Invoke(container, -1);
        }

        void GetVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
        {
            // Each requested name comes back as a model with UserId empty and Version -1, in the
            // same order as the input; a list of two names yields two entries.
            responseHandler?.Invoke(containers.ConvertAll(name => new ContainerModel { Name = name, UserId = "", Version = -1 }));
        }

        void GetMetadataVersion(string container, Action<string, int> responseHandler)
        {
            // The call goes through this, so a backend that implements GetVersion also changes the
            // metadata answer without overriding it.
            this.GetVersion(container, responseHandler);
        }

        void GetMetadataVersions(List<string> containers, Action<List<ContainerModel>> responseHandler)
        {
            this.GetVersions(containers, responseHandler);
        }
    }
}
