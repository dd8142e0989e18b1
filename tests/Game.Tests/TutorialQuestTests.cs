/*
 * Drives the tutorial and quest systems through the host's simulated taps, swipes and frames. Each
 * test boots from a playerprefs file written by BootWith. PlayTo is the shared autopilot: it taps
 * bosses and slams ahead until Tutorial.State reaches a target. StartAndSlamFirstKid uses it to
 * clear the frozen first lesson, so the failure and score tests start from state 4. Quest tests
 * read progress back from Quest statics, the quest UI and PlayerPrefs.
 */
using System;
using System.IO;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

// The tutorial and quests, played in the example's scene.
public class TutorialQuestTests : GameTest
{
	/// <summary>
	/// Read on each use rather than cached, so it follows whatever Player.mainPlayer holds after a
	/// boot or restart.
	/// </summary>
	static Player P { get { return Player.mainPlayer; } }

	/// <summary>
	/// Pairs are separated by spaces and written one per line, so "shownIntro=1 doneTutorial=1"
	/// becomes two lines; no key or value may contain a space.
	/// </summary>
	void BootWith(string prefs)
	{
		Boot(d => File.WriteAllText(Path.Combine(d, "playerprefs.txt"), prefs.Replace(' ', '\n')));
	}

	/// <summary>
	/// Counts minutes since a fixed epoch plus fromNow, as a float, which is the unit the tests
	/// compare NextQuestTime against; Minutes(60) is the current count plus 60.
	/// </summary>
	static float Minutes(double fromNow)
	{
		return (float)((DateTime.Now - new DateTime(2010, 1, 1)).TotalMinutes + fromNow);
	}

	// Taps the screen where world x lies on the slam plane.
	static void TapAt(float x)
	{
		// Viewport coordinates run from 0 to 1, so scaling by the screen size gives the pixel the
		// host taps; z of -2.7 puts the point on the slam plane.
		var vp = Camera.main.WorldToViewportPoint(new Vector3(x, 0f, -2.7f));
		Host.Tap(vp.x * Screen.width, vp.y * Screen.height);
	}

	// Plays on until the tutorial reaches the state, slamming 6 units ahead at each fall from
	// the top of a bounce (not past stopTapsAtX) and tapping a boss it bounced on until it is beaten.
	static void PlayTo(int state, float stopTapsAtX = float.MaxValue)
	{
		// Runs at most 3600 passes; each pass taps a boss, taps a slam or advances one frame.
		for (int i = 0; i < 60 * 60 && Tutorial.State < state; i++)
		{
			var boss = QuicktimeEvent.all.Find(q => q.enabled && q.active && q.hp > 0);
			// Bosses are tapped only on every tenth pass; on the other passes the slam check below
			// still runs, so slams can happen while a boss is up.
			if (boss != null && i % 10 == 0)
			{
				var vp = Camera.main.WorldToViewportPoint(boss.transform.position + Vector3.up);
				Host.Tap(vp.x * Screen.width, vp.y * Screen.height);
			}
			else if (P != null && P.transform.position.y > 3.2f && !P.slamming && P.velocity.y < 0 && Time.timeScale > 0 && P.transform.position.x < stopTapsAtX)
				TapAt(P.transform.position.x + 6);
			else
				Host.Frame();
		}
		Assert.True(Tutorial.State >= state, "tutorial stuck at state " + Tutorial.State);
	}

	// Play from the main menu to the frozen first lesson, then slam the kid through its marker.
	static void StartAndSlamFirstKid()
	{
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(0.3f);
		// State 2 is the frozen first lesson; the tap must be followed by the SlamBabyUI press to
		// reach state 4.
		PlayTo(2);
		Host.Frame();
		TapAt(Tutorial.main.currentEntity.transform.position.x);
		Assert.True(Host.Press("Canvas/SlamBabyUI"));
		PlayTo(4);
	}

