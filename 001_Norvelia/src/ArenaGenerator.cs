using UnityEngine;

/// <summary>
/// Builds the arena's world: a generator with the given seed and its one block at the centre.
/// </summary>
public class ArenaGenerator : MonoBehaviour
{
    public Generator generator;

    public void Init(int seed)
    {
        this.generator = new Generator(seed);
        this.generator.BeginLoadBlock(new Generator.BlockGenArgs { position = new Generator.Coord(0, 0), First = true });
    }

    private void Update()
    {
        this.generator?.Update();
    }

    private void OnDestroy()
    {
        this.generator?.Dispose();
    }
}
