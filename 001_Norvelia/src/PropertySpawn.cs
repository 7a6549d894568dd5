/*
 * A spawn property that describes what to create: the source kind, a reference name, a chunk id,
 * and position, rotation and scale vectors, all serialized in a fixed field order.
 */
using Shatter;
using UnityEngine.Events;
using System;
using UnityEngine;
using Shatter.Chunks.Properties;

public class PropertySpawn : Property {
	override public byte type { get { return (byte)Property.Type.Spawn; } }

	/// <summary>
	/// This nested enum named Type hides Property.Type inside the class, which is why the type
	/// override names Property.Type in full.
	/// </summary>
	public enum Type {
		Prefab,
		AssetCatalog,
		AudioLibrary,
	}

	public Type _type;
	public UInt16 ChunkID;
	public string Ref;
	public Vector3 pos, rot, Scale;

	public PropertySpawn () {}
	public PropertySpawn(ID Event, ushort chunkID, Type type, string Reference, Vector3 pos, Vector3 rot, Vector3 Scale) {
		id = Event;
		_type = type;
		Ref = Reference;
		ChunkID = chunkID;
		this.pos = pos;
		this.rot = rot;
		this.Scale = Scale;
    }

	internal override int GetFileSize() {
		// The 37 bytes are the kind byte plus three 12-byte vectors, and the 2 is the UInt16
		// ChunkID. A Ref with encoded size S gives 39 + S.
		return 37 + Converter.SizeOf_string(Ref) + 2;
	}

	internal override void OnSerialize(byte[] stream, ref int index) {
        Converter.Include(stream, (byte) _type, ref index);
		Converter.Include(stream, Ref, ref index);
		Converter.Include ( stream, ChunkID, ref index );
		pos.Serialize( stream, ref index );
		rot.Serialize( stream, ref index );
		Scale.Serialize( stream, ref index );
	}

	internal override void OnDeserialize(byte[] stream, ref int index) {
        // Reads in the order OnSerialize writes: kind byte, Ref, ChunkID, pos, rot, Scale.
        _type = (Type) stream[index ++ ];
		Ref = Converter.GetString( stream, ref index );
		ChunkID = Converter.ToUInt16( stream, ref index );
		Extentions.Deserialize( stream, ref pos, ref index );
		Extentions.Deserialize( stream, ref rot, ref index );
		Extentions.Deserialize( stream, ref Scale, ref index );
	}
}
