/*
 * A detach property holding three child properties, Always, Support and Default, each starting as
 * an empty PropertyArray. Serialization writes the children back to back through their own
 * Serialize calls. Deserialization rebuilds each one with Property.Create, so a child can come
 * back as any property type. TryGet looks at the three children directly, then inside any that are
 * arrays.
 */
using System.IO;
using Shatter;
using Shatter.Chunks.Properties;
using UnityEngine;

public class PropertyOnDetach : Property {
	override public byte type { get { return (byte) Type.Detach; } }

	public Property Always = new PropertyArray {id = ID.Array};
	public Property Support = new PropertyArray {id = ID.Array};
	public Property Default = new PropertyArray {id = ID.Array};

	public PropertyOnDetach () {id = ID.OnDetach;}

	/// <summary>
	/// The size is the sum of the three children's sizes, which matches the way they are written
	/// back to back.
	/// </summary>
	internal override int GetFileSize () {return Always.FileSize + Support.FileSize + Default.FileSize;}

	internal override void OnSerialize (byte[] stream, ref int index) {
		Always.Serialize (stream, ref index);
		Support.Serialize (stream, ref index);
		Default.Serialize (stream, ref index);
	}

	internal override void OnDeserialize (byte[] stream, ref int index) {
		Always = Property.Create (stream, ref index);
		Support = Property.Create (stream, ref index);
		Default = Property.Create (stream, ref index);
	}

	/// <summary>
	/// A match needs both the id and the type T. Direct children are checked in the order Always,
	/// Support, Default before any array contents, so a direct match in Default wins over a nested
	/// match in Always.
	/// </summary>
	public bool TryGet<T>(ID id, out T p) where T : Property {
		if (Always.id == id && Always is T) {
			p = (T) Always;
			return true;
		}

		if (Support.id == id && Support is T) {
			p = (T) Support;
			return true;
		}

		if (Default.id == id && Default is T) {
			p = (T) Default;
			return true;
		}

		if (Always is PropertyArray && (Always as PropertyArray).TryGet(id, out p))
			return true;
		
		if (Support is PropertyArray && (Support as PropertyArray).TryGet(id, out p))
			return true;
		
		if (Default is PropertyArray && (Default as PropertyArray).TryGet(id, out p))
			return true;

		p = null;
		return false;
	}
}
