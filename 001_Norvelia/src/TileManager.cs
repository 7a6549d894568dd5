/*
 * Declares an empty Unity networked component; all its behaviour comes from NetworkBehaviour.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TileManager : NetworkBehaviour
{
}
