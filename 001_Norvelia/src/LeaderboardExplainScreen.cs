/*
 * Shows the leaderboard explanation screen with three character models placed on the gold, silver
 * and bronze anchors. Pressing Escape closes the current canvas screen.
 */
using UnityEngine;

public class LeaderboardExplainScreen : MonoBehaviour
{
    public RectTransform goldAnchor;
    public RectTransform silverAnchor;
    public RectTransform bronzeAnchor;

    void Start ()
    {
        LoadModel("054", goldAnchor);
        LoadModel("055", silverAnchor);
        LoadModel("056", bronzeAnchor);

	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Close();
    }

    void LoadModel(string charID, RectTransform anchor)
    {
        var character = CharacterManager.FindCharacter(charID);
        GameObject res = character.GetResource();
        // A character without a resource leaves its anchor empty.
        if (!res) { return; }
        var modChar = GameObject.Instantiate(res, anchor.position, anchor.rotation, anchor.transform);
        if (modChar == null) { return; }

        CharacterUIMod.CreateAndLink(modChar, character.uiScaler);
        ParticleSystem[] particles = modChar.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < particles.Length; i++)
        {
            if (particles[i] != null)
            {
                var main = particles[i].main;
                // Local simulation keeps emitted particles moving with the model inside the UI
                // instead of staying behind in world space.
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
            }
        }
    }

    public void Close()
    {
        CanvasController.self.CloseCurrent(true);
    }
}