	[Fact]
	public void Tutorial_PlaysFromFirstSlamToDone()
	{
		// Only the intro is marked as shown, so the tutorial component starts enabled.
		BootWith("shownIntro=1");
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(0.3f);
		PlayTo(2);
		Host.Frame();
		var tutorial = UIManager.main.gameRoot.GetComponent<Tutorial>();
		Assert.True(tutorial.enabled);
		// The first lesson holds time at 0 until the tap and the slam press; by state 4 time runs
		// at 1 again.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Tap where to Slam", tutorial.tutorialText.text);
		Assert.StartsWith("SimpleKid", tutorial.currentEntity.name);
		TapAt(tutorial.currentEntity.transform.position.x);
		Assert.True(Host.Press("Canvas/SlamBabyUI"));
		PlayTo(4);
		Assert.Equal(1f, Time.timeScale);

		// The course from here on plays from the host's seed, whatever the first lesson's knock-off drew.
		UnityEngine.Random.InitState(1);
		// Slam taps stop past x 40 so the player arrives at the between-blocks lesson, where a tap
		// at x 64 moves the state to 6.
		PlayTo(5, 40f);
		Host.Frame();
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Tap between blocks", tutorial.tutorialText.text);
		TapAt(64f);
		Host.Frame();
		Assert.Equal(6, Tutorial.State);

		// The tutorial quest fills with distance, then the course switches to the swipe lessons.
		PlayTo(10);
		Assert.True(UIManager.main.questUI.gameObject.activeSelf);
		// Distance alone has filled quest progress to 3 and set TutorialState to 1 by state 10.
		Assert.Equal(3, Quest.CurrentProgress);
		Assert.Equal(1, Tutorial.TutorialState);
		PlayTo(12);
		Assert.Equal("Swipe to Double Jump", tutorial.tutorialText.text);
		// A tap here leaves the state at 12; only the 200-pixel rightward swipe moves it to 13.
		TapAt(P.transform.position.x + 3);
		Assert.Equal(12, Tutorial.State);
		Host.Swipe(300, 600, 500, 600);
		Host.Frame();
		Assert.Equal(13, Tutorial.State);

		PlayTo(15);
		Assert.Equal("Swipe then tap", tutorial.tutorialText.text);
		Host.Swipe(300, 600, 500, 600);
		Host.Wait(0.1f);
		// State 20 ends the tutorial: the component switches off, time runs at 1, and the player
		// sits within 5 units past referenceDistance.
		Assert.Equal(20, Tutorial.State);
		Assert.False(tutorial.enabled);
		Assert.Equal(1f, Time.timeScale);
		Assert.InRange(P.transform.position.x - UIManager.main.referenceDistance, 0f, 5f);
	}

	[Fact]
	public void Quest_BouncedKidsCompleteItAndStartCooldownWithReminder()
	{
		// Cleared first so the index checked below counts only what this run schedules.
		NotificationManager.scheduled.Clear();
		// Quest 1 needs 5 bounces and starts at 3, so exactly two bounces complete it: 3 to 4,
		// then 4 to 5.
		BootWith("shownIntro=1 doneTutorial=1 CurrentQuest=1 QuestProgress=3");
		var quest = UIManager.main.questUI;
		Assert.Equal("Bounce 5 kids", quest.text.text);
		Assert.Equal("3/5", quest.countText.text);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1f);
		var kid = UIManager.main.gameRoot.GetComponent<Tutorial>().simpleKid;
		P.BouncePlayer(UnityEngine.Object.Instantiate(kid).GetComponent<Player>());
		Assert.Equal(4, PlayerPrefs.GetInt("QuestProgress"));
		Assert.False(Quest.CompletedQuest);
		P.BouncePlayer(UnityEngine.Object.Instantiate(kid).GetComponent<Player>());

