/*
 * Boots the scene through the host, starts a run where needed, and checks small visual behaviours
 * by reading transforms, materials, animation states and UI text after frames or waits. Prefs and
 * Run write the playerprefs file, with Run adding per-test keys after the shared shownIntro and
 * doneTutorial lines and pressing Play. WaitUntil and WalkOnKid poll frame by frame for the state
 * a check needs. A few tests read private fields by reflection or hook a one-shot OnUpdate
 * component so their code runs inside the game's Update.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainScene;

// The small visual behaviours and helpers, taken from the objects the scene puts them on.
public class VisualTests : GameTest
{
	/// <summary>
	/// Compares by distance rather than per component and puts the actual vector in the failure
	/// message; the default tolerance is 0.01 units.
	/// </summary>
	static void Near(Vector3 want, Vector3 got, float within = 0.01f) { Assert.True(Vector3.Distance(want, got) < within, got.ToString()); }
	/// <summary>
	/// Renderer.material returns the renderer's own instance, so checks see changes made to that
	/// instance.
	/// </summary>
	static Material Skin(GameObject g) { return g.GetComponent<Renderer>().material; }
	/// <summary>
	/// Each line ends in a newline, so keys appended by Run start on a line of their own.
	/// </summary>
	static void Prefs(string dir) { File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"); }
	static UIManager UI => UIManager.main;
	/// <summary>
	/// The castle root is the parent of the BouncyCastle found under enviroNode; Clouds, Flag,
	/// Banner, Balloons and Pinwheel are looked up beneath it.
	/// </summary>
	static Transform Castle => UI.enviroNode.GetComponentInChildren<BouncyCastle>().transform.parent;

	Player Run(string prefs = "")
	{
		// Extra keys are appended as given, so callers end each one with a newline, as in
		// "selectedChar=Cactus\n".
		Boot(dir => { Prefs(dir); File.AppendAllText(Path.Combine(dir, "playerprefs.txt"), prefs); });
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1f);
		return Player.mainPlayer;
	}

	static void WaitUntil(System.Func<bool> done, float seconds = 10f)
	{
		// Runs up to seconds times 60 frames, for example 600 for the default 10 s; done is
		// checked once more afterwards, so a timeout fails the assert.
		for (int i = 0; i < seconds * 60 && !done(); i++) Host.Frame();
		Assert.True(done());
	}

	// A walk-on kid that has reached the castle.
	static Player WalkOnKid()
	{
		var spawners = UI.gameRoot.GetComponentInChildren<SpawnManager>().spawners;
		// Waits up to 1200 frames for any spawned object with an enabled Player, then returns the
		// first such object across all spawners.
		WaitUntil(() => spawners.Any(s => s.spawnedObjects.Any(k => k.GetComponent<Player>().enabled)), 20f);
		return spawners.SelectMany(s => s.spawnedObjects).First(k => k.GetComponent<Player>().enabled).GetComponent<Player>();
	}

	[Fact]
	public void DuringARunThePlayersFaceChangesAndTheCameraShakes()
	{
		Run();
		var face = Player.mainPlayer.GetComponentInChildren<Face>();
		var anim = face.GetComponent<Animation>();
		var m = Skin(face.gameObject);
		// The face starts on the sheet's top-left cell, a quarter of the texture wide and high.
		Assert.Equal((new Vector2(0f, 0.75f), new Vector2(0.25f, 0.25f)), (m.mainTextureOffset, m.mainTextureScale));
		// The characters' sheet, not the keeper's.
		Assert.Equal(("FaceSheet", "CastleMasterFaces"), (m.mainTexture.name, Skin(UI.castleMaster.faceAnimation.gameObject).mainTexture.name));
		// Frame 5.5 gives offset (0.25, 0.5). That fits four cells to a row with the frame
		// truncated: 5 mod 4 is column 1, so x is 0.25; 5 div 4 is one row down from 0.75, so y is
		// 0.5.
		face.frame = 5.5f;
		Host.Frame();
		Assert.Equal(new Vector2(0.25f, 0.5f), m.mainTextureOffset);
		WaitUntil(() => anim.IsPlaying("Blink") || anim.IsPlaying("LookAround"), 3f);
		face.Die();
		Host.Frame();
		Assert.True(anim.IsPlaying("Dead") && anim["Dead"].layer == 1);
		var cam = Camera.main.GetComponent<CinematicCamera>();
		// 0.2 s after the shake starts the camera is turned off its target; by 1.7 s it is back
		// within 0.1 degrees.
		cam.Shake(0.4f, 9, .1f, 1f);
		Host.Wait(0.2f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) > 0.1f);
		Host.Wait(1.5f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) < 0.1f);
		// The first character's kids wear its kid attachment too.
		Assert.NotNull(WalkOnKid().headNode.GetComponentInChildren<HelmetEffect>());
	}

	[Fact]
	public void HeadsAndEyesTurnToThePlayerAndTheFaceSwapsWhileHit()
	{
		Boot(Prefs);
		// At the menu the keeper's face turns to a kid of its queue.
		var keeper = UI.castleMaster.faceAnimation.transform;
		Host.Wait(3f);
		// After 3 s at the menu, some non-player kid lies within 10 degrees of the keeper's
		// facing.
		Assert.Contains(Player.all, k => !k.isPlayer && Vector3.Angle(keeper.forward, k.transform.position - keeper.position) < 10f);

		Host.Press("Canvas/StartUI/PlayButton");
		var kid = WalkOnKid();
		var p = Player.mainPlayer;
		Host.Wait(1.2f);
		var head = kid.headNode;
		Assert.True(Vector3.Angle(head.forward, p.transform.position - head.position) < 2f);
		var eyes = head.Find("Eyes");
		// The eyes sit 0.05 units from the head centre toward the player, within 0.005.
		Near(head.position + (p.transform.position - head.position).normalized * 0.05f, eyes.position, 0.005f);
		var looks = head.GetComponent<FacialExpressions>();
		var normal = Skin(head.gameObject).mainTexture;
		// A hit shows the slam texture on the next frame and restores the original within a
		// second; a bounce then switches head-look off.
		kid.Hit(false, 0.5f);
		Host.Frame();
		Assert.Same(looks.slamTexture, Skin(head.gameObject).mainTexture);
		Host.Wait(1f);
		Assert.Same(normal, Skin(head.gameObject).mainTexture);
		p.BouncePlayer(kid);
		Assert.False(head.GetComponent<SimpleHeadLook>().enabled);
	}

	[Fact]
	public void SignsFaceTheCameraShadowsKeepToTheFloorAndTheCastleSpins()
	{
		var p = Run();
		UIManager.TriggerCloseCall(p.transform.position + new Vector3(1f, 2f, 0f));
		Host.Frame();
		var sign = UI.closeCallUI.transform;
		Assert.True(Vector3.Angle(sign.forward, Camera.main.transform.position - sign.position) < 1f);
		WaitUntil(() => p.transform.position.y > 2f);
		var shadow = p.transform.Find("CharShadow");
		// This is the height above the shadow plane at y 0.01. At y 3.01, dist is 3, which gives a
		// scale of 1.3 and an alpha of 0.6 × 0.7 = 0.42.
		float dist = p.transform.position.y - 0.01f;
		Near(new Vector3(p.transform.position.x, 0.01f, p.transform.position.z), shadow.position);
		Assert.True(Quaternion.Angle(Quaternion.identity, shadow.rotation) < 0.1f);
		Assert.Equal(1f + dist * 0.1f, shadow.localScale.x, 2);
		Assert.Equal(0.6f * (1f - dist * 0.1f), Skin(shadow.gameObject).color.a, 2);
		float angle = Castle.Find("Pinwheel").eulerAngles.z;
		Host.Wait(0.5f);
		// Adding 360 before the modulo keeps the turn positive across the wrap; the pinwheel turns
		// 43 to 47 degrees in 0.5 s.
		Assert.InRange((Castle.Find("Pinwheel").eulerAngles.z - angle + 360f) % 360f, 43f, 47f);
		Near(new Vector3(0f, 6f, 2f), Castle.Find("Balloons").position);
	}

	[Fact]
	public void TheIntroWalksItsKidWithAShakeAtMostEvery50msFadesItsSpotlightAndKeepsTheModelsStill()
	{
		Boot();
		// Booting without prefs shows gender select; every rigidbody there, inactive ones
		// included, must be kinematic.
		Assert.All(UI.genderSelectScreen.GetComponentsInChildren<Rigidbody>(true), r => Assert.True(r.isKinematic));
		Assert.True(Host.Press("Canvas/GenderSelectScreen/MaleButton"));
		var walker = UI.introRoot.GetComponentInChildren<ScriptedMovement>();
		var spot = UI.introRoot.GetComponentInChildren<Projector>();
		var shake = typeof(ScriptedMovement).GetField("shakePos", BindingFlags.NonPublic | BindingFlags.Instance);
		// Reads the private shakePos field over 30 frames, half a second at the 60 frames per
		// second that WaitUntil counts. A new shake at most every 50 ms allows about 10 distinct
		// values, and 6 to 10 are accepted.
		var picks = Enumerable.Range(0, 30).Select(i => { Host.Frame(); return shake.GetValue(walker); }).Distinct().Count();
		Assert.InRange(picks, 6, 10);
		// The first waypoint has no parent, so it does not move with the walker's transform.
		Assert.Null(walker.waypoints[0].transform.parent);
		Assert.Equal(-6f, walker.transform.position.x, 3);
		Assert.NotEqual(Vector3.zero, walker.body.localPosition);
		Host.Wait(1.5f);
		Assert.True(walker.transform.position.x > -3f);
		// Checked to one decimal place: the spotlight's far clip is 6 here and 0.1 once the walker
		// is gone and 3 more seconds have passed.
		Assert.Equal(10f - 2f * 2f, spot.farClipPlane, 1);
		WaitUntil(() => walker == null, 4f);
		Host.Wait(3f);
		Assert.Equal(0.1f, spot.farClipPlane);
	}

	[Fact]
	public void AKnockedOffKidsCandyFliesToTheCounterAndPays()
	{
		Run();
		var kid = WalkOnKid();
		var candy = kid.killEffect;
		int coins = UI.sessionCoins;
		// Right after the bounce the candy is active and detached; it is destroyed within 5 s,
		// having added one coin and played uiCandyGet.
		Player.mainPlayer.BouncePlayer(kid);
		Host.Frame();
		Assert.True(candy.activeSelf);
		Assert.Null(candy.transform.parent);
		WaitUntil(() => candy == null, 5f);
		Assert.Equal(coins + 1, UI.sessionCoins);
		Assert.Contains(GameManager.main.audioSource.played, s => s.clip.name == "uiCandyGet");
	}

	[Fact]
	public void LooksScrollPickRandomlyAndFollowTheCastleTheme()
	{
		var p = Run();
		var clouds = Castle.Find("Clouds").gameObject;
		float u = Skin(clouds).mainTextureOffset.x;
		Host.Wait(1f);
		// Clouds scroll about 0.02 of the texture per second along u.
		Assert.InRange(Skin(clouds).mainTextureOffset.x - u, 0.019f, 0.021f);
		Assert.Contains(Castle.Find("Flag").GetComponent<Renderer>().sharedMaterial, GameManager.main.themes[0].castleMaterials);
		Assert.StartsWith("Banner", Skin(Castle.Find("Banner").gameObject).mainTexture.name);
		Assert.InRange(Castle.Find("Balloons").Cast<Transform>().Count(b => b.gameObject.activeSelf), 1, 2);
		// The hands share the body's material instance, so a change to one shows on both.
		Assert.Same(p.renderers[0].material, p.bodyNode.Find("Hands").GetComponent<Renderer>().sharedMaterial);

		// A course block takes the castle's colours and follows its theme.
		var blocks = UI.gameRoot.GetComponentInChildren<LevelGenerator>(true).tiers[1].segments[1];
		var block = Object.Instantiate(blocks.gameObject).GetComponentInChildren<DangerObject>().GetComponent<Renderer>();
		BouncyCastle.main.themeID = 1;
		// After one frame the block has a CastleMaterial; after a second frame it uses theme 1's
		// first castle material.
		Host.Frame();
		Assert.NotNull(block.GetComponent<CastleMaterial>());
		Host.Frame();
		Assert.Same(GameManager.main.themes[1].castleMaterials[0], block.sharedMaterial);
	}

	[Fact]
	public void AnimationHelpersQueueSpeedUpLayerCleanUpAndHoldThePause()
	{
		Run();
		var star = Object.Instantiate(BouncyCastle.main.bounceStarEffect).GetComponent<Animation>();
		var hit = Object.Instantiate(Player.mainPlayer.slamHitEffects[0]);
		var baby = Object.Instantiate(Piece("BalloonBaby"));
		Host.Frame();
		// Right after spawning, the star pops without spinning; StarSpin is playing by 0.7 s and
		// the star is gone by 1.2 s.
		Assert.True(star.IsPlaying("StarPop") && !star.IsPlaying("StarSpin"));
		Assert.True(baby.GetComponent<Animation>().IsPlaying("Bob") && baby.GetComponent<Animation>()["Bob"].layer == 1);
		Host.Wait(0.3f);
		Assert.False(hit.GetComponent<Animation>().IsPlaying("Burst")); // a 0.5 s clip at double speed
		Host.Wait(0.4f);
		Assert.True(star.IsPlaying("StarSpin"));
		Assert.True(hit == null); // its particles are gone, well before its Destroyer's 2 s
		Host.Wait(0.5f);
		Assert.True(star == null);
		// After FlyOff, the baby's LayerAnimation is off within a second.
		baby.GetComponentInChildren<BalloonBaby>().FlyOff();
		Host.Wait(1f);
		Assert.False(baby.GetComponent<LayerAnimation>().enabled);

		// The pause menu holds time still while the game would ease it (as it does after a scene load).
		Assert.True(Host.Press("Canvas/GameUI/PauseButton"));
		// slowMoTime of 1 is set while paused; time must stay at 0 until Resume is pressed and
		// reach 1 after it.
		UI.slowMoTime = 1f;
		Host.Wait(0.5f);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Host.Press("Canvas/PauseMenu/ResumeButton"));
		Host.Wait(1f);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void RagdollPartsHoldStretchDetachAndTrailsStop()
	{
		var p = Run();
		var hips = p.bodyNode.Find("hips");
		Assert.True(hips.GetComponent<CharacterJoint>().enableProjection);
		// Moved 3 units off, the hips are back at their local origin after one frame.
		hips.localPosition = new Vector3(3f, 0f, 0f);
		Host.Frame();
		Assert.Equal(Vector3.zero, hips.localPosition);
		Assert.True(p.trail.gameObject.activeSelf);

		// A ball whose rider is knocked off falls free.
		var spawner = UI.gameRoot.GetComponentInChildren<SpawnManager>().spawners[0];
		// Round 2 with an attachment chance of 1 gives the spawned rider an attachment; its ball
		// is found under pivotNode.
		UIManager.SetRoundNumber(2);
		spawner.attachmentChance = 1f;
		spawner.Spawn();
		var rider = spawner.spawnedObjects.Last().GetComponent<Player>();
		var ball = rider.pivotNode.GetComponentInChildren<BouncyBall>();
		WaitUntil(() => rider.attachemnts.Count > 0);
		// Enabled by hand before the bounce; afterwards the ball's rigidbody is no longer
		// kinematic.
		rider.enabled = true;
		p.BouncePlayer(rider);
		Assert.False(ball.GetComponent<Rigidbody>().isKinematic);

		// The charger's effect: its clip sends Charge, then EndCharge at the end of the charge, which stops the particles.
		var charger = Object.Instantiate(Piece("Charger")).GetComponent<ChargerAI>();
		charger.chargeEffect.SetActive(true); // as ChargerAI does for a charging character
		Host.Frame();
		Assert.True(charger.chargeEffect.GetComponent<ParticleSystem>().emission.enabled);
		// Waits the charge's duration plus 0.1 s, past the EndCharge point.
		Host.Wait(charger.duration + 0.1f);
		Assert.False(charger.chargeEffect.GetComponent<ParticleSystem>().emission.enabled);

		// Killed as a block kills: the trail goes once the body stops.
		p.BouncePlayer(p, 1, true, 0, true);
		Assert.NotNull(p.trail.GetComponent<DisableTrailOnStop>());
		// It stays while the body flies; the body comes to rest exactly (a zero step never counts), then drifts slowly.
		Host.Wait(2f);
		Assert.True(p.trail.gameObject.activeSelf);
		// The 0.001 nudge makes one small non-zero step; a single frame then turns the trail off.
		p.transform.position += new Vector3(0.001f, 0f, 0f);
		Host.Frame();
		Assert.False(p.trail.gameObject.activeSelf);
	}

	[Fact]
	public void CactussKnockedOffKidsTurnPricklyAndDeathEffectsClearUp()
	{
		var p = Run("selectedChar=Cactus\n");
		// Spawned before the clear-up; it must be gone 0.2 s after it.
		var burst = Object.Instantiate(p.slamHitEffects[1]);
		var kid = WalkOnKid();
		var mat = kid.renderers[0].material;
		var skin = mat.mainTexture;
		p.BouncePlayer(kid);
		// Bouncing the kid swaps its texture for the first replacement texture of the Cactus kill
		// effect.
		Assert.Same(UI.playerChars[1].killEffect.GetComponent<TextureSwapEffect>().replacementTextures[0], mat.mainTexture);
		// As UIManager.UpdateCurrentChar calls it, within a frame.
		p.gameObject.AddComponent<OnUpdate>().run = DeathEffect.ClearAllEffects;
		Host.Frame();
		// After one frame, ClearAllEffects has put the kid's own texture back and emptied
		// DeathEffect.all.
		Assert.Same(skin, mat.mainTexture);
		Assert.Empty(DeathEffect.all);
		Host.Wait(0.2f);
		Assert.True(burst == null);
	}

	[Fact]
	public void NinjasKidsWearItsMaskAndShrinkAwayWhenKnockedOff()
	{
		var p = Run("character_Ninja=1\nselectedChar=Ninja\n");
		var kid = WalkOnKid();
		Host.Wait(0.5f);
		// Half a second in, the kid's head shows the face texture of the Ninja's kid attachment.
		Assert.Same(UI.playerChars[2].prefab.GetComponent<Player>().kidAttachment.GetComponent<FaceSwapEffect>().texture, Skin(kid.headNode.gameObject).mainTexture);
		p.BouncePlayer(kid);
		Host.Wait(0.25f);
		// The kid shrinks to half size, give or take 0.1, by 0.25 s and is destroyed by 0.55 s.
		Assert.InRange(kid.transform.localScale.x, 0.4f, 0.6f);
		Host.Wait(0.3f);
		Assert.True(kid == null);
	}
	/// <summary>
	/// Runs its action in its first Update and then clears it, so the action fires once; a null
	/// action does nothing.
	/// </summary>
	class OnUpdate : MonoBehaviour { public System.Action run; void Update() { run?.Invoke(); run = null; } }

	[Fact]
	public void AdvTextTypesMergesBulgesAndFades()
	{
		Boot(Prefs);
		var t = UI.coinText;
		var label = t.GetComponent<Text>();
		// Setting text directly shows it at once, before incremental printing is switched on.
		t.text = "105";
		Assert.Equal("105", label.text);
		t.incrementalPrinting = true;
		t.SetText("Hello");
		Host.Wait(0.1f);
		// At 0.1 s the label starts with the printed H and a white colour tag holds the rest; by
		// 0.6 s it reads Hello.
		Assert.StartsWith("H", label.text);
		Assert.Contains("<color=#ffffffff>", label.text);
		Host.Wait(0.5f);
		Assert.Equal("Hello", label.text);
		t.SetText("Help", false);
		// SetText with false keeps the shared prefix Hel plain and wraps only the new p in the
		// white tag, in the same call.
		Assert.Equal("Hel<color=#ffffffff>p</color>", label.text);
		// The bulge scales the label above 1 and drops the tag within 0.1 s, then settles back to
		// exactly 1 within a second.
		t.Bulge(true);
		Host.Wait(0.1f);
		Assert.Equal("Help", label.text);
		Assert.True(t.transform.localScale.x > 1f);
		Host.Wait(1f);
		Assert.Equal(1f, t.transform.localScale.x);
		t.DoFade();
		Host.Wait(1.2f);
		Assert.Equal(0f, label.color.a);
	}

	[Fact]
	public void ProgressBarsFollowTheirValueAndCallAtTheMaximumOnce()
	{
		Boot(Prefs);
		// A copy of the game-over screen's quest bar, shown on the canvas.
		var screen = UI.gameOverUI.GetComponent<GameOverScreen>();
		var back = Object.Instantiate(screen.questProgress.gameObject, UI.transform);
		var up = back.GetComponent<ProgressBarUpdater>();
		var bar = up.progressBar;
		var fill = (RectTransform)bar.transform;
		int maxed = 0;
		bar.maxValue = 100f;
		// Counts OnMaxCallback calls; reaching the maximum must fire it exactly once.
		bar.OnMaxCallback.AddListener(() => maxed++);
		var count = up.countText;
		// The count blends from 20 to 100. At 0.3 s the text still reads 20/100 right-aligned; by
		// 3.3 s it reads 100/100 left-aligned, with the fill's width offset at 0.
		up.initalCount = 20; up.targetCount = 100;
		up.blendSpeed = 2f; up.setCountTextPosition = true;
		Host.Wait(0.3f);
		Assert.Equal(("20/100", TextAnchor.MiddleRight), (count.text, count.alignment));
		Host.Wait(3f);
		Assert.Equal(("100/100", TextAnchor.MiddleLeft, 1), (count.text, count.alignment, maxed));
		Assert.Equal(0f, fill.sizeDelta.x, 2);
		Object.Destroy(up);
		var green = bar.targetColor = new Color(0f, 1f, 0f);
		// With the updater destroyed, an inverted bar at value 25 settles at a width offset of
		// -100 and a colour within 0.05 of green.
		bar.invert = true; bar.Value = 25f;
		Host.Wait(3f);
		Assert.Equal(-100f, fill.sizeDelta.x, 2);
		Assert.True(XUtils.ColorDiff(green, fill.GetComponent<Image>().color) < 0.05f);
	}

	[Fact]
	public void DevToolsCountFramesLogSaveFeedbackAndBackLabelsRise()
	{
		Boot(dir => { Prefs(dir); File.WriteAllText(Path.Combine(dir, "output.txt"), "old\n"); });
		Host.Wait(1f);
		// The FPS label is parsed with the invariant culture and must read 59 to 61 after a
		// second.
		Assert.InRange(double.Parse(Host.FindPath("Canvas/FPS").GetComponent<Text>().text, System.Globalization.CultureInfo.InvariantCulture), 59.0, 61.0);
		Assert.Contains("text Canvas/FPS: ", Host.Show());
		Logger.Log("hello");
		Assert.EndsWith("\nhello", Host.FindPath("Canvas/Console").GetComponent<Text>().text);
		// The log file's path is held in Logger's private static path field, which is read by
		// reflection.
		var log = (string)typeof(Logger).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.EndsWith("hello\n", File.ReadAllText(log));

		Assert.True(Host.Press("Canvas/StartUI/SettingsButton"));
		Host.FindPath("Canvas/SettingsUI/Feedback").GetComponent<InputField>().text = "great game";
		Assert.True(Host.Press("Canvas/SettingsUI/Feedback/SendButton"));
		// The feedback is appended after the seeded "old" line in dataDir's output.txt, and the
		// Feedback field gives way to a Thanks object.
		Assert.Equal("old\ngreat game\n", File.ReadAllText(Path.Combine(dataDir, "output.txt")));
		Assert.NotNull(Host.FindPath("Canvas/SettingsUI/Thanks"));
		Assert.Null(Host.FindPath("Canvas/SettingsUI/Feedback"));

		// The back key's pointer-up lifts the label that the press sank.
		var back = Host.FindPath("Canvas/SettingsUI/BackButton").GetComponent<ButtonText>();
		// The press sinks the label by 0.1 units; the pointer-up from the Escape key must bring it
		// back to zero.
		back.OnPressDown();
		Near(new Vector3(0f, -0.1f, 0f), back.subTransform.localPosition);
		Host.Key(KeyCode.Escape);
		Near(Vector3.zero, back.subTransform.localPosition);
	}
}
