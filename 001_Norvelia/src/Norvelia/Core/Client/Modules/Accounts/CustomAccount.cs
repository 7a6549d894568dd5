/*
 * Implements the Custom sign-in method by sending User_Create, User_Login, User_Bind, User_Unbind
 * and User_Logout operations through Manager.SendWebOp, each stamped with the application and
 * organization ids from Manager.Settings. Results arrive only in the callback handed to SendWebOp,
 * where the reply becomes an AuthenticationResponseModel (or a bare ResponseTypes for logout)
 * passed to the caller's optional handler. All five operations share Manager.activeSession: create
 * and login replace it with the deserialized SessionModel, bind and unbind edit its Bindings, and
 * logout clears it. Bind, Unbind and Logout read the session's Id and SessionToken before sending,
 * so a successful create or login must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Accounts;
using Norvelia.Core.Shared.Models;
using Norvelia.Core;
using static Norvelia.Manager;
using Norvelia.Exceptions;

namespace Norvelia.Core.Client.Modules.Accounts
{
	public class CustomAccount : IAccounts, IModule
	{
		AuthenticationMethods IAccounts.Type { get { return AuthenticationMethods.Custom; } }

        public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // UserId and Token are left unset, so this request can be made with no active session;
            // info is serialized unchanged into Data.
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Create",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info)
            }, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Custom;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to create account. Error [{0}]", response);
                    // Failure text is matched by substring, so any reply containing "500" becomes
                    // FAILED_SERVER_ERROR and every other failure becomes FAILED_BAD_DATA; for
                    // example a reply of "404 Not Found" maps to FAILED_BAD_DATA.
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    // A successful request still fails with FAILED_BAD_DATA when the body does not
                    // deserialize into a session, and the active session is then left as it was.
                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("Unable to create account. Session was null");
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        // Create signs the new user in directly: this session supplies the
                        // credentials for later Bind, Unbind and Logout calls.
                        Manager.activeSession = userSession;
                        returnResponse.Session = userSession;
                        returnResponse.Status = ResponseTypes.SUCCESS;
                    }
                }

                // The handler may be null; the reply has already been applied to
                // Manager.activeSession either way.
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
                returnResponse.Method = AuthenticationMethods.Custom;

                if (!success)
                {
                    Debug.LogErrorFormat("LoginResponse [Custom]: Failed to login with custom identifier [{0}]. Error [{1}]", info.Id, response);
                    // Login has no "417" case: only "500" is told apart, and everything else is
                    // FAILED_BAD_DATA.
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    // Only the reply's length is logged, which keeps the session body out of the
                    // log.
                    Debug.LogFormat("LoginResponse [Custom]: Raw Session length [{0}]", response == null ? 0 : response.Length);

                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("LoginResponse [Custom]: Unable to login with custom identifier [{0}]. Session was null", info.Id);
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        Debug.LogFormat("LoginResponse [Custom]: Session.User [{0}]", (userSession != null).ToString());
                        if (userSession != null)
                        {
                            // The token itself is never written; the log shows only whether one is
                            // present.
                            Debug.LogFormat("LoginResponse [Custom]: Session.User.SessionToken [{0}]", string.IsNullOrEmpty(userSession.SessionToken) ? "<none>" : "<redacted>");
                            Debug.LogFormat("LoginResponse [Custom]: Session.User.Id [{0}]", userSession.Id);
                        }

                        // Replaces any earlier session, so a login while another user is active
                        // switches users locally.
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
            // The session is read when the request is built, so one must be active; its Id and
            // SessionToken authorize the bind.
            var session = Manager.activeSession;

            Manager.SendWebOp(new OpModel
            {
                Action = "User_Bind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(info)
            }, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Custom;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to bind account. Error [{0}]", response);
                    // Here "417" means the binding already exists, and every other failure,
                    // including bad input, is reported as FAILED_SERVER_ERROR, unlike Create and
                    // Login.
                    if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_BINDING_EXISTS;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    responseHandler?.Invoke(returnResponse);
                    return;
                }

                returnResponse.Status = ResponseTypes.SUCCESS;
                // The captured session only supplied credentials; the binding is recorded on
                // Manager.activeSession as it stands when the reply arrives, and only after the
                // server reports success.
                Manager.activeSession.Bindings.Add((int)AuthenticationMethods.Custom);

                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            var session = Manager.activeSession;

            // The info argument is not sent; the body carries only the Custom method and the
            // current platform.
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Unbind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(new AuthenticationModel { Method = (int)AuthenticationMethods.Custom, Platform = (int)Manager.GetPlatform() })
            }, (success, response) =>
            {
                if (!success)
                {
                    // Every unbind failure maps to FAILED_BAD_DATA, with no status-code matching.
                    Debug.LogErrorFormat("Failed to unbind account. Error [{0}]", response);
                    responseHandler?.Invoke(new AuthenticationResponseModel
                    {
                        Method = AuthenticationMethods.Custom,
                        Status = ResponseTypes.FAILED_BAD_DATA
                    });
                    return;
                }

                // Bindings change only after the server confirms the unbind.
                Manager.activeSession.Bindings.Remove((int)AuthenticationMethods.Custom);
                responseHandler?.Invoke(new AuthenticationResponseModel
                {
                    Method = AuthenticationMethods.Custom,
                    Status = ResponseTypes.SUCCESS
                });
            });
        }

        public void Logout(Action<ResponseTypes> responseHandler)
        {
            // Reading Manager.activeSession here requires a signed-in user; with none, building
            // the request throws before anything is sent.
            OpModel info = new OpModel()
            {
                Action = "User_Logout",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = Manager.activeSession.Id,
                Token = Manager.activeSession.SessionToken
            };

            // returnStatus is captured by the callback and starts at SUCCESS; only a failed
            // request changes it.
            var returnStatus = ResponseTypes.SUCCESS;

            Manager.SendWebOp(info, (success, response) =>
            {
                if (!success)
                {
                    Debug.LogErrorFormat("Failed to logout. Error [{0}]", response);
                    // On failure the active session is kept, so the user stays signed in locally.
                    returnStatus = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                    Manager.activeSession = null;

                responseHandler?.Invoke(returnStatus);
            });
        }

        /// <summary>
        /// Neither hook does any work, so the module needs no setup or teardown.
        /// </summary>
        public void OnLoad() { }

        public void OnUnload() { }
    }
}
