/*
 * Checks game-wide services that hold static state: saved data, the colour palette dictionary, the
 * shared chunk renderer, and the collider and score popup pools. Each test instance points the
 * persistent-data location at a fresh temporary folder, reloads player prefs and boots frames, so
 * saved values start empty. Disposing unloads the scene. Pooled objects can still be left over
 * from earlier tests, which is why the collider and score tests skip past or prune them.
 */
using System.Collections.Generic;
using System.Linq;
using Shatter.Chunks.Collision;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game-wide services: saved state, palette colours, the chunk renderer, collider and score
/// popup pools.
/// </summary>
public class GameServicesTests : System.IDisposable
{
    public GameServicesTests()
    {
        // Each instance gets a new GUID, and xUnit makes one instance per test, so no test sees
        // another's saved files.
        System.Environment.SetEnvironmentVariable("NORVELIA_PERSISTENT_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "norvelia-tests-" + System.Guid.NewGuid().ToString("N")));
        PlayerPrefs.Reload();
        Frames.Boot();
    }

    public void Dispose()
    {
        Frames.UnloadScene();
    }

    [Fact]
    public void SavedStateOutlivesAReloadAndTheTutorialLevelIsAnnounced()
    {
        int announced = 0;
        System.Action heard = () => announced++;
        SaveData.OnTutorialLevelChange += heard;
        SaveData.TutorialLevel = 200;
        // Setting the same level twice announces the change only once.
        SaveData.TutorialLevel = 200;
        SaveData.Coins += 30;
        SaveData.NoAds = true;
        SaveData.Save();
        SaveData.OnTutorialLevelChange -= heard;

        PlayerPrefs.Reload();
        Assert.Equal(1, announced);
        Assert.Equal((200, 30, true), (SaveData.TutorialLevel, SaveData.Coins, SaveData.NoAds));
    }

    [Fact]
    public void BaseColoursMapToTheirThemedPaletteColours()
    {
        var dict = new ColorDictionary();
        dict.Add(new Color32(1, 2, 3, 255), "Midtown_Pallet_Red_V7");
        Assert.Equal(new Color32(248, 102, 102, 255), dict[new Color32(1, 2, 3, 255)]);
        Assert.Equal("Midtown_Pallet_Red_V7", dict.GetValue(new Color32(1, 2, 3, 255)));
        // A colour that was never added maps to white.
        Assert.Equal(new Color32(255, 255, 255, 255), dict[new Color32(9, 9, 9, 255)]);

        var variant = ColorDictionary.defaultValues;
        Assert.Equal(new Color32(158, 63, 51, 255), variant[new Color32(159, 62, 51, 255)]);
        Assert.Equal(new Color32(157, 65, 51, 255), variant[new Color32(157, 65, 51, 255)]);
        Assert.Equal("Midtown_Pallet_Red_V5", variant.GetName(new Color32(157, 64, 52, 255)));

        var copy = new ColorDictionary();
        copy.CopyFrom(dict);
        int heard = 0;
        copy.OnRPIChange += () => heard++;
        copy.GenerateCache();
        var item = copy.kvList[0].CurrentlySelected;
        // After the cache is generated, reassigning an item's colour, even to its own value,
        // raises OnRPIChange once.
        item.Color = item.Color;
        Assert.Equal(1, heard);
    }

    [Fact]
    public void TheRendererPlacesAChunkInItsSharedMeshAndReleasesIt()
    {
        new GameObject("Render Pump").AddComponent<Shatter.Renderer.Pump>();
        var renderer = Shatter.Renderer.Static;
        var chunk = ShatterDataTests.Cube(Vector3.zero, new Color32(1, 2, 3, 255));
        // The cube is placed 10 units along x in the shared mesh. Its corner at (1, 1, 1)
        // therefore lands at (11, 1, 1), which is how the mesh holding the piece is found.
        renderer.SubChunk(chunk, Matrix4x4.Translate(new Vector3(10, 0, 0)), out var piece);
        var recolor = new ColorDictionary();
        recolor.Add(new Color32(1, 2, 3, 255), "Midtown_Pallet_Red_V7");
        piece.UpdateColors(recolor, new ColorDictionary());
        Frames.Step();

        var corner = piece.Verticies.Start + 3;
        var mesh = Object.FindObjectsOfType<MeshFilter>().Select(f => f.sharedMesh).Single(m => m != null && m.vertices.Length > corner && m.vertices[corner] == new Vector3(11, 1, 1));
        Assert.Equal(new Color32(248, 102, 102, 255), mesh.colors32[piece.Verticies.Start]);
        // Triangle indices point into the shared vertex range, so the piece's third index is its
        // vertex start plus 2.
        Assert.Equal(piece.Verticies.Start + 2, mesh.triangles[piece.Triangles.Start + 2]);

        piece.Dispose();
        Frames.Step();
        // After a frame, disposing has zeroed the piece's first six triangle indices, and the next
        // chunk reuses the freed vertex start.
        Assert.All(Enumerable.Range(piece.Triangles.Start, 6), i => Assert.Equal(0, mesh.triangles[i]));
        renderer.SubChunk(chunk, Matrix4x4.identity, out var again);
        Assert.Equal(piece.Verticies.Start, again.Verticies.Start);
    }

    [Fact]
    public void CollidersAreClaimedFromThePoolAndTakenBack()
    {
        var first = ColliderPool.Claim(Matrix4x4.Translate(new Vector3(1, 2, 3)), new Bounds(Vector3.zero, new Vector3(2, 4, 2)));
        Assert.True(first.gameObject.activeSelf);
        // The claim takes its position from the matrix and its inner box size from the bounds.
        Assert.Equal(new Vector3(2, 4, 2), first.inner.size);
        Assert.Equal(new Vector3(1, 2, 3), first.transform.localPosition);

        first.Return();
        Assert.False(first.gameObject.activeSelf);
        // Colliders other tests gave back are claimed first, in the order they came back.
        var claimed = new List<Shatter.Chunks.Collision.Collider>();
        do
        {
            claimed.Add(ColliderPool.Claim(Matrix4x4.identity, new Bounds(Vector3.zero, Vector3.one)));
        }
        while (claimed[claimed.Count - 1] != first && claimed.Count < 1000);
        Assert.Same(first, claimed[claimed.Count - 1]);
        Assert.True(first.gameObject.activeSelf);
        // Once claimed, the returned collider is no longer in the pool, so the next claim gives a
        // different one.
        Assert.NotSame(first, ColliderPool.Claim(Matrix4x4.identity, new Bounds(Vector3.zero, Vector3.one)));
    }

    /// <summary>
    /// The score popup's prefab and the canvas it shows on, built in place of the scene's.
    /// </summary>
    public static void ScoreHandlePrefab()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(CanvasInstance));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1040, 800);
        var prefab = new GameObject("ScoreHandle", typeof(RectTransform));
        prefab.SetActive(false);
        var handle = prefab.AddComponent<ScoreHandle>();
        handle.anim = prefab.AddComponent<Animator>();
        handle.Text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        handle.Text.transform.SetParent(prefab.transform);
        Resources.Register("UI/Widgets/ScoreHandle", prefab);
    }

    [Fact]
    public void ScoreHitsCloseTogetherAddUpInOnePopup()
    {
        new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
        ScoreHandlePrefab();
        // Destroyed popups from earlier tests compare equal to null under Unity's == and are
        // pruned from the static list.
        ScoreHandlePoolItem.Active.RemoveAll(left => left == null);

        // The first two hits are about 4.2 units apart and merge into one popup of 15. The third,
        // far away, gets its own popup of 7.
        ScoreHandle.Increment(10, new Vector3(5, 3, 5));
        ScoreHandle.Increment(5, new Vector3(8, 0, 5));
        ScoreHandle.Increment(7, new Vector3(100, 0, 100));
        Frames.Step();

        Assert.Equal(new[] { 15, 7 }, ScoreHandlePoolItem.Active.Select(h => h.Score).TakeLast(2));
        Assert.Equal("+15", ScoreHandlePoolItem.Active[ScoreHandlePoolItem.Active.Count - 2].Text.text);
        ScoreHandlePoolItem.Active.RemoveAll(left => left == null);
    }
}
