/*
 * Offers a revive after death, either by watching an ad or by paying 50 coins, while a countdown
 * runs in unscaled time. When the countdown runs out, or neither option is available, Close hands
 * over to the game-over screen. WatchAd pauses the countdown only while an ad is showing or
 * loading.
 */
using UnityEngine;

public class ContinueScreen : MonoBehaviour {
    public UnityEngine.UI.Button continueButton;
    public UnityEngine.UI.Button payButton;
    const float countdownDefault = 6.3f;
    float countdownTime = countdownDefault;
    int currentTime = -1;
    bool countdownPaused = false;

    public AdvText countdownText;

    void Start() {
        continueButton.gameObject.SetActive(Advert.AdvertReady);
        payButton.gameObject.SetActive(UIManager.Coins > 50);
        if (!payButton.gameObject.activeSelf && !continueButton.gameObject.activeSelf) {
            print("No Ad Ready, not enough coins");
            Close();
        }
    }
	// Update is called once per frame
	void Update () {
        if (countdownPaused) {
            if (Advert.showingAdvert || Advert.loading) {
                return;
            }
        }

        countdownTime -= Time.unscaledDeltaTime;

        // Shows whole seconds clamped to 1..5. Starting from 6.3 the label reads 5 until the timer
        // passes below 5, then counts 4 down to 1, and 1 stays until the timer falls under 0.5.
        int t = (int)Mathf.Clamp(countdownTime, 1, 5.1f);
        if (currentTime != t) {
            if (t < 5)
            {
                GetComponent<Animator>().enabled = false;
            }
            currentTime = t;
            countdownText.ReplaceText(t.ToString());
            countdownText.Bulge(false, 1);
        }

        if (countdownTime < 0.5f) {
            Close();
        }
    }

    public void SkipTime() {
        countdownTime--;
    }

    public void PayCoins() {
        if (UIManager.Coins > 50) {
            // The candy count lock is cleared only around this deduction and is set again
            // afterwards.
            UIManager.candyCountLocked = false;
            UIManager.AddCoin(-50, true);
            UIManager.candyCountLocked = true;
            UIManager.HideContinueScreen();
            Player.mainPlayer.Revive();
            // Stats code 1 marks a paid continue; WatchAd sends 2 for an ad continue.
            UIManager.SendContinueStats(1);
        }
    }

    public void WatchAd() {
        if (continueButton.interactable) {

            countdownPaused = true;
            UIManager.Advert.Show(() => {
                UIManager.HideContinueScreen();
                Player.mainPlayer.Revive();
                UIManager.SendContinueStats(2);
                
            });


        }
    }

    public void Close() {
        UIManager.ShowGameOver(0f);
        gameObject.SetActive(false);
    }

}
