/*
 * A shard property pairing a string with a position, serialized as the string followed by the
 * vector.
 */
using Shatter;
using UnityEngine.Events;
using System;
using UnityEngine;
using Shatter.Chunks.Properties;

public class PropertyShards : Property
{
	public Vector3 position;
	public string data = "";

	override public byte type { get {return (byte) Type.Shard; }}

	public PropertyShards () {}
	/// <summary>
	/// Sets the inherited id to the given event.
	/// </summary>
	public PropertyShards(ID Event, string data){
		this.id = Event;
		this.data = data;
	}

	/// <summary>
	/// The 12 bytes are the three floats of position.
	/// </summary>
	internal override int GetFileSize () {return Converter.SizeOf_string(data) + 12;}
	internal override void OnSerialize (byte[] stream, ref int index) {
		Converter.Include (stream, data, ref index);
		position.Serialize (stream, ref index);
	}
	internal override void OnDeserialize (byte[] stream, ref int index) {
		data = Converter.GetString (stream, ref index);
		Extentions.Deserialize (stream, ref position, ref index);
	}
}
