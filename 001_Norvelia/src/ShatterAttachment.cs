/*
 * Spawns a child from File through the asset catalog, the audio library or Resources, according to
 * Type. It can also move the object to a BasicController's position every frame. The spawn is held
 * in o, either as a Unity object that is destroyed on disable or as a pooled audio item returned
 * to its pool. Enabling reloads with the stored controller, and LoadAttachment releases any
 * earlier spawn first.
 */
using Shatter;
using UnityEngine;
using Shatter.Chunks.Properties;
using System;
using UnityEngine.Events;
using Norvelia.Core;

[ExecuteInEditMode]
public class ShatterAttachment : MonoBehaviour, IDetachable {
	public PropertySpawn.Type _Type;
	public string File = "";

	public virtual PropertySpawn.Type Type { get { return _Type; } }
	public GameObject BaseObject {
		get { return gameObject; }
	}
	object o;
	BasicController Follow;

	public virtual void OnDetach(EasyDictionary args){
		Tools_Shared.Destroy (BaseObject);
	}

    private void OnEnable() {
		// Follow stays null until LoadAttachment receives a controller, so the first enable does
		// not track anything.
		LoadAttachment( Follow );
    }

    private void OnDisable() {
		if (o is UnityEngine.Object)
        	Tools_Shared.Destroy((UnityEngine.Object)o);
		else if (o is AudioItem.PooledAudio)
			((AudioItem.PooledAudio)o).PoolObject();
		o = null;
    }

	void Update () {
		if ( Follow != null ) {
			transform.position = Follow.position;
		}
	}

	public void LoadAttachment(BasicController Follow) {
		if (o != null)
			OnDisable();

		// An empty File loads nothing and leaves the earlier Follow unchanged.
		if (File == "")
			return;
		this.Follow = Follow;

		GameObject go = null;

		switch (Type) {
		case PropertySpawn.Type.AssetCatalog:
			go = AssetCatalog.Instantiate (File);
			if (go == null) {
				Debug.LogError ("Bad Resource! " + File + ":" + transform.name );
				return;
			}
			break;
		case PropertySpawn.Type.AudioLibrary:
			// if in gameplay
			if (Application.isPlaying && !AudioManager.MuteSFX)
				AudioLibrary.SpawnSoundAtPoint (File, Vector3.zero, FinalizeAudio);
			break;
		case PropertySpawn.Type.Prefab:
			go = Resources.Load<GameObject> (File);
			if (go == null)
				return;

			go = Instantiate (go);
			break;
		}

		if (go) FinalizeObj(go);
	}

	void FinalizeAudio(AudioItem.PooledAudio c) {
		o = null;
		if (c != null) {
			// Unity overloads == so a destroyed component compares equal to null. If the
			// attachment was destroyed before the callback ran, the audio goes back to the pool
			// instead of being parented.
			if (this != null) {
				FinalizeObj (c.Audio.gameObject);
				o = c;
			} else {
				c.PoolObject ();
				o = null;
			}
		}
	}

	void FinalizeObj(GameObject go) {
		if (!go || this == null)
			return;


		foreach (Transform transform in go.transform) {
			// DontSave on the spawn and its direct children keeps them out of saved scenes, since
			// each enable creates them again.
			transform.hideFlags = HideFlags.DontSave;
		}
		go.hideFlags = HideFlags.DontSave;
		// The identity local transform places the spawn exactly on the attachment.
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localEulerAngles = Vector3.zero;
		go.transform.localScale = Vector3.one;
		o = go;
	}

	GameObject IDetachable.gameObject {
		get {
			return gameObject;
		}
	}
}
