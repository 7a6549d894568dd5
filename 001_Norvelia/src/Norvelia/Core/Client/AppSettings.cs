/*
 * Unity asset holding the application and organization identifiers, an integer version and a
 * Manager.ServerHosts value.
 */
#pragma warning disable 0109

using UnityEngine;
using System;
using Norvelia.Core.Client;
using TMPro;
using System.Security.Cryptography;
using Norvelia.Core.Client.Modules;

namespace Norvelia.Core.Client
{
	public class AppSettings : ScriptableObject
	{
		public string ApplicationId;
		public string OrganizationId;
		public int ApplicationVersion;

		public Manager.ServerHosts Server;

	}
}
