using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using Assets.SimpleAndroidNotifications;
using GooglePlayGames;
using Xunit;

// Game over, continue, candy, goodie bag.
public class GameOverTests : GameTest
{
	const string Bag = "Main Camera/GoodieBagNode/GoodieBag(Clone)/";

	static float Minutes() { return (float)(DateTime.Now - new DateTime(2000, 1, 1)).TotalMinutes; }

	// A run without the tutorial, with these extra saved values.
	void StartRun(params string[] prefs)
	{
		Boot(dir => File.WriteAllLines(Path.Combine(dir, "playerprefs.txt"), new[] { "shownIntro=1", "doneTutorial=1" }.Concat(prefs)));
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(2f);
	}

	// Ends the run as a kill does, with no continue offered; a tap starts the candy rain (a double-candy
	// offer, shown when the session beats the average, holds it back and is declined).
	void Die()
	{
		UIManager.main.allowContinue = false;
		UIManager.GameOver("Test");
		Host.Wait(1.5f);
		Host.Tap(360, 640);
		Host.Press("Canvas/GameOverUI/DoubleCandy/NoThanksButton");
	}

	static int Steps(string id) { return PlayGamesPlatform.Instance.achievementSteps.TryGetValue(id, out int n) ? n : 0; }

	// As a player gets there: a run ended by the course with the continue offer declined; final score,
	// best, leaderboard, game-over screen, play again and the menu's best.
	[Fact]
	public void GameOverShowsScoreAndPlayAgainReloads()
	{
		StartRun();
		UIManager.AddCoin(30);
		Host.Tap(600f, 500f);
		// The course's pieces end the run; the continue offer is declined.
		for (int i = 0; i < 60 * 600 && !UIManager.isGameOver; i++) Host.Frame();
		Host.Wait(1f);
		Assert.True(Host.Press("Canvas/ContinueUI/NoThanksButton"));
		while (!UIManager.main.gameOverUI.activeSelf) Host.Frame();
		float x = Player.mainPlayer.transform.position.x;
		Host.Wait(2f);
		// The session beat the average candy: the double-candy offer holds Play until it is declined.
		Assert.False(Host.Press("Canvas/GameOverUI/PlayButton"));
		Assert.True(Host.Press("Canvas/GameOverUI/DoubleCandy/NoThanksButton"));
		Assert.Null(Host.FindPath("Canvas/GameOverUI/DoubleCandy"));
		var ui = UIManager.main;
		Assert.Equal((int)(x - ui.referenceDistance), UIManager.lastScore);
		Assert.True(ui.gameOverUI.activeSelf);
		Assert.False(ui.gameUI.activeSelf);
		Assert.Equal(UIManager.lastScore + "<size=26>m</size>", ui.gameOverScore.text);
		Assert.Equal(UIManager.lastScore, PlayerPrefs.GetInt("highScore", 0));
		Assert.True(ui.gameOverNewTopScore.activeSelf);
		Assert.Contains((SocialManager.leaderboard_distance, (long)UIManager.lastScore), PlayGamesPlatform.Instance.reportedScores);
		Assert.Contains(Analytics.recordedEvents, e => e.customEventName == "GameOver");
		Assert.NotNull(ui.gameOverUI.GetComponent<GameOverScreen>().thumbnailImage.texture);
		Assert.Contains("best: " + UIManager.lastScore, Host.Show());
		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Assert.NotSame(ui, UIManager.main);
		Host.Wait(1f);
		Assert.StartsWith("screen: menu", Host.Show());
		Assert.Equal(UIManager.lastScore + "<size=24>m</size>", UIManager.main.highScoreMainMenu.text);
	}

	// Restart refused inside 0.7 s; best only on a higher score; lifetime candy crossing 1000.
	[Fact]
	public void GameOverRules()
	{
		StartRun("highScore=100000", "lifetimeCandy=990");
		int before = Steps(SocialManager.achievement_collect_10000_candy);
		UIManager.AddCoin(20);
		var ui = UIManager.main;
		ui.allowContinue = false;
		UIManager.GameOver("Test");
		Host.Wait(0.3f);
		ui.Restart();
		Host.Wait(0.1f);
		Assert.Same(ui, UIManager.main);
		Assert.Equal(100000, PlayerPrefs.GetInt("highScore", 0));
		Assert.False(ui.gameOverNewTopScore.activeSelf);
		Assert.Equal("Best: 100000<size=26>m</size>", ui.gameOverHighScore.text);
		Assert.Equal(1010, PlayerPrefs.GetInt("lifetimeCandy", 0));
		Assert.Equal(990 + 20, Steps(SocialManager.achievement_collect_10000_candy) - before);
		Host.Wait(0.5f);
		ui.Restart();
		Host.Wait(0.1f);
		Assert.NotSame(ui, UIManager.main);
	}