		Assert.True(Quest.CompletedQuest);
		Assert.Equal(2, PlayerPrefs.GetInt("CurrentQuest"));
		// The -1 default makes a missing key fail; the saved value must be exactly 0.
		Assert.Equal(0, PlayerPrefs.GetInt("QuestProgress", -1));
		// A one-hour cooldown: NextQuestTime must fall within a minute either side of now plus 60
		// minutes.
		Assert.InRange(PlayerPrefs.GetFloat("NextQuestTime"), Minutes(59), Minutes(61));
		Assert.Equal(1, ((NotificationParams)NotificationManager.scheduled[1]).Id);
	}

	[Fact]
	public void Quest_OnCooldownIsHiddenAndIgnoresEvents()
	{
		// NextQuestTime 30 minutes ahead puts quest 1 on cooldown; the "R" format in the invariant
		// culture writes the float with a dot decimal separator.
		BootWith("shownIntro=1 doneTutorial=1 CurrentQuest=1 NextQuestTime=" + Minutes(30).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		Assert.Null(Quest.main);
		Assert.False(UIManager.main.questUI.gameObject.activeSelf);
		// With no active quest, a matching event must leave progress at 0.
		Quest.CheckQuest(Quest.QuestEvent.BounceKid);
		Assert.Equal(0, Quest.CurrentProgress);
	}

	[Fact]
	public void QuestProgress_SingleRoundRestartsEachRun_AndStopsAtGoal()
	{
		// Quest 2 pops 2 balloons in one round: its progress is not saved across runs.
		BootWith("shownIntro=1 doneTutorial=1 CurrentQuest=2");
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Quest.CheckQuest(Quest.QuestEvent.PopBalloon);
		// Only PopBalloon counts for quest 2, so the BounceKid event leaves progress at 1.
		Quest.CheckQuest(Quest.QuestEvent.BounceKid);
		Assert.Equal(1, Quest.CurrentProgress);
		// A restart drops the round's progress back to 0.
		UIManager.main.Restart();
		Host.Wait(0.5f);
		Assert.Equal(0, Quest.CurrentProgress);

		// Three pops against a goal of 2: progress stops at 2, and quest 3 becomes current both in
		// Quest.main and in PlayerPrefs.
		Quest.CheckQuest(Quest.QuestEvent.PopBalloon);
		Quest.CheckQuest(Quest.QuestEvent.PopBalloon);
		Quest.CheckQuest(Quest.QuestEvent.PopBalloon);
		Assert.Equal(2, Quest.CurrentProgress);
		Assert.Equal(3, Quest.main.currentQuest);
		Assert.Equal(3, PlayerPrefs.GetInt("CurrentQuest"));
	}

	[Fact]
	public void CloseCall_CountsForTheCloseCallQuest()
	{
		BootWith("shownIntro=1 doneTutorial=1 CurrentQuest=4");
		Assert.Equal("Have 3 close calls in one round", UIManager.main.questUI.text.text);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(0.5f);
		// A bare explosive DangerObject with a box collider is enough for OnTriggerEnter to count
		// a close call, which shows the close-call sign and adds 1 to quest 4.
		var block = new GameObject("ExplosiveBlock");
		var col = block.AddComponent<BoxCollider>();
		block.AddComponent<DangerObject>().explosive = true;
		P.OnTriggerEnter(col);
		Assert.True(UIManager.main.closeCallUI.gameObject.activeSelf);
		Assert.Equal(1, Quest.CurrentProgress);
	}

	[Fact]
	public void TutorialFailures_ResetToTheLessonOrAskForBlankGround()
	{
		BootWith("shownIntro=1");
		StartAndSlamFirstKid();
		// Hitting a tutorial block before the swipe lessons retries the blocks lesson above it.
		P.transform.position = new Vector3(62f, 0.5f, -3.5f);
		Host.Frame();
		Assert.Equal(5, Tutorial.State);
		Assert.Equal(1, UIManager.main.gameOverStats.tutorialResets[0]);
		Assert.InRange(P.transform.position.x, 62.6f, 63.2f);
		Assert.InRange(P.transform.position.y, 5f, 5.6f);

		// From the swipe lesson on, a hit retries the swipe-then-tap lesson.
		TapAt(64f);
		Host.Wait(0.2f);
		// Jumps the state to the swipe lesson without playing it, so the same hit now sends the
		// tutorial to state 14 or beyond and counts a second reset.
		Tutorial.OnTrigger(12);
		P.transform.position = new Vector3(62f, 0.5f, -3.5f);
		Host.Frame();
		Assert.True(Tutorial.State >= 14);
		Assert.Equal(2, UIManager.main.gameOverStats.tutorialResets[0]);

		// Other failures ask the course for blank ground.
		Tutorial.Failed();
		Assert.True(UIManager.main.gameRoot.GetComponent<Tutorial>().segmentSpawner.generateBlank);
	}

	[Fact]
	public void FinalScoreOver35_MarksTheTutorialDone()
	{
		BootWith("shownIntro=1");
		StartAndSlamFirstKid();
		// 35.5 units past referenceDistance leaves doneTutorial at 0; one more unit, 36.5, sets it
		// to 1.
		P.transform.position = new Vector3(UIManager.main.referenceDistance + 35.5f, 3f, -3.5f);
		UIManager.FinalizeScore();
		Assert.Equal(0, PlayerPrefs.GetInt("doneTutorial"));
		P.transform.position += new Vector3(1f, 0f, 0f);
		UIManager.FinalizeScore();
		Assert.Equal(1, PlayerPrefs.GetInt("doneTutorial"));
	}

	[Fact]
	public void SlowMoMode_TutorialLessonsResumeAtSlowSpeed()
	{
		BootWith("shownIntro=1 slowMoMode=1");
		StartAndSlamFirstKid();
		// In slow-mo mode the first lesson resumes at 0.25 rather than 1, and so does the blocks
		// lesson at state 6.
		Assert.Equal(0.25f, Time.timeScale);
		// Placed at x 60.5 and 5 high, before the blocks lesson that the tap at x 64 clears.
		P.transform.position = new Vector3(60.5f, 5f, -3.5f);
		PlayTo(5);
		Host.Frame();
		TapAt(64f);
		Host.Wait(0.2f);
		Assert.Equal(6, Tutorial.State);
		Assert.Equal(0.25f, Time.timeScale);
	}
}
