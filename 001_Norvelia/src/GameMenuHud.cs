/*
 * Shows the local player's status on the HUD's text fields and panels, and registers itself as
 * GameMenuInstance.active while enabled so that status reports reach it. Each status setter first
 * passes the player through Shown, which drops reports about other players. Each text write goes
 * through Show, which skips fields left unassigned. SetAbilityTimer sets the countdown, and Update
 * then runs it down every frame.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The in-game HUD: shows the local player's score, coins, rampage meter, ability time and
/// health, shakes with blasts, and shows the loading and finish panels. While enabled it is the
/// GameMenuInstance the game reports to.
/// </summary>
public class GameMenu : MonoBehaviour, IRecievePlayerStatus
{
    public TextMeshProUGUI score;
    public TextMeshProUGUI coins;
    public TextMeshProUGUI health;
    public TextMeshProUGUI abilityTimer;
    public TextMeshProUGUI rampage;
    public GameObject rampageMeter;
    public GameObject loading;
    public GameObject finished;

    private float abilityTimeLeft;

    private void OnEnable()
    {
        GameMenuInstance.active = this;
    }

    private void OnDisable()
    {
        // The slot is cleared only while it still points here, so disabling this HUD after another
        // one has enabled leaves the newer one registered.
        if (GameMenuInstance.active == (IRecievePlayerStatus)this)
        {
            GameMenuInstance.active = null;
        }
    }

    private void Update()
    {
        if (this.abilityTimeLeft > 0)
        {
            this.abilityTimeLeft = Mathf.Max(0, this.abilityTimeLeft - Time.deltaTime);
            // Ceil shows 0.2 seconds left as "1", and at zero the text is blanked rather than
            // showing "0".
            Show(this.abilityTimer, this.abilityTimeLeft > 0 ? Mathf.Ceil(this.abilityTimeLeft).ToString() : "");
        }
    }

    private static bool Shown(IHavePlayer player)
    {
        // A null player counts as local, so reports that name no player always update the HUD.
        return player == null || player.isLocalPlayer;
    }

    private static void Show(TextMeshProUGUI text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    public void EnableRampageMeter(IHavePlayer player)
    {
        if (Shown(player) && this.rampageMeter != null)
        {
            this.rampageMeter.SetActive(true);
        }
    }

    public void SetCurrentScore(IHavePlayer player, float score)
    {
        if (Shown(player))
        {
            // The cast truncates, so a score of 12.9 shows as "12".
            Show(this.score, ((int)score).ToString());
        }
    }

    public void SetRampageMeter(IHavePlayer player, float ratio)
    {
        if (Shown(player))
        {
            // A ratio of 0.456 shows as "45%"; the ratio is not clamped here.
            Show(this.rampage, Mathf.Floor(ratio * 100) + "%");
        }
    }

    public void SetCoins(IHavePlayer player, int coins)
    {
        if (Shown(player))
        {
            Show(this.coins, coins.ToString());
        }
    }

    public void SetAbilityTimer(IHavePlayer player, float time, int colorMod)
    {
        if (Shown(player))
        {
            // Update counts down from this stored time.
            this.abilityTimeLeft = time;
            Show(this.abilityTimer, Mathf.Ceil(time).ToString());
        }
    }

    public void OnHealthUpdated(IHavePlayer player, int Health)
    {
        if (Shown(player))
        {
            Show(this.health, Health.ToString());
        }
    }

    /// <summary>
    /// A blast nearby shakes the view.
    /// </summary>
    public void TryShock(Vector3 pos, float magnitude)
    {
        if (CameraRampage.Instance != null)
        {
            CameraRampage.Instance.CameraShake(pos, magnitude, false);
        }
    }

    public void ToggleLoad(bool open)
    {
        if (this.loading != null)
        {
            this.loading.SetActive(open);
        }
    }

    public void Finish()
    {
        if (this.finished != null)
        {
            this.finished.SetActive(true);
        }
    }
}
