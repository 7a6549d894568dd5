using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Block = Burrough;
using BlockHolder = BurroughHolder;

/// <summary>
/// Streams blocks into a grid keyed by Coord, tracks per-block walk and start data, and queues
/// sub-area toggles to spread them over frames.
/// </summary>
public class Generator
{
    /// <summary>
    /// The grid might have "large" grid size,
    /// but in the scene, its a condensed version
    /// since the game works on a smaller scale 
    /// unity position grids
    /// </summary>
    public const float GridConversionScale = 600;
    /// <summary>
    /// One third of a block, so each block splits into a 3 by 3 grid of sub-areas. With 600 this is
    /// 200 units.
    /// </summary>
    public const float SubGridSize = GridConversionScale / 3;
    public const int SubGridScale = 3;

    /// <summary>
    /// Set by the most recent constructor and cleared only by Dispose on that same instance.
    /// </summary>
    public static Generator active;

    private System.Random r;

    static bool once = false;

    /// <summary>
    /// The current coroutine being preformed.
    /// Because we use puritan instantiations to not create frame-lag,
    /// We need to pass in a cancelation flag to a main coroutine that will then pass
    /// the cancelation flag to whatever coroutine-inception-ception we wanted
    /// to run. Our main coroutine doesn't do anything other then check the flag and pass it on.
    /// So we have to ensure that we don't run multiple load events (used only in loading blocks)
    /// at the same time.
    /// 
    /// We use a while loop to check that this var is set to null (no other loads are preformed)
    /// then we claim this as the current loader. Afterward we yield once and then we check if we got cancelled.
    /// 
    /// If you destroy a block, and that block ends up being the block in queue, then that coroutine will get cancelled
    /// but not before finishing its current puritan instantiation.
    /// </summary>
    CancelableCoroutine Current;

    /// <summary>
    /// Counts the async loaders for blocks
    /// that are currently loading.
    /// 
    /// If its 0, then we are free to update paths
    /// and what not without worry's about making stale blocks again
    ///
    ///If its anything else, we don't allow update paths.
    ///EnemyAI should keep waiting for 0 to happen before running.
    /// </summary>
    int _Loaders;
    /// <summary>
    /// Outside code reads this count. Only this class changes it.
    /// </summary>
    public int Loaders
    {
        get { return _Loaders; }
        private set
        {
            // The events fire only on the 1 to 0 and 0 to 1 edges. This requires changes to come
            // one step at a time through ++ and --, as they do in DoLoadBlockAsync.
            if (_Loaders == 1 && value == 0 && OnFinishedLoading != null)
                OnFinishedLoading();
            else if (_Loaders == 0 && value == 1 && OnBeginLoading != null)
                OnBeginLoading();
            // The events run before the stored value changes, so a handler that reads Loaders
            // still sees the old count.
            _Loaders = value;
        }
    }

    /// <summary>
    /// The block coordinate of the last looked up position.
    /// </summary>
    Coord BasePlayerPos;
    /// <summary>
    /// The position inside the block of the last looked up position.
    /// </summary>
    Vector3 PlayerPos;

    #region Events

    /// <summary>
    /// Called when the first async loader is invoked.
    /// </summary>
    public event Action OnBeginLoading;
    /// <summary>
    /// Called when the last async loader terminates.
    /// </summary>
    public event Action OnFinishedLoading;
    /// <summary>
    /// Updates the player position on the nav grid.
    /// </summary>
    public Action<Vector3> updatePlayerPosition;
    /// <summary>
    /// Called when a block is loaded.
    /// </summary>
    public Action<GameObject> OnLoadBlock;
    #endregion

    #region Settings
    /// <summary>
    /// The maximum amount of SBlocks that should run
    /// per frame.
    /// </summary>
    const int SB_MaxPerFrame = 30;

    #endregion

    #region PublicVars

    /// <summary>
    /// The current loaded scenes sitting in the nav grid.
    /// </summary>
    public Dictionary<Coord, BlockHolder> CurrentLoadedGrid = new Dictionary<Coord, BlockHolder>();

