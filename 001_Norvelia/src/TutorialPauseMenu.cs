/*
 * A tutorial prompt that stops game time while it is enabled and picks one of three banners from
 * SaveData.TutorialLevel. The static State is a step counter. Update closes the screen when State
 * is 1 (moving it to 2) or 5 (moving it to 6), and moves 3 to 4 once the opening cooldown has run
 * out. Resume also waits out that cooldown, so a tap that lands as the prompt appears does not
 * dismiss it.
 */
using UnityEngine;
using System;
using TMPro;

public class TutorialPauseMenu : MonoBehaviour {

    [Serializable]
    public class Banner
    {
        public GameObject Object;
        public TextMeshProUGUI text;
    }

    public Banner Center;
    public Banner JoySitck;
    public Banner BoomButton;
    float CD = 0.5f;
    public Action OnClose;

    [Header("Coin Magnet Tutorial")]
    public GameObject RampageArrow;
    public GameObject RampageMeter;
    public GameObject LeftSide;
    public GameObject RightSide;
    public GameObject Fade;

    public static int State = 0;

    void Open(EasyDictionary dict = null)
    {
        BoomButton.Object.SetActive(false);
        JoySitck.Object.SetActive(false);
        Center.Object.SetActive(false);

        Banner fb = Center;

        // Level 0 shows the joystick prompt, level 200 the boom button prompt, and any other level
        // the centre banner; only levels 0 and 200 reset State.
        if (SaveData.TutorialLevel == 0)
        {
            fb = JoySitck;
            State = 0;
        }
        else if (SaveData.TutorialLevel == 200)
        {
            fb = BoomButton;
            State = 3;
        }

        fb.Object.SetActive(true);
        
        OnClose = null;

        if (dict.Has<string>("id"))
            fb.text.text = Localization.Manager.Get(dict.Get("id"));
        if (dict.Has<Action>("OnClose"))
            OnClose = dict.Get<Action>("OnClose");

        bool tShowRamapgePrompt = SaveData.TutorialLevel == 490;
        RampageMeter.SetActive(tShowRamapgePrompt);
        RampageArrow.SetActive(tShowRamapgePrompt);

        LeftSide.SetActive(SaveData.TutorialLevel == 0);
        RightSide.SetActive(SaveData.TutorialLevel == 200);
        Fade.SetActive(SaveData.TutorialLevel != 0 && SaveData.TutorialLevel != 200);
        // Blocks Resume and the step from 3 to 4 for one second after opening.
        CD = 1f;
    }

    public void OnGainFocus()
    {
        Time.timeScale = 1;
    }

    void OnEnable()
    {
        // Game time stops while the prompt is enabled and resumes at 1 when it is disabled.
        TimeController.Game_TimeScale = 0;
    }

    void OnDisable()
    {
        TimeController.Game_TimeScale = 1;
	}

    void Dispose()
    {
        if (OnClose != null)
            OnClose();
    }

    void Update()
    {
        if (CD > 0)
            CD -= Time.deltaTime;

        if((State == 1))
	    {
            State = 2;
            CanvasController.self.CloseScreen(transform, true);
            return;
	    }

        if (State == 3)
        {
            if (CD < 0)
            {
                State = 4;
            }
        }
        else if(State == 5)
        {
            State = 6;
            CanvasController.self.CloseScreen(transform, true);
        }
    }

    public void Resume()
    {
        if (CD > 0)
            return;
        CanvasController.self.CloseScreen(transform, true);
    }
}
