/*
 * Drives the goodie-bag screen. Feed checks coins and sets a candy count that Update emits one
 * particle at a time; when it runs out, the feed button hides, the piñata slides in and the back
 * button returns a second later. UnlockCharacter records a character reward and shows either an
 * unlocked or a repeat message. SelectNewChar equips that character and closes the screen. Hide
 * starts a fade in UpdateAlpha that shrinks the nodes and destroys the object once it is
 * transparent. main points here only between Show and Hide.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

class ShakerMaker : MonoBehaviour
{
	public static ShakerMaker main;
	public Animation shakerMakerAnim;
	public ParticleSystem candyPFX;
	public GameObject feedButton;
	public GameObject pinata;
    public GameObject againButton;
    public GameObject shareButton;
    public GameObject backButton;

	public static int cost = 500;
	private float lastFeedTime;
	public Transform selectedCharNode;
    public Animator slideInAnimator;
	bool hiding = false;
	public AdvText unlockText;
	private int newChar = -1;
    private float hideDelay;

    void Start()
	{
		main = this;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    CanvasGroup canvasGroup;

	int feedRemaining;
	public int feedAmt = 25;
	public float feedFrequency = 0.02f;
	float unlockTime;

	public void Feed()
	{
		// Needs at least cost coins, as the again button is shown at cost or above.
		if (UIManager.Coins >= cost)
		{
			shakerMakerAnim.Play("FeedCandy");
			if(!candyPFX.gameObject.activeSelf){
				candyPFX.gameObject.SetActive(true);
			}
			// Update consumes this count as particles.
			feedRemaining = feedAmt;
			UIManager.main.gameOverStats.goodieBagsOpened++;
            backButton.SetActive(false);
		}
	}

    public void ShareScreenshot()
    {
        StartCoroutine(ScreenshotEncode());
    }

    IEnumerator ScreenshotEncode()
    {
        // Pixels are read only at the end of the frame, so the rendered image is complete.
        yield return new WaitForEndOfFrame();

        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();

        // Waits one frame between the capture and the PNG encoding.
        yield return 0;

        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);

        string path = Path.Combine(Application.persistentDataPath,
                                    "screenshot.jpg");
        File.WriteAllBytes(path, bytes);

        Share.ShareImage("Bouce House", "Bouce House", "Just got a sweet new character in Bounce House! #bouncehouse", path);
    }

	public bool UnlockCharacter(int i, GameObject o)
	{
        // SelectNewChar ignores taps within 0.15 s of this time.
        unlockTime = Time.time;

		newChar = i;

        // On the first unlock the share button appears, and the again button hides if coins are
        // below cost; Update shows it again once coins reach cost.
        if (!shareButton.activeSelf)
        {
            print(UIManager.main.numCoins);

            if (againButton && UIManager.main.numCoins < cost)
            {
                againButton.SetActive(false);
            }

            shareButton.SetActive(true);
        }

        // A per-name count in PlayerPrefs is raised to 1 when it is 0 but the character is already
        // unlocked. It is read again after CharacterSelection.UnlockCharacter, and a value above 1
        // counts as a repeat.
        int unlockedAmt = PlayerPrefs.GetInt("character_" + UIManager.PlayerChars[i].Name, 0);
		if(unlockedAmt == 0 && !CharacterSelection.CharIsLocked(i)){
			PlayerPrefs.SetInt("character_" + UIManager.PlayerChars[i].Name, 1);
			unlockedAmt++;
		}

		CharacterSelection.UnlockCharacter(i);

        unlockText.gameObject.SetActive(true);

        bool check = false;
		if(PlayerPrefs.GetInt("character_" + UIManager.PlayerChars[i].Name, 0) > 1){
			unlockText.ReplaceText(string.Format("You got {0} again!", o.name));
			check = true;
		} else {
			unlockText.ReplaceText(string.Format("{0} unlocked!", o.name));
			UIManager.main.gameOverStats.newCharsUnlocked++;
		}

		unlockText.Bulge();

		o.transform.parent = selectedCharNode;

		// Returns true when the character was a repeat.
		return check;
	}

	public void SelectNewChar()
	{
        // Ignores input while hiding or during the first 0.15 s after an unlock.
        if (hiding || Time.time - unlockTime < 0.15f)
            return;

		if (newChar >= 0)
		{
			PlayerPrefs.SetString("selectedChar", UIManager.PlayerChars[newChar].Name);

			// Clears the hat choice, both in memory and in PlayerPrefs, when a new character is
			// selected.
			CharacterSelection.Hat = -2;
			PlayerPrefs.DeleteKey("hatID");

            UIManager.SelectChar(newChar);

            Hide();

			UIManager.HideGameOverScreen();
		}
	}

    public void OpenNewGoodieBag()
    {
        Hide();

        // Resets any delay Hide set, so the fade starts at once before the next bag screen opens.
        hideDelay = 0;

        UIManager.main.ShowGoodieBagScreen();
    }

	public void Show()
	{
		main = this;
		hiding = false;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
        main = null;
        hiding = true;

        // When QuicktimeEvent.TapAll returns true, the fade waits 0.95 s.
        if (QuicktimeEvent.TapAll())
        {
            hideDelay = 0.95f;
        }
    }


    void UpdateAlpha()
    {
        if (!hiding)
        {
            // Lerp eases the alpha and MoveTowards adds a linear step of at least Time.deltaTime,
            // so the alpha actually reaches 1.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, Time.deltaTime * 1);
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 1, Time.deltaTime * 1);
        }
        else
        {
            if (hideDelay > 0)
            {
                hideDelay -= Time.deltaTime;
            }
            else if (canvasGroup.alpha > 0)
            {

                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, Time.deltaTime * 1);
                canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 0, Time.deltaTime * 1);

                selectedCharNode.localScale = Vector3.Lerp(selectedCharNode.localScale, Vector3.zero, Time.deltaTime * 2);
                selectedCharNode.localScale = Vector3.MoveTowards(selectedCharNode.localScale, Vector3.zero, Time.deltaTime * 1.5f);

                if (shakerMakerAnim != null)
                {
                    shakerMakerAnim.enabled = false;
                    shakerMakerAnim.transform.localScale = Vector3.Lerp(shakerMakerAnim.transform.localScale, Vector3.zero, Time.deltaTime * 3);
                    shakerMakerAnim.transform.localScale = Vector3.MoveTowards(shakerMakerAnim.transform.localScale, Vector3.zero, Time.deltaTime * 100);
                }

                // The piñata starts shrinking only once the alpha is below 0.9.
                if (pinata && canvasGroup.alpha < 0.9f)
                {
                    pinata.transform.localScale = Vector3.MoveTowards(pinata.transform.localScale, Vector3.zero, Time.deltaTime * 9.5f);
                }

                if (canvasGroup.alpha <= 0)
                {
                    // Runs once, because later frames fail the alpha > 0 test.
                    Destroy(gameObject, 0.05f);
                }
            }
        }
    }

    void OnPinataShown()
    {
        backButton.SetActive(true);
    }

	void Update()
	{
        UpdateAlpha();

        // Only shows the again button; hiding it happens in UnlockCharacter.
        if (againButton && UIManager.main.numCoins >= cost)
        {
            againButton.SetActive(true);
        }

        if (feedRemaining > 0)
		{
			// Setting lastFeedTime to the same Time.time lets at most one particle out per frame.
			// For example, 25 particles at 0.02 s take at least 0.5 s.
			while (feedRemaining > 0 && Time.time - lastFeedTime > feedFrequency)
			{
				lastFeedTime = Time.time;
				feedRemaining--;
				candyPFX.Emit(1);

				feedButton.transform.GetChild(0).localScale = Vector3.Lerp(feedButton.transform.GetChild(0).localScale, Vector3.zero, Time.deltaTime * 18f);

				if (feedRemaining <= 0)
				{
					feedButton.SetActive(false);
					pinata.SetActive(true);

                    slideInAnimator.Play("SlideOut");

                    // The back button returns one second after the slide-out begins.
                    Invoke("OnPinataShown", 1f);
                }
            }
		}
	}
}