    /// <summary>
    /// The map numbers to pick from when no map id is given.
    /// </summary>
    private List<int> GeneratorGroup = new List<int>();

    /// <summary>
    /// Extra rand seed functions
    /// </summary>
    public static int GenRange(int min, int max)
    {
        // Uses the seeded generator when a Generator is active, so the same seed gives the same
        // rotations. Otherwise it falls back to the shared Unity generator.
        if (active != null && active.r != null)
            return Tools_Shared.Range(active.r, min, max);
        else
            return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// This always uses the unseeded Unity generator, even when a Generator is active.
    /// </summary>
    public static int Range(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static float Range(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    #endregion

    public HeightCollection.HeightMapLoader LoaderThread;

    /// <summary>
    /// Releases every height map loaded so far, because LoadedMaps is static and outlives any
    /// single Generator.
    /// </summary>
    public Generator(int seed, Action<Vector3> UpdatePlayerPosition = null)
    {
        updatePlayerPosition = UpdatePlayerPosition;

        active = this;
        r = new System.Random(seed);
        HeightCollection.ReleaseAll();
        // LoaderThread is always null in a fresh instance, so every Generator starts its own
        // loader thread.
        if (LoaderThread == null)
        {
            LoaderThread = new HeightCollection.HeightMapLoader();
            LoaderThread.Begin();
        }
    }

    /// <summary>
    /// Passes the player position on to NavGrid
    /// and toggles the sub grid around the player.
    /// </summary>
    public void UpdatePlayerPosition(Vector3 player)
    {
        if (updatePlayerPosition != null)
            updatePlayerPosition(player);

        CheckSubGrid(player);
    }

    /// <summary>
    /// Call when you are done with the world.
    /// Should happen after level completion.
    /// </summary>
    public void Dispose()
    {
        // An instance that was replaced as active leaves active alone but still stops its own
        // loader thread.
        if (active == this)
        {
            active = null;
        }
        LoaderThread?.Stop();
        LoaderThread = null;
    }

    #region Actual Map loading
    /// <summary>
    /// Holds start position info on the next loaded map.
    /// 
    /// ID should be a prefab to load in the burrow folder
    /// Rot is the rotation that you want the map to be loaded in at. Recommended steps are 90. If -1, its random.
    /// First is a special arg that *should* never get used aside from start of a level or character unlock
    /// </summary>
    public class BlockGenArgs
    {
        /// <summary>
        /// Rot is in degrees around Y. -1 means it is chosen later as a random multiple of 90.
        /// </summary>
        public int CharacterID;
        public string id = string.Empty;
        public int Rot = -1;
        public bool First = false;
        public Coord position;
    }

    /// <summary>
    /// Grid Dictionary Key.
    /// </summary>
    public struct Coord
    {
        public int x, y;

        public Coord(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Flooring maps negative values to the cell below, so -0.2 gives -1 and not 0.
        /// </summary>
        public static Coord fromV(Vector3 v)
        {
            return new Coord
            {
                x = (int)Mathf.Floor(v.x),
                y = (int)Mathf.Floor(v.z)
            };
        }

        public Vector3 toV()
        {
            return new Vector3((float)this.x, 0f, (float)this.y);
        }

        public override bool Equals(object obj)
        {
            if (obj is Coord) {
                var rhs = (Coord)obj;
                return rhs.x == this.x && rhs.y == this.y;
            }
            return false;
        }

        /// <summary>
        /// The sum makes (1,2) and (2,1) collide. Equals still tells them apart, so dictionary
        /// lookups stay correct.
        /// </summary>
        public override int GetHashCode()
        {
            return x.GetHashCode() + y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[{0},{1}]", x, y);
        }
    }

    #endregion

    #region PerformingLoads
    /// <summary>
    /// Use one of these when we can to load a new block.
    /// Prvents A-Star bugs for the time being.
    /// </summary>
    public CancelableCoroutine BeginLoadBlock(BlockGenArgs args)
    {
        // The load runs only through this coroutine wrapper. Its Cancelled flag is checked after
        // the claim yield and again after instantiation.
        return new CancelableCoroutine<BlockGenArgs>(DoLoadBlockAsync, args);
    }

    private IEnumerator DoLoadBlockAsync(CancelableCoroutine Flagger, BlockGenArgs args)
    {
        // This is counted before waiting in the queue, so a queued load also keeps Loaders above
        // zero.
        Loaders++;

        // The holder is added before the block exists. Lookups in the meantime find a holder whose
        // CreatedBlock is still null.
        if (!CurrentLoadedGrid.ContainsKey(args.position))
            CurrentLoadedGrid.Add(args.position, new BlockHolder());

        // Only one load passes this point at a time. The others spin one frame per check until
        // Current is cleared.
        while (Current != null)
            yield return 0;
            
        Current = Flagger;

        // Yields once after claiming, so a cancel issued in that frame is seen before any work
        // starts.
        yield return 0;

        if (Flagger.Cancelled)
        {
            Current = null;

            // Every exit path must clear Current and decrement Loaders. Otherwise the queue stalls
            // and OnFinishedLoading never fires.
            Loaders--;
            yield break;
        }

        #region Select Map Prefab
        // During the tutorial, any requested id is replaced by the tutorial map.
        if (SaveData.TutorialLevel < 750)
        {
            args.id = "Burrough_Tutorial";
            if (args.First)
                args.Rot = 270;
        }
        else if (SaveData.TutorialLevel == 750)
        {
            // At exactly 750 the tutorial is marked done, and this load uses the normal selection.
            SaveData.TutorialLevel = 1000;
        }

        if (args.id == string.Empty)
        {
            if (GeneratorGroup.Count == 0)
            {
                // On low quality the pool holds one random map from 1 to 6, since 7 is rerolled
                // and 8 is excluded. Every later load then uses that same map.
                if (Rampage_Quality.CurrentQuality == Rampage_QualityLevels.Low)
                {
                    int r = Range(1, 8);
                    while (r == 7)
                        r = Range(1, 8);
                    GeneratorGroup.Add(r);
                }
                else
                {
                    // Otherwise the pool holds maps 1 to 7.
                    for (int i = 1; i < 8; i++)
                        GeneratorGroup.Add(i);
                }
            }
            // Formats the pick as two digits, so 3 becomes "Burrough_03".
            args.id = "Burrough_" + ((GeneratorGroup[Range(0, GeneratorGroup.Count)]).ToString("00"));
        }

        if (args.Rot == -1)
        {
            // GenRange(0,4) gives 0 to 3, so the rotation is 0, 90, 180 or 270.
            args.Rot = GenRange(0, 4) * 90;
        }

        #endregion

        // If the height asset is missing, this returns without adding a map, and HeightMap below
        // ends up null.
        var wait = HeightCollection.LoadMap(args.id, (int)GridConversionScale, LoaderThread);
        while (wait.MoveNext())
            yield return 0;

        #region Instantiate
        var Resource = Resources.Load<GameObject>("GameAssets/Prefabs/Burroughs/" + args.id);
        GameObject Inst = null;
        try
        {
            // A block at coord (1,2) is placed at world (600,0,1200), so the coord marks the
            // prefab's pivot.
            Inst = GameObject.Instantiate(Resource, args.position.toV() * GridConversionScale,
                            Quaternion.Euler(0f, args.Rot, 0f));
        }
        catch (Exception ex)
        {
            DC.Error(ex, DC.Person.All, "Generator", null);
        }

        // A cancel during instantiation destroys the new object, so no block is left without a
        // registered holder.
        if (Flagger.Cancelled || !Inst)
        {
            if (Inst)
                GameObject.Destroy(Inst);
            Current = null;
            Loaders--;
            yield break;
        }

        #endregion

        #region Finish Up

        // This throws if the prefab has no Block component, and then Current and Loaders are never
        // reset.
        CurrentLoadedGrid[args.position].CreatedBlock = Inst.GetComponent<Block>();

        CurrentLoadedGrid[args.position].CreatedBlock.coord = args.position;
        CurrentLoadedGrid[args.position].CreatedBlock.HeightMap = HeightCollection.get(args.id);
        // Every block gets a fresh walk mask of size 600, so earlier marks are not kept.
        CurrentLoadedGrid[args.position].CreatedBlock.walkMask = new Block.WalkMask((int)GridConversionScale);

        if (OnLoadBlock != null)
            OnLoadBlock(Inst);

        Current = null;
        Loaders -= 1;

        #endregion
    }

    public void DestoryBlock(Coord key)
    {
        // This removes only the GameObject. The holder stays in CurrentLoadedGrid.
        if (CurrentLoadedGrid.ContainsKey(key) && CurrentLoadedGrid[key].CreatedBlock)
            GameObject.Destroy(CurrentLoadedGrid[key].CreatedBlock.gameObject);
    }

    public void Update()
    {
        SubBlock_Main();
    }

    #endregion

    #region Block Math
    /// <summary>
    /// This shifts by half a block, so each block's cells are centred on coord*600. For x = 450:
    /// 450/600 + 0.5 = 1.25, giving c.x = 1 and Ratio.x = 0.25.
    /// </summary>
    public void GetCoordAndRatio(Vector3 position, out Coord c, out Vector3 Ratio)
    {
        Ratio = position / GridConversionScale;

        // y is shifted too but never reduced, so Ratio.y keeps the raw scaled height plus 0.5.
        for (int j = 0; j < 3; j++)
            Ratio[j] += 0.5f;

        c = Coord.fromV(Ratio);

        // Significantly easier to deal with floats beyond this point.
        Ratio.x -= (float)c.x;
        Ratio.z -= (float)c.y;
    }

    /// <summary>
    /// BasePlayerPos and PlayerPos are shared scratch fields. They are overwritten by every lookup
    /// and are not safe across threads.
    /// </summary>
    public Vector3 GetStartPositionIndex(UnityEngine.Vector3 pos, int i)
    {
        GetCoordAndRatio(pos, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b) && b.CreatedBlock != null)
        {
            Vector3 fetchIndex = b.CreatedBlock.StartPositionWithIndex(i);
            // The result is converted to local grid cells and then centred, so it lies in about
            // -300 to +300 around the block centre.
            GetCoordAndRatio(fetchIndex, out BasePlayerPos, out PlayerPos);
            int X, Y;
            b.CreatedBlock.WorldtoLocal(PlayerPos, out X, out Y, GridConversionScale);
            return new Vector3(X - (GridConversionScale / 2f), 0, Y - (GridConversionScale / 2f));
        }
        // Returns zero when no block is loaded at this position.
        return UnityEngine.Vector3.zero;
    }

    /// <summary>
    /// A start position in the block at the centre of the world.
    /// </summary>
    public Vector3 ClaimStartPosition()
    {
        return ClaimStartPosition(Vector3.zero);
    }

    /// <summary>
    /// The cell of a size x size grid that a ratio (0 to 1 on x and z) falls in; outside the
    /// ratio range the cell is outside the grid.
    /// </summary>
    public static void WorldtoLocal(Vector3 ratio, out int x, out int z, float size)
    {
        x = (int)Mathf.Floor(ratio.x * size);
        z = (int)Mathf.Floor(ratio.z * size);
    }

    public Vector3 ClaimStartPosition(Vector3 pos)
    {
        GetCoordAndRatio(pos, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b) && b.CreatedBlock != null)
        {
            return b.CreatedBlock.ClaimStartPosition();
        }

        return UnityEngine.Vector3.zero;
    }

    public void ReleaseStartPosition(Vector3 pos)
    {
        GetCoordAndRatio(pos, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b) && b.CreatedBlock != null)
            b.CreatedBlock.ReleaseStartPosition(pos);
    }

    /// <summary>
    /// Gets a node at a unknown location.
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public NodeData getNode(Vector3 pos)
    {
        GetCoordAndRatio(pos, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b))
        {
            if (b.CreatedBlock == null)
                return new NodeData();

            return b.CreatedBlock.getData(PlayerPos, false);
        }
        return new NodeData();
    }