	// The continue screen opens on death; a watched ad revives, a skipped one does not; continue is
	// offered once a run.
	[Fact]
	public void ContinueByAdRevivesOncePerRun()
	{
		StartRun();
		var ui = UIManager.main;
		Player.mainPlayer.dead = true;
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		Assert.True(ui.continueUI.activeSelf);
		Assert.False(ui.gameOverUI.activeSelf);
		Advertisement.resultForTest = ShowResult.Skipped;
		Assert.True(Host.Press("Canvas/ContinueUI/WatchAdButton"));
		Advertisement.resultForTest = ShowResult.Finished;
		Host.Wait(0.1f);
		Assert.True(ui.continueUI.activeSelf);
		Assert.True(Host.Press("Canvas/ContinueUI/WatchAdButton"));
		Host.Wait(0.1f);
		Assert.False(ui.continueUI.activeSelf);
		Assert.False(UIManager.isGameOver);
		Assert.False(Player.mainPlayer.dead);
		Host.Wait(1.5f);
		Assert.False(ui.gameOverUI.activeSelf);
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		Assert.False(ui.continueUI.activeSelf);
		Assert.True(ui.gameOverUI.activeSelf);
	}

	// Paying needs more than 50 candy and costs 50 despite the run's candy lock; skipping time runs out
	// the countdown and the game-over screen follows.
	[Fact]
	public void ContinuePayAndRunOut()
	{
		StartRun("numCoins=80");
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		Assert.True(Host.Press("Canvas/ContinueUI/PayButton"));
		Assert.Equal(30, UIManager.Coins);
		Assert.Equal(30, PlayerPrefs.GetInt("numCoins", 0));
		Assert.False(UIManager.main.continueUI.activeSelf);
		Die();
		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1f);
		UIManager.GameOver("Test");
		Host.Wait(0.2f);
		Assert.Null(Host.FindPath("Canvas/ContinueUI/PayButton"));
		for (int i = 0; i < 5; i++) Assert.True(Host.Press("Canvas/ContinueUI/SkipButton"));
		Host.Wait(1f);
		Assert.False(UIManager.main.continueUI.activeSelf);
		Assert.True(UIManager.main.gameOverUI.activeSelf);
	}

	// Session candy rains into the counter at game over; the first daily gift gives 25.
	[Fact]
	public void CandyRainAndDailyGift()
	{
		StartRun("numCoins=10");
		UIManager.AddCoin(12);
		Die();
		Host.Wait(2.5f);
		Assert.Equal(22, UIManager.Coins);
		Assert.True(Host.Press("Canvas/GameOverUI/DailyGiftButton"));
		Host.Wait(2.5f);
		Assert.Equal(47, UIManager.Coins);
		Assert.Equal(47, PlayerPrefs.GetInt("numCoins", 0));
		Assert.Equal("47/500", Host.FindPath("Canvas/GameOverUI/GoodieBagProgress/Count").GetComponent<UnityEngine.UI.Text>().text);
		Assert.False(Host.Press("Canvas/GameOverUI/DailyGiftButton"));
		Assert.True(NotificationManager.scheduled.ContainsKey(2));
		// The first gift is due again about 5 minutes later.
		Assert.InRange(Minutes() - PlayerPrefs.GetFloat("lastGift", 0), 1434f, 1436f);
	}

	// The gift's label shows it doubled; its button runs the advert, which opens the double reward
	// (a tenth of the gift, 10 candy each) that pays what its label says.
	[Fact]
	public void DailyGiftDoubledByAdvert()
	{
		StartRun();
		Die();
		Host.Wait(2.5f);
		Assert.True(Host.Press("Canvas/GameOverUI/DailyGiftButton"));
		Host.Wait(2.5f);
		const string Double = "Canvas/GameOverUI/GiftReward/DoubleGiftCountText";
		Assert.Equal("50", Host.FindPath(Double).GetComponent<UnityEngine.UI.Text>().text);
		int coins = UIManager.Coins;
		Assert.True(Host.Press(Double + "/DoubleGiftButton"));
		Host.Wait(2.5f);
		Assert.Equal("+20", Host.FindPath(Double + "/DoubleGiftReward/Text").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal(coins + 20, UIManager.Coins);
	}

	// The stored total is locked during a run; session candy counts gains only; saved on each call.
	// The gift shows when a day has passed since its stamp.
	[Fact]
	public void CandyLockAndGiftDue()
	{
		StartRun("numCoins=10", "lastGift=" + (Minutes() - 1438f).ToString(CultureInfo.InvariantCulture));
		UIManager.AddCoin(5);
		UIManager.AddCoin(-3);
		Assert.Equal(10, UIManager.Coins);
		Assert.Equal(5, UIManager.SessionCoins);
		Assert.Equal(10, PlayerPrefs.GetInt("numCoins", 0));
		Die();
		Assert.Null(Host.FindPath("Canvas/GameOverUI/DailyGiftButton"));
		PlayerPrefs.SetFloat("lastGift", Minutes() - 1441f);
		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1f);
		Die();
		Assert.NotNull(Host.FindPath("Canvas/GameOverUI/DailyGiftButton"));
	}

	// Opens the goodie bag from the game-over screen.
	void OpenBag()
	{
		Die();
		Host.Wait(0.5f);
		Assert.True(Host.Press("Canvas/GameOverUI/GoodieBagButton"));
		Host.Wait(0.2f);
	}

	// Feeds the machine and taps the pinata (at the screen's centre) until it bursts.
	void WinPrize(int taps = 5)
	{
		Assert.True(Host.Press(Bag + "FeedButton"));
		Host.Wait(2f);
		for (int i = 0; i < taps; i++) Host.Tap(360, 640);
		Host.Wait(0.5f);
	}

	// Feed, pinata, a new character unlocked, share the screenshot, select it.
	[Fact]
	public void GoodieBagUnlocksSharesAndSelects()
	{
		StartRun("numCoins=600");
		OpenBag();
		WinPrize(4);
		Assert.True(CharacterSelection.CharIsLocked(2));
		Host.Tap(360, 640);
		Host.Tap(360, 640);
		Host.Wait(0.5f);
		Assert.Single(Host.FindPath(Bag + "Pinata").GetComponentsInChildren<RandomObjectReward>());
		Assert.Equal(100, UIManager.Coins);
		Assert.Equal("Ninja unlocked!", Host.FindPath(Bag + "UnlockText").GetComponent<UnityEngine.UI.Text>().text);
		Assert.False(CharacterSelection.CharIsLocked(2));
		Assert.Equal(1, PlayerPrefs.GetInt("character_Ninja", 0));
		Assert.True(Host.Press(Bag + "ShareButton"));
		Host.Wait(0.1f);
		string file = Path.Combine(dataDir, "screenshot.jpg");
		Assert.True(File.ReadAllBytes(file).Take(4).SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }));
		var intent = AndroidJavaObject.lastStartedIntent;
		Assert.Equal("android.intent.action.SEND", intent.action);
		Assert.Equal(file, ((AndroidJavaObject)intent.extras["android.intent.extra.STREAM"]).path);
		var ui = UIManager.main;
		Assert.True(Host.Press(Bag + "SelectedChar/NewCharButton"));
		Host.Wait(1f);
		Assert.Equal("Ninja", PlayerPrefs.GetString("selectedChar"));
		Assert.NotSame(ui, UIManager.main);
		CharacterSelection.charID = 0;
	}

	// Feeding needs the cost, and the game-over screen shows the bag ready from the cost on; a character won
	// again is a duplicate that gives candy instead.
	[Fact]
	public void GoodieBagFeedCostAndDuplicate()
	{
		StartRun("numCoins=500", "character_Ninja=1");
		Die();
		Assert.NotNull(Host.FindPath("Canvas/GameOverUI/GoodieBagReady"));
		Host.Wait(0.5f);
		Assert.True(Host.Press("Canvas/GameOverUI/GoodieBagButton"));
		Host.Wait(0.2f);
		UIManager.AddCoin(-1);
		Assert.True(Host.Press(Bag + "FeedButton"));
		Host.Wait(1f);
		Assert.Null(Host.FindPath(Bag + "Pinata"));
		Assert.Equal(499, UIManager.Coins);
		UIManager.AddCoin(1);
		WinPrize();
		Assert.Equal("You got Ninja again!", Host.FindPath(Bag + "UnlockText").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal(2, PlayerPrefs.GetInt("character_Ninja", 0));
		Host.Wait(3f);
		Assert.InRange(UIManager.Coins, 20, 40);
	}
}
