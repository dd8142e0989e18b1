/*
 * Runs the in-game tutorial as a state machine keyed on the static State, which Update advances
 * each frame. States 0 to 7 spawn a target kid, freeze time until the player slams where prompted,
 * ease time back, then count quest progress by distance. States 11 to 12 teach the swipe double
 * jump, 14 to 15 swipe then tap, and 16 to 17 an optional swipe reminder; 18 to 19 reset the score
 * and disable the component. States with no branch, such as 10 and 13, leave Update idle until
 * OnTrigger or ResetFromDeath changes State. The static fields outlive this component, while main
 * points at the instance most recently started.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
	public static Tutorial main;
	public static int TutorialState;
	public GameObject simpleKid;
	public GameObject piston;
	public GameObject ball;
	public float swipeXDist = 105;
	public RectTransform tapUI;
	public RectTransform dontTouchUI;
	public Text tutorialText;
	public GameObject[] finalGameObjects;
	public GameObject tapTutorial;
	public GameObject tutorialSlamAngle;
	public LevelGenerator segmentSpawner;
	private float timer;
	private static int state;
	public LineRenderer trajectoryArrow;
	public GameObject currentEntity;
	public static bool finished;
	public static int tapType;
	private float lastFailDist;
	public static float lastSwipeRound;
	public Animator slamBabyUI;
	/// <summary>
	/// 1 while the slam prompt is up, 2 after SlamBaby, 3 once the success animation has played, 4
	/// when there was no UI to animate.
	/// </summary>
	private static int tutorialUIState = 1;
	private static bool showedExtraSwipeTutorial = false;
	/// <summary>
	/// Zero or below means no reset point; ResetFromDeath and state 14 record the player's x when
	/// it is unset.
	/// </summary>
	private float resetPosX = -1;
	GameObject duplicateChar;

	public static int State {
		get {
			return state;
		}
		set {
			state = value;
		}
	}

	/// <summary>
	/// Only moves 1 to 2, so calls at any other time are ignored; Update consumes the change.
	/// </summary>
	public static void SlamBaby () {
		if (tutorialUIState == 1)
			tutorialUIState = 2;
	}

	void Start () {
		TutorialState = 0;
		main = this;
		finished = false;
		timer = Time.time + 0.7f;
	}

	/// <summary>
	/// For a tap prompt this also starts the slam and fakes a press at the current pointer, so the
	/// tap that dismisses the prompt acts as game input.
	/// </summary>
	public void NextState (bool force = false) {
		if (Player.mainPlayer) {
			if (tapType == 0 || force) {
				State++;
				if (tapType == 0) {
					InputHandler.mousePosition = Input.mousePosition;
					Player.mainPlayer.StartSlam();
					InputHandler.CancelUIInteraction();
					InputHandler.mouseDown = true;
					InputHandler.mousePressed = true;
				}
			}
		}
	}

	/// <summary>
	/// Type 0 places the prompt at ground level under currentEntity, type 1 one unit below it, type
	/// 2 at it; with setPos false the old position stays. Turning off interaction and raycast
	/// blocking lets the tap reach the game.
	/// </summary>
	void ShowTapUI (int type = 0, bool setPos = true) {
		tapType = type;
		Vector3 worldPos = currentEntity.transform.position;
		if (type == 0) {
			tutorialText.text = "Tap where to Slam";
			worldPos.y = BouncyCastle.main.groundHeight;
		} else if (type == 1) {
			tutorialText.text = "Swipe to Double Jump";
			worldPos.y -= 1;
		} else if (type == 2) {
			tutorialText.text = "Swipe then tap";
		}
		Vector2 newPos = UIManager.WorldToCanvasPos(worldPos);

		tapUI.GetComponent<CanvasGroup>().interactable = false;
		tapUI.GetComponent<CanvasGroup>().blocksRaycasts = false;
		if (setPos) {
			tapUI.anchoredPosition = newPos;
		}
		tapUI.gameObject.SetActive(true);
		tutorialText.gameObject.SetActive(true);
	}

	/// <summary>
	/// Called every frame in state 3. GameManager.timeScale ends up moved from the current
	/// Time.timeScale toward the initial scale by at most 1.3 per unscaled second, e.g. 0 to 0.026
	/// in a 0.02 s frame; within 0.02 of the target it snaps and advances State.
	/// </summary>
	void ResumePlay () {
		HideTapUI();
		GameManager.timeScale = Mathf.Lerp(Time.timeScale, UIManager.initialTimeScale, Time.unscaledDeltaTime * 2.25f);
		GameManager.timeScale = Mathf.MoveTowards(Time.timeScale, UIManager.initialTimeScale, Time.unscaledDeltaTime * 1.3f);
		if (GameManager.timeScale >= UIManager.initialTimeScale - 0.02f) {
			GameManager.timeScale = UIManager.initialTimeScale;
			State++;
		}
	}

	void HideTapUI () {
		tutorialText.gameObject.SetActive(false);
		tapUI.gameObject.SetActive(false);
		if (trajectoryArrow != null)
			trajectoryArrow.gameObject.SetActive(false);
		if (tutorialSlamAngle != null)
			tutorialSlamAngle.gameObject.SetActive(false);
	}

	public void CloseTapTutorial () {
		if (tapTutorial) {
			tapTutorial.SetActive(false);
		}
		finished = true;
		State++;
	}

	void DuplicateCharacter () {
		duplicateChar =	Instantiate(Player.mainPlayer.pivotNode.gameObject);
		duplicateChar.GetComponentInChildren<Animation>().enabled = true;
		duplicateChar.GetComponentInChildren<Animation>().Play("sideSlamRight");
	}

	/// <summary>
	/// Puts the distance baseline 32 units ahead of the player, so state 6 then needs 63 units of
	/// travel and state 7 progress restarts below zero.
	/// </summary>
	public static void Failed () {
		if (main != null) {
			main.lastFailDist = Player.mainPlayer.transform.position.x + 32;
			main.segmentSpawner.generateBlank = true;
		}
	}

	/// <summary>
	/// Raises State to targetState but never lowers it, and re-enables the Tutorial on the game
	/// root.
	/// </summary>
	public static void OnTrigger (int targetState) {
		if (State < targetState)
			State = targetState;
		finished = true;
		UIManager.main.gameRoot.GetComponent<Tutorial>().enabled = true; //Reenable
	}

	public static void ResetFromDeath () {
		if (main.resetPosX <= 0) {
			main.resetPosX = Player.mainPlayer.transform.position.x;
		}
		// Drops the player 0.8 units past the reset point at height 5.5, keeping its depth.
		Player.mainPlayer.transform.position = new Vector3(main.resetPosX + 0.8f, 5.5f, Player.mainPlayer.transform.position.z);
		Player.mainPlayer.ResetSlam();
		Player.mainPlayer.Reset();
		Player.mainPlayer.pivotNode.transform.localScale = Vector3.one;
		Player.mainPlayer.velocity = Vector3.zero;
		Player.mainPlayer.slamDir = Vector3.zero;
		Player.mainPlayer.ResetPosition();

		// Deaths at state 12 or later restart at the swipe-then-tap prompt, earlier ones at the
		// tap-between-blocks prompt.
		if (State >= 12) {
			State = 14;
		} else {
			State = 5;
		}

		main.enabled = true;
	}

	void Update () {
		if (tutorialUIState == 2) {
			if (slamBabyUI && slamBabyUI.gameObject.activeSelf) {
				slamBabyUI.Play("TargetBabySuccess");
				tutorialUIState = 3;
			} else {
				tutorialUIState = 4;
			}
		}

		// 0.7 s after Start, spawns the kid 1.7 units nearer x = 0 than the player's target x;
		// e.g. a target x of 2 gives 0.3, and -2 gives -0.3.
		if (State == 0 && Time.time > timer) {
			timer = Time.time + 0.4f;
			State++;
			if (currentEntity == null) {
				currentEntity = Instantiate(simpleKid);
				float posx = Player.mainPlayer.targetX;
				if (posx < 0)
					posx += 1.7f;
				else
					posx -= 1.7f;
				currentEntity.transform.position = new Vector3(posx, -2, -8.5f);

			}
		} else if (State == 1 && Time.time > timer) {
			// A kid that is already dead costs an extra step, which skips the slam prompt of state
			// 2.
			if (currentEntity.GetComponent<Player>().dead) {
				State++;
			}

			finished = true;
			State++;
			GameManager.timeScale = 0;
			Player.mainPlayer.lastCollisionTime = -2;
		} else if (State == 2) {
			// Re-applied every frame: time stays frozen and the prompts track the kid until the
			// player starts slamming.
			if (currentEntity.GetComponent<Player>().dead) {
				State++;
			}
			Player.mainPlayer.lastCollisionTime = -2;
			Time.timeScale = 0;
			ShowTapUI();
			tutorialUIState = 1;
			if (slamBabyUI) {
				slamBabyUI.gameObject.SetActive(true);
			}

			Vector3 pos = currentEntity.transform.position;
			pos.y = BouncyCastle.main.groundHeight;
			if (slamBabyUI)
				slamBabyUI.transform.localPosition = UIManager.WorldToCanvasPos(pos) + new Vector3(-15, 38, 0);
			if (Player.mainPlayer.slamming) {
				State++;
			}
		} else if (State == 3 && Time.time > timer) {
			// Horizontal speed is capped at 0.2 while time eases back in.
			if (Mathf.Abs(Player.mainPlayer.velocity.x) > 0.2f) {
				Player.mainPlayer.velocity.x = Mathf.Sign(Player.mainPlayer.velocity.x) * 0.2f;
			}
			ResumePlay();
			lastFailDist = Player.mainPlayer.transform.position.x;
		} else if (State == 4) {
			// Waits for the player to pass x = 61 and records that spot as the reset point.
			if (Player.mainPlayer.transform.position.x >= 61) {
				resetPosX = Player.mainPlayer.transform.position.x;
				State++;
			}
		} else if (State == 5) {
			// Prompts a tap at world x = 63; on a slam, time is restored at once instead of eased.
			currentEntity = Player.mainPlayer.gameObject;
			finished = true;
			Player.mainPlayer.lastCollisionTime = -2;
			Time.timeScale = 0;
			ShowTapUI();
			tutorialText.text = "Tap between blocks";
			tapUI.anchoredPosition = UIManager.WorldToCanvasPos(new Vector3(63, 0, Player.mainPlayer.transform.position.z));
			if (Player.mainPlayer.slamming) {
				lastFailDist = Player.mainPlayer.transform.position.x;
				HideTapUI();
				GameManager.timeScale = UIManager.initialTimeScale;
				State++;
			}
		} else if (State == 6) {
			
			// Needs 31 units of travel past the baseline; EnableTutorialQuest runs on UIManager
			// after 0.1 s.
			if (Player.mainPlayer.transform.position.x - lastFailDist >= 31) {
				resetPosX = -1;
				lastFailDist = Player.mainPlayer.transform.position.x;
				UIManager.main.Invoke("EnableTutorialQuest", 0.1f);
				State++;
			}
		} else if (State == 7) {
			// One step per 15 units; e.g. 30 units gives 2. Right after Failed the value is about
			// -2 and is clamped to 0. At 3 it sets lastRewardDist 200 units behind the player and
			// moves to state 10.
			int newProgress = (int)((Player.mainPlayer.transform.position.x - lastFailDist) / 45.0f * 3);
			if (Quest.CurrentProgress != newProgress) {
				Quest.SetQuestProgress(Mathf.Clamp(newProgress, 0, 3));
			}
			if (newProgress >= 3) {
				LevelGenerator.lastRewardDist = (int)(Player.mainPlayer.transform.position.x - 200);
				TutorialState = 1;
				State = 10;
			}
		} else if (State == 11) {
			// Waits until the player is above height 3, then freezes time behind the swipe prompt.
			if (Player.mainPlayer.transform.position.y > 3) {
				finished = true;
				currentEntity = Player.mainPlayer.gameObject;
				ShowTapUI(1, true);
				tapUI.GetComponent<Animator>().Play("SwipeUI-Right");
				Player.mainPlayer.lastCollisionTime = -2;
				GameManager.timeScale = 0;
				State = 12;
			}
		} else if (State == 12) {
			// Any slam direction completes the swipe; tapType is 1 here, so NextState only
			// increments State, to 13.
			if (Player.mainPlayer.slamDir.magnitude > 0) {
				NextState(true);
				HideTapUI();
				GameManager.timeScale = UIManager.initialTimeScale;
			}
		} else if (State == 14) {
			// When re-entered with tapType already 2, e.g. after ResetFromDeath, the prompt keeps
			// its earlier position.
			if (resetPosX <= 0) {
				resetPosX = Player.mainPlayer.transform.position.x;
			}
			if (Player.mainPlayer.transform.position.y > 3) {
				finished = true;
				currentEntity = Player.mainPlayer.gameObject;
				ShowTapUI(2, tapType != 2);
				tapUI.GetComponent<Animator>().Play("SwipeThenTap2");
				Player.mainPlayer.lastCollisionTime = -2;
				GameManager.timeScale = 0;
				State = 15;
			}
		} else if (State == 15) {

			if (Player.mainPlayer.slamDir.magnitude > 0) {
				HideTapUI();
				State = 18;
				GameManager.timeScale = UIManager.initialTimeScale;
			}
		} else if (State == 16) {
			// The static flag is never cleared here, so the reminder appears at most once, and
			// only after more than three session plays since lastSwipeRound; otherwise the
			// tutorial ends at state 20.
			if (!showedExtraSwipeTutorial && UIManager.SessionPlays - lastSwipeRound > 3) {
				showedExtraSwipeTutorial = true;
				finished = true;
				currentEntity = Player.mainPlayer.gameObject;
				ShowTapUI(1, true);
				tapUI.GetComponent<Animator>().Play("SwipeUI-Right");
				Player.mainPlayer.lastCollisionTime = -2;
				GameManager.timeScale = 0;
				State++;
			} else {
				State = 20;
				finished = true;
				enabled = false;
				GameManager.timeScale = UIManager.initialTimeScale;
				Player.mainPlayer.lastCollisionTime = -2;
			}
		} else if (State == 17) {
			if (Player.mainPlayer.slamDir.magnitude > 0) {
				State = 20;
				finished = true;
				enabled = false;
				HideTapUI();
				GameManager.timeScale = UIManager.initialTimeScale;
			}
		} else if (State == 18) {
			// States 18 and 19 take two frames; 19 resets the score, moves to state 20 and
			// disables the component.
			finished = true;
			State++;
		} else if (State == 19) {
			UIManager.main.ResetScore();
			finished = true;
			State++;
			enabled = false;
		}
	}
}
