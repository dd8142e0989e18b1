/*
 * Exercises rounds during a run: wave announcements, bombs and tubes, round and kid rewards, the
 * keeper's kid queue and walking kids, spawner limits, ball riders and the boss with its quicktime
 * taps. Menu boots as a returning player with intro and tutorial done, and Run adds a Play press
 * and half a second so that a run is under way. Tests then step frames or wait, reading state from
 * static UIManager and Player fields and from the WaveSpawner found under gameRoot. Several tests
 * change spawner, wave or quicktime fields in place before the behaviour they check.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Rounds of waves, spawners and walkers, the boss fight.
public class RoundTests : GameTest
{
	// A returning player at the menu.
	void Menu()
	{
		Boot(dir => File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"));
	}

	void Run()
	{
		Menu();
		Host.Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
	}

	/// <summary>
	/// The != null check drops destroyed players as well as null entries, since Unity objects
	/// compare equal to null once destroyed.
	/// </summary>
	static Player[] Players(string name) { return Player.all.Where(p => p != null && p.name.StartsWith(name)).ToArray(); }

	/// <summary>
	/// The true argument also finds the spawner while its object is inactive.
	/// </summary>
	static WaveSpawner Waves { get { return UIManager.main.gameRoot.GetComponentInChildren<WaveSpawner>(true); } }

	[Fact]
	public void WavesComeFromTheTubesAndRaiseTheRound()
	{
		Run();
		// Three seconds into the run, round 1 should be announced with its fireworks.
		Host.Wait(3f);
		Assert.Equal(1, UIManager.RoundNumber);
		Assert.Equal("Round 1", Waves.newWaveEffect.GetComponent<TextMesh>().text);
		Assert.True(UIManager.main.fireworks.gameObject.activeSelf);
		Host.Wait(2.5f);
		// The first WaveBomb should appear ahead of the player and drain health.
		var bomb = Players("WaveBomb").First();
		Assert.True(bomb.transform.position.x > Player.mainPlayer.transform.position.x); // it comes from ahead
		Assert.True(bomb.healthDrainRate > 0f);
		Assert.True(Waves.glowEffect.gameObject.activeSelf);
		Assert.Contains(Waves.tubes, t => t.activeSelf);
		while (UIManager.RoundNumber < 2) Host.Wait(1f);
		Assert.Equal("Round 2", Waves.newWaveEffect.GetComponent<TextMesh>().text);
		Assert.True(BouncyCastle.main.scale > 1.1f);
		Assert.True(Waves.enableObject[1].activeSelf);
		Assert.Equal("1", UIManager.main.lastRoundText.text);
		// After the second wave a round reward pays candy.
		int candy = UIManager.main.sessionCoins;
		// Up to 3600 frames; candy is sampled each frame until the reward object appears, so the
		// final check sees only what the reward pays.
		for (int i = 0; i < 60 * 60 && GameObject.Find("RoundReward(Clone)") == null; i++) { candy = UIManager.main.sessionCoins; Host.Frame(); }
		Host.Wait(3f);
		Assert.True(UIManager.main.sessionCoins > candy);
		// Generated waves come from the right-hand tubes too.
		var tubes = Enumerable.Range(1, 20).SelectMany(id => new WaveSpawner.Wave(id).objects).Select(o => o.spawnlocation);
		Assert.Contains(tubes, t => t == WaveSpawner.SpawnLocation.TopRight || t == WaveSpawner.SpawnLocation.BottomRight);
	}

	[Fact]
	public void TheKeeperWavesKidsOnThenChasesAndKidsWalkOn()
	{
		Menu();
		var queue = UIManager.main.castleMaster.kidQueue.spawnedObjects.Select(k => k.GetComponent<Walker>()).ToList();
		// The keeper's queue holds four kids whose Player components stay off while they wait.
		Assert.Equal(4, queue.Count);
		Assert.All(queue, w => Assert.False(w.GetComponent<Player>().enabled));
		Host.Wait(6f);
		// A kid is waved on when its Walker turns off and its Player takes over.
		var wavedOn = queue.Where(w => !w.enabled).ToList();
		Assert.NotEmpty(wavedOn);
		Assert.All(wavedOn, w => Assert.True(w.GetComponent<Player>().enabled));

		Host.Press("Canvas/StartUI/PlayButton");
		var walkers = UIManager.main.gameRoot.GetComponentInChildren<SpawnManager>().spawners;
		while (walkers.All(s => s.SpawnedObjectCount == 0)) Host.Frame();
		var kid = walkers.SelectMany(s => s.spawnedObjects).First().GetComponent<Player>();
		Assert.True(kid.transform.position.x > Player.mainPlayer.transform.position.x + 5f); // it walks on ahead
		Assert.False(kid.enabled);
		Assert.True(kid.GetComponent<Walker>().enabled);
		Host.Wait(2f);
		Assert.True(kid.enabled);
		// After two seconds the kid stops walking and becomes a normal bounceable Player.
		Assert.False(kid.GetComponent<Walker>().enabled);
		Assert.True(UIManager.main.castleMaster.chaseObjects[0].activeSelf);
	}

	[Fact]
	public void TheBossSpawnsAndQuicktimeTapsBeatIt()
	{
		Run();
		// Toggling boss status spawns the boss; one frame later Player.boss is set.
		UIManager.ToggleBossStatus();
		Host.Frame();
		var boss = Player.boss;
		Assert.NotNull(boss);
		Assert.True(boss.transform.position.x > Player.mainPlayer.transform.position.x + 10f); // it comes from ahead
		// During the boss fight the progress bar's maximum is 5; it goes back to 10 once the boss
		// is beaten.
		Assert.Equal(5f, UIManager.main.levelProgress.maxValue);
		var qt = boss.GetComponent<QuicktimeEvent>();
		System.Action tapBoss = () =>
		{
			// Taps one unit above the boss's position, converting viewport 0–1 coordinates to
			// pixels.
			Vector3 v = Camera.main.WorldToViewportPoint(boss.transform.position + new Vector3(0f, 1f, 0f));
			Host.Tap(v.x * Screen.width, v.y * Screen.height);
		};
		tapBoss(); // before it is bounced its quicktime is off and takes no tap
		Assert.Equal(5, qt.hp);
		// Bouncing on the boss starts the quicktime event, and time slows below 0.2 within a
		// second.
		Player.mainPlayer.BouncePlayer(boss);
		Host.Wait(1f);
		Assert.True(Time.timeScale < 0.2f);
		// Each tap takes one hit point, so five taps take hp from 5 to 0 and end the event.
		for (int i = 0; i < 5; i++) tapBoss();
		Assert.Equal(0, qt.hp);
		Assert.False(qt.active);
		Assert.Equal(10f, UIManager.main.levelProgress.maxValue);
		Host.Wait(3f);
		Assert.True(boss == null);
		// Once the boss is gone the time scale returns to the run's initial value and the player's
		// control resets.
		Assert.Equal(UIManager.initialTimeScale, Time.timeScale);
		Assert.False(Player.mainPlayer.inQuicktimeEvent);
		Assert.Equal(0, Player.mainPlayer.controlSystem);
	}

	/// <summary>
	/// Has no frame limit and returns Time.time at the first frame the condition holds.
	/// </summary>
	static float TimeOf(System.Func<bool> done) { while (!done()) Host.Frame(); return Time.time; }

	[Fact]
	public void WaveTiming_NextWaveAfterIntervalPlusLeftoverTime_DesignedRewardWhenLeftoverEnds()
	{
		Menu();
		var wave = new WaveSpawner.Wave { rewardObject = Engine.Prefab("WaveReward") };
		wave.objects[0].delay = 1f;
		wave.objects[0].duration = 20f;
		wave.objects.Add(new WaveSpawner.WaveObject { delay = 1f, duration = 5f });
		Waves.waves.Add(wave);
		Host.Press("Canvas/StartUI/PlayButton");
		float round1 = TimeOf(() => UIManager.RoundNumber == 1);
		// 1 + 20 + 1 + 5 - 5 = 22 seconds for this added wave.
		Assert.Equal(1f + 20f + 1f + 5f - 5f, WaveSpawner.CurrentWaveDuration);
		// Second object at +2; then interval 5 plus what is left of the first one (23.5 - 8.5 = 15).
		float reward = TimeOf(() => GameObject.Find("WaveReward(Clone)") != null);
		// The reward should appear 17 s after round 1 starts, within 0.1 s.
		Assert.Equal(2f + 15f, reward - round1, 0.1f);
		float round2 = TimeOf(() => UIManager.RoundNumber == 2);
		// Round 2 starts 22 s after round 1: the reward at 17 s plus the 5 s interval.
		Assert.Equal(2f + 5f + 15f, round2 - round1, 0.1f);
	}

	[Fact]
	public void Spawners_KeepToTheirLimit_WaitWhileThePreventionSpawnerHasObjects_RewardAFreedSlot()
	{
		Menu();
		var queue = UIManager.main.castleMaster.kidQueue;
		Assert.Equal(queue.maxEntities, queue.SpawnedObjectCount);
		// The queue is full at its maxEntities, so another Spawn call returns false.
		Assert.False(queue.Spawn());

		Host.Press("Canvas/StartUI/PlayButton");
		var manager = UIManager.main.gameRoot.GetComponentInChildren<SpawnManager>();
		// While the prevention spawner holds objects, none of the manager's spawners spawn.
		manager.preventionSpawner = queue;
		Host.Wait(5f);
		Assert.All(manager.spawners, s => Assert.Equal(0, s.SpawnedObjectCount));
		manager.preventionSpawner = null;
		Host.Wait(3f);
		var left = manager.spawners[0];
		Assert.Equal(1, left.SpawnedObjectCount);
		// Spawn(5) fills the left spawner up to its limit and no further.
		left.Spawn(5);
		Assert.Equal(left.maxEntities, left.SpawnedObjectCount);
		// Destroying a kid frees a slot; after two frames a kid reward appears and the count drops
		// by one.
		Object.Destroy(left.spawnedObjects[0]);
		Host.Frame();
		Host.Frame();
		Assert.NotNull(GameObject.Find("KidReward(Clone)"));
		Assert.Equal(left.maxEntities - 1, left.SpawnedObjectCount);
		int candy = UIManager.main.sessionCoins;
		Host.Wait(2f);
		Assert.True(UIManager.main.sessionCoins > candy);

		// From round 2 a ball may come along and its kid rides it until the ball is gone.
		UIManager.SetRoundNumber(2);
		// Chance 1 makes the next spawn always bring a ball.
		left.attachmentChance = 1f;
		left.Spawn();
		var rider = left.spawnedObjects.Last().GetComponent<Player>();
		var ball = Players("BouncyBall").Single();
		// The ball is parented to the rider's pivot node with its own Player off, and riding
		// raises bouncePower to 1.85.
		Assert.Same(rider.pivotNode, ball.transform.parent);
		Assert.False(ball.enabled);
		Assert.Equal(1.85f, rider.bouncePower);
		Object.Destroy(ball.gameObject);
		Host.Frame();
		// Once the ball is destroyed the rider goes back to 1.4 and the normal jump animations.
		Assert.Equal(1.4f, rider.bouncePower);
		Assert.Equal(new[] { "Jump1", "Jump2" }, rider.jumpAnims2);
	}

	[Fact]
	public void BossStatus_ExplosionSpawnsOneBossOnARedBarOf5_LifetimeEndsItOnABlueBarOf10()
	{
		Run();
		while (Players("WaveBomb").Length == 0) Host.Frame();
		Players("WaveBomb")[0].hp = 0.001f; // drained: it explodes
		Host.Frame();
		// Two frames let the drained bomb explode and the boss status start.
		Host.Frame();
		Assert.True(UIManager.InBossBattle);
		Assert.NotNull(Player.boss);
		var bar = UIManager.main.levelProgress;
		Assert.Equal(5f, bar.maxValue);
		// A red bar during the boss battle, a blue bar after it.
		Assert.Equal(new Color(0.85f, 0.1f, 0.1f), bar.targetColor);
		var boss = Player.boss;
		// 0.2 s beyond the boss's lifetime ensures it has ended.
		Host.Wait(boss.GetComponent<Lifetime>().lifetime + 0.2f);
		Assert.True(boss == null);
		Assert.False(UIManager.InBossBattle);
		Assert.Equal(10f, bar.maxValue);
		Assert.Equal(new Color(0.5f, 0.5f, 0.95f), bar.targetColor);
		UIManager.ToggleBossStatus();
		Host.Frame();
		// A second toggle after the battle spawns exactly one new boss.
		Assert.Single(Players("Boss"));
	}

	[Fact]
	public void Quicktime_InvulnerableAtFirst_TapAllAndFullScreenTapsCount_HitAnimations()
	{
		Run();
		UIManager.ToggleBossStatus();
		Host.Frame();
		var boss = Player.boss;
		var qt = boss.GetComponent<QuicktimeEvent>();
		// Half a second of invulnerability, so the first TapAll lands while taps do not count.
		qt.invulnTime = 0.5f;
		Player.mainPlayer.BouncePlayer(boss);
		Host.Frame();
		// TapAll reports true even when the tap takes no hp.
		Assert.True(QuicktimeEvent.TapAll());
		Assert.Equal(5, qt.hp);
		Host.Wait(0.6f);
		Assert.True(QuicktimeEvent.TapAll());
		Assert.Equal(4, qt.hp);
		Assert.True(boss.anim.IsPlaying(qt.hitLeftAnim + 0) || boss.anim.IsPlaying(qt.hitRightAnim + 0));
		Host.Tap(20f, 20f);
		// A tap away from the boss takes no hp until fullScreenInput is on.
		Assert.Equal(4, qt.hp);
		qt.fullScreenInput = true;
		InputHandler.CancelMousePress(); // the press is taken by the UI, not the game
		Host.Tap(20f, 20f);
		Assert.Equal(3, qt.hp);
	}
}
