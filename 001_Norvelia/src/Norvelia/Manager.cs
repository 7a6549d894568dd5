using System;
using UnityEngine;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Models.Client;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia
{
    //Primary manager used for Initting the code and controling the connection state.
    public static class Manager
    {
        /// <summary>
        /// Contains basic response types for determing the result of an operation.
        /// </summary>
        public enum ResponseTypes
        {
            /// <summary>
            /// Successful request.
            /// </summary>
            SUCCESS = 0
            ,
            /// <summary>
            /// General failed error. Something really bad happened.
            /// </summary>
            FAILED_SERVER_ERROR = 1
            ,
            /// <summary>
            /// Bad data sent to the server.
            /// </summary>
            FAILED_BAD_DATA = 2
            ,
            /// <summary>
            /// Bad email provided during login.
            /// </summary>
            FAILED_INVALID_EMAIL = 3
            ,
            /// <summary>
            /// Bad password provided during login.
            /// </summary>
            FAILED_INVALID_PASSWORD = 4
            ,
            /// <summary>
            /// Bad username provided during login.
            /// </summary>
            FAILED_INVALID_USERNAME = 5
            ,
            /// <summary>
            /// Bad UserId.
            /// </summary>
            FAILED_INVALID_USERID = 6
            ,
            /// <summary>
            /// Supplied token is invalid.
            /// </summary>
            FAILED_INVALID_TOKEN = 7
            ,
            /// <summary>
            /// Supplied token is expired.
            /// </summary>
            FAILED_EXPIRED_TOKEN = 8
            ,
            /// <summary>
            /// Session already exists.
            /// </summary>
            FAILED_SESSION_EXISTS = 9
            ,
            /// <summary>
            /// Session does not yet exist.
            /// </summary>
            FAILED_NO_SESSION_EXISTS = 10
            ,
            /// <summary>
            /// User canceled operation.
            /// </summary>
            FAILED_USER_CANCELLED = 11
            ,
            /// <summary>
            /// Cannot remove the User's last binding.
            /// </summary>
            FAILED_CANNOT_REMOVE_LAST_BINDING = 12
            ,
            /// <summary>
            /// Facebook authentication failed.
            /// </summary>
            FAILED_FACEBOOK_LOGIN = 13
            ,
            /// <summary>
            /// User already has a binding.
            /// </summary>
            FAILED_BINDING_EXISTS = 14
            ,
            /// <summary>
            /// User already exists.
            /// </summary>
            FAILED_USER_EXISTS = 15
            ,
            /// <summary>
            /// Requires server connection.
            /// </summary>
            FAILED_REQUIRES_ONLINE = 16
            ,
            /// <summary>
            /// Operation requires that the server connection be offline.
            /// </summary>
            FAILED_REQUIRES_OFFLINE = 17
            ,
            /// <summary>
            /// Requires that the manager be initialized.
            /// </summary>
            FAILED_REQUIRES_INITIALIZATION = 18
            ,
            /// <summary>
            /// Requires that the socket be connected.
            /// </summary>
            FAILED_NO_SOCKET_ACTIVE = 19
            ,
            /// <summary>
            /// Requires that the socket NOT be connected.
            /// </summary>
            FAILED_SOCKET_ACTIVE = 20
        }
        //The target Norvelia Server Host.
        public enum ServerHosts
        {
            /// <summary>
            /// The target server environments.
            /// </summary>
            Local
            ,
            Test
            ,
            QA
            ,
            Live
        }
        //Used to validate most method requests.
        public enum ValidationOptions
        {
            //Requirement must be met.
            Required
            ,
            //This validation is optional.
            Optional
            ,
            //This validation is unwanted.
            Unwanted
        }

        #region Properties

        //Indicates that Norvelia is initialized.
        public static bool Initialized { get { return CoreManager.initialized; } }
        //Indicates that Norvelia is set to online mode.
        public static bool Online { get { return CoreManager.online; } }
        //Indicates that an active session exists.
        public static bool Authenticated { get { if (!Initialized) return false; if (!Online) return false; return CoreManager.activeSession != null; } }
        //Indicates that an active socket connection exists.
        public static bool Connected { get { if (CoreManager.instance == null) return false; if (CoreManager.instance.client == null) return false; return CoreManager.instance.client.isConnected & CoreManager.connected; } }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Inits the Game Engine.
        /// </summary>
        /// <param name="readyHandler">Called when initialization has completed and the game is ready for requests.</param>
        /// <param name="requiresUpdateHandler">Called when an update is required to continue further communication with the server.</param>
        public static void Init(Action readyHandler = null, Action requiresUpdateHandler = null)
        {
            // A second Init while the first is still running is dropped, and its readyHandler is
            // never called.
            if(CoreManager.initializing)
            {
                Debug.Log("Init failed. Attempting to initialize Norvelia SDK while already initializing.");
                return;
            }

            // Once initialized, later calls just call readyHandler straight away, so Init can be
            // called from many places.
            if(Initialized)
            {
                if (readyHandler != null)
                    readyHandler();

                return;
            }

            CoreManager.Init(readyHandler, requiresUpdateHandler);
        }

        /// <summary>
        /// Forces the Game Engine to immediately connect to the server.
        /// </summary>
        public static void Connect()
        {
            // With no running instance, Connect and Disconnect do nothing and say nothing.
            if (CoreManager.instance == null)
                return;

            CoreManager.instance.Connect();
        }

        /// <summary>
        /// Forces the Game Engine to immediately disconnect from the server.
        /// </summary>
        public static void Disconnect()
        {
            if (CoreManager.instance == null)
                return;

            CoreManager.instance.Disconnect();
        }

        /// <summary>
        /// Shuts down the Game Engine and destroys itself.
        /// </summary>
        /// <param name="completionHandler">Called upon Engine shutdown.</param>
        public static void Shutdown(Action completionHandler = null)
        {
            // With no instance there is nothing to shut down, but completionHandler still fires so
            // callers always get their callback.
            if (CoreManager.instance == null)
            {
                if (completionHandler != null)
                    completionHandler();

                return;
            }

            CoreManager.instance.Shutdown(completionHandler);
        }

        /// <summary>
        /// Validates a request based on varying status conditions provided.
        /// </summary>
        public static ResponseTypes Validate(ValidationOptions onlineStatus = ValidationOptions.Optional, ValidationOptions authenticationStatus = ValidationOptions.Optional, ValidationOptions connectionStatus = ValidationOptions.Optional)
        {
            // Initialization is checked first and always required, whatever the options say.
            if (!Initialized)
            {
                Debug.LogErrorFormat("You must first call Norvelia.Manager.Init() before making any other calls");
                return ResponseTypes.FAILED_REQUIRES_INITIALIZATION;
            }

            // Checks run in the order online, session, socket, and stop at the first failure, so
            // only one cause is reported. Optional skips a check entirely.
            switch (onlineStatus)
            {
                case ValidationOptions.Required:
                    if (!Online)
                    {
                        Debug.LogErrorFormat("All online requests will fail while offline.");
                        return ResponseTypes.FAILED_REQUIRES_ONLINE;
                    }
                    break;
                case ValidationOptions.Unwanted:
                    if (Online)
                    {
                        Debug.LogErrorFormat("All offline-only requests will fail while online.");
                        return ResponseTypes.FAILED_REQUIRES_OFFLINE;
                    }
                    break;
            }

            switch (authenticationStatus)
            {
                case ValidationOptions.Required:
                    // Authenticated already needs init and online mode, so requiring a session
                    // with online Unwanted can never succeed.
                    if (!Authenticated)
                    {
                        Debug.LogErrorFormat("This action requires account authentication. Please login first.");
                        return ResponseTypes.FAILED_NO_SESSION_EXISTS;
                    }
                    break;
                case ValidationOptions.Unwanted:
                    if (Authenticated)
                    {
                        Debug.LogErrorFormat("This action requires no session to be active. Please logout first.");
                        return ResponseTypes.FAILED_SESSION_EXISTS;
                    }
                    break;
            }

            switch (connectionStatus)
            {
                case ValidationOptions.Required:
                    if (!Connected)
                    {
                        Debug.LogErrorFormat("This action requires a direct connection to the socket server. Please connect first.");
                        return ResponseTypes.FAILED_NO_SOCKET_ACTIVE;
                    }
                    break;
                case ValidationOptions.Unwanted:
                    if (Connected)
                    {
                        Debug.LogErrorFormat("This action requires that no socket connection be active. Please disconnect first.");
                        return ResponseTypes.FAILED_SOCKET_ACTIVE;
                    }
                    break;
            }

            return ResponseTypes.SUCCESS;
        }

        /// <summary>
        /// Returns the current Session in use.
        /// </summary>
        /// <returns></returns>
        public static SessionModel GetSession()
        {
            // Returns null when not initialized or offline even if a session object exists.
            if (!Initialized)
            {
                Debug.LogFormat("GetSession failed because Manager is not yet initialized.");
                return null;
            }

            if (!Online)
            {
                Debug.LogFormat("GetSession failed because Manager is not online.");
                return null;
            }

            return CoreManager.activeSession;
        }

        /// <summary>
        /// Gets a list of modules of the matching type.
        /// </summary>
        /// <param name="type">The Module type.</param>
        /// <returns>A List of IModules</returns>
        public static System.Collections.Generic.List<IModule> GetModules(Modules type)
        {
            // A null list is logged and passed on; callers must check for null.
            var modules = CoreManager.GetModules(type);
            if(modules == null)
            {
                Debug.LogErrorFormat("Failed to load Norvelia.[{0}] Module", type);
                return null;
            }
            return modules;
        }

        #endregion Public Methods

        #region Events
        ///<summary>
        ///Called when a socket connection is established.
        ///</summary>
        public static event Action OnClientConnected;
        ///<summary>
        ///Called when a socket connection is closed or terminated.
        ///</summary>
        public static event Action OnClientDisconnected;
        ///<summary>
        ///Called when Game settings/status have changed.
        ///</summary>
        public static event Action OnClientUpdated;
        ///<summary>
        ///Called when the status has been updated.
        ///</summary>
        public static event Action OnStatusUpdated;
        #endregion Events

        #region Internal Utilities
        /// <summary>
        /// Used internally only. Breaks encapsulation.
        /// </summary>
        public static class Internal
        {
            //Socket Events
            //Invoked by internal socket connection upon successful external socket connection.
            public static void ClientConnected()
            {
                if (Manager.OnClientConnected != null)
                    Manager.OnClientConnected();
            }
            //Invoked by internal socket connection upon external socket connection closure.
            public static void ClientDisconnected()
            {
                if (Manager.OnClientDisconnected != null)
                    Manager.OnClientDisconnected();
            }
            //End Socket Events

            public static void ClientUpdated()
            {
                if (Manager.OnClientUpdated != null)
                    Manager.OnClientUpdated();
            }
            //Invoked by internal services upon success of a request the provides data that is used by API, via cached property.
            public static void StatusUpdated()
            {
                if (Manager.OnStatusUpdated != null)
                    Manager.OnStatusUpdated();
            }
        }
        #endregion Internal Utilities
    }
}
