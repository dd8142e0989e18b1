/*
 * Checks one run started from the menu: the spawned character and camera, tap slams and the dented
 * floor, aim limits, swipe dodges, trampolines and rides, knock-offs with score, combo and candy,
 * course growth, distance markers and achievements, the audio queue and the config file. Launch
 * stops any recording and writes the prefs and, if given, config.txt into the data directory
 * before booting. StartRun adds the intro- and tutorial-done prefs, presses Play and returns the
 * main player. WaitUntil steps up to seconds × 60 frames and then asserts, so a condition that
 * never holds fails instead of hanging.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// A run from the main menu's Play button (intro and tutorial done).
public class RunTests : GameTest
{
	static UIManager UI { get { return MainScene.ui; } }

	// A fresh app launch (no recording left from an earlier one in this process).
	void Launch(string prefs, string config = null)
	{
		Everyplay.StopRecording();
		Boot(dir =>
		{
			File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), prefs);
			if (config != null) File.WriteAllText(Path.Combine(dir, "config.txt"), config);
		});
	}

	Player StartRun(string prefs = "")
	{
		Launch("shownIntro=1\ndoneTutorial=1\n" + prefs);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		return Player.mainPlayer;
	}

	static void WaitUntil(Func<bool> done, float seconds = 10f)
	{
		// With the default 10 seconds this is at most 600 frames, and the assert catches a
		// timeout.
		for (int i = 0; i < seconds * 60 && !done(); i++) Host.Frame();
		Assert.True(done());
	}

	// Taps the screen where the floor at x shows on the slam plane (z = -2.7).
	static void TapAt(float x)
	{
		Vector3 v = Camera.main.WorldToViewportPoint(new Vector3(x, 0f, -2.7f));
		// The viewport point's 0–1 x and y are scaled to pixel coordinates for the tap.
		Host.Tap(v.x * Screen.width, v.y * Screen.height);
	}

	static int Played(AudioSource source, string clip)
	{
		// Counts the source's played entries whose clip has this name.
		return source.played.Count(s => s.clip.name == clip);
	}

	[Fact]
	public void PlayButtonSpawnsCharacterStartsDiveCameraAndRecording()
	{
		var p = StartRun();
		Assert.Equal("Jack", p.name);
		Assert.Equal(UI.gameRoot.transform, p.transform.parent);
		// A run starts with the character already in its slam dive.
		Assert.True(p.slamming);
		Assert.True(Everyplay.IsRecording());
		Host.Wait(4f);
		// After four seconds the camera target follows the player, and the camera stays within 3
		// units of it in x.
		Assert.Same(p.transform, UI.mainCamera.target.GetComponent<TranslationTargetSimple>().target);
		Assert.InRange(Camera.main.transform.position.x - p.transform.position.x, -3f, 3f);
	}

	[Fact]
	public void TutorialButtonStartsTheRunAfterADelayWithTheTutorialOn()
	{
		Launch("shownIntro=1\n");
		Host.Press("Canvas/StartUI/TutorialButton");
		Assert.Null(Player.mainPlayer);
		Host.Wait(0.2f);
		// The tutorial run spawns nothing at once, but a player exists within 0.2 s.
		Assert.NotNull(Player.mainPlayer);
		Assert.True(UI.gameRoot.GetComponent<Tutorial>().enabled);
	}

	[Fact]
	public void TapSlamsDownWhereTappedDentsAndSpringsTheFloor()
	{
		var p = StartRun();
		// Airborne above y = 4 and not slamming, so a tap can start a slam.
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		// Kids dent the floor where they bounce too: clear them away.
		foreach (var k in Player.all.Where(k => !k.isPlayer).ToList()) UnityEngine.Object.Destroy(k.gameObject);
		Host.Tap(560, 400);
		Assert.True(p.slamming);
		Assert.Equal(1, UI.gameOverStats.taps);
		// This tap position counts as one tap in region 3 of the stats.
		Assert.Equal(1, UI.gameOverStats.region3Taps);
		// tapPrefab marks the aimed point, which must lie more than a unit ahead.
		float aimed = p.tapPrefab.position.x;
		Assert.True(aimed > p.transform.position.x + 1f);
		WaitUntil(() => p.transform.position.y < 0f);
		Assert.InRange(p.transform.position.x, aimed - 0.6f, aimed + 0.6f);
		// Front-row floor nodes within a unit of the aim point.
		var nodes = BouncyGround.allNodes.Where(n => Mathf.Abs(n.position.x - aimed) < 1f && n.position.z < -3f).ToList();
		Assert.NotEmpty(nodes);
		Host.Wait(0.1f);
		// Shortly after landing, each node sits more than 0.1 behind its rest z.
		Assert.All(nodes, n => Assert.True(n.localPosition.z < BouncyGround.defaultNodePositions[n].z - 0.1f));
		// After the landing the floor springs forward past its rest and settles back.
		WaitUntil(() => !p.slamming);
		Host.Wait(0.1f);
		Assert.All(nodes, n => Assert.True(n.localPosition.z > BouncyGround.defaultNodePositions[n].z + 0.05f));
		Host.Wait(1f);
		// One second later every node is back at rest to two decimals.
		Assert.All(nodes, n => Assert.Equal(BouncyGround.defaultNodePositions[n].z, n.localPosition.z, 2));
	}

	[Fact]
	public void SlamAimNeverGoesBackwardNorSteeperSidewaysThanTheRatio()
	{
		var p = StartRun();
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		TapAt(p.transform.position.x - 4f);
		// An aim behind the player gives a straight-down slam: x is clamped to 0.
		Assert.Equal(0f, p.slamDir.x);
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		TapAt(p.transform.position.x + 30f);
		// A far-ahead aim is limited to a sideways-to-down ratio of 1.4.
		Assert.InRange(p.slamDir.x / -p.slamDir.y, 1.39f, 1.41f);
	}

	[Fact]
	public void SwipesDodgeSidewaysTwicePerBounce()
	{
		var p = StartRun();
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		// Three swipes within one bounce count as two dodges, and none of them starts a slam.
		for (int i = 0; i < 3; i++) Host.Swipe(200, 800, 500, 800);
		Assert.Equal(2, UI.gameOverStats.swipes);
		Assert.False(p.slamming);
	}

	[Fact]
	public void TrampolineLaunchesHighAndARideKnocksItsRiderOff()
	{
		var p = StartRun();
		var seg = UI.gameRoot.GetComponentInChildren<LevelGenerator>().currentSegments.Last().transform;
		// Falling while above y = 1, so the placement over the trampoline leads into a landing on
		// it.
		WaitUntil(() => !p.slamming && p.velocity.y < 0f && p.transform.position.y > 1f);
		p.SetPosition(seg.Find("Trampoline").position + new Vector3(0f, 0.3f, 0f));
		WaitUntil(() => p.velocity.y > 2f);
		// The trampoline launch gives an upward speed of 3.2 to 3.4.
		Assert.InRange(p.velocity.y, 3.2f, 3.4f);
		var rider = seg.Find("Ride").GetComponentInChildren<Player>();
		Assert.False(rider.enabled);
		p.SetPosition(rider.transform.position);
		Host.Wait(0.1f);
		// Touching a ride's rider knocks it off: it is dead and its Player enabled.
		Assert.True(rider.dead && rider.enabled);
	}

	[Fact]
	public void SlamLandingKnocksKidsOffForScoreComboEffectsAndScattersBirds()
	{
		var p = StartRun();
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		// Aiming behind makes the slam fall straight down, where the two kids are placed.
		TapAt(p.transform.position.x - 4f);
		var kids = Player.all.Where(k => !k.isPlayer && !k.dead && k.enabled).Take(2).ToList();
		foreach (var k in kids) { k.Reset(); k.SetPosition(new Vector3(p.transform.position.x, 0.5f, -3.5f)); }
		var bird = FindActive<Bird>().transform;
		// The bird three units ahead at height 5 should be scattered above y = 8 or gone.
		bird.position = new Vector3(p.transform.position.x + 3f, 5f, 0f);
		WaitUntil(() => kids.All(k => k.dead));
		Assert.All(kids, k => Assert.Same(p, k.killer));
		Assert.Equal(2, UI.sessionBounces);
		Assert.True(UI.scoreText[0].transform.parent.gameObject.activeSelf);
		Assert.Equal("2", UI.comboEffect.countText.text);
		// Two bounces make combo 2, whose tier pays 1 candy (see the combo test).
		Assert.Equal(1, UI.sessionCoins);
		Assert.Equal(2, Played(GameManager.main.audioSource, "voPatronPop"));
		Assert.Contains(FindActive<TrailEffect>().transform.parent, kids.Select(k => k.transform));
		// The kids fly off to the bounce target, shake it and are gone.
		WaitUntil(() => BounceTarget.target.anim.IsPlaying("Anim") , 5f);
		// A destroyed object converts to false, so this waits for both kids to be gone.
		WaitUntil(() => !kids[0] && !kids[1], 5f);
		Assert.True(!bird || bird.position.y > 8f);
	}

	[Fact]
	public void ComboPaysEachTierOnceShowsTheCountAndEndsAfter4s()
	{
		Launch("doneTutorial=1\n");
		// Expected candy after each add: combo 2 pays 1, combo 3 pays 2, combo 4 nothing, combo 5
		// pays 5; after EndCombo the counting restarts, so the 7th add reaches combo 2 again and
		// pays 1 more (8 → 9).
		int[] candy = { 0, 1, 3, 3, 8, 8, 9 };
		for (int i = 0; i < 7; i++)
		{
			if (i == 5) UIManager.EndCombo();
			UIManager.AddToScore(1);
			Assert.Equal(candy[i], UI.sessionCoins);
		}
		Assert.Equal("2", UI.comboEffect.countText.text);
		Host.Wait(3.9f);
		Assert.True(UI.comboEffect.countText.gameObject.activeSelf);
		Host.Wait(0.2f);
		// The count stays shown at 3.9 s and is gone by 4.1 s.
		Assert.False(UI.comboEffect.countText.gameObject.activeSelf);
	}

	[Fact]
	public void BounceThatHitsNobodyEndsTheCombo()
	{
		var p = StartRun();
		UIManager.AddToScore(1);
		UIManager.AddToScore(1);
		Assert.True(UI.comboEffect.countText.gameObject.activeSelf);
		// With no kid bounceable, the slam below lands on nobody.
		foreach (var k in Player.all.Where(k => !k.isPlayer)) k.bounceable = false;
		WaitUntil(() => !p.slamming && p.transform.position.y > 4f);
		TapAt(p.transform.position.x);
		WaitUntil(() => p.transform.position.y < 0f);
		Assert.False(UI.comboEffect.countText.gameObject.activeSelf);
	}

	static int Shown(UnityEngine.UI.Text text)
	{
		// Parses the number before the first '<', e.g. "100<size=26>m</size>" gives 100.
		return int.Parse(text.text.Substring(0, text.text.IndexOf('<')));
	}

	[Fact]
	public void CourseGrowsAheadDistanceShowsAndMilestonesUnlock()
	{
		var p = StartRun("highScore=50\n");
		var level = UI.gameRoot.GetComponentInChildren<LevelGenerator>();
		var distance = GameObject.Find("Canvas").transform.Find("GameUI/Distance").GetComponent<UnityEngine.UI.Text>();
		Assert.Equal("100<size=26>m</size>", FindActive<DistanceMarker>().text.text);
		Host.Wait(3f);
		int first = Shown(distance);
		// Shown distance is about x + 6, truncated; for x = 10.3 it shows 16.
		Assert.InRange(first, (int)p.transform.position.x + 4, (int)p.transform.position.x + 6);
		Host.Wait(2f);
		Assert.True(Shown(distance) > first);
		Assert.NotNull(level.currentSegments[0].GetComponentInChildren<Player>());
		var best = FindActive<BestDistanceMarker>();
		// Markers stand where the distance shown reaches their value: world x = distance + referenceDistance (-6).
		Assert.Equal(44f, best.transform.position.x);
		WaitUntil(() => p.transform.position.y > 1f);
		p.SetPosition(new Vector3(43.8f, p.transform.position.y, -3.5f));
		Host.Wait(0.1f);
		Assert.True(best.passEffect.activeSelf);
		var gpgs = PlayGamesPlatform.Instance;
		// Cleared so the checks below see only achievements unlocked from here on.
		gpgs.unlockedAchievements.Clear();
		// A kid past 250 m earns nothing: only the player's own distance counts.
		level.currentSegments[0].GetComponentInChildren<Player>().transform.position = new Vector3(270f, 1f, -3.5f);
		Host.Wait(0.1f);
		Assert.DoesNotContain(SocialManager.achievement_reach_250m, gpgs.unlockedAchievements);
		WaitUntil(() => p.transform.position.y > 1f);
		p.SetPosition(new Vector3(300f, p.transform.position.y, -3.5f));
		Host.Wait(1f);
		// From x = 300, one more second forward shows 306 to 310.
		Assert.InRange(Shown(distance), 306, 310);
		Assert.All(level.currentSegments, s => Assert.True(s.bounds.max.x + 20f > p.transform.position.x));
		// No segment ends more than 20 units behind the player, and the course reaches at least 25
		// ahead.
		Assert.True(level.currentSegments.Last().bounds.max.x > p.transform.position.x + 25f);
		// The next marker, 500 m, stands at 500 - 6 = 494.
		Assert.Equal(494f, FindActive<DistanceMarker>().transform.position.x);
		Assert.Contains(SocialManager.achievement_reach_250m, gpgs.unlockedAchievements);
		Assert.DoesNotContain(SocialManager.achievement_reach_500m, gpgs.unlockedAchievements);
	}

	[Fact]
	public void PlayAudioQueuesDelaysRollsChanceAndPlaySoundWaits()
	{
		StartRun();
		var gm = GameManager.main;
		var source = gm.audioSource;
		GameManager.PlayAudio(GameManager.AudioID.uiCandyTick);
		GameManager.PlayAudio(GameManager.AudioID.uiCandyTick);
		// The second request in the same frame is queued: one play now and the other within 0.1 s.
		Assert.Equal(1, Played(source, "uiCandyTick"));
		Host.Wait(0.1f);
		Assert.Equal(2, Played(source, "uiCandyTick"));
		// A 0.3 s delay: nothing has played at 0.2 s, one play by 0.4 s.
		gm.audioClips.First(c => c.id == GameManager.AudioID.uiPause).delay = 0.3f;
		GameManager.PlayAudio(GameManager.AudioID.uiPause);
		Host.Wait(0.2f);
		Assert.Equal(0, Played(source, "uiPause"));
		Host.Wait(0.2f);
		Assert.Equal(1, Played(source, "uiPause"));
		for (int i = 0; i < 200; i++) GameManager.PlayAudio(GameManager.AudioID.voPatronEjected);
		// A chance roll lets only part of the 200 requests play, expected to be between 60 and
		// 140.
		Assert.InRange(Played(source, "voPatronEjected"), 60, 140);
		GameManager.PlayAudio(GameManager.AudioID.voPlayerDeath);
		// voPlayerDeath plays the clip named "Fail".
		Assert.Equal(1, Played(source, "Fail"));
		// A kid's pop effect plays its sound by PlaySound's delayed Invoke.
		var pop = UnityEngine.Object.Instantiate(Player.all.First(k => !k.isPlayer && k.enabled).killEffect).AddComponent<AudioSource>();
		Host.Frame();
		Assert.Empty(pop.played);
		WaitUntil(() => Played(pop, "Pop") == 1, 0.2f);
	}

	[Fact]
	public void ConfigSetsMixerKeepsDefaultsSavesAndReloadsOnItsHotkey()
	{
		// On a device whose numbers take a decimal comma, config.txt's decimal points still read as such.
		var culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		// A comma-decimal culture with '.' as group separator.
		CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
		CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator = ".";
		// Lines starting with '#' are comments even when indented, and "speed = 2=3" splits at the
		// first '=' into a trimmed key and the value "2=3".
		Launch("shownIntro=1\n", "# levels\naudio.mixer.SFX=-9.5\n  # x=1\nhotkeyReloadConfig=Space\nspeed = 2=3\n");
		float sfx;
		GameManager.main.mainAudioMixer.GetFloat("SFX", out sfx);
		Assert.Equal(-9.5f, sfx);
		// The default string's components split on commas while 4.5 still reads as four and a
		// half.
		Assert.Equal(new Vector4(1f, 2f, 3f, 4.5f), Config.GetConfigValue("tint", "1,2,3,4.5").AsVector4());
		CultureInfo.CurrentCulture = culture;
		Assert.False(Config.configValues.ContainsKey("# x") || Config.configValues.ContainsKey("# levels"));
		Assert.Equal("2=3", Config.GetConfigValue("speed", 1).AsString());
		// A missing key with a default takes that default and is written out as lives=7 on save.
		Assert.Equal(7, Config.GetConfigValue("lives", 7).AsInt());
		// A missing key with no default reads as an empty string.
		Assert.Equal("", Config.GetConfigValue("absent").AsString());
		Config.configValues["audio.mixer.SFX"].value = "-3";
		Config.SaveConfig();
		string saved = File.ReadAllText(Path.Combine(dataDir, "config.txt"));
		// The save writes CRLF line endings and keeps comment lines in their place.
		Assert.Contains("# levels\r\naudio.mixer.SFX=-3\r\n", saved);
		Assert.Contains("\r\nlives=7\r\n", saved);
		File.WriteAllText(Path.Combine(dataDir, "config.txt"), "audio.mixer.SFX=-5\nhotkeyReloadConfig=Space\n");
		// R is not the configured hotkey, so nothing reloads; Space reloads config.txt from disk
		// and picks up -5.
		Host.Key(KeyCode.R);
		Assert.Equal(-3f, Config.GetConfigValue("audio.mixer.SFX").AsFloat());
		Host.Key(KeyCode.Space);
		Assert.Equal(-5f, Config.GetConfigValue("audio.mixer.SFX").AsFloat());
	}
}