    public float getHeight(Vector3 pos)
    {
        GetCoordAndRatio(pos, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b) && b.CreatedBlock)
            return b.CreatedBlock.getHeight(PlayerPos);

        // Returned for any position outside loaded blocks.
        return -76f; // Basement Height
    }

    /// <summary>
    /// Gets a block in the grid.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="block"></param>
    /// <returns></returns>
    public bool GetBlock(Generator.Coord key, out BlockHolder b)
    {
        if (CurrentLoadedGrid.ContainsKey(key))
        {
            b = CurrentLoadedGrid[key];
            return true;
        }
        b = null; return false;
    }
    #endregion

    #region Mark Stuff
    /// <summary>
    /// Bounds are for applying a rectangle node barrier to the a scene.
    /// You can pipe in a bounds, or calculate one.
    /// </summary>
    static float minNodeSize = 5f;
    public void MarkBounds(Bounds world, bool walkable, bool isBuilding)
    {
        // Thin bounds are widened to 5 and made 1000 tall, so they always cover at least one node.
        if (world.size.x < minNodeSize || world.size.z < minNodeSize)
            world.size = new Vector3(Mathf.Max(minNodeSize, world.size.x), 1000, Mathf.Max(minNodeSize , world.size.z) );

        GetCoordAndRatio(world.center, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b) && b.CreatedBlock != null)
        {
            Vector3 max, min;
            // Only the block under the centre is marked. Bounds that cross into a neighbouring
            // block are clipped to local ratios of this block.
            GetCoordAndRatio(world.center + world.extents, out BasePlayerPos, out max);
            GetCoordAndRatio(world.center - world.extents, out BasePlayerPos, out min);
            b.CreatedBlock.MarkBounds(max, min, walkable);
        }

        // Navigation refresh runs even when no block is loaded at this position.
        if (ProceduralGridMover.active)
            ProceduralGridMover.active.RefreshNodesInBounds(world);

        // Building obstacles are also cleared from the A-star bounds.
        if (isBuilding && walkable == false)
            AIManager.ClearAstarBounds(world);
    }
    #endregion
    #region SubGrid only loading/unloading
    /// <summary>
    /// The locations to check for SubGridBlocks
    /// </summary>
    List<Vector3> Offsets = new List<Vector3> {
        new Vector3(-SubGridSize, 0f, -SubGridSize),     // Top Left
        new Vector3(0f, 0f, -SubGridSize),               // Top Middle
        new Vector3(SubGridSize,0f, -SubGridSize),       // Top Right
        new Vector3(-SubGridSize, 0f, 0f),               // Middle Left
        new Vector3(0f, 0f, 0f),                         // Middle Middle/Centerpoint
        new Vector3(SubGridSize, 0f, 0f),                // Middle Right
        new Vector3(-SubGridSize, 0f, SubGridSize),      // Bottom Left
        new Vector3(0f, 0f, SubGridSize),                // Bottom Middle
        new Vector3(SubGridSize, 0f, SubGridSize)        // Bottom Right
    };

    /// <summary>
    /// Lis of the last iterations subgrid walls.
    /// This is computed to see which walls should turn on/off.
    /// </summary>
    List<SubBlock> LastIterationSubs = new List<SubBlock>();

    /// <summary>
    /// Functions for SubGrid walls toggling.
    /// This determines which walls turn off/on,
    /// and this only deals with walls.
    /// </summary>
    /// <param name="PlayerPosition"></param>
    private void CheckSubGrid(Vector3 PlayerPosition)
    {
        // Turns on the sub-areas in the 3 by 3 area around the player. Sub-areas from the last
        // call that are no longer in range are turned off.
        List<SubBlock> lastOn = new List<SubBlock>();
        {
            SubBlock s;
            // Offsets on a block edge can resolve into a neighbouring block. If that block is not
            // loaded, the result is null and is skipped.
            for (int i = 0; i < Offsets.Count; i++)
                if ((s = GetSubBlock(PlayerPosition + Offsets[i])) != null)
                {
                    UpdateSubBlock(s, true);
                    lastOn.Add(s);
                }
        }

        // Set LastIterations Off
        for (int i = 0; i < LastIterationSubs.Count; i++)
            if (lastOn.Contains(LastIterationSubs[i]) == false)
                UpdateSubBlock(LastIterationSubs[i], false);
        LastIterationSubs = lastOn;
    }

    /// <summary>
    /// only used for setting sub grid on/off.
    /// For setting unblocked sub grids, or setting
    /// sub grid without applying anything to nav grid.
    /// </summary>
    /// <param name="cor"></param>
    public void SubforBlock(ICreateOnRange cor, Vector3 world)
    {
        GetCoordAndRatio(world, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b))
            b.FindSubBlock(PlayerPos).Add(cor);
    }

    /// <summary>
    /// Unsubs a SubBlock object from grid referencing.
    /// </summary>
    /// <param name="cor"></param>
    /// <param name="world"></param>
    public void UnSubforBlock(ICreateOnRange cor, Vector3 world)
    {
        GetCoordAndRatio(world, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b))
        {
            b.FindSubBlock(PlayerPos).Remove(cor);
        }
    }

    /// <summary>
    /// Gets a subblock at a world position.
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    private SubBlock GetSubBlock(Vector3 worldPosition)
    {
        GetCoordAndRatio(worldPosition, out BasePlayerPos, out PlayerPos);

        BlockHolder b;
        if (GetBlock(BasePlayerPos, out b))
        {
            var s = b.FindSubBlock(PlayerPos);
            return s;
        }
        return null;
    }
    #endregion

    #region Actual subblock Toggling

    /// <summary>
    /// Tells SubBlock functions to enable/disable.
    /// </summary>
    /// <param name="sb"></param>
    /// <param name="TurnOn"></param>
    private void UpdateSubBlock(SubBlock sb, bool TurnOn)
    {
        // Only a sub-area whose state actually changes is queued, so the same sub-area is not
        // queued twice for one change.
        if (sb.CheckToggle(TurnOn))
            SB_Toggles.AddLast(sb);
    }

    /// <summary>
    /// A liniked list of Subblocks to turn off/on.
    /// </summary>
    LinkedList<IToggle> SB_Toggles = new LinkedList<IToggle>();
    /// <summary>
    /// The toggle enumerator that did not finish in the last frame.
    /// It is continued first on the next frame.
    /// </summary>
    IEnumerator SB_CurrentLockout;
    /// <summary>
    /// Current item in the queue.
    /// </summary>
    LinkedListNode<IToggle> SB_Current = null;
    /// <summary>
    /// Confirmation link to set to the next Subblock in the chain.
    /// </summary>
    LinkedListNode<IToggle> SB_Next;

    /// <summary>
    /// Performance function that handles enabling/disabling.
    /// </summary>
    private void SubBlock_Main()
    {
        // i counts the enumerator steps spent this frame, up to SB_MaxPerFrame.
        int i = 0;

        if (SB_CurrentLockout != null)  // Enumerator not yet invalidated.
        {
            // Resumes the toggle that was cut off last frame before starting any new one.
            for (; SB_CurrentLockout.MoveNext() && i < SB_MaxPerFrame; i++) ;

            // If the step limit is hit exactly as the enumerator finishes, the toggle stays
            // current. It is then finished and removed on the next frame.
            if (i == SB_MaxPerFrame)  // Used up all frame calls for
                return;              // this frames action call
            else                    // else, enumerator is done
            {                      // So flag it to prepare for queue removing.
                SB_Toggles.Remove(SB_Current);
                SB_CurrentLockout = null;
            }
        }

        if (SB_Toggles.Count > 0)        // If we have new data
        {
            SB_Current = SB_Toggles.First;  // Grab the first in queue
            // The extra i < 10 check means that once 10 steps are spent, no new toggle starts this
            // frame.
            while (SB_Current != null && i < 10)     // If last one is not yet reached.
            {
                SB_CurrentLockout = SB_Current.Value.DoToggle();  // Begin Runtime
                for (; SB_CurrentLockout.MoveNext() && i < SB_MaxPerFrame; i++) ;    // Continue Runtime untill Frame end is reached

                if (i == SB_MaxPerFrame)                        // Frame is reached.
                    return;                                   // Leave Early. Don't clear if its invalid.

                SB_CurrentLockout = null;                  // Enumerator is valid. Dump it
            
                SB_Next = SB_Current.Next;              // Prepare for tail object link integrity
                SB_Toggles.Remove(SB_Current);         // Purge the old
                SB_Current = SB_Next;               // Continue to loop.
                i++;
            }
        }
    }
    #endregion
}

