/*
 * Unity component that marks a map export with a definition group type and an offset.
 */
using Firebase.Analytics;
using Firebase.Messaging;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Norvelia;
using System.Text.RegularExpressions;
using System;
using Shatter;
using TorlaNex.Utilities;
using System.IO.Compression;
using UnityEngine.Networking;
using System.Security.Cryptography;

public class DynamicMapExport : MonoBehaviour
{
	public DefinitionCollection.Group.GroupType Type;
	/// <summary>
	/// Offset is public and serialized, but hidden from the Unity inspector.
	/// </summary>
	[HideInInspector]
	public int Offset;
}
