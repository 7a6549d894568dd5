/*
 * A serializable data object that holds the MaxLevel and MaxTrophies values, with no logic.
 */
using System;

using Norvelia.Core.Client;

[Serializable]
public class ExampleGameMetadata : Norvelia.Core.Client.Object
{
	public int MaxLevel {
		get;
		set;
	}

	public int MaxTrophies {
		get;
		set;
	}
}