public static class HeightCollection
{
    /// <summary>
    /// Used for loading a map into memory.
    /// We read its TextDataFile, and compute a height for
    /// every node still in the memory.
    /// </summary>
    private static void LoadData(HeightMap hm, byte[] data)
    {
        // Reads Size*Size floats in index order. Short data throws EndOfStreamException, and Ready
        // then stays false.
        using (var b = new MemoryStream(data))
        {
            using (var r = new BinaryReader(b))
            {
                int c = hm.Size * hm.Size;
                for (int i = 0; i < c; i++)
                    hm.getData(i).Height = r.ReadSingle();
            }
        }
        // Ready is set last. ThreadArgs.Finished polls it from the main thread.
        hm.Ready = true;
    }

    /// <summary>
    /// Does the loading of the asset,
    /// and parsing of the heights.
    /// 
    /// Throws to a LoaderThread if we got one.
    /// </summary>
    public static IEnumerator LoadMap(string id, int size, HeightMapLoader LoaderThread = null)
    {
        // A second load of an already loaded id returns at once, and the existing map is reused.
        if (LoadedMaps.ContainsKey(id))
            yield break;

        HeightMap hm = null;

        string path = "Cache/HeightMap/" + id;
        ResourceRequest rr = Resources.LoadAsync<TextAsset>(path);
        yield return rr;

        if (!rr.asset)
            yield break;

        if (LoaderThread != null)  // Threaded loader.
        {
            ThreadArgs args = new ThreadArgs(size, (rr.asset as TextAsset).bytes);
            LoaderThread.Add(args);
            // If the thread throws on this job, Ready never becomes true and this loop waits
            // forever.
            while (!args.Finished)
                yield return 0;

            hm = args.created;
        }
        else          // Main Thread Loader
        {
            hm = Claim(size);
            LoadData(hm, (rr.asset as TextAsset).bytes);
        }

        // This runs only on the main thread after the data is complete, so LoadedMaps has no lock.
        if (hm != null)    
            LoadedMaps.Add(id, hm);

        DC.Log("Loaded", DC.Person.All, "Generator", null);
    }

