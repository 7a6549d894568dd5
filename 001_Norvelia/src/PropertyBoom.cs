/*
 * A range-type property carrying radius, power and the names of a particle and a sound, written to
 * and read from a byte stream.
 */
using Shatter;
using Shatter.Chunks.Properties;
using UnityEngine;

public class PropertyBoom : Property {
	override public byte type { get { return (byte)Type.Range; } }

	public float radius;
	public float power;

	public string Particle = "";
	public string Sound = "";

	public PropertyBoom () : base () {}

	internal override int GetFileSize() {
		// The 8 bytes cover the two 4-byte floats, and each string adds its own encoded size.
		return Converter.SizeOf_string(Sound) + Converter.SizeOf_string(Particle) + 8;
	}

	internal override void OnSerialize(byte[] stream, ref int index) {
		// Power is written before radius, and OnDeserialize reads them in the same order. Changing
		// the order on only one side would swap the two values.
		Converter.Include( stream, power, ref index);
		Converter.Include( stream, radius, ref index);

		Converter.Include( stream, Particle, ref index);
		Converter.Include( stream, Sound, ref index);
	}

	internal override void OnDeserialize(byte[] stream, ref int index) {
		power = Converter.ToSingle(stream, ref index);
		radius = Converter.ToSingle(stream, ref index);

		Particle = Converter.GetString(stream, ref index);
		Sound = Converter.GetString(stream, ref index);
	}
}
