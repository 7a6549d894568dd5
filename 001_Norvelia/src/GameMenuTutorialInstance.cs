/*
 * Drives two tutorial prompts: a move hint, and a blast hint shown once a timer fills.
 */
using UnityEngine.UI;
using UnityEngine;
public class GameMenuTutorialInstance : MonoBehaviour {
	public static GameMenuTutorialInstance self;
	public GameObject Mover;
	public GameObject Blaster;
	public float BoomTimer;
	private float MaxTime=15;

	private void Awake() {
		self=this;
		Blaster.SetActive(false);
		Mover.SetActive(false);
	}

	// Use this for initialization
	void Start () {
		// The whole widget stays hidden until tutorial progress reaches the unlock point.
		gameObject.SetActive(SaveData.TutorialLevel>=ChallengeManager.TutUnlockPoint);
		
		Mover.SetActive(!EventBroadcaster.isNetwork);
	}

	public void ResetBlast() {
		BoomTimer=0;
		Blaster.SetActive(false);
	}
	public void ActivateMove() {
		if(Player.Local.props.InVulnerable<=0)Mover.SetActive(true);
	}
	public void Moved() {
		if(!Mover.activeSelf)return;
		Mover.SetActive(false);
		// Starting at 10 of 15 makes the blast hint appear five seconds after moving.
		BoomTimer=10;
	}
	// Update is called once per frame
	void Update () {
		if(Player.Local.props.InVulnerable>0) {
			Mover.SetActive(false);
			Blaster.SetActive(false);
			return;
		}
		// The timer pauses while the move hint shows or from level 2010 on.
		if(SaveData.TutorialLevel>=2010 || Mover.activeSelf)return;
		
		// Clamping to MaxTime lets the exact equality below fire.
		BoomTimer=Mathf.Min(MaxTime,BoomTimer+Time.deltaTime);
		if(BoomTimer==MaxTime && !Blaster.activeSelf)Blaster.SetActive(true);

	}
}