    public static HeightMap get(string id)
    {
        if (LoadedMaps.ContainsKey(id))
            return LoadedMaps[id];
        else
            return null;
    }

    /// <summary>
    /// The loaded maps by their id.
    /// </summary>
    private static Dictionary<string, HeightMap> LoadedMaps = new Dictionary<string, HeightMap>();

    /// <summary>
    /// Released grids, kept for reuse by Claim.
    /// </summary>
    static List<HeightMap> BlockUnused = new List<HeightMap>();

    /// <summary>
    /// Pretend they are just resources.
    /// Basilly dynamic resource recycling.
    /// </summary>
    /// <returns></returns>
    public static HeightMap Claim(int size)
    {
        HeightMap hm = null;
        // BlockUnused is locked here because Claim runs on the loader thread; Release adds to it
        // under the same lock.
        lock (BlockUnused)
        {
            if (BlockUnused.Count > 0)
            {
                // Takes the first pooled map of a matching size, searching from the end, and
                // otherwise allocates a new one.
                for (int i = BlockUnused.Count - 1; i >= 0; i--)
                    if (BlockUnused[i].Size == size)
                    {
                        hm = BlockUnused[i];
                        BlockUnused.RemoveAt(i);
                        break;
                    }
            }
        }

        if (hm == null)
            hm = new HeightMap(size);

        return hm;
    }

