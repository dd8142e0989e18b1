/*
 * Each test boots a run with intro and tutorial marked done, copies named pieces of the level's
 * course next to the player, advances the host clock and checks death, game over, analytics,
 * achievement steps and castle deflation. Run must come first in every test: it sets the shared
 * field p and turns continue off, so any death goes straight to game over. Spawn finds pieces
 * through GameTest.Piece by name. Touch and WaitUntil are the only ways time passes besides direct
 * Host calls.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using GooglePlayGames;
using Xunit;

// Danger blocks, hazard AIs, balloons and props, deflation by leaks. The hazards
// are the pieces of the scene's course segments (the level's tiers), put into a run where the test needs them.
public class HazardTests : GameTest
{
	/// <summary>
	/// The run's main player, read once the run has started; null before Run.
	/// </summary>
	Player p;

	void Run()
	{
		// Marking intro and tutorial as done lets Play start a run directly.
		Boot(d => File.WriteAllText(Path.Combine(d, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"));
		Host.Press("Canvas/StartUI/PlayButton");
		Host.Wait(0.5f);
		// Read after the wait, once the pressed Play has created the run's player.
		p = Player.mainPlayer;
		UIManager.main.allowContinue = false; // a death goes straight to game over
	}

	// A piece where the scene puts it: a course segment of the level's tiers, or a piece on one.
	static GameObject Spawn(string name, Vector3 pos)
	{
		// The piece taken from the level's segments is instantiated at pos with no rotation; the
		// level's own piece stays where it is.
		return UnityEngine.Object.Instantiate(Piece(name), pos, Quaternion.identity);
	}

	// Two frames: at least one fixed step, where contacts are found.
	static void Touch() { Host.Wait(0.03f); }

	static void WaitUntil(Func<bool> done, float max = 10f)
	{
		// Steps one frame at a time, adding Host.FrameTime per frame, until done holds or about
		// max seconds have passed; the assert then fails the test if the budget ran out.
		for (float t = 0f; !done() && t < max; t += Host.FrameTime) Host.Frame();
		Assert.True(done());
	}

	[Fact]
	public void TheCourseLaysEachHazardPieceInThePlayersLaneAfterThePlainAndBlockSegments()
	{
		Run();
		var level = UIManager.main.gameRoot.GetComponentInChildren<LevelGenerator>();
		var laid = new System.Collections.Generic.List<string>();
		// With the player disabled, the loop alone moves it, 0.5 units a frame at height 100, so
		// the generator lays segments without the player touching any.
		p.enabled = false; // carried along above the course
		while (laid.Count < 15)
		{
			p.transform.position = new Vector3(p.transform.position.x + 0.5f, 100f, -3.5f);
			Host.Frame();
			// Name plus x is the key, so a segment is recorded once, while another copy of the
			// same segment at a new x counts again.
			foreach (var s in level.currentSegments) if (s != null && !laid.Contains(s.name + s.transform.position.x)) laid.Add(s.name + s.transform.position.x);
		}
		// After the first eight laid segments, the seven hazard segments follow 20 units apart,
		// from x 160 to 280.
		Assert.Equal(new[] { "BalloonSegment(Clone)160", "DangerSegment(Clone)180", "ShockwaveSegment(Clone)200", "ChargerSegment(Clone)220",
			"ShooterSegment(Clone)240", "MissileSegment(Clone)260", "LeakSegment(Clone)280" }, laid.Skip(8).Take(7));
		// Each hazard piece in the level sits at z -3.5, the lane the player is kept in above.
		Assert.All(new[] { "Fire", "Charger", "ShockwaveSpawner1", "Shooter", "BalloonBaby", "PopBalloon", "Leak", "LeakKid" },
			n => Assert.Equal(-3.5f, Piece(n).transform.position.z));
		Assert.Contains(level.rewardSegments, s => s.name == "BalloonSegment");
	}

	[Fact]
	public void DangerBlockDeflectsThePlayerAndKnocksItsNeighboursOff()
	{
		Run();
		// The segment's first block half a unit ahead of the player.
		var seg = Spawn("DangerSegment", p.transform.position + new Vector3(0.5f - 8f, 0f, 3.5f));
		var neighbour = seg.transform.Find("Block2");
		float x = neighbour.position.x;
		// Contact happens within 0.05 s: the player spins and moves up and forward instead of
		// dying.
		Host.Wait(0.05f);
		Assert.True(p.spinning);
		Assert.True(p.velocity.x > 0f && p.velocity.y > 0f);
		Host.Wait(0.5f);
		Assert.False(p.dead || UIManager.isGameOver);
		Assert.True(neighbour.position.x > x + 3f);
		Assert.NotNull(neighbour.GetComponent<CastleMaterial>());

		var fire = seg.transform.Find("Fire");
		Assert.Equal(0.6f, fire.position.y, 3);
		// The fire keeps emitting until just under 30 s after the spawn, stops by 30.1 s and is
		// destroyed within another second.
		Host.Wait(29.9f);
		Assert.True(fire.GetComponentInChildren<ParticleSystem>().emission.enabled);
		Host.Wait(0.2f);
		Assert.False(fire.GetComponentInChildren<ParticleSystem>().emission.enabled);
		Host.Wait(1f);
		// Compared with == because a destroyed Unity object equals null.
		Assert.True(fire == null);
	}

	[Fact]
	public void TheFireKillsOnTouch()
	{
		Run();
		// Spawned at z 20, out of the lane; one frame lets it start before its fire is moved 0.8
		// up onto the player's body.
		var seg = Spawn("DangerSegment", new Vector3(0f, 0f, 20f));
		Host.Frame();
		seg.transform.Find("Fire").position = p.transform.position + new Vector3(0f, 0.8f, 0f);
		Touch();
		Assert.True(p.dead && UIManager.isGameOver);
		Assert.Equal("DangerSegment(Clone).Fire", Analytics.recordedEvents.Last(e => e.customEventName == "GameOver").eventData["deathObject"]);
	}

	[Fact]
	public void BlocksPast80mMayBeExplosiveShowCloseCallsAndKill()
	{
		Run();
		// 80 m past the run's reference distance; the segment's first block is 8 units past its
		// origin, so the -8 puts that block at 80 m.
		float start = UIManager.main.referenceDistance + 80f;
		var at80 = Spawn("DangerSegment", new Vector3(start - 8f, 0f, 20f)); // its block at 80 m
		var far = Spawn("DangerSegment", new Vector3(start + 2600f, 0f, 20f));
		Host.Wait(0.05f);
		// At 80 m no block is explosive; at 2680 m the block named Piece is replaced by an
		// explosive one.
		Assert.DoesNotContain(at80.GetComponentsInChildren<DangerObject>(), d => d.explosive && d.name != "Fire");
		Assert.Null(far.transform.Find("Piece"));
		var exp = far.transform.Find("ExplosiveBlock(Clone)").GetComponent<DangerObject>();
		Assert.True(exp.explosive);
		// The far segment's fire is turned off so only the explosive block can touch the player.
		far.transform.Find("Fire").gameObject.SetActive(false);

		// 1.3 units to the side is a close call without death; at 0 offset the next touch kills.
		exp.transform.position = p.transform.position + new Vector3(1.3f, 0.8f, 0f);
		Touch();
		Assert.True(UIManager.main.closeCallUI.gameObject.activeSelf);
		Assert.False(p.dead);

		exp.transform.position = p.transform.position + new Vector3(0f, 0.8f, 0f);
		Touch();
		Assert.True(p.dead && UIManager.isGameOver);
		Assert.False(UIManager.main.closeCallUI.gameObject.activeSelf);
		var rb = p.GetComponent<Rigidbody>();
		Assert.False(rb.isKinematic);
		// The blast leaves the player's body non-kinematic at a speed of 180.
		Assert.Equal(180f, rb.velocity.magnitude, 1);
		Assert.Equal("DangerSegment(Clone).ExplosiveBlock(Clone)", Analytics.recordedEvents.Last(e => e.customEventName == "GameOver").eventData["deathObject"]);
	}

	[Fact]
	public void ChargerChargesBackAndForthAndKillsWithinReach()
	{
		Run();
		// Far along the course: the castle's right limit is open.
		var charger = Spawn("Charger", new Vector3(500f, 0f, 10f));
		Host.Wait(1.9f);
		// The charger stays at x 500 for the first 1.9 s, has moved 3 units back by 2.6 s, then
		// turns and passes 497.5.
		Assert.Equal(500f, charger.transform.position.x);
		Host.Wait(0.7f);
		Assert.Equal(497f, charger.transform.position.x, 0);
		Host.Wait(1.6f);
		Assert.True(charger.transform.position.x > 497.5f);
		Assert.False(p.dead);

		// Standing on the player kills within a single frame.
		charger.transform.position = p.transform.position;
		Host.Frame();
		Assert.True(p.dead && UIManager.isGameOver);
	}

	[Fact]
	public void GroundWaveBouncesOnlyGroundedPlayersInItsSweep()
	{
		Run();
		// Carried above the course until the 200 m segment is laid, then set down on the floor 40 m behind
		// it: its waves' first sweep starts where the course lays them.
		var level = UIManager.main.gameRoot.GetComponentInChildren<LevelGenerator>();
		p.enabled = false;
		while (!level.currentSegments.Any(s => s != null && s.name == "ShockwaveSegment(Clone)"))
		{
			p.transform.position = new Vector3(p.transform.position.x + 0.5f, 100f, -3.5f);
			Host.Frame();
		}
		// x 176 is 24 units short of the segment laid at 200.
		p.transform.position = new Vector3(176f, 0f, -3.5f);
		p.enabled = true;
		Host.Wait(0.05f);
		Assert.False(p.dead);

		// An airborne player (above 1.5) survives a wave started at floor level just behind it.
		WaitUntil(() => p.transform.position.y > 1.5f);
		Spawn("Shockwave1", p.transform.position - new Vector3(0.5f, p.transform.position.y, 0f));
		Host.Wait(0.2f);
		Assert.False(p.dead);
		// Once the player is back on the floor, a wave killing it also kills a kid in the same
		// sweep.
		WaitUntil(() => p.transform.position.y < 0.1f);
		// A kid on the floor in the same sweep is bounced too.
		var kid = UnityEngine.Object.Instantiate(MainScene.Character("Kid", false, Color.white), new Vector3(p.transform.position.x + 0.5f, 0f, -3.5f), Quaternion.identity).GetComponent<Player>();
		Spawn("Shockwave1", p.transform.position - new Vector3(0.2f, p.transform.position.y, 0f));
		Host.Wait(0.05f);
		Assert.True(p.dead && UIManager.isGameOver);
		Assert.True(kid.dead);
	}

	[Fact]
	public void LungingWaveTacklesOnlyTheTargetItReaches()
	{
		Run();
		WaitUntil(() => p.transform.position.y > 2f);
		var x = p.transform.position.x;
		// It runs at the coming player, a kid behind it.
		var wave = Spawn("Shockwave0", new Vector3(x + 3f, 0f, -3.5f));
		UnityEngine.Object.Instantiate(MainScene.Character("Kid", false, Color.white), new Vector3(x + 3.5f, 0f, -3.5f), Quaternion.identity);
		Host.Wait(0.1f);
		Assert.True(wave.transform.position.y > 0f);
		Assert.False(p.dead || UIManager.isGameOver);
		// A kid it reaches far ahead is tackled, and the run goes on.
		var kid = UnityEngine.Object.Instantiate(MainScene.Character("Kid", false, Color.white), new Vector3(x + 15f, 0f, -3.5f), Quaternion.identity).GetComponent<Player>();
		// The kid dies while the run goes on, since only the main player ends it.
		Spawn("Shockwave0", kid.transform.position + new Vector3(0.8f, 0f, 0f));
		Host.Frame();
		Assert.True(kid.dead);
		Assert.False(p.dead || UIManager.isGameOver);

		WaitUntil(() => p.transform.position.y < 0.1f);
		wave = Spawn("Shockwave0", p.transform.position + new Vector3(0.8f, -p.transform.position.y, 0f));
		Host.Frame();
		Assert.True(p.dead && UIManager.isGameOver);
		// A tackled player is parented to the wave's TackleNode.
		Assert.Equal(wave.transform.Find("TackleNode"), p.transform.parent);
		// It tackles once: the game-over screen's Play returns to the menu.
		Host.Wait(3f);
		Assert.True(Host.Press("Canvas/GameOverUI/PlayButton"));
		Host.Wait(1f);
		Assert.StartsWith("screen: menu", Host.Show());
	}

	[Fact]
	public void MissileDivesAndExplodesAndAShooterProjectileKills()
	{
		Run();
		// The missile starts 6 units up and must fall below 0.25 within 3 s; its blast appears the
		// next frame and the missile is destroyed the frame after.
		var missile = Spawn("Missile", new Vector3(0f, 6f, 0f));
		WaitUntil(() => missile.transform.position.y < 0.25f, 3f);
		Host.Frame();
		Assert.NotNull(GameObject.Find("MissileBlast(Clone)"));
		Host.Frame();
		Assert.True(missile == null);

		Spawn("Shooter", new Vector3(p.transform.position.x - 4f, 0f, -3.5f));
		Projectile shot = null;
		// The assignment inside the lambda keeps the first projectile found, within 15 s.
		WaitUntil(() => (shot = FindActive<Projectile>()) != null, 15f);
		Assert.False(p.dead);
		shot.transform.position = p.transform.position + new Vector3(0f, 0.8f, 0f);
		Touch();
		Assert.True(p.dead && UIManager.isGameOver);
	}

	[Fact]
	public void BalloonsPopWhenThePlayerReachesThem()
	{
		Run();
		var steps = PlayGamesPlatform.Instance.achievementSteps;
		string pop10 = SocialManager.achievement_pop_10_balloons;
		// before stays 0 when the achievement has no steps yet.
		steps.TryGetValue(pop10, out int before);
		var away = Spawn("BalloonBaby", new Vector3(0f, 0f, 20f));
		var baby = Spawn("BalloonBaby", p.transform.position - new Vector3(0f, 1f, 0f));
		Host.Wait(0.05f);
		// The far balloon is registered as a side-slam target; the one just under the player loses
		// its balloon at once and adds one step.
		Assert.Contains(away.GetComponentInChildren<SideSlamTarget>(), SideSlamTarget.targets);
		Assert.Null(baby.transform.Find("Baby/Balloon"));
		Assert.Equal(before + 1, steps[pop10]);
		Assert.Contains(GameManager.main.audioSource.played, s => s.clip.name == "sfxPopBalloon");
		var pivot = baby.transform.Find("Baby");
		float y = pivot.position.y;
		Host.Wait(0.5f);
		// Without its balloon the baby's pivot rises more than a unit in half a second.
		Assert.True(pivot.position.y > y + 1f);

		// Placed at body height, the pop balloon counts a second step on touch and is destroyed a
		// frame later.
		var balloon = Spawn("PopBalloon", p.transform.position + new Vector3(0f, 0.8f, 0f));
		Touch();
		Assert.Equal(before + 2, steps[pop10]);
		Host.Frame();
		Assert.True(balloon == null);
	}

	[Fact]
	public void LeaksDeflateTheCastleUntilTheRunEnds()
	{
		Run();
		// A leak and a leak kid deflate from when their segment is laid ahead.
		Spawn("LeakSegment", new Vector3(0f, 0f, 10f));
		Host.Wait(1f);
		float d = BouncyCastle.main.deflationAmt;
		// One second after the leak segment appears, deflation is 0.05 and the inflation meter
		// shows its complement.
		Assert.Equal(0.05f, d, 2);
		Assert.Equal(1f - d, UIManager.main.inflationMeter.Value, 2);
		// Deflation alone ends the run within 25 s, with deflationAmt reaching 1 and the player
		// not killed.
		WaitUntil(() => UIManager.isGameOver, 25f);
		Assert.True(BouncyCastle.main.deflationAmt >= 1f);
		Assert.False(p.dead);
		// One game over: its slow motion ends although the castle keeps deflating.
		Host.Wait(2f);
		// Two seconds later time scale is back to its start value while the castle stays below
		// half height.
		Assert.Equal(UIManager.initialTimeScale, Time.timeScale);
		Assert.True(BouncyCastle.main.transform.localScale.y < 0.5f);
	}

	[Fact]
	public void PatchedLeaksGoAndOnlyThenTheCastleReinflates()
	{
		Run();
		var leak = Spawn("Leak", new Vector3(-5f, 0f, 10f));
		var kid = Spawn("LeakKid", new Vector3(5f, 0f, 10f));
		Host.Wait(1f);
		leak.transform.position = p.transform.position;
		// Moving the leak onto the player patches it: the patch effect appears, and the leak is
		// removed within half a second.
		Host.Frame();
		Assert.NotNull(GameObject.Find("LeakPatched(Clone)"));
		Assert.True(leak != null);
		Host.Wait(0.5f);
		Assert.True(leak == null);
		float d = BouncyCastle.main.deflationAmt;
		Host.Wait(1f);
		// With the kid still there, deflation keeps rising, 0.02 a second.
		Assert.Equal(0.02f, BouncyCastle.main.deflationAmt - d, 2);

		kid.transform.position = p.transform.position;
		Host.Frame();
		// The touched kid's Player is enabled, and the kid is gone half a second later.
		Assert.True(kid.GetComponent<Player>().enabled);
		Host.Wait(0.5f);
		Assert.True(kid == null);
		Assert.Empty(BounceObject.all);
		d = BouncyCastle.main.deflationAmt;
		Host.Wait(1f);
		// With no bounce objects left, deflation falls by 0.03 to 0.04 a second.
		Assert.InRange(d - BouncyCastle.main.deflationAmt, 0.03f, 0.04f);
	}
}
