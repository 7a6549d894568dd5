using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Norvelia.Accounts;
using Norvelia.Core;
using Norvelia.Exceptions;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Shared.Models;
using Norvelia.Manager;

namespace Norvelia.Core.Client.Modules.Accounts
{
	/// <summary>
	/// Account module for the social login method; Create, Login and Bind do nothing and never call
	/// the handler, so callers waiting on them get no response.
	/// </summary>
	public class FacebookAccount : IAccounts, IModule
	{
		AuthenticationMethods IAccounts.Type { get { return AuthenticationMethods.Facebook; } }

        public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler)
        {

        }

        public void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {

        }

        public void Bind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {

        }

        public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // Unbind needs an active session; with Manager.activeSession null it throws before any
            // request is sent.
            var session = Manager.activeSession;

            Manager.SendWebOp(new OpModel
            {
                Action = "User_Unbind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(new AuthenticationModel { Method = AuthenticationMethods.Facebook, Platform = (int)Manager.GetPlatform() })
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

                // The local binding is dropped only after the server confirms the unlink.
                Manager.activeSession.Bindings.Remove(AuthenticationMethods.Facebook);
                responseHandler?.Invoke(new AuthenticationResponseModel
                {
                    Method = AuthenticationMethods.Facebook,
                    Status = ResponseTypes.SUCCESS
                });
            });
        }

        public void Logout(Action<ResponseTypes> responseHandler)
        {
            OpModel info = new OpModel()
            {
                Action = "User_Logout",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = Manager.activeSession.Id,
                Token = Manager.activeSession.SessionToken
            };

            // Logout reports success unless the request fails, and it clears the active session
            // only when the server confirms; on failure the user stays signed in locally.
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

        public void OnLoad() { }

        public void OnUnload() { }
    }
}
