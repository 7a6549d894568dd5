/*
 * Creates, logs into, binds and unbinds accounts through the platform's local social user
 * (Social.localUser), and logs out, by sending web operations through Manager. Create, Login and
 * Bind first make sure the social user is authenticated. If it is not, they authenticate and then
 * call themselves again, so the request is only sent once authentication has succeeded. Every
 * request carries the application and organization ids from Manager.Settings, and the web callback
 * turns the success flag and the response text into an AuthenticationResponseModel. Create and
 * Login store the returned session in Manager.activeSession. Bind, Unbind and Logout read that
 * session, so one of the first two must have succeeded before any of them is called.
 */
using System;
using static Norvelia.Accounts;
using System.Collections.Generic;
using UnityEngine;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Manager;
using UnityEngine.SocialPlatforms;

namespace Norvelia.Core.Client.Modules.Accounts
{
	public class GameCenterAccount : IAccounts, IModule
	{
		/// <summary>
		/// The explicit interface member reports the fixed method type, and the private property
		/// supplies the same value for the Method fields and the binding ids.
		/// </summary>
		AuthenticationMethods IAccounts.Type => MethodType;

		private AuthenticationMethods MethodType => AuthenticationMethods.GAMECENTER;

		/// <summary>
		/// Create a new game center account with no bindings
		/// </summary>
		public void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler) 
		{
			// If authentication fails, the handler gets FAILED_SERVER_ERROR and no web request is
			// sent; if it succeeds, Create runs again with the same arguments and takes the branch
			// below.
			if (!Social.localUser.authenticated)
			{
				Social.localUser.Authenticate((bool success) => 
				{
					if(!success)
					{
						if (responseHandler != null)
						{
							responseHandler.Invoke(new AuthenticationResponseModel()
							{
								Status = ResponseTypes.FAILED_SERVER_ERROR,
							});
						}

						return;
					}

					this.Create(info, responseHandler);
				});

				return;
			}

			Debug.LogFormat("Creating new account with Gamecenter Id [{0}]", Social.localUser.id);
			// The caller's info is discarded, and the request is built from the social user id,
			// this method type, the platform and the stored location.
			info = new CreateUserModel
			{
				AuthenticationInfo = new AuthenticationModel
				{
					Id = Social.localUser.id,
					Method = (int)MethodType,
					Platform = (int)Manager.GetPlatform(),
					Latitude = Manager.User_Location_Latitude,
					Longitude = Manager.User_Location_Longitude,
				}
			};

			// On failure the status comes from searching the response text: "500" gives
			// FAILED_SERVER_ERROR, "417" gives FAILED_USER_EXISTS, and anything else gives
			// FAILED_BAD_DATA; the "500" test runs first, so text containing both codes counts as
			// a server error.
			Manager.SendWebOp(new OpModel()
			{
				Action = "User_Create",
				ApplicationId = Manager.Settings.ApplicationId,//Don't use Web.Default.AppId
				OrganizationId = Manager.Settings.OrganizationId,//Don't use Web.Default.OrgId
				Data = Manager.Serialize(info)
			},
			(bool success, string response) => 
			{
				AuthenticationResponseModel responseModel = new AuthenticationResponseModel();
				responseModel.Method = this.MethodType;

				if (!success)
				{
					Debug.LogErrorFormat("Failed to create account. Error [{0}]", response);
					if (response.Contains("500"))
					{
						responseModel.Status = ResponseTypes.FAILED_SERVER_ERROR;
					}
					else if (response.Contains("417"))//Username exists, account already exists
					{
						responseModel.Status = ResponseTypes.FAILED_USER_EXISTS;
					}
					else
					{
						responseModel.Status = ResponseTypes.FAILED_BAD_DATA;
					}
				}
				else 
				{
					// Only a non-null parsed session becomes the active session; a response that
					// parses to null is reported as FAILED_BAD_DATA and leaves any earlier session
					// in place.
					SessionModel session = Manager.Deserialize<SessionModel>(response);
					if (session == null) 
					{
						Debug.LogErrorFormat("Unable to create account. Session was null");
						responseModel.Status = ResponseTypes.FAILED_BAD_DATA;
					}
					else {

						Manager.activeSession = session;
						responseModel.Session = session;
						responseModel.Status = ResponseTypes.SUCCESS;
					}
					
				}

				// The handler is optional; the session is stored even when the handler is null.
				if (responseHandler != null)
				{
					responseHandler.Invoke(responseModel);
				}
			});
		}

