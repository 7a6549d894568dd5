/*
 * Builds the tutorial level. Awake clears a saved preference, seeds a Generator randomly and
 * starts loading the "BurroughT" block at the origin for the current character. Update pumps the
 * generator each frame, and OnDestroy disposes it.
 */
using UnityEngine;

public class TutorialGenerator : MonoBehaviour
{
    Generator g;

    private void Awake()
    {
        if (PlayerPrefs.HasKey("CM_CRD")) PlayerPrefs.DeleteKey("CM_CRD");

        g = new Generator(Random.Range(-2147483638, 2147483637), null);

        Generator.BlockGenArgs bargs = new Generator.BlockGenArgs();
        bargs.CharacterID = CharacterManager.Current.myIndex;
        bargs.position = new Generator.Coord(0, 0);
        bargs.id = "BurroughT";
        bargs.Rot = 0;
        g.BeginLoadBlock(bargs);
    }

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
