/*
 * Places a tutorial gate in the level that shows or hides itself as the tutorial level changes.
 * When something enters it at TutorialLevelToTriggerFrom, it advances the level, hides itself and
 * opens the tutorial screen through Show with ClosedTut as the close callback. With
 * NotReadyYetBanner set, bumping into it early shows that banner once. It subscribes to SaveData's
 * level change event and removes the handler on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = System.Action;

public class TutorialPause : MonoMessenger {
	public int EnableAtTutorialLevel = -1;
	public int TutorialLevelToTriggerFrom;
	public int TutorialLevelToSetOnTrigger;
	public bool CreateLocationObject;
	public string BannerID;
	public string NotReadyYetBanner;
	
	private BoxCollider bc;
	private bool subbed = false;
    private ChallengeRefData d;

    private void Start() {
		// Fetched first, as CheckEnable below may set it.
		bc = GetComponent<BoxCollider>();
		if (EnableAtTutorialLevel != -1) {
			sub();
			CheckEnable();
		} else {
			CheckObjectCreation();
		}
		// With NotReadyYetBanner set, the collider starts solid so the local player runs into it
		// and gets that banner via RecieveDamage. At TutorialLevelToTriggerFrom it is a trigger,
		// as CheckEnable makes it.
		if (NotReadyYetBanner != "") {
			sub();
			bc.isTrigger = SaveData.TutorialLevel == TutorialLevelToTriggerFrom;
			messenger.AddRecieveEvent("RecieveDamage", OnHit);
		}
	}

	private void sub() {
		// Start can call this twice, so the flag keeps CheckEnable from being added twice.
		if (!subbed) {
			subbed = true;
			SaveData.OnTutorialLevelChange += CheckEnable;
		}
	}

	/// <summary>
	/// Makes the not-ready banner appear at most once per instance.
	/// </summary>
	private bool s;
	private void OnHit(IMessenger sender, EasyDictionary data)
	{
		// Only damage reports sent by the local player count.
		if (sender != Player.Local.Component) {
			return;
		}
		if (SaveData.TutorialLevel < TutorialLevelToTriggerFrom) {
			if (NotReadyYetBanner != "" && !s) {
				s = true;
				Show(NotReadyYetBanner, ClosedTut);
			}
		}
	}

	private void OnDestroy() {
		if (subbed) {
			SaveData.OnTutorialLevelChange -= CheckEnable;
		}
	}

	private void CheckEnable() {
		if (NotReadyYetBanner != "") {
			if (SaveData.TutorialLevel == TutorialLevelToTriggerFrom) {
				bc.isTrigger = true;
			}
		}
		// With a not-ready banner set, the object stays active at every level.
		gameObject.SetActive(SaveData.TutorialLevel == EnableAtTutorialLevel || NotReadyYetBanner != "");
		CheckObjectCreation();
	}

	private void CheckObjectCreation() {
		if (CreateLocationObject == false)
			return;
	}

	private void Update() {}

	private void OnTriggerEnter(Collider other) {
		if (SaveData.TutorialLevel == TutorialLevelToTriggerFrom) {
			Trigger();
		}
	}

	private void Trigger() {
        if (TutorialLevelToSetOnTrigger == 200)
        {
            // Reaching level 200 also enables a ChallengeRefData for the active tier.
            d = new ChallengeRefData(7, 0, 2);
            d.Enable(ChallengeManager.ActiveTier);
        }
		DC.Log("Triggered " + TutorialLevelToTriggerFrom + "=>" + TutorialLevelToSetOnTrigger + " Showing " + BannerID);
		// The level is set before the screen opens, so ClosedTut and other level listeners see the
		// new value.
		SaveData.TutorialLevel = TutorialLevelToSetOnTrigger;
		gameObject.SetActive(false);
		Show(BannerID, ClosedTut);

    }

	public static void Show(string tutorial, Action OnClose = null) {
		if (tutorial == "Tutorial01") {
			PM.BroadcastAnalytics("tutorial_start", new Dictionary<string, string>());
		}
		// Input is cleared and the run speed zeroed so the player does not keep moving behind the
		// tutorial screen.
		GameInput.current.ClearInput();

		if (Player.Local.Anim != null)
			Player.Local.Anim.SetFloat(Player.SpeedHash, 0);
		CanvasController.self.OpenScreen("TutorialScreen", new EasyDictionary() {{"id", tutorial},{"OnClose", OnClose}});
	}

	private void ClosedTut() {
        // A gate that set level 490 moves straight on to 500 on close, turning on the rampage
        // meter and adding 100 rampage.
        if (TutorialLevelToSetOnTrigger == 490)
        {
			SaveData.TutorialLevel = 500;
			GameMenuInstance.active.EnableRampageMeter(Player.Local.Component);
			Player.Local.AddRampage(100);
		}

		// At level 210 the current score is recorded as the player's tutorial score.
		if (SaveData.TutorialLevel == 210) {
			Player.Local.TutScore = (int) Player.Local.props.Score;
		}
    }
}