		/// <summary>
		/// Login with Game Center and gain access to masked provided in creation
		/// </summary>
		public void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler) 
		{
			// Uses the same authenticate-then-call-again step as Create.
			if(!Social.localUser.authenticated)
			{
				Social.localUser.Authenticate((bool success) => 
				{
					if(!success)
					{
						if (responseHandler != null)
						{
							responseHandler.Invoke(new AuthenticationResponseModel()
							{
								Status = ResponseTypes.FAILED_SERVER_ERROR,
							});
						}

						return;
					}

					this.Login(info, responseHandler);
				});

				return;
			}

			Debug.LogFormat("Logging in with GameCenter Id [{0}]", Social.localUser.id);
			// As in Create, the passed info is replaced by one built from the social user.
			info = new AuthenticationModel()
			{
				Id = Social.localUser.id,
				Method = (int)MethodType,
				Platform = (int)Manager.GetPlatform(),
				Latitude = Manager.User_Location_Latitude,
				Longitude = Manager.User_Location_Longitude,
			};

			Manager.SendWebOp(new OpModel()
			{
				Action = "User_Login",
				ApplicationId = Manager.Settings.ApplicationId,//Don't use Web.Default.AppId
				OrganizationId = Manager.Settings.OrganizationId,//Don't use Web.Default.OrgId
				Data = Manager.Serialize(info)
			},
			(bool success, string response) => 
			{
				AuthenticationResponseModel responseModel = new AuthenticationResponseModel();
				responseModel.Method = this.MethodType;

				if(!success)
				{
					Debug.LogErrorFormat("Failed to login with GameCenter Id [{0}]. Error [{1}]", info.Id, response);
					// Login treats only "500" specially, so every other failure, including "417",
					// becomes FAILED_BAD_DATA.
					if (response.Contains("500"))
					{
						responseModel.Status = ResponseTypes.FAILED_SERVER_ERROR;
					}
					else
					{
						//Account exists but wasn't registered with Game Center
						//No likely because an account gets created on game launch
						responseModel.Status = ResponseTypes.FAILED_BAD_DATA;
					}
				}
				else 
				{
					SessionModel session = Manager.Deserialize<SessionModel>(response);
					if (session == null) 
					{
						Debug.LogErrorFormat("Unable to login with GameCenter Id [{0}]. Session was null", info.Id);
						responseModel.Status = ResponseTypes.FAILED_BAD_DATA;
					}
					else
					{
						Manager.activeSession = session;
						responseModel.Session = session;
						responseModel.Status = ResponseTypes.SUCCESS;
					}

				}

				if (responseHandler != null)
				{
					responseHandler.Invoke(responseModel);
				}
			});
		}

		/// <summary>
		/// Bind this provider to an existing account
		/// </summary>
		public void Bind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
		{
			if(!Social.localUser.authenticated)
			{
				Social.localUser.Authenticate((bool success) => 
				{
					if(!success)
					{
						if (responseHandler != null)
						{
							responseHandler.Invoke(new AuthenticationResponseModel()
							{
								Status = ResponseTypes.FAILED_SERVER_ERROR,
							});
						}

						return;
					}

					this.Bind(info, responseHandler);
				});

				return;
			}

			// Needs the session set by a successful Create or Login, because its Id and
			// SessionToken are read directly.
			SessionModel activeSession = Manager.activeSession;

			Debug.LogFormat("Binding GameCenter Id [{0}] with User [{1}]", Social.localUser.id, activeSession.Id);
			// The body sends the social user id and this method type for the signed-in user; the
			// info argument is not used.
			Manager.SendWebOp(new OpModel()
			{
				Action = "User_Bind",
				UserId = activeSession.Id,
				Token = activeSession.SessionToken,
				ApplicationId = Manager.Settings.ApplicationId,//Don't use Web.Default.AppId
				OrganizationId = Manager.Settings.OrganizationId,//Don't use Web.Default.OrgId
				Data = Manager.Serialize(new AuthenticationModel()
				{
					Method = (int)MethodType,
					Id = Social.localUser.id,
					Platform = (int)Manager.GetPlatform(),
					Latitude = Manager.User_Location_Latitude,
					Longitude = Manager.User_Location_Longitude,
				})
			},
			(bool success, string response) => 
			{
				AuthenticationResponseModel responseModel = new AuthenticationResponseModel();
				responseModel.Method = this.MethodType;

				if (!success)
				{
					Debug.LogErrorFormat("Failed to bind account. Error [{0}]", response);
					// "417" is reported as FAILED_BINDING_EXISTS, and every other failure as
					// FAILED_SERVER_ERROR.
					if (response.Contains("417"))
					{
						responseModel.Status = ResponseTypes.FAILED_BINDING_EXISTS;
					}
					else
					{
						responseModel.Status = ResponseTypes.FAILED_SERVER_ERROR;
					}

					if (responseHandler != null)
					{
						responseHandler.Invoke(responseModel);
					}

					return;
				}

				responseModel.Status = ResponseTypes.SUCCESS;

				// On success the method type is added to the local session's Bindings, so the
				// client reflects the new binding without fetching the session again.
				Manager.activeSession.Bindings.Add((int)MethodType);

				if (responseHandler != null)
				{
					responseHandler.Invoke(responseModel);
				}
			});
		}

		/// <summary>
		/// Unbind an existing provider from an existing account
		/// </summary>
		public void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler)
		{
			// Unbind does not authenticate the social user, because the body carries only the
			// method type and platform, with no social user id.
			SessionModel activeSession = Manager.activeSession;

			Manager.SendWebOp(new OpModel()
			{
				Action = "User_Unbind",
				ApplicationId = Manager.Settings.ApplicationId,//Don't use Web.Default.AppId
				OrganizationId = Manager.Settings.OrganizationId,//Don't use Web.Default.OrgId
				UserId = activeSession.Id,
				Token = activeSession.SessionToken,
				Data = Manager.Serialize(new AuthenticationModel()
				{
					Method = (int)MethodType,
                    Platform = (int)Manager.GetPlatform()
                })
			},
			(bool success, string response) => 
			{
				AuthenticationResponseModel model = new AuthenticationResponseModel();
				model.Method = this.MethodType;

				// Every failure, whatever the response text, is reported as FAILED_BAD_DATA.
				if (!success)
				{
					Debug.LogErrorFormat("Failed to unbind account. Error [{0}]", response);

					if (responseHandler != null)
					{
						responseHandler.Invoke(new AuthenticationResponseModel()
						{
							Method = this.MethodType,
							Status = ResponseTypes.FAILED_BAD_DATA
						});
					}

					return;
				}

				// The binding is removed from the local session only after the server accepts the
				// unbind.
				Manager.activeSession.Bindings.Remove((int)MethodType);

				if (responseHandler != null)
				{
					responseHandler.Invoke(new AuthenticationResponseModel()
					{
						Method = this.MethodType,
						Status = ResponseTypes.SUCCESS
					});
				}

			});
        }

		/// <summary>
		/// Logout of current logged in account
		/// </summary>
		public void Logout(Action<ResponseTypes> responseHandler)
		{
			// Reads the active session's id and token, so a session must exist.
			OpModel op = new OpModel();
			op.Action = "User_Logout";
			op.ApplicationId = Manager.Settings.ApplicationId;
			op.OrganizationId = Manager.Settings.OrganizationId;
			op.UserId = Manager.activeSession.Id;
			op.Token = Manager.activeSession.SessionToken;

			// The lambda captures this local; it stays SUCCESS unless the request fails.
			ResponseTypes status = ResponseTypes.SUCCESS;

			Manager.SendWebOp(op, (success, response) => 
			{
				if (!success)
				{
					Debug.LogErrorFormat("Failed to logout. Error [{0}]", response);
					status = ResponseTypes.FAILED_BAD_DATA;
				}
				else
				{
					// The session is cleared only on success, so after a failed logout the session
					// can still be used.
					Manager.activeSession = null;
				}

				if (responseHandler != null)
				{
					responseHandler.Invoke(status);
				}
			});
		}

		/// <summary>
		/// The module load and unload hooks do nothing for this provider.
		/// </summary>
		public void OnLoad()
		{
		}

		public void OnUnload()
		{
		}
	}
}
