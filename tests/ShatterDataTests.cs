/*
 * Writes the binary assets of destructible buildings (Chunk, Config, Definition, Property trees,
 * WeakReference data and Matrix4x4) with their own serializers, then reads them back. Each round
 * trip sizes a buffer from FileSize, writes from index 0 while the ref index advances, and checks
 * that the index landed on the buffer's end. It then reads from 0 and checks that the reader
 * stopped at the same place. Cube supplies the small chunk most tests use. The last test checks
 * the exceptions the readers and FileSize raise.
 */
using System;
using System.Linq;
using Shatter;
using Shatter.Chunks;
using Shatter.Chunks.Properties;
using UnityEngine;
using Xunit;

/// <summary>
/// The binary assets of the destructible buildings, written by their own serializers and read back.
/// </summary>
public class ShatterDataTests
{
    /// <summary>
    /// Builds a four-vertex, two-triangle chunk spanning 0 to 1 on each axis. Its UVs come from x
    /// and y, and every vertex gets one color and an up normal. CalcCenter sets LocalPosition to
    /// at, as the round trip checks.
    /// </summary>
    public static Chunk Cube(Vector3 at, Color32 color)
    {
        var corners = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 1) };
        var chunk = new Chunk(corners, corners.Select(c => new Vector2(c.x, c.y)).ToArray(), corners.Select(_ => color).ToArray(), corners.Select(_ => Vector3.up).ToArray(), new byte[] { 0, 1, 2, 1, 3, 2 });
        chunk.CalcCenter(at, Vector3.zero);
        return chunk;
    }

    /// <summary>
    /// Returns the buffer and the index actually reached, so a caller can compare the bytes written
    /// with FileSize.
    /// </summary>
    private static (byte[] Bytes, int Written) Serialize(Property p)
    {
        var bytes = new byte[p.FileSize];
        int index = 0;
        p.Serialize(bytes, ref index);
        return (bytes, index);
    }

    [Fact]
    public void AConfigWithItsChunksAndOverridesRoundTrips()
    {
        var config = new Config(new[] { Cube(Vector3.zero, new Color32(200, 10, 10, 255)), Cube(new Vector3(0, 1, 0), new Color32(10, 200, 10, 255)) });
        // Override for chunk 1 only, carrying a PropertyFly of type Drop.
        var overrides = new PropertyOverrides { Index = 1 };
        overrides.property.Add(new PropertyFly { id = Property.ID.OnDetach, Type = PropertyFly.FlyType.Drop });
        config.Overrides = new[] { overrides };

        var bytes = new byte[config.FileSize];
        int index = 0;
        config.Serialize(bytes, ref index);
        Assert.Equal(bytes.Length, index);

        int read = 0;
        var loaded = new Config(bytes, ref read);
        Assert.Equal(index, read);
        Assert.Equal(2, loaded.Collection.Count);
        Assert.Equal(new Vector3(0, 1, 0), loaded.Collection[1].LocalPosition);
        Assert.Equal(new Color32(10, 200, 10, 255), loaded.Collection[1].Vertex[3].Color);
        Assert.Equal(new Vector3(1, 1, 1), loaded.Collection[1].Vertex[3].Vertex);
        Assert.Equal(new byte[] { 0, 1, 2, 1, 3, 2 }, loaded.Collection[0].Tris);
        // A default string property comes back that the test never set, so Config supplies it.
        Assert.Equal("Rubble", ((Property_String)loaded.DefaultProperties[0]).data);
        Assert.Equal(1, loaded.Overrides[0].Index);
        Assert.Equal(PropertyFly.FlyType.Drop, ((PropertyFly)loaded.Overrides[0].property[0]).Type);
        // The corners span 0 to 1, so the bounds are centred at 0.5 with size 1.
        Assert.Equal(new Bounds(new Vector3(0.5f, 0.5f, 0.5f), Vector3.one), loaded.Collection[0].Bounds);
    }

    /// <summary>
    /// A definition of two placed configs: its own override for a chunk goes to that chunk of the
    /// flattened table, and a config's override to that chunk of the config.
    /// </summary>
    [Fact]
    public void ADefinitionsOverridesReachTheChunksTheyName()
    {
        var config = new Config(new[] { Cube(Vector3.zero, new Color32(1, 1, 1, 255)), Cube(Vector3.up, new Color32(1, 1, 1, 255)) });
        var drop = new PropertyOverrides { Index = 1 };
        drop.property.Add(new Property_Bool(Property.ID.DisableNotifications, true));
        config.Overrides = new[] { drop };
        var configBytes = new byte[config.FileSize];
        int index = 0;
        config.Serialize(configBytes, ref index);
        Resources.Register("Test/PairConfig", new TextAsset(null, configBytes));
        // Places the two-chunk config twice, so the definition's flattened table has chunks 0 and
        // 1 from the first placement and 2 and 3 from the second.
        var placed = new[] { Vector3.zero, Vector3.right * 3 }.Select(at => new Definition.ConfigInstance(GameCoreTests.Reference("Test/PairConfig"), at, Vector3.zero, Vector3.one)).ToArray();
        var definition = new Definition(placed);
        var own = new PropertyOverrides { Index = 2 };
        own.property.Add(new Property_Float(Property.ID.ScorePerChunk, 7));
        var bytes = new byte[definition.FileSize + own.FileSize];
        index = 0;
        definition.Serialize(bytes, ref index);
        // Sets the last byte Definition wrote to 1 before appending the extra override; the reader
        // then takes that override, as the check at chunk 2 shows.
        bytes[index - 1] = 1;
        own.Serialize(bytes, ref index);

        index = 0;
        var loaded = new Definition(bytes, ref index);
        // The definition's own override names chunk 2 of the flattened table, so only that chunk
        // has the float.
        Assert.Equal(new[] { false, false, true, false }, Enumerable.Range(0, 4).Select(i => loaded.GetProperty<Property_Float>(i, Property.ID.ScorePerChunk) != null));
        // The config's override for its chunk 1 reaches chunk 1 of each placement, flattened
        // entries 1 and 3.
        Assert.Equal(new[] { false, true, false, true }, Enumerable.Range(0, 4).Select(i => loaded.GetProperty<Property_Bool>(i, Property.ID.DisableNotifications) != null));
    }

    [Fact]
    public void APropertyTreeWithNestedAndRandomArraysRoundTrips()
    {
        // Left empty, so after loading GetRandom has nothing to pick and returns null.
        var random = new RandomPropertyArray { id = Property.ID.Particle };
        var onDetach = new PropertyOnDetach();
        ((PropertyArray)onDetach.Default).Add(new PropertyBoom { id = Property.ID.Boom, radius = 4, power = 10, Particle = "Boom", Sound = "Bang" });
        var tree = new PropertyArray { id = Property.ID.Array };
        tree.Add(onDetach);
        tree.Add(random);
        // The reference is null here; it reads back as an empty string.
        tree.Add(new PropertySpawn(Property.ID.SpawnChildObject, 3, PropertySpawn.Type.AssetCatalog, null, Vector3.one, Vector3.zero, Vector3.one));
        tree.Add(new PropertyShards(Property.ID.Shards, "Glass") { position = new Vector3(1, 2, 3) });
        tree.Add(new Property_Vector3 { id = Property.ID.Gravity, VecType = Property_Vector3.Vector3Type.Scale, Start = Vector3.one, End = Vector3.one * 2 });
        tree.Add(new Property_Bool(Property.ID.DisableNotifications, true));
        tree.Add(new Property_Float(Property.ID.ScorePerChunk, 25));
        tree.Add(new PropertyOnCollide { KT = PropertyOnCollide.KillType.Lava, Detach = false });

        var (bytes, written) = Serialize(tree);
        Assert.Equal(bytes.Length, written);
        int index = 0;
        var loaded = (PropertyArray)Property.Create(bytes, ref index);
        Assert.Equal(written, index);
        // Writing the loaded tree again gives byte-identical output.
        Assert.Equal(bytes, Serialize(loaded).Bytes);

        Assert.True(((PropertyOnDetach)loaded[0]).TryGet(Property.ID.Boom, out PropertyBoom boom));
        Assert.Equal(("Boom", "Bang", 4f, 10f), (boom.Particle, boom.Sound, boom.radius, boom.power));
        Assert.IsType<RandomPropertyArray>(loaded[1]);
        Assert.Null(((RandomPropertyArray)loaded[1]).GetRandom());
        Assert.True(loaded.TryGet(Property.ID.ScorePerChunk, out Property_Float score));
        Assert.Equal(25, score.data);
        // TryGet checks the type as well as the id: the float's id asked for as a bool finds
        // nothing.
        Assert.False(loaded.TryGet(Property.ID.ScorePerChunk, out Property_Bool _));
        Assert.Equal("", ((PropertySpawn)loaded[2]).Ref);
        Assert.Equal(PropertyOnCollide.KillType.Lava, ((PropertyOnCollide)loaded[7]).KT);
    }

    [Fact]
    public void AConfigWrittenToATextAssetLoadsThroughItsWeakReference()
    {
        var config = new Config(new[] { Cube(Vector3.zero, new Color32(1, 2, 3, 4)) });
        var bytes = new byte[config.FileSize];
        int index = 0;
        config.Serialize(bytes, ref index);
        Resources.Register("Shatter/Configs/TestTower", new TextAsset(null, bytes));

        // The reference data is two strings, the resource path and then a name, sized with
        // SizeOf_string; Include advances at past each one.
        var refBytes = new byte[Converter.SizeOf_string("Shatter/Configs/TestTower") + Converter.SizeOf_string("test-tower")];
        int at = 0;
        refBytes.Include("Shatter/Configs/TestTower", ref at);
        refBytes.Include("test-tower", ref at);
        at = 0;
        var reference = new global::WeakReference(refBytes, ref at);

        var loaded = global::WeakReference.getObject(reference, Config.Create);
        Assert.Equal(new Color32(1, 2, 3, 4), loaded.Collection[0].Vertex[0].Color);
        // A second getObject returns the same instance instead of building another Config.
        Assert.Same(loaded, global::WeakReference.getObject(reference, Config.Create));
    }

    [Fact]
    public void AMatrixIsWrittenAsPositionRotationAndScale()
    {
        var matrix = Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.Euler(10, 20, 30), new Vector3(2, 2, 2));
        // 36 bytes, room for nine four-byte floats.
        var bytes = new byte[36];
        int index = 0;
        matrix.Serialize(bytes, ref index);
        Assert.Equal(36, index);
        index = 0;
        bytes.Deserialize(out Matrix4x4 loaded, ref index);
        var point = new Vector3(1, -1, 0.5f);
        // The loaded matrix is compared through a transformed point with a small tolerance, since
        // a rebuilt rotation need not match bit for bit; the position comes back exactly.
        Assert.True((matrix.MultiplyPoint3x4(point) - loaded.MultiplyPoint3x4(point)).magnitude < 1e-4f);
        Assert.Equal(new Vector3(1, 2, 3), loaded.GetPosition());
    }

    [Fact]
    public void AnEmptyOrUnknownStreamIsReportedAsTheReadersCheck()
    {
        int index = 0;
        // An empty buffer reads as an empty collection rather than throwing.
        Assert.Equal(0, new ChunkCollection(new byte[0], ref index).Count);
        index = 0;
        // The leading byte selects the property type; 77 is unknown, so Create throws with the
        // number in its message.
        var error = Assert.Throws<Exception>(() => Property.Create(new byte[] { 77, 0 }, ref index));
        Assert.Equal("Bad Property type 77", error.Message);
        var tooBig = new Chunk(new Vector3[256], new Vector2[256], new Color32[256], new Vector3[256], new byte[0]);
        // 256 vertices is already too many, and the check fires when FileSize is computed, before
        // any bytes are written.
        Assert.Equal("Chunk has too many verts", Assert.Throws<Exception>(() => tooBig.FileSize).Message);
    }
}
