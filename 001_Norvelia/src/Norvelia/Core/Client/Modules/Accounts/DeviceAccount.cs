/*
 * Implements device-based accounts through the same five Manager.SendWebOp operations as the other
 * account modules. Create, Login and Bind may be called with null info; they then build the
 * request from SystemInfo.deviceUniqueIdentifier, the current platform and the stored latitude and
 * longitude. Create and Login replace Manager.activeSession with the deserialized reply, Bind and
 * Unbind add or remove Device in the active session's Bindings, and Logout clears the session. The
 * constructor's type only changes what IAccounts.Type reports; every response built here is
 * labelled Device. Bind, Unbind and Logout read the active session's Id and SessionToken, so they
 * require a prior create or login.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Norvelia.Accounts;
using Norvelia.Core;
using Norvelia.Exceptions;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Shared.Models;
using static Norvelia.Manager;

namespace Norvelia.Core.Client.Modules.Accounts
{
	public class DeviceAccount : IAccounts, IModule
	{
		/// <summary>
		/// Returns the value given to the constructor, the only thing that differs between
		/// instances of this class.
		/// </summary>
		AuthenticationMethods IAccounts.Type { get { return type; } }

		/// <summary>
		/// Registered once as Device and once as Anonymous: an anonymous account is the device's.
		/// </summary>
		private readonly AuthenticationMethods type;

		/// <summary>
		/// Defaults to Device; another method changes only IAccounts.Type, not the requests sent or
		/// the Method in responses.
		/// </summary>
		public DeviceAccount(AuthenticationMethods type = AuthenticationMethods.Device)
		{
			this.type = type;
		}

        public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // With null info a default is built whose Id is SystemInfo.deviceUniqueIdentifier and
            // whose Method is Device, whatever type this instance was built with; a non-null info
            // is sent unchanged.
            if (info == null)
            {
                info = new CreateUserModel
                {
                    AuthenticationInfo = new AuthenticationModel
                    {
                        Id = SystemInfo.deviceUniqueIdentifier,
                        Method = (int)AuthenticationMethods.Device,
                        Platform = (int)Manager.GetPlatform(),
                        Latitude = Manager.User_Location_Latitude,
                        Longitude = Manager.User_Location_Longitude
                    }
                };
            }

            Manager.SendWebOp(new OpModel
            {
                Action = "User_Create",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info)
            }, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                // Always labelled Device, even for an instance registered as Anonymous.
                returnResponse.Method = AuthenticationMethods.Device;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to create account. Error [{0}]", response);
                    // Substrings are checked in order, so "500" wins over "417": a reply
                    // containing both maps to FAILED_SERVER_ERROR, one containing only "417" maps
                    // to FAILED_USER_EXISTS, and anything else maps to FAILED_BAD_DATA.
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_USER_EXISTS;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    // A successful request whose body does not deserialize still fails, leaving
                    // the active session as it was.
                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("Unable to create account. Session was null");
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        // The new session becomes active at once, so no separate login is needed
                        // after a create.
                        Manager.activeSession = userSession;
                        returnResponse.Session = userSession;
                        returnResponse.Status = ResponseTypes.SUCCESS;
                    }
                }

                // The handler may be null; the session change above happens regardless.
                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            // Same default as Create, but the model is sent directly rather than wrapped in
            // CreateUserModel.AuthenticationInfo.
            if (info == null)
            {
                info = new AuthenticationModel
                {
                    Id = SystemInfo.deviceUniqueIdentifier,
                    Method = (int)AuthenticationMethods.Device,
                    Platform = (int)Manager.GetPlatform(),
                    Latitude = Manager.User_Location_Latitude,
                    Longitude = Manager.User_Location_Longitude,
                };
            }

            // The request is built before sending so the log line below can read its fields.
            var opInfo = new OpModel
            {
                Action = "User_Login",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                Data = Manager.Serialize(info)
            };

            // The request data, with the device identifier and location, stays out of the log.
            Debug.Log(opInfo.Action + ":" + opInfo.ApplicationId + ":" + opInfo.OrganizationId);

            Manager.SendWebOp(opInfo, (success, response) =>
            {
                AuthenticationResponseModel returnResponse = new AuthenticationResponseModel();
                returnResponse.Method = AuthenticationMethods.Device;

                if (!success)
                {
                    Debug.LogErrorFormat("LoginResponse [Device]: Failed to login with device. Error [{0}]", response);
                    // Login has no "417" case: only "500" is told apart, and every other failure
                    // is FAILED_BAD_DATA.
                    if (response.Contains("500"))
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                }
                else
                {
                    var userSession = Manager.Deserialize<SessionModel>(response);

                    if (userSession == null)
                    {
                        Debug.LogErrorFormat("LoginResponse [Device]: Unable to login with device. Session was null");
                        returnResponse.Status = ResponseTypes.FAILED_BAD_DATA;
                    }
                    else
                    {
                        // Replaces any earlier session, so a device login while another user is
                        // active switches users locally.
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
            // Binds this device to the signed-in user; the default model matches the one Login
            // builds.
            if (info == null)
            {
                info = new AuthenticationModel
                {
                    Id = SystemInfo.deviceUniqueIdentifier,
                    Method = (int)AuthenticationMethods.Device,
                    Platform = (int)Manager.GetPlatform(),
                    Latitude = Manager.User_Location_Latitude,
                    Longitude = Manager.User_Location_Longitude,
                };
            }

            // Must be non-null, because its Id and SessionToken are read into the request below.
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
                returnResponse.Method = AuthenticationMethods.Device;

                if (!success)
                {
                    Debug.LogErrorFormat("Failed to bind account. Error [{0}]", response);
                    // "417" means the device is already bound; any other failure is reported as
                    // FAILED_SERVER_ERROR.
                    if (response.Contains("417"))
                        returnResponse.Status = ResponseTypes.FAILED_BINDING_EXISTS;
                    else
                        returnResponse.Status = ResponseTypes.FAILED_SERVER_ERROR;
                    responseHandler?.Invoke(returnResponse);
                    return;
                }

                returnResponse.Status = ResponseTypes.SUCCESS;
                // Recorded on whichever session is active when the reply arrives, and only on
                // success.
                Manager.activeSession.Bindings.Add((int)AuthenticationMethods.Device);

                responseHandler?.Invoke(returnResponse);
            });
        }

        public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
        {
            var session = Manager.activeSession;

            // The info argument is ignored; the body carries only the Device method and the
            // current platform.
            Manager.SendWebOp(new OpModel
            {
                Action = "User_Unbind",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = session.Id,
                Token = session.SessionToken,
                Data = Manager.Serialize(new AuthenticationModel { Method = (int)AuthenticationMethods.Device, Platform = (int)Manager.GetPlatform() })
            }, (success, response) =>
            {
                if (!success)
                {
                    // Every unbind failure maps to FAILED_BAD_DATA, with no status-code matching.
                    Debug.LogErrorFormat("Failed to unbind account. Error [{0}]", response);
                    responseHandler?.Invoke(new AuthenticationResponseModel
                    {
                        Method = (int)AuthenticationMethods.Device,
                        Status = ResponseTypes.FAILED_BAD_DATA
                    });
                    return;
                }

                // The binding is removed locally only after the server confirms.
                Manager.activeSession.Bindings.Remove((int)AuthenticationMethods.Device);
                responseHandler?.Invoke(new AuthenticationResponseModel
                {
                    Method = (int)AuthenticationMethods.Device,
                    Status = ResponseTypes.SUCCESS
                });
            });
        }

        public void Logout(Action<ResponseTypes> responseHandler)
        {
            // Requires an active session; with none, reading Id throws before any request is sent.
            OpModel info = new OpModel()
            {
                Action = "User_Logout",
                ApplicationId = Manager.Settings.ApplicationId,
                OrganizationId = Manager.Settings.OrganizationId,
                UserId = Manager.activeSession.Id,
                Token = Manager.activeSession.SessionToken
            };

            // Captured by the callback; it stays SUCCESS unless the request fails.
            var returnStatus = ResponseTypes.SUCCESS;

            Manager.SendWebOp(info, (success, response) =>
            {
                if (!success)
                {
                    Debug.LogErrorFormat("Failed to logout. Error [{0}]", response);
                    // On failure the session is kept, so the user remains signed in locally.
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
