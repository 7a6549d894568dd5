/*
 * Routes account operations (create, login, bind, unbind and logout) to pluggable account modules.
 * Each public method first runs Validate with three options. On any result other than SUCCESS it
 * reports that status to the handler and stops. Otherwise it fetches the registered account
 * modules through Utils.GetModules and calls every module whose Type matches the requested method.
 * The credential overloads build an AuthenticationModel from the arguments, plus the platform and,
 * for create and login, the location read from the core module manager. Results reach callers
 * through the handler, either here on failure or later from the module.
 */
using System;
using UnityEngine;
using Norvelia.Core.Client.Modules.Accounts;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Manager;

namespace Norvelia
{
    public static class Accounts
    {
        #region Publics

        /// <summary>
        /// Dispatches by method type alone, passing null as the model, so the matching module gets
        /// no credentials from this layer. If several modules share the type, each one is called
        /// with the same handler.
        /// </summary>
        public static void Create(AuthenticationMethods type, Action<AuthenticationResponseModel> responseHandler)
        {
            Debug.LogFormat("Creating [{0}] Account", type.ToString());

            // Create and Login pass Required, Unwanted, Optional. Bind and Unbind change the
            // second slot to Required, and Logout makes it Optional. On failure only Status is set
            // in the response, so Method stays at its enum default and Session stays null.
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                // A null handler is allowed, and the failure is then dropped silently. After
                // validation passes, the handler is passed on to the module without a null check.
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            // If no module has a matching Type, nothing is dispatched and the handler is never
            // called from here.
            foreach (var module in Utils.GetModules())
            {
                if (module.Type == type)
                    module.Create(null, responseHandler);
            }
        }

