using System.IO;
using UnityEngine;
using Xunit;

// The example host as a player uses it: menu, a run, game over, play again.
public class HostTests : GameTest
{
	[Fact]
	public void MenuRunGameOverAndReplayKeepTheBest()
	{
		Boot(dir => File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"));
		Assert.StartsWith("screen: menu", Host.Show());

		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1f);
		Host.Tap(600f, 500f);
		// The course's pieces end the run (here its leaks deflate the castle); the continue offer is declined.
		for (int i = 0; i < 60 * 300 && !UIManager.isGameOver; i++) Host.Frame();
		Assert.True(UIManager.isGameOver);
		Host.Wait(1f);
		Assert.True(Host.Press("Canvas/ContinueUI/NoThanksButton"));
		while (!UIManager.main.gameOverUI.activeSelf) Host.Frame();
		int distance = (int)(Player.mainPlayer.transform.position.x - UIManager.main.referenceDistance);
		Host.Wait(2f);
		Assert.True(UIManager.main.gameOverUI.activeSelf);
		Assert.Equal(distance, UIManager.lastScore);
		Assert.Equal(UIManager.lastScore, PlayerPrefs.GetInt("highScore"));
		Assert.Contains("best: " + UIManager.lastScore, Host.Show());

		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Host.Wait(1f);
		Assert.StartsWith("screen: menu", Host.Show());
		Assert.Equal(UIManager.lastScore + "<size=24>m</size>", UIManager.main.highScoreMainMenu.text);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Assert.False(UIManager.isGameOver);
	}

	[Fact]
	public void UnknownCommandsAreReportedAndTheRunGoesOn()
	{
		Boot();
		var output = new StringWriter();
		Assert.True(Host.Command("fly 1 2", output));
		Assert.True(Host.Command("press Canvas/Nowhere", output));
		Assert.False(Host.Command("quit", output));
		Assert.Contains("error: unknown command fly", output.ToString());
		Assert.Contains("error: no active button or toggle at Canvas/Nowhere", output.ToString());
	}
}
