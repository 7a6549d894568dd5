/*
 * A fly property that stores one FlyType value, serialized as a single byte.
 */
using Shatter;
using UnityEngine.Events;
using System;
using UnityEngine;
using Shatter.Chunks.Properties;

public class PropertyFly : Property {
	override public byte type { get { return (byte)Property.Type.Fly; } }

	public enum FlyType {
		Default,
		Coin,
        IgnoreAll, Drop, Boss
    }

	public FlyType Type;

	internal override int GetFileSize() { return 1; }

	internal override void OnSerialize(byte[] stream, ref int index) {
        Converter.Include(stream, (byte) Type, ref index );
	}

	internal override void OnDeserialize(byte[] stream, ref int index) {
        // Reads the raw byte and advances index. A byte outside the enum still casts, giving an
        // unnamed FlyType value.
        Type = (FlyType)stream[index++];
	}
}