        /// <summary>
        /// The email address becomes the Id and the password becomes the Token of an
        /// AuthenticationModel. That model is wrapped in a CreateUserModel together with the
        /// platform and the current location.
        /// </summary>
        public static void Create(string email, string password, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Email)
                {
                    // Method and Platform are cast to int before they go into the model. Latitude
                    // and longitude are read at call time from the core module manager, so they
                    // reflect whatever location it holds at that moment.
                    module.Create(new CreateUserModel()
                    {
                        AuthenticationInfo = new AuthenticationModel()
                        {
                            Id = email,
                            Token = password,
                            Method = (int)AuthenticationMethods.Email,
                            Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform(),
                            Latitude = Norvelia.Core.Client.Modules.Manager.User_Location_Latitude,
                            Longitude = Norvelia.Core.Client.Modules.Manager.User_Location_Longitude
                        }

                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// Same shape as the email overload but with no Token set, so the identifier alone is sent
        /// to the Custom module.
        /// </summary>
        public static void Create(string customIdentifier, Action<AuthenticationResponseModel> responseHandler)
        {
            Debug.LogFormat("Creating Custom Account");

            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Custom)
                {
                    module.Create(new CreateUserModel()
                    {
                        AuthenticationInfo = new AuthenticationModel()
                        {
                            Id = customIdentifier,
                            Method = (int)AuthenticationMethods.Custom,
                            Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform(),
                            Latitude = Norvelia.Core.Client.Modules.Manager.User_Location_Latitude,
                            Longitude = Norvelia.Core.Client.Modules.Manager.User_Location_Longitude
                        }
                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// Mirrors Create, with the same validation options and the same type, email and custom
        /// overloads. It calls module.Login instead, and the credential overloads hand over a bare
        /// AuthenticationModel without a CreateUserModel wrapper.
        /// </summary>
        public static void Login(AuthenticationMethods type, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == type)
                    module.Login(null, responseHandler);
            }
        }

        public static void Login(string email, string password, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Email)
                {
                    module.Login(new AuthenticationModel()
                    {
                        Id = email,
                        Token = password,
                        Method = (int)AuthenticationMethods.Email,
                        Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform(),
                        Latitude = Norvelia.Core.Client.Modules.Manager.User_Location_Latitude,
                        Longitude = Norvelia.Core.Client.Modules.Manager.User_Location_Longitude
                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// The custom identifier is the only credential. No Token is set, just as in the custom
        /// Create overload.
        /// </summary>
        public static void Login(string customIdentifier, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Unwanted, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Custom)
                {
                    module.Login(new AuthenticationModel()
                    {
                        Id = customIdentifier,
                        Method = (int)AuthenticationMethods.Custom,
                        Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform(),
                        Latitude = Norvelia.Core.Client.Modules.Manager.User_Location_Latitude,
                        Longitude = Norvelia.Core.Client.Modules.Manager.User_Location_Longitude
                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// Validation also requires the second slot here, unlike Create and Login. The type
        /// overload again passes null credentials to the matching module.
        /// </summary>
        public static void Bind(AuthenticationMethods type, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Required, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == type)
                    module.Bind(null, responseHandler);
            }
        }

        /// <summary>
        /// Unlike Create and Login, the Bind models carry no latitude or longitude, so those
        /// properties keep their default values.
        /// </summary>
        public static void Bind(string email, string password, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Required, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Email)
                {
                    module.Bind(new AuthenticationModel()
                    {
                        Id = email,
                        Token = password,
                        Method = (int)AuthenticationMethods.Email,
                        Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform()
                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// Sends only the identifier, the Custom method and the platform to the Custom module.
        /// </summary>
        public static void Bind(string customIdentifier, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Required, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == AuthenticationMethods.Custom)
                {
                    module.Bind(new AuthenticationModel()
                    {
                        Id = customIdentifier,
                        Method = (int)AuthenticationMethods.Custom,
                        Platform = (int)Norvelia.Core.Client.Modules.Manager.GetPlatform()
                    }, responseHandler);
                }
            }
        }

        /// <summary>
        /// Passes no credentials, so the matching module receives only null and the handler.
        /// </summary>
        public static void Unbind(AuthenticationMethods type, Action<AuthenticationResponseModel> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Required, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = __result });
                return;
            }

            // Refuses when the session has at most one binding and none of them is Device. For
            // example, {Email} is refused, {Device} passes because a Device binding is present,
            // and {Email, Facebook} passes because the count is two.
            var __bindings = Manager.GetSession().Bindings;
            if (__bindings.Count <= 1 && (!__bindings.Contains((int)AuthenticationMethods.Device)))
            {
                // The handler is notified before the error is logged. With a null handler, only
                // the log entry remains.
                if (responseHandler != null)
                    responseHandler(new AuthenticationResponseModel() { Status = ResponseTypes.FAILED_CANNOT_REMOVE_LAST_BINDING });
                Debug.LogErrorFormat("Cannot remove the last non-Device binding from an account.");
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                if (module.Type == type)
                    module.Unbind(null, responseHandler);
            }
        }

        /// <summary>
        /// Reports a bare ResponseTypes instead of a response model, and needs an existing session
        /// in addition to passing validation.
        /// </summary>
        public static void Logout(Action<ResponseTypes> responseHandler)
        {
            var __result = Validate(ValidationOptions.Required, ValidationOptions.Optional, ValidationOptions.Optional);
            if (__result != ResponseTypes.SUCCESS)
            {
                if (responseHandler != null)
                    responseHandler(__result);
                return;
            }

            // This check runs after validation, so a validation failure is reported in preference
            // to a missing session.
            var __session = Manager.GetSession();
            if (__session == null)
            {
                if (responseHandler != null)
                    responseHandler(ResponseTypes.FAILED_NO_SESSION_EXISTS);
                return;
            }

            foreach (var module in Utils.GetModules())
            {
                // The session stores its authentication method as an int, so the module Type is
                // cast for the comparison. Only modules of the method the session was opened with
                // are asked to log out.
                if ((int)module.Type == __session.AuthenticationMethod)
                    module.Logout(responseHandler);
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Bridges the untyped core module registry to the IAccounts interface that every dispatch
        /// loop above relies on.
        /// </summary>
        public static class Utils
        {
            /// <summary>
            /// Builds a new list on each call. A null answer from the registry yields an empty
            /// list, which turns every dispatch loop into a no-op. Each entry is cast to IAccounts,
            /// and an entry of another type throws InvalidCastException.
            /// </summary>
            public static System.Collections.Generic.List<IAccounts> GetModules()
            {
                var __result = new System.Collections.Generic.List<IAccounts>();
                var __modules = Norvelia.Core.Client.Modules.Manager.GetModules(Core.Client.Modules.Modules.Accounts);
                if (__modules == null)
                    return __result;
                foreach (var module in __modules)
                    __result.Add((IAccounts)module);
                return __result;
            }

            /// <summary>
            /// Creates new instances on every call: six modules in total. DeviceAccount appears
            /// twice, the second time constructed with AuthenticationMethods.Anonymous.
            /// </summary>
            public static System.Collections.Generic.List<Norvelia.Core.Client.Modules.IModule> LoadModules()
            {
                return new System.Collections.Generic.List<Norvelia.Core.Client.Modules.IModule>()
                {
                    new DeviceAccount(),
                    new CustomAccount(),
                    new EmailAccount(),
                    new FacebookAccount(),
                    new DeviceAccount(AuthenticationMethods.Anonymous),
                    new GameCenterAccount()
                };
            }


        }

        /// <summary>
        /// Payload delivered to account handlers. On validation or last-binding failures this class
        /// sets only Status and leaves Method and Session unset.
        /// </summary>
        public class AuthenticationResponseModel {
            public ResponseTypes Status { get; set; }
            public AuthenticationMethods Method { get; set; }
            public SessionModel Session { get; set; }
        }
        #endregion
    }
}
