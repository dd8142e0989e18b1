/*
 * Drives the game-over panel. On Start it snapshots the screen, updates a running candy average
 * and decides which slide-ins to show: the goodie bag or its progress bar, the daily gift, the
 * double-candy offer, the quest result and the next-challenge timer. LateUpdate waits until the
 * player has stopped for 1.65 seconds or the screen is tapped. It then sets the animator's
 * game-over state, bursts this session's candy through SpawnCandy and shrinks the session counter.
 * DoubleEarnedCoins pays a doubled burst after an ad, and PlayPressed tops up any quest bonus
 * before restarting.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GameOverScreen : MonoBehaviour {
    public GameObject shakerMakerButton;
    public GameObject dailyGiftButton;
    public GameObject doubleCandyButton;
    public GameObject[] goodieBagNodes;
    public GameObject[] goodieBagProgressNodes;

    public Text doubleCandyText;

    public GameObject doubleCandySubUI;
    public GameObject questProgressSubUI;
    public GameObject questTimerSubUI;

    public ParticleSystem[] sessionCandyPFX;
    public AdvText sessionCandyText;
    public ParticleSystem[] doubleCandyPFX;

    public static bool playerHasStopped = false;

    public Text candyText;
    public Text questTimerText;
    public Text questText;
    public ProgressBarUpdater questProgress;
    public ProgressBarUpdater goodieBagProgress;

    bool questComplete = false;
    int targetCandyAmt = 0;
    float startTime = 0;
    bool doubledCandy = false;
    int sessionCoins = 0;
    int pendingCandy = 0;
    public RawImage thumbnailImage;

    /// <summary>
    /// This value is static, so it carries across game-over screens as the session total that must
    /// be beaten for the double-candy offer.
    /// </summary>
    static int averageCandy = 21;

    void Start() {
        startTime = Time.time;
        playerHasStopped = false;

        sessionCoins = UIManager.SessionCoins;

        thumbnailImage.texture = ScreenCapture.CaptureScreenshot(160, 120);

        if (UIManager.SessionCoins > 0) {
            SocialManager.RecordEvent(SocialManager.EventType.CoinsCollected, (uint)UIManager.SessionCoins);
        }

        // An integer running average with 2 added to the session total: an average of 21 over 3
        // plays with 30 candy this session gives (2 + 30 + 63) / 4 = 23.
        averageCandy = (2 + UIManager.SessionCoins + averageCandy * UIManager.SessionPlays) / (UIManager.SessionPlays + 1);
        print("Avg candy: " + averageCandy + "     " + UIManager.SessionCoins + "  " + UIManager.SessionPlays);

        InitSlideIns();

    }

    void InitSlideIns() {

        // count tallies the slide-ins shown; the next-challenge timer is considered only when
        // exactly one is shown and Quest.main is null.
        int count = 0;

        if (UIManager.Coins >= ShakerMaker.cost) {
            foreach (GameObject g in goodieBagNodes) {
                g.SetActive(true);
            }
            foreach (GameObject g in goodieBagProgressNodes) {
                g.SetActive(false);
            }
        }
        else {
            foreach (GameObject g in goodieBagNodes) {
                g.SetActive(false);
            }
            foreach (GameObject g in goodieBagProgressNodes) {
                g.SetActive(true);
            }
            count++;
            goodieBagProgress.initalCount = UIManager.Coins;
            goodieBagProgress.targetCount = UIManager.Coins;
        }

        float currTime = (float)(System.DateTime.Now - new System.DateTime(2000, 1, 1)).TotalMinutes;

        // 1440 minutes is one day since the stamp DailyGift stores under the same key and the same
        // 2000 base.
        if (currTime - PlayerPrefs.GetFloat("lastGift", 0) >= 1440) {
            dailyGiftButton.SetActive(true);
            count++;
        }
        else {
            dailyGiftButton.SetActive(false);
        }

        if (Quest.CompletedQuest || UIManager.SessionCoins > averageCandy) {
            if (!UIManager.TutorialEnabled) {
                UIManager.main.gameOverStats.doubleCandyShown = true;

                GetComponent<Animator>().SetBool("doubleCandy", true);
                doubleCandyText.text = (UIManager.SessionCoins * 2).ToString();
                // Raises the bar after an offer: an average of 23 becomes max(session, 5 + 34) =
                // 39, so the next offer needs a larger session.
                averageCandy = Mathf.Max(UIManager.SessionCoins, 5 + (int)(averageCandy * 1.5f));

                if (Quest.CompletedQuest && Quest.main.currentQuest > 1) {
                    if (questText) questText.text = Quest.main.QuestString();
                    // A completed quest promises 30 extra candy, which PlayPressed pays if the
                    // session total is still below this.
                    targetCandyAmt = UIManager.SessionCoins + 30;
                    questComplete = true;
                    GetComponent<Animator>().SetBool("questComplete", true);
                    questProgress.initalCount = Quest.InitialValue;
                    questProgress.targetCount = Quest.TargetValue;
                    questProgress.progressBar.maxValue = Quest.TargetValue;
                }
            }

        }
        if (count == 1 && Quest.main == null) {

            float nextQuestTime = PlayerPrefs.GetFloat("NextQuestTime", 0);
            if (nextQuestTime > 0) {
                doubleCandyButton.SetActive(true);

                float currTime2 = (float)(System.DateTime.Now - new System.DateTime(2010, 1, 1)).TotalMinutes;
                float diffTime = nextQuestTime - currTime2;

                // diffTime is the minutes remaining: 150 shows "2 hours", 90 shows "1 hour", 45
                // shows "45 minutes", and a negative value hides the button again.
                if (diffTime >= 120) {
                    questTimerText.text = string.Format("Next challenge in {0:0} hours", (int)(diffTime / 60f));
                }
                else if (diffTime >= 60) {
                    questTimerText.text = string.Format("Next challenge in 1 hour");
                }
                else if (diffTime >= 0) {
                    questTimerText.text = string.Format("Next challenge in {0:0} minutes", diffTime % 60f);
                }
                else {
                    doubleCandyButton.SetActive(false);
                }
            }
        }
    }

    public void CloseDoubleCandyScreen() {

        GetComponent<Animator>().SetBool("doubleCandy", false);

    }

    private void LateUpdate() {


        if (goodieBagProgress && goodieBagProgress.targetCount < UIManager.Coins) {
            goodieBagProgress.targetCount = UIManager.Coins;
        }
        // Once the goodie bag has been shown, the shaker-maker button is hidden again whenever
        // coins drop below its cost.
        if (UIManager.Coins < ShakerMaker.cost && UIManager.main.shownGoodieBag) {
            shakerMakerButton.SetActive(false);
        }

        // && binds tighter than ||, so this branch runs when the player has stopped and 1.65
        // seconds have passed, while the mouse is held, or while the session candy particles are
        // active.
        if (playerHasStopped && Time.time - startTime > 1.65f || (Input.GetMouseButton(0)
            || (sessionCandyPFX[0] != null && sessionCandyPFX[0].gameObject.activeSelf))
            ) {

            if (Everyplay.IsRecording()) {
                Everyplay.StopRecording();

            }

            if (!UIManager.main.shownGoodieBag) {
                shakerMakerButton.SetActive(true);
            }

            GetComponent<Animator>().SetBool("isGameOver", true);

            if (sessionCandyPFX[0] != null && !GetComponent<Animator>().GetBool("doubleCandy")) {
                // Inactive particles mark the first pass, so the burst, the "+" text and the scale
                // snapshot happen once; later frames only keep shrinking the counter.
                if (!sessionCandyPFX[0].gameObject.activeSelf && !doubledCandy) {
                    UIManager.candyCountLocked = false;

                    SpawnCandy(UIManager.SessionCoins, sessionCandyPFX);

                    sessionCandyText.text = "+" + UIManager.SessionCoins;
                    sessionCandyText.Bulge(false, 1);
                    sessionCandyText.DoFade();

                    sessionCoinScale = UIManager.main.sessionCoinText.transform.localScale;
                }

                // The session counter shrinks towards zero at 2 units of scale per second.
                sessionCoinScale = Vector3.MoveTowards(sessionCoinScale, Vector3.zero, Time.deltaTime * 2);
                UIManager.main.sessionCoinText.transform.localScale = sessionCoinScale;
            }
            // Keeps the offered doubled amount in step if SessionCoins changes while the offer is
            // open.
            if (!doubledCandy && sessionCoins != UIManager.SessionCoins && GetComponent<Animator>().GetBool("doubleCandy")) {
                sessionCoins = UIManager.SessionCoins;

                doubleCandyText.text = (UIManager.SessionCoins * 2).ToString();
            }
        }
        else if (Time.time - startTime > 3.5f && Everyplay.IsRecording()) {
            Everyplay.StopRecording();
        }

    }

    Vector3 sessionCoinScale = Vector3.one;

    /// <summary>
    /// Splits count into f emissions on ps[0] plus bigCount emissions on ps[1], with AddCoins.amt
    /// set to d - 1, so f + bigCount * (d - 1) equals count. For 25 this gives d = 3, bigCount = 8
    /// and f = 9, and 9 + 8 * 2 = 25. Counts under 10 use ps[0] alone.
    /// </summary>
    void SpawnCandy(int count, ParticleSystem[] ps) {
        int d = 1 + count / 10;
        int bigCount = count / d;
        int f = count - bigCount * (d - 1);

        print("SpawnCandy: " + count + " -> " + f + " + " + bigCount + "*" + (d - 1));


        ps[0].gameObject.SetActive(true);
        ps[0].Emit(f);

        if (d > 1) {
            ps[1].GetComponent<AddCoins>().amt = d - 1;
            ps[1].Emit(bigCount);

        }
        else {
            ps[1].gameObject.SetActive(false);
        }
    }

    public void DoubleEarnedCoins() {
        if (doubledCandy) return;
        UIManager.Advert.Show(() => {
            // doubledCandy is checked again inside the callback so a second ad completion cannot
            // pay twice.
            if (doubledCandy) return;
            UIManager.main.gameOverStats.adWatched = true;
            doubledCandy = true;
            CloseDoubleCandyScreen();

            GameManager.PlayAudio(GameManager.AudioID.uiCandyAwarded);
            // SpawnCandy indexes two particle systems, so the doubled burst runs only when exactly
            // two are assigned.
            if (doubleCandyPFX.Length == 2) {
                UIManager.candyCountLocked = false;

                int val = UIManager.SessionCoins * 2;

                SpawnCandy(val, doubleCandyPFX);
            }
        });

    }

    public void PlayPressed() {
        UIManager.SendGameOverClosedStats();

        // targetCandyAmt stays 0 unless a quest was completed, so in other cases nothing is added
        // here.
        if (UIManager.SessionCoins < targetCandyAmt) {
            UIManager.AddCoin(targetCandyAmt - UIManager.SessionCoins, false);
        }

        UIManager.RestartGame(true);
    }
    IEnumerator WaitAndEnable() {
        // Re-enables the goodie bag nodes every 0.4 seconds for as long as the coroutine runs on
        // this object.
        while (true) {
            yield return new WaitForSeconds(0.4f);
            foreach (GameObject g in goodieBagNodes) {
                g.SetActive(true);
            }
        }
    }
    public void UnlockShakerMaker() {
        GetComponent<Animator>().SetBool("unlockGoodieBag", true);
        StartCoroutine(WaitAndEnable());

    }
}