    /// <summary>
    /// This releases a Grid.
    /// 
    /// Note we are purposely keeping memory
    /// uninitialized and unusable, Claim might
    /// create a new grid, if this is not added back
    /// into the list on load.
    /// </summary>
    /// <param name="m"></param>
    public static void Release(HeightMap m)
    {
        // Clearing Ready keeps stale heights from counting as loaded until LoadData refills them.
        m.Ready = false;
        lock (BlockUnused)
            BlockUnused.Add(m);
    }

    /// <summary>
    /// Releases all loaded maps.
    /// </summary>
    public static void ReleaseAll()
    {
        foreach (var b in LoadedMaps)
            Release(b.Value);
        LoadedMaps.Clear();
    }

    #region HeightMap Load Thread

    public class ThreadArgs
    {
        public HeightMap created;
        public readonly byte[] data;
        public readonly int size;

        public bool Finished { get { return created != null && created.Ready; } }

        public ThreadArgs(int size, byte[] data)
        {
            this.size = size;
            this.data = data;
        }
    }

    /// <summary>
    /// Loads the Map Data into RAM.
    /// </summary>
    public class HeightMapLoader : UnityThread
    {
        static ManualResetEvent LoadWait = new ManualResetEvent(false);
        Queue<ThreadArgs> q = new Queue<ThreadArgs>();

