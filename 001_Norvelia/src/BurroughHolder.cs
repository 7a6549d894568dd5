/*
 * Wraps a grid position and its Burrough with a 3x3 grid of SubBlocks that is built on demand, and
 * maps a vector to one of those cells.
 */
using UnityEngine;

public class BurroughHolder
{
    public Generator.Coord Position;
    public Burrough CreatedBlock;
    public SubBlock[,] _Blocks;
    public SubBlock[,] Blocks
    {
        get
        {
            // The grid is built on the first read while _Blocks is null, so later reads return the
            // same cells.
            if (_Blocks == null)
            {
                _Blocks = new SubBlock[3, 3];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        _Blocks[i, j] = new SubBlock(this, i, j);
                    }
                }
            }
            return _Blocks;
        }
    }
    public SubBlock FindSubBlock(Vector3 ratio) {
        int X, Y;
        Generator.WorldtoLocal(ratio, out X, out Y, 3f);
        // An index outside 0 to 2 returns null instead of throwing.
        if(X >= 3 || X < 0) {
            return null;
        }
        if(Y >= 3 || Y < 0) {
            return null;
        }
        return Blocks[X, Y];
    }
}
