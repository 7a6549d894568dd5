using System.Collections.Generic;
using UnityEngine;
using Shatter;
using Shatter.Chunks.Properties;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class PropertyExplorer : MonoBehaviour {
	[Serializable]
	public class Exposed : ISerializationCallbackReceiver {
		public byte[] data;
		public Property value;
		public Exposed (Property v) { value = v; }

		public void OnBeforeSerialize () {
			if (value == null) { data = null; return;}

			data = new byte[value.FileSize];
			int index = 0;
			value.Serialize (data, ref index);
		}
		public void OnAfterDeserialize () {
			int index = 0;
			value = Property.Create (data, ref index);
		}
	}

	public List<Exposed> properties = new List<Exposed>();
}
