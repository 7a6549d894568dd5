/*
 * Keeps a walkability mask and a height map for grid cells on a transformed object, plus a pool of
 * local start positions copied from a collection that a weak reference resolves. Awake fills the
 * pool. Start, and any enable after it, builds an Instance from the collection and the current
 * transform matrix, and caches the rotation and its inverse for WorldtoLocal. OnDisable cleans the
 * Instance and drops it. ClaimStartPosition picks a slot by tutorial progress or at random, and
 * ReleaseStartPosition puts positions back. Queries turn a world point into cell indices before
 * reading the height map and mask.
 */
using System.Collections.Generic;
using UnityEngine;
using Shatter;
using System;
using System.Linq;

[ExecuteInEditMode]
public class Burrough : MonoBehaviour
{
	/// <summary>
	/// Each flag is stored inverted, so a freshly allocated all-false array reads as walkable
	/// everywhere. The index is x * Size + y, so x selects the row.
	/// </summary>
	public class WalkMask {
		public int Size;
		private bool[] Mask;

		public WalkMask(int size) {
			Size = size;
			Mask = new bool[size * size];
		}

		public bool get(int x, int y) {
			return !Mask [x * Size + y];
		}

		public void set(int x, int y, bool b) {
			Mask [x * Size + y] = !b;
		}
	}

	public WeakReference Reference = new WeakReference(WeakReference.Type.Collection);
    public DefinitionCollection.Instance Instance;
	private DefinitionCollection content;

	List<Vector3> Available = new List<Vector3>();

	public Generator.Coord coord;

	public HeightCollection.HeightMap HeightMap;
	public WalkMask walkMask;

	void Awake() {
		LoadBurrough ();
    }

	/// <summary>
	/// OnEnable runs before the first Start, so this flag makes that first call skip and leaves
	/// Start to do the activation. Later re-enables rebuild the Instance.
	/// </summary>
	bool CalledStart;
	void Start() {
		Activate();
        CalledStart = true;
    }

	void LoadBurrough() {
		content = WeakReference.getObject<DefinitionCollection>(Reference);

		Available.Clear ();
		// Copies the positions into a list so claims can remove entries without touching the
		// collection's own array.
		for (int i = 0; i < content.StartPosition.Length; i++) {
			Available.Add (content.StartPosition [i]);
		}
	}
	
	void Activate() {
		// The guard means an enable followed by Start, or repeated enables, builds the Instance
		// only once.
		if (Instance != null)
			return;
		Instance = new DefinitionCollection.Instance(content, transform.localToWorldMatrix);
		// The rotation is captured only here, so a later rotation of the transform does not reach
		// WorldtoLocal until the object is disabled and enabled again.
		CachedRoation = transform.rotation;
		CachedInverse = Quaternion.Inverse(CachedRoation);
	}

    void OnEnable() {
        if (CalledStart)
            Activate();
    }

	void OnDisable() {
		if (Instance != null)
			Instance.Clean ();
		Instance = null;
	}

	Quaternion CachedRoation;
	Quaternion CachedInverse;
	/// <summary>
	/// Converts the world point to a cell, then reads that cell's height and walk flag.
	/// </summary>
	public NodeData getData(Vector3 pos, bool rotate = false) {
		int x, y;
		WorldtoLocal(pos, out x, out y);

		NodeData nd = new NodeData (){
			height = getHeight(x, y),
			walkable = getWalkable(x, y)
		};

		return nd;
	}

	public Vector3 StartPositionWithIndex(int i) {
		// Indices past the end of the pool give Vector3.zero, and in-range results stay in local
		// space.
		if (i >= Available.Count)
			return Vector3.zero;
		return Available [i];
	}

	public Vector3 ClaimStartPosition () {
		int index = -1;
        // Tutorial levels below 500 choose a fixed slot by hundred band, so level 250 gives index
        // 4. Bands 300 to 499 also show a tutorial pause. At level 500 or above the index stays
        // -1, which forces a random pick.
        if (SaveData.TutorialLevel < 100)
			index = 0;
        else if (SaveData.TutorialLevel < 200)
			index = 3;
        else if (SaveData.TutorialLevel < 300)
			index = 4;
        else if (SaveData.TutorialLevel < 400) {
			index = 1;
			TutorialPause.Show("Tutorial04a");
		}
        else if (SaveData.TutorialLevel < 500) {
			index = 2;
			TutorialPause.Show("Tutorial05a");
		}

        Vector3 pos;
        // A random pick is removed from the pool so later claims skip it, while an indexed pick
        // stays. With an empty pool it falls back to a random original position without removing
        // it, then to the origin.
        if (index == -1 || index >= Available.Count) {
			if (Available.Count > 0) {
				int randomPlayerPos = Generator.Range(0, Available.Count);
				pos = Available [randomPlayerPos];
				Available.RemoveAt(randomPlayerPos);
			} else if (content.StartPosition.Length > 0)
				pos = content.StartPosition [Generator.Range (0, content.StartPosition.Length)];
			else
				pos = Vector2.zero;
        }
		else
			return transform.TransformPoint (Available [index]);

		return transform.TransformPoint (pos);
	}

	public void ReleaseStartPosition (Vector3 position) {
		// The position is stored back in local space to match the other pool entries.
		Available.Add (transform.InverseTransformPoint (position));
	}

	public void setHeight(int x, int y, float amount) {
		HeightMap.getData (x, y).Height = amount;
	}
    public float getHeight(Vector3 pos)
    {
        return getData(pos, true).height;
    }
	public float getHeight(int x, int y) {
		return HeightMap.getData (x, y).Height;
	}

	public void setWalkable(int x, int y, bool b) {
		walkMask.set (x, y, b);
	}

	public bool getWalkable(int x, int y) {
		return walkMask.get (x, y);
	}

	public void MarkBounds(Vector3 TopRightRatio, Vector3 BottomLeftRatio, bool walk) {
		int minX, maxX, minY, maxY;
		WorldtoLocal (TopRightRatio, out maxX, out maxY);
		WorldtoLocal (BottomLeftRatio, out minX, out minY);

		// After rotation the corners can arrive in either order, so swapping makes both loops run
		// upward.
		if (minX > maxX) { int swap = maxX; maxX = minX; minX = swap; };
		if (minY > maxY) { int swap = maxY; maxY = minY; minY = swap; };

		for (int x = minX; x <= maxX; x++) {
            // Cells outside 0 to 599 are skipped.
            if (x < 0 || x >= 600)
                continue;
            for (int y = minY; y <= maxY; y++) {
                if (y < 0 || y >= 600)
                    continue;
                setWalkable(x, y, walk);
            }
		}
	}

	/// <summary>
	/// Undoes the cached rotation about the point (0.5, 0.5, 0.5) before the grid conversion. Under
	/// a 180° Y rotation, (1,0,1) shifts to (0.5,-0.5,0.5), rotates to (-0.5,-0.5,-0.5), then
	/// shifts back to (0,0,0).
	/// </summary>
	public void WorldtoLocal (Vector3 pos, out int x, out int z, float Size = 600) {
		for(int i = 0; i < 3; i ++)
			pos[i] -= 0.5f;
		pos = CachedInverse * pos;
        for (int i = 0; i < 3; i++)
            pos[i] += 0.5f;

		Generator.WorldtoLocal(pos, out x, out z, Size);
	}

	void OnDrawGizmosSelected() {
		if (Instance != null) {
			for (int i = 0; i < Instance.Cors.Length; i ++)
				Rampage_Tools.DrawBoundsGizmo (Instance.Cors[i].bounds, Color.blue);
		}
	}
}
