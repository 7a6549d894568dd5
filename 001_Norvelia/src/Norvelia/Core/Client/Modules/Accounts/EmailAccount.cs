using Facebook.Unity;
using Stores;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Norvelia.Accounts;
using Norvelia.Core;
using Norvelia.Exceptions;
using static Norvelia.Manager;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Shared.Models;


#if UNITY_IOS
using UnityEngine.SocialPlatforms.GameCenter;
#endif

namespace Norvelia.Core.Client.Modules.Accounts
{
	public class EmailAccount : IAccounts, IModule
	{
		AuthenticationMethods IAccounts.Type { get { return AuthenticationMethods.Email; } }

        public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Create",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info)
            }, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Email;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to create account. Error [{0}]", response);
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_USER_EXISTS;
                    else if (response.Contains("401"))
                        returnResponse.Status = ResponseTypes.FAILED_INVALID_PASSWORD;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("Unable to create account. Session was null");
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        Manager.activeSession = userSession;
                        returnResponse.Session = userSession;
                        returnResponse.Status = ResponseTypes.SUCCESS;
                    }
                }

                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Login",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info)
            }, (success, response) =>
            {

                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Email;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to login with email [{0}]. Error [{1}]", info.Id, response);
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_INVALID_EMAIL;
                    else if (response.Contains("401"))
                        returnResponse.Status = ResponseTypes.FAILED_INVALID_PASSWORD;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    Debug.LogFormat("Raw Session length [{0}]", response == null ? 0 : response.Length);
                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("Unable to login with email [{0}]. Session was null", info.Id);
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        Manager.activeSession = userSession;
                        returnResponse.Session = userSession;
                        returnResponse.Status = ResponseTypes.SUCCESS;
                    }
                }

                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Bind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            var session = Manager.activeSession;

            Manager.SendWebOp(new OpModel
            {
                Action = "User_Bind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info),
                UserId = session.Id,
                Token = session.SessionToken
            }, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Email;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to bind account. Error [{0}]", response);
                    if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_BINDING_EXISTS;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    responseHandler?.Invoke(returnResponse);
                    return;
                }

                returnResponse.Status = ResponseTypes.SUCCESS;
                Manager.activeSession.Bindings.Add((int)AuthenticationMethods.Email);

                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            var session = Manager.activeSession;

            Manager.SendWebOp(new OpModel
            {
                Action = "User_Unbind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(new AuthenticationModel { Method = (int)AuthenticationMethods.Email, Platform = (int)Manager.GetPlatform() })
            }, (success, response) =>
            {
                if (!success)
                {
                    Debug.LogErrorFormat("Failed to unbind account. Error [{0}]", response);
                    responseHandler?.Invoke(new AuthenticationResponseModel
                    {
                        Method = AuthenticationMethods.Email,
                        Status = ResponseTypes.FAILED_BAD_DATA
                    });
                    return;
                }

                Manager.activeSession.Bindings.Remove((int)AuthenticationMethods.Email);
                responseHandler?.Invoke(new AuthenticationResponseModel
                {
                    Method = AuthenticationMethods.Email,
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
