/*
 * Waits on a third-party step before contacting the server: Create, Login and Bind all go through
 * SignIn, which asks FB.LogInWithReadPermissions for public_profile and sends a single
 * Manager.SendWebOp request only after a successful sign-in. The action string passed to SignIn
 * decides both the credentials sent and how the reply is handled. A bind sends the active
 * session's Id and SessionToken and adds Facebook to its Bindings, while a create or login sends
 * no credentials and replaces Manager.activeSession with the returned session. Unbind and Logout
 * make direct requests without a Facebook step, like the other account modules.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using static Norvelia.Accounts;
using Norvelia.Core;
using Norvelia.Exceptions;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Shared.Models;
using static Norvelia.Manager;

namespace Norvelia.Core.Client.Modules.Accounts
{
	/// <summary>
	/// Account module for the social login method; Create, Login and Bind first sign in with
	/// Facebook and send its user id and token.
	/// </summary>
	public class FacebookAccount : IAccounts, IModule
	{
		AuthenticationMethods IAccounts.Type { get { return AuthenticationMethods.Facebook; } }

        public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // The Facebook model is wrapped as CreateUserModel.AuthenticationInfo, the same shape
            // DeviceAccount builds for its default create.
            this.SignIn("User_Create", model => new CreateUserModel { AuthenticationInfo = model }, responseHandler);
        }

        public void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // Login and Bind send the model itself; only the action string differs, and SignIn
            // branches on it.
            this.SignIn("User_Login", model => model, responseHandler);
        }

        public void Bind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            this.SignIn("User_Bind", model => model, responseHandler);
        }

        /// <summary>
        /// The caller's info is not used: the request is built from the Facebook sign-in. A bind
        /// adds the binding to the active session; a create or login makes a new active session.
        /// </summary>
        private void SignIn(string action, Func<AuthenticationModel, object> data, Action<AuthenticationResponseModel> responseHandler)
        {
            FB.LogInWithReadPermissions(new List<string> { "public_profile" }, result =>
            {
                // A cancelled dialog and a reported error both end here; Cancelled is checked
                // first, so it yields FAILED_USER_CANCELLED even if Error is also set.
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogErrorFormat("Facebook sign-in failed. Error [{0}]", result.Error);
                    responseHandler?.Invoke(new AuthenticationResponseModel
                    {
                        Method = AuthenticationMethods.Facebook,
                        Status = result.Cancelled ? ResponseTypes.FAILED_USER_CANCELLED : ResponseTypes.FAILED_FACEBOOK_LOGIN
                    });
                    return;
                }

                // Bind is recognised by exact string comparison, so the action must match the
                // literal passed by Bind.
                bool bind = action == "User_Bind";
                // Built from the returned access token, with its token string in the model's Token
                // field, not from the caller's info.
                var model = new AuthenticationModel
                {
                    Id = result.AccessToken.UserId,
                    Token = result.AccessToken.TokenString,
                    Method = (int)AuthenticationMethods.Facebook,
                    Platform = (int)Manager.GetPlatform(),
                    Latitude = Manager.User_Location_Latitude,
                    Longitude = Manager.User_Location_Longitude
                };

                // Only a bind carries UserId and Token, read from Manager.activeSession when the
                // Facebook callback runs, so a session must be active by then.
                Manager.SendWebOp(new OpModel
                {
                    Action = action,
                    ApplicationId = Manager.Settings.ApplicationId,
                    OrganizationId = Manager.Settings.OrganizationId,
                    UserId = bind ? Manager.activeSession.Id : null,
                    Token = bind ? Manager.activeSession.SessionToken : null,
                    Data = Manager.Serialize(data(model))
                }, (success, response) =>
                {
                    // Status starts as SUCCESS and is overwritten only on failure or on a reply
                    // that does not deserialize.
                    var returnResponse = new AuthenticationResponseModel { Method = AuthenticationMethods.Facebook, Status = ResponseTypes.SUCCESS };
                    if (!success)
                    {
                        Debug.LogErrorFormat("Failed to {0}. Error [{1}]", action, response);
                        // "500" is checked first and gives FAILED_SERVER_ERROR for every action;
                        // for "417", a bind gives FAILED_BINDING_EXISTS, User_Create gives
                        // FAILED_USER_EXISTS and User_Login gives FAILED_BAD_DATA; any other
                        // failure gives FAILED_SERVER_ERROR for a bind and FAILED_BAD_DATA
                        // otherwise.
                        if (response.Contains("500"))
                            returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                        else if (response.Contains("417"))
                            returnResponse.Status = bind ? ResponseTypes.FAILED_BINDING_EXISTS : action == "User_Create" ? ResponseTypes.FAILED_USER_EXISTS : ResponseTypes.FAILED_BAD_DATA;
                        else
                            returnResponse.Status = bind ? ResponseTypes.FAILED_SERVER_ERROR : ResponseTypes.FAILED_BAD_DATA;
                    }
                    else if (bind)
                    {
                        // A bind reply is not parsed; success alone records the binding.
                        Manager.activeSession.Bindings.Add((int)AuthenticationMethods.Facebook);
                    }
                    else
                    {
                        // A create or login reply must deserialize into a session; if it does not,
                        // the status becomes FAILED_BAD_DATA and the active session is untouched.
                        var session = Manager.Deserialize<SessionModel>(response);
                        if (session == null)
                        {
                            returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                        }
                        else
                        {
                            Manager.activeSession = session;
                            returnResponse.Session = session;
                        }
                    }
                    // Reached once per request sent; a cancelled or failed sign-in has already
                    // returned without sending one.
                    responseHandler?.Invoke(returnResponse);
                });
            });
        }

        public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            var session = Manager.activeSession;

            // No Facebook sign-in happens here; the body carries only the Facebook method and the
            // platform, with the active session's credentials.
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Unbind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(new AuthenticationModel { Method = (int)AuthenticationMethods.Facebook, Platform = (int)Manager.GetPlatform() })
            }, (success, response) =>
            {
                if (!success)
                {
                    Debug.LogErrorFormat("Failed to unbind account. Error [{0}]", response);
                    responseHandler?.Invoke(new AuthenticationResponseModel
                    {
                        Method = AuthenticationMethods.Facebook,
                        Status = ResponseTypes.FAILED_BAD_DATA
                    });
                    return;
                }

                // The binding is removed locally only after the server confirms.
                Manager.activeSession.Bindings.Remove((int)AuthenticationMethods.Facebook);
                responseHandler?.Invoke(new AuthenticationResponseModel
                {
                    Method = AuthenticationMethods.Facebook,
                    Status = ResponseTypes.SUCCESS
                });
            });
        }

        public void Logout(Action<ResponseTypes> responseHandler)
        {
            // Requires an active session; Facebook's own sign-in state is not touched here.
            OpModel info = new OpModel()
            {
                Action = "User_Logout",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = Manager.activeSession.Id,
                Token = Manager.activeSession.SessionToken
            };

            // Captured by the callback; it stays SUCCESS unless the request fails, in which case
            // the session is kept.
            var returnStatus = ResponseTypes.SUCCESS;

            Manager.SendWebOp(info, (success, response) =>
            {
                if (!success)
                {
                    Debug.LogErrorFormat("Failed to logout. Error [{0}]", response);
                    returnStatus = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                    Manager.activeSession = null;

                responseHandler?.Invoke(returnStatus);
            });
        }

        /// <summary>
        /// Neither hook does any work for this module.
        /// </summary>
        public void OnLoad() { }

        public void OnUnload() { }
    }
}
