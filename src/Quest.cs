/*
 * Runs one active quest through the static main instance. Start picks the quest index and saved
 * progress from PlayerPrefs, or quest 0 in the tutorial, and disables itself while a cooldown is
 * running. InitQuest copies the chosen QuestData into the live fields and the UI. Gameplay reports
 * events through CheckQuest, which raises the count and passes it to SetQuestProgress. That method
 * updates the text and bar, saves progress, and at the maximum advances the index, sets complete
 * and starts a cooldown. The static properties return defaults when no quest is active.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Quest : MonoBehaviour
{
	public static Quest main = null;

    public static bool CompletedQuest
    {
        get
        {
            return main != null && main.complete;
        }
    }

    public static int CurrentProgress
    {
        get
        {
            return main == null ? 0 : main.currentCount; ;
        }
    }

    public static int InitialValue
    {
        get
        {
           return main != null ? main.initalValue : 0;
        }
    }

    /// <summary>
    /// With no active quest the target reads as 100, while the initial value and progress read as
    /// 0.
    /// </summary>
    public static int TargetValue
    {
        get
        {
            return main != null ? main.targetValue : 100;
        }
    }


    public Text text;
    public AdvText countText;
    public ProgressBar progressBar;
    public int currentCount;
    public int maxCount = 5;

    public bool singleRound = true;

    [System.Serializable]
    public class QuestData
    {
        public QuestEvent type;
        public int max = 2;
        public bool singleRound = true;
        public int reward = 20;
    }

    public enum QuestEvent
    {
        PopBalloon,
        BounceKid,
        StealCandy,
        CloseCalls,
        AvoidBlocks,
    }


    public List<QuestData> quests = new List<QuestData>();

    public QuestEvent currentEventType;
    public bool complete;

    public int initalValue;
    public int targetValue;

    public bool stayOnScreen;

    public int currentQuest;

    private Animation anim;

    /// <summary>
    /// Indexed by the integer value of QuestEvent, so the order must match the enum; {0} receives
    /// maxCount.
    /// </summary>
    string[] questStrings = new string[]
    {
        "Pop {0} balloons",
        "Bounce {0} kids",
        "Steal {0} candy",
        "Have {0} close calls",
        "Avoid {0} blocks",
    };

    void Start()
    {
        main = this;
        anim = GetComponent<Animation>();

        // The tutorial always runs quest 0, skips saved progress and the cooldown, and hides the
        // description text.
        if (UIManager.TutorialEnabled)
        {
            currentQuest = 0;
            InitQuest();
            text.gameObject.SetActive(false);
            return;
        }

        currentCount = PlayerPrefs.GetInt("QuestProgress", 0);

        // Outside the tutorial, both the default index and the wrap below use 1, so these paths
        // never choose quest 0.
        currentQuest = PlayerPrefs.GetInt("CurrentQuest", 1);

        float nextQuestTime = PlayerPrefs.GetFloat("NextQuestTime", 0);
        // Time is counted in minutes since a fixed epoch, the same scale used when the cooldown is
        // stored.
        float currentTime = (float)(System.DateTime.Now - new System.DateTime(2010, 1, 1)).TotalMinutes;

        if (currentTime < nextQuestTime)
        {
            // Clearing main as well as disabling makes every static call and property fall back to
            // its no-quest behaviour.
            gameObject.SetActive(false);
            main = null;
        }
        else
        {
            if (currentQuest >= quests.Count)
            {
                currentQuest = 1;
            }

            InitQuest();
        }
    }

    void OnDestroy()
    {
        // Clears main only if it still points here, so a newer instance stays registered.
        if (main == this)
        {
            main = null;
        }
    }

	public string QuestString()
	{
        string s = questStrings[(int)currentEventType];

        if (singleRound)
        {
            s = s + " in one round";
        }

		// For example, PopBalloon with max 5 and singleRound gives "Pop 5 balloons in one round".
		return string.Format(s, maxCount);
	}

    void InitQuest()
    {
        if (currentQuest >= quests.Count)
        {
            gameObject.SetActive(false);
            return;
        }

        QuestData data = quests[currentQuest];
        currentEventType = data.type;
        maxCount = data.max;
        singleRound = data.singleRound;

		text.text = QuestString();
		countText.text = currentCount + "/" + maxCount;
		// The bar takes a percentage; for example, 2 of 5 gives 40.
		progressBar.Value = 100f * ((float)currentCount / (float)maxCount);

        // These snapshots back the static InitialValue and TargetValue properties.
        initalValue = currentCount;
        targetValue = maxCount;

        if (stayOnScreen)
        {
            anim.Play("QuestSlideIn");
        }
    }

	public static void SetQuestProgress(int count)
	{
		// Also ignores calls while the object is disabled for the cooldown.
		if (main == null || !main.gameObject.activeSelf)
		{
			return;
		}

		main.currentCount = count;

        // Only multi-round quests save progress partway through; single-round progress is not
        // written.
        if (!main.singleRound && !UIManager.TutorialEnabled)
        {
            PlayerPrefs.SetInt("QuestProgress", main.currentCount);
        }
        
        main.countText.text = main.currentCount + "/" + main.maxCount;
		main.progressBar.Value = 100f * ((float)main.currentCount / (float)main.maxCount);

        if (main.currentCount >= main.maxCount)
        {
            main.currentQuest++;
            main.complete = true;

            if (main.anim)
            {
                // Layer 2 lets the completion clip override the progress clip, which plays on
                // layer 1.
                main.anim["QuestComplete"].layer = 2;
                main.anim.CrossFade("QuestComplete", 0.25f, PlayMode.StopAll);
            }

            if (!UIManager.TutorialEnabled)
            {
                // Progress resets, the advanced index is saved, and the next quest becomes
                // available 60 minutes from now.
                PlayerPrefs.SetInt("QuestProgress", 0);
                PlayerPrefs.SetInt("CurrentQuest", main.currentQuest);

                float currentTime = (float)(System.DateTime.Now - new System.DateTime(2010, 1, 1)).TotalMinutes;
                PlayerPrefs.SetFloat("NextQuestTime", currentTime + 60);

                Notifications.QuestNotification();
            }
        }
        else if (!main.stayOnScreen && main.anim)
        {
            main.anim["QuestProgress"].layer = 1;
            main.anim["QuestProgress"].time = 0;

            // The progress clip starts only when "Quest" is idle or past 60% of its length, so it
            // does not cut that clip short.
            if (!main.anim.IsPlaying("Quest") ||
                main.anim["Quest"].time > main.anim["Quest"].length * 0.6f)
            {
                main.anim.CrossFade("QuestProgress", 0.35f);
            }
        }
	}

	public static void CheckQuest(QuestEvent eventType, int data = 0)
	{
		if (main == null || !main.gameObject.activeSelf)
		{
			return;
		}

		// Events of another type, or events arriving after the count has reached the maximum,
		// change nothing.
		if (eventType == main.currentEventType && 
            main.currentCount < main.maxCount)
		{
			main.currentCount++;
			SetQuestProgress(main.currentCount);
		}
	}

}
