using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using GooglePlayGames;
using Xunit;

// Jobs 16-19: game over, continue, candy, goodie bag.
public class GameOverTests : GameTest
{
	// A run without the tutorial, with these extra saved values.
	void StartRun(params string[] prefs)
	{
		Boot(dir => File.WriteAllLines(Path.Combine(dir, "playerprefs.txt"), new[] { "shownIntro=1", "doneTutorial=1" }.Concat(prefs)));
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(2f);
	}

	// Ends the run as a kill does, with no continue offered.
	void Die()
	{
		UIManager.main.allowContinue = false;
		UIManager.GameOver("Test");
		Host.Wait(1.5f);
	}

	[Fact]
	public void GameOverShowsScoreAndPlayAgainReloads()
	{
		StartRun();
		Die();
		var ui = UIManager.main;
		Assert.True(ui.gameOverUI.activeSelf);
		Assert.Equal(ui.gameOverScore.text, UIManager.lastScore + "<size=26>m</size>");
		Assert.Equal(UIManager.lastScore, PlayerPrefs.GetInt("highScore", 0));
		Assert.True(ui.gameOverNewTopScore.activeSelf);
		Assert.Contains((SocialManager.leaderboard_distance, (long)UIManager.lastScore), PlayGamesPlatform.Instance.reportedScores);
		Assert.Contains(Analytics.recordedEvents, e => e.customEventName == "GameOver");
		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Host.Wait(0.1f);
		Assert.NotSame(ui, UIManager.main);
	}
}