        bool RunThread = true;

        public HeightMapLoader() { }

        public void Add(ThreadArgs args)
        {
            lock (q)
            {
                q.Enqueue(args);
                // Set wakes the thread if it waits; a thread that has just passed its drain loop
                // goes round once more, so no job waits for the next Set.
                LoadWait.Set();
            }
        }

        public override void OnStart()
        {
            SetMethod(Loop);
            DoMethod();
        }

        public void Loop()
        {
            while (RunThread)
            {
                // The event is reset before draining the queue, so a Set that arrives during the
                // drain still wakes the next wait.
                LoadWait.Reset();
                try
                {
                    // The count is read outside the lock. Jobs are added only from Add, and
                    // removed only on this thread.
                    while (q.Count > 0)
                    {
                        ThreadArgs args;
                        lock(q)
                        {
                            args = q.Dequeue();
                        }
                        if (args == null) continue;

                        args.created = Claim(args.size);
                        LoadData(args.created, args.data);
                    }
                }
                catch (Exception e)
                {
                    TheadException = e;
                }
                LoadWait.WaitOne();
            }
        }

        public override void Clean()
        {
            // Set wakes the thread so it sees RunThread false and leaves the loop.
            RunThread = false;
            LoadWait.Set();
        }
    }

    #endregion

    /// <summary>
    /// The HeightMap Memory data structure.
    /// This memory is serializable and readable and even reusable.
    /// </summary>
    public class HeightMap
    {
        public int Size;
        public bool Ready = false;

        private Node[] _Sample;

        public HeightMap(int size)
        {
            this.Size = size;
            _Sample = new Node[Size * Size];
            for (int i = 0; i < Size * Size; i++)
                _Sample[i] = new Node();
        }

        public void setData(int x, int y, Node n)
        {
            // The data is stored x-major, so index = x*Size + y. For Size 600, (2,5) is index
            // 1205.
            _Sample[x * Size + y] = n;
        }

        public Node getData(int x, int y)
        {
            return _Sample[x * Size + y];
        }

        public Node getData(int x)
        {
            return _Sample[x];
        }

        public class Node
        {
            public float Height;
        }
    }
}
