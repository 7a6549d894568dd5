using UnityEngine;

// Some testing code
public class OpenWorldGenerator : MonoBehaviour {
	// Use this for initialization
    Generator g;
	void Awake () {
        // Keeps 10 away from the int bounds.
        g = new Generator(Random.Range(int.MinValue + 10, int.MaxValue -10), UpdatePlayerPosition);

        // The tutorial check can override this id.
        g.BeginLoadBlock(new Generator.BlockGenArgs() { id = "Burrough_10", position = new Generator.Coord(0, 0) });
	}

    /// <summary>
    /// Handles code update.
    /// </summary>
    void Update()
    {
        g.Update();
    }

    void OnDestroy()
    {
        g.Dispose();
    }

    public void UpdatePlayerPosition(Vector3 PlayerPosition)
    {

    }
}
