/*
 * Makes a placed shatter object show and hide with the camera, and on its first sighting updates
 * the level generator's grid over its footprint. Start caches world bounds and, in play mode,
 * subscribes the object to the active generator. SetThreadSub activates the object and enrolls it
 * in the CreateOnRangeJob list. CheckToggle records a change of camera visibility in
 * ActiveThreadState, and DoToggle later applies it to Seen, so the two must be called in that
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.IO;

[ExecuteInEditMode]
public class CreateOnRangeShatter : Shatter.ShatterInstance, IHaveBounds, IRemoteCall, ICreateOnRange {
	public bool modGrid=true;
	public bool modifyGrid{get{return modGrid;}}
	/// <summary>
	/// Visibility last applied by DoToggle; it is compared with ActiveThreadState so repeated
	/// DoToggle calls with no change do nothing.
	/// </summary>
	[NonSerialized]
	public bool Seen;
	[NonSerialized]
	public GameObject Spawned;
	/// <summary>
	/// Set on the first visible toggle so the grid is marked only once for this object;
	/// ResetSpawnedItem does not clear it.
	/// </summary>
	bool SpawnedOnce;
	Bounds GridBounds;
	public Bounds bounds{get;private set;}
	public float ModGridBoxScale = 1;

    void Start() {
		CacheBounds();
        if((Application.isPlaying)&&(Generator.active!=null))
            Generator.active.SubforBlock(this, transform.position);
    }
    /// <summary>
    /// Converts the definition's local bounds to world space for the grid, and keeps a copy with
    /// four times the extents for the camera test, e.g. extents (1,2,1) give (4,8,4). With no
    /// definition both keep their previous value.
    /// </summary>
    void CacheBounds() {
        Shatter.Definition deff = WeakReference.getObject(Reference, Shatter.Definition.Create);
        if(deff!=null) {
            GridBounds = Rampage_Tools.LocalBoundsToWorld(deff.bounds, transform);
            bounds = new Bounds(GridBounds.center, GridBounds.extents * 4);
        }
	}
	LinkedListNode<ICreateOnRange> CurrentNode;
	public bool AllowRespawn{get{return false;}}
	public ushort id{get;set;}
	public Vector3 position{get{return transform.position;}}
	public bool isSubbed;
    /// <summary>
    /// Keeping the job-list node means the object is listed at most once and can be removed
    /// directly; outside play mode only the active flag changes.
    /// </summary>
    public void SetThreadSub(bool sub) {
		if(!gameObject) return;
		gameObject.SetActive(sub);
		if(Application.isPlaying) {
			if((CurrentNode!=null)&&(!sub)) {
				Jobs.Manager.CreateOnRangeJob.Remove(CurrentNode);
				CurrentNode = null;
			} else if((CurrentNode==null)&&(sub)) {
				CurrentNode = Jobs.Manager.CreateOnRangeJob.Add(this);
			}
			isSubbed = (CurrentNode!=null);
		}
    }
	public bool ActiveThreadState;
	/// <summary>
	/// Returns true only when the camera test disagrees with the stored state, and updates that
	/// state; an unchanged result returns false.
	/// </summary>
	public bool CheckToggle() {
		if((!ActiveThreadState)&&(CameraRampage.Instance.BoundsInPlanes(bounds))) {
			ActiveThreadState = true;
			return true;
		} else if((ActiveThreadState)&&(!CameraRampage.Instance.BoundsInPlanes(bounds))) {
			ActiveThreadState = false;
			return true;
		}
		return false;
	}
    /// <summary>
    /// Becoming visible activates the object, clears the grid once on the first sighting and, in
    /// play mode, may show the banner; becoming hidden deactivates it.
    /// </summary>
    public void DoToggle() {
		if(Seen==ActiveThreadState) return;
		Seen = ActiveThreadState;
		if(Seen) {
            Activate();
			if(!SpawnedOnce) {
				SpawnedOnce = true;
				ModGrid(false);
			}
			if(Application.isPlaying)
                SetBanner(ShowBannerOnCreate);
		} else Deactivate();
	}
	public Banner ShowBannerOnCreate;
	/// <summary>
	/// Does nothing below tutorial level 750 or for Banner.None; each banner is shown only until
	/// its key is stored.
	/// </summary>
	public static void SetBanner(Banner b) {
		if(SaveData.TutorialLevel < 750) return;
		switch(b) {
		case Banner.Powerup:
			if(PowerupBanner.NeedsToSpawn())
				NotificationBanner.Set(new PowerupBanner());
			break;
		case Banner.Hazard:
			if(HazardBanner.NeedsToSpawn())
				NotificationBanner.Set(new HazardBanner());
			break;
		}
	}
	/// <summary>
	/// Marks GridBounds on the active generator with the given value; skipped when modGrid is off
	/// or no generator is active.
	/// </summary>
	public void ModGrid(bool value) {
        if((Generator.active!=null)&&(modifyGrid)) {
            Generator.active.MarkBounds(GridBounds, value, true);
        }
	}

    private void OnDestroy() {
        if(Generator.active!=null)
            Generator.active.UnSubforBlock(this, transform.position);
    }
	/// <summary>
	/// Destroys the spawned object if there is one, then clears the nodes; the Respawn remote
	/// command runs this.
	/// </summary>
	public void ResetSpawnedItem() {
        if(Spawned) {
            Destroy(Spawned);
        }
		ClearNodes();
    }
    /// <summary>
    /// Only the Respawn command does anything; other commands are ignored, as are the id, sender
    /// and data.
    /// </summary>
    public void RemoteCall(string command, ushort InnerID, IMessenger player, IDictionary Data) {
        switch (command) {
            case "Respawn":
                ResetSpawnedItem();
                break;
        }
    }
	public enum Banner {
		None,
        Powerup,
        Hazard
	}
	#region Banners
	public class PowerupBanner : NotificationBanner.BannerData {
        public PowerupBanner() {
			Priority = 1;
			textID = "Tut05a";
			// When the banner exits, the key is stored, so NeedsToSpawn returns false from then
			// on; only whether the key exists is checked, not its value.
			onExit = new Action(MarkCompleted);
			minimumLife = 3;
		}
		void MarkCompleted() {
			PlayerPrefs.SetInt("Banner_Powerup",1);
		}
        public static bool NeedsToSpawn() {
            return !PlayerPrefs.HasKey("Banner_Powerup");
        }
	}
	public class HazardBanner : NotificationBanner.BannerData {
        public HazardBanner() {
			Priority = 1;
			textID = "Tut04a";
			onExit = new Action(MarkCompleted);
			minimumLife = 3;
		}
		void MarkCompleted() {
			PlayerPrefs.SetInt("Banner_Hazard",1);
		}
        public static bool NeedsToSpawn() {
            return !PlayerPrefs.HasKey("Banner_Hazard");
        }
	}
	#endregion
}
