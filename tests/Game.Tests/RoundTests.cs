using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 8, 9, 12: rounds of waves, spawners and walkers, the boss fight.
public class RoundTests : GameTest
{
	// GameTest's start folder is read on its first use, after Boot has moved into a data folder: read it now.
	static RoundTests() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GameTest).TypeHandle); }

	// A returning player at the menu. The scripts' statics outlive the stand-in's reset (a real app restart clears them).
	void Menu()
	{
		Player.mainPlayer = Player.boss = null;
		Player.all.Clear();
		QuicktimeEvent.all.Clear();
		DangerObject.all.Clear();
		Boot(dir => File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"));
	}

	void Run()
	{
		Menu();
		Host.Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
	}

	static Player[] Players(string name) { return Player.all.Where(p => p != null && p.name.StartsWith(name)).ToArray(); }

	static WaveSpawner Waves { get { return Host.FindPath("GameRoot/WaveSpawner").GetComponent<WaveSpawner>(); } }

	[Fact]
	public void Job8_WavesComeFromTheTubesAndRaiseTheRound()
	{
		Run();
		Host.Wait(3f);
		Assert.Equal(1, UIManager.RoundNumber);
		Assert.Equal("Round 1", Waves.newWaveEffect.GetComponent<TextMesh>().text);
		Assert.True(UIManager.main.fireworks.gameObject.activeSelf);
		Host.Wait(2.5f);
		var bomb = Players("WaveBomb").First();
		Assert.True(bomb.healthDrainRate > 0f);
		Assert.True(Waves.glowEffect.gameObject.activeSelf);
		Assert.Contains(Waves.tubes, t => t.activeSelf);
		while (UIManager.RoundNumber < 2) Host.Wait(1f);
		Assert.True(BouncyCastle.main.scale > 1.1f);
		Assert.True(Waves.enableObject[1].activeSelf);
		Assert.Equal("1", UIManager.main.lastRoundText.text);
	}

	[Fact]
	public void Job9_TheKeeperWavesKidsOnThenChasesAndKidsWalkOn()
	{
		Menu();
		var queue = UIManager.main.castleMaster.kidQueue.spawnedObjects.Select(k => k.GetComponent<Walker>()).ToList();
		Assert.Equal(4, queue.Count);
		Assert.All(queue, w => Assert.False(w.GetComponent<Player>().enabled));
		Host.Wait(6f);
		var wavedOn = queue.Where(w => !w.enabled).ToList();
		Assert.NotEmpty(wavedOn);
		Assert.All(wavedOn, w => Assert.True(w.GetComponent<Player>().enabled));

		Host.Press("Canvas/StartUI/PlayButton");
		while (Players("Kid").Length == 0) Host.Frame();
		var kid = Players("Kid").First();
		Assert.False(kid.enabled);
		Assert.True(kid.GetComponent<Walker>().enabled);
		Host.Wait(2f);
		Assert.True(kid.enabled);
		Assert.False(kid.GetComponent<Walker>().enabled);
		Assert.True(UIManager.main.castleMaster.chaseObjects[0].activeSelf);
	}

	[Fact]
	public void Job12_TheBossSpawnsAndQuicktimeTapsBeatIt()
	{
		Run();
		UIManager.ToggleBossStatus();
		Host.Frame();
		var boss = Player.boss;
		Assert.NotNull(boss);
		Assert.Equal(5f, UIManager.main.levelProgress.maxValue);
		Player.mainPlayer.BouncePlayer(boss);
		Host.Wait(1f);
		Assert.True(Time.timeScale < 0.2f);
		var qt = boss.GetComponent<QuicktimeEvent>();
		for (int i = 0; i < 5; i++)
		{
			Vector3 v = Camera.main.WorldToViewportPoint(boss.transform.position + new Vector3(0f, 1f, 0f));
			Host.Tap(v.x * Screen.width, v.y * Screen.height);
		}
		Assert.Equal(0, qt.hp);
		Assert.False(qt.active);
		Assert.Equal(10f, UIManager.main.levelProgress.maxValue);
		Host.Wait(3f);
		Assert.True(boss == null);
		Assert.Equal(UIManager.initialTimeScale, Time.timeScale);
		Assert.False(Player.mainPlayer.inQuicktimeEvent);
		Assert.Equal(0, Player.mainPlayer.controlSystem);
	}
}
