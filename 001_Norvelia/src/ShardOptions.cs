using UnityEngine;

/// <summary>
/// One shard particle burst asked of the local player: where, and which particle set.
/// </summary>
public class ShardOptions
{
    public Vector3 WorldPosition;
    public string Keyword;
}
