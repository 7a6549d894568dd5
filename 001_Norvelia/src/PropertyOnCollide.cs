/*
 * A collision property that records whether the object detaches and which KillType applies, stored
 * in two bytes.
 */
using Shatter;
using UnityEngine.Events;
using System;
using UnityEngine;
using Shatter.Chunks.Properties;

public class PropertyOnCollide : Property
{
	override public byte type { get {return (byte) Type.Collision; }}

	public enum KillType {
		None,
		Water,
		Fire,
		Lava,
		Fall
	}

	/// <summary>
	/// InstantKill is not among the two serialized bytes, so it keeps its default after
	/// OnDeserialize.
	/// </summary>
	public bool InstantKill;
	public bool Detach = true;
	public KillType KT;


	public PropertyOnCollide () : base(){id = ID.OnCollide;}

	internal override int GetFileSize () {return 2;}

	internal override void OnSerialize (byte[] stream, ref int index)
	{
		Converter.Include (stream, (byte) (Detach ? 1 : 0), ref index);
		Converter.Include (stream, (byte) KT, ref index);
	}

	internal override void OnDeserialize (byte[] stream, ref int index)
	{
		// Any byte other than 1 reads back as false.
		Detach = stream [index++] == 1;
		KT = (KillType) stream [index++];
	}
}
