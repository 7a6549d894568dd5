/*
 * A serializable data object whose Name, Level, EXP and Trophies are plain settable properties,
 * with no logic.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using Norvelia.Core.Client;

[Serializable]
public class ExampleAccountData : Norvelia.Core.Client.Object
{
	public string Name {
		get;
		set;
	}

	public int Level {
		get;
		set;
	}

	public float EXP {
		get;
		set;
	}

	public int Trophies {
		get;
		set;
	}
}
