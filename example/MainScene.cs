// Builds the game's scenes in code, as the editor scenes would hold them: plain objects carrying the
// game's own components and the references the scripts read. No art: textures, meshes and clips are
// blank placeholders with names and lengths. Prefabs are made with Engine.Prefab (outside the scene
// until Instantiate copies them). UnityEvent listeners that a scene would hold are wired here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MainScene
{
	// ---------- small builders ----------

	public static GameObject Obj(string name, Transform parent = null, bool active = true)
	{
		var g = new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		if (!active) g.SetActive(false);
		return g;
	}

	public static GameObject UI(string name, Transform parent, bool active = true)
	{
		var g = new GameObject(name, typeof(RectTransform));
		if (parent != null) g.transform.SetParent(parent, false);
		if (!active) g.SetActive(false);
		return g;
	}

	public static T Add<T>(GameObject g) where T : Component { return g.AddComponent<T>(); }

	public static Text Label(string name, Transform parent, string text = "", bool active = true)
	{
		var t = UI(name, parent, active).AddComponent<Text>();
		t.text = text;
		return t;
	}

	public static AdvText AdvLabel(string name, Transform parent, string text = "", bool active = true)
	{
		var t = Label(name, parent, text, active);
		return t.gameObject.AddComponent<AdvText>();
	}

	public static Button ButtonOn(string name, Transform parent, UnityAction onClick, bool active = true)
	{
		var b = UI(name, parent, active).AddComponent<Button>();
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	public static Toggle ToggleOn(string name, Transform parent, bool isOn, UnityAction<bool> onChange = null)
	{
		var t = UI(name, parent).AddComponent<Toggle>();
		t.isOn = isOn;
		if (onChange != null) t.onValueChanged.AddListener(onChange);
		return t;
	}

	public static AnimationClip Clip(string name, float length, WrapMode wrap = WrapMode.Once)
	{
		return new AnimationClip { name = name, length = length, wrapMode = wrap };
	}

	// A legacy Animation holding blank clips of these names.
	public static Animation Anim(GameObject g, params string[] clips)
	{
		var a = g.GetComponent<Animation>() ?? g.AddComponent<Animation>();
		foreach (var c in clips.Distinct())
			if (a[c] == null) a.AddClip(Clip(c, c.Contains("Idle") || c.Contains("Walk") || c.Contains("Running") || c.Contains("Flapping") ? 1f : 0.5f,
				c.Contains("Idle") || c.Contains("Walk") || c.Contains("Running") || c.Contains("Flapping") ? WrapMode.Loop : WrapMode.Once), c);
		return a;
	}

	public static Animator Animator(GameObject g, params string[] states)
	{
		var a = g.GetComponent<Animator>() ?? g.AddComponent<Animator>();
		foreach (var s in states) a.AddState(s, Clip(s, 0.5f));
		return a;
	}

	public static Material Mat(string name, Color color)
	{
		var m = new Material(Shader.Find("Standard")) { name = name };
		m.color = color;
		return m;
	}

	static Texture2D Tex(string name, int w = 4, int h = 4) { return new Texture2D(w, h) { name = name }; }

	static AudioClip Sound(string name) { return AudioClip.Create(name, 4410, 1, 44100, false); }

	public static T Renderer<T>(GameObject g, Material m) where T : Renderer
	{
		var r = g.AddComponent<T>();
		r.sharedMaterial = m;
		return r;
	}

	static ParticleSystem Particles(string name, Transform parent, bool active = true)
	{
		return Obj(name, parent, active).AddComponent<ParticleSystem>();
	}

	// ---------- the loading screen (first scene) ----------

	public static void BuildLoadingScene()
	{
		var loader = Obj("LoadingScreen");
		var animator = loader.AddComponent<Animator>();
		var intro = Clip("LoadingScreenIntro", 1f);
		intro.AddEvent(new AnimationEvent { functionName = "AnimationFinished", intParameter = 1, time = 0.5f });
		intro.AddEvent(new AnimationEvent { functionName = "AnimationFinished", intParameter = 2, time = 1f });
		var end = Clip("LoadingScreenEnd", 0.6f);
		end.AddEvent(new AnimationEvent { functionName = "AnimationFinished", intParameter = 3, time = 0.6f });
		animator.AddState("LoadingScreenIntro", intro);
		animator.AddState("LoadingScreenEnd", end);
		animator.updateMode = AnimatorUpdateMode.UnscaledTime;
		loader.AddComponent<SceneLoader>();
		loader.AddComponent<DontDestroyOnLoad>();
		var cam = Obj("LoaderCamera", loader.transform).AddComponent<Camera>();
		cam.orthographic = true;
	}

	// ---------- the Main scene ----------

	public static UIManager ui;

	public static void Build()
	{
		// Camera and its follow target.
		var camTarget = Obj("CameraTarget");
		camTarget.transform.position = new Vector3(0f, 3f, -12f);
		var follow = camTarget.AddComponent<TranslationTargetSimple>();
		var camObj = Obj("Main Camera");
		camObj.tag = "MainCamera";
		camObj.transform.position = new Vector3(0f, 3f, -12f);
		camObj.AddComponent<Camera>();
		var cine = camObj.AddComponent<CinematicCamera>();
		cine.target = camTarget.transform;
		cine.enabled = false;

		var input = Obj("InputHandler").AddComponent<InputHandler>();

		var gm = BuildGameManager();
		var chars = BuildCharacters();

		// Scene roots the UI manager points at.
		var enviroNode = Obj("EnviroNode").transform;
		var currentCharNode = Obj("CurrentCharNode").transform;
		currentCharNode.position = new Vector3(-2f, 1f, 0f);
		var gameRoot = Obj("GameRoot", null, false);
		var introRoot = Obj("IntroRoot", null, false);

		var canvasObj = UI("Canvas", null);
		((RectTransform)canvasObj.transform).sizeDelta = new Vector2(1080f, 1920f);
		canvasObj.AddComponent<Canvas>();
		ui = canvasObj.AddComponent<UIManager>();
		canvasObj.AddComponent<EveryplayThumbnailManager>();
		var canvas = canvasObj.transform;
		ui.mainCamera = cine;
		ui.gameRoot = gameRoot;
		ui.introRoot = introRoot;
		ui.enviroNode = enviroNode;
		ui.currentCharNode = currentCharNode;
		ui.playerChars = chars;
		ui.accessories = new List<GameObject> { Hat("Hat0"), Hat("Hat1") };
		ui.tempCharSwaps = Enumerable.Range(0, chars.Count).ToList();
		ui.splatTarget = Obj("SplatTarget", camObj.transform).transform;
		ui.closeCallStrings = new[] { "Close call!", "Phew!" };

		// Main menu.
		var startUI = UI("StartUI", canvas);
		ui.startUI = startUI;
		ButtonOn("PlayButton", startUI.transform, () => ui.StartGame(false));
		ButtonOn("TutorialButton", startUI.transform, ui.StartTutorial);
		ui.charSelectButton = ButtonOn("CharSelectButton", startUI.transform, ui.ShowCharSelect, false).gameObject;
		ButtonOn("SettingsButton", startUI.transform, ui.ShowSettingsMenu);
		ButtonOn("LeaderboardButton", startUI.transform, ui.ShowLeaderboard);
		ButtonOn("AchievementsButton", startUI.transform, ui.ShowAchievements);
		ButtonOn("GoogleLoginButton", startUI.transform, ui.GooglePlayLogin);
		var bestPanel = UI("BestPanel", startUI.transform);
		ui.highScoreMainMenu = Label("Best", bestPanel.transform);
		ui.topRoundMainMenu = Label("TopRound", bestPanel.transform);
		ui.coinText = AdvLabel("Candy", canvas, "0");

		// In-game UI.
		var gameUI = UI("GameUI", canvas, false);
		ui.gameUI = gameUI;
		var scorePanel = UI("ScorePanel", gameUI.transform, false);
		ui.scoreText = new[] { AdvLabel("Score", scorePanel.transform) };
		ui.sessionCoinText = AdvLabel("SessionCandy", gameUI.transform, "0");
		var distance = Label("Distance", gameUI.transform);
		distance.gameObject.AddComponent<DistanceUI>();
		ui.comboText = AdvLabel("ComboText", gameUI.transform);
		var roundPanel = UI("RoundPanel", gameUI.transform, false);
		ui.roundNumberText = AdvLabel("RoundNumber", roundPanel.transform);
		ui.roundProgressUI = UI("RoundProgress", gameUI.transform).AddComponent<Image>();
		ui.newRoundAnim = Anim(UI("NewRound", gameUI.transform), "RoundStarUI", "RoundStarUI-Default", "RoundComplete");
		ui.newRoundText = Label("Text", ui.newRoundAnim.transform);
		ui.lastRoundText = Label("LastRound", gameUI.transform);
		ui.checkpointUI = UI("Checkpoint", gameUI.transform, false);
		ui.fireworks = Particles("Fireworks", gameUI.transform, false);
		ui.levelProgress = ProgressBarUI("LevelProgress", gameUI.transform, 10f);
		ui.inflationMeter = ProgressBarUI("InflationMeter", gameUI.transform, 1f);
		ui.gameScoreUI = Animator(UI("GameScoreUI", gameUI.transform), "ScoreInit");
		// Pause and Resume set the toggle themselves: a change they make is not taken as a new press.
		ui.pauseButton = ToggleOn("PauseButton", gameUI.transform, true, on => Once(on ? (UnityAction)ui.Resume : ui.Pause));
		ui.pauseButton.gameObject.SetActive(false);
		ui.tapUI = (RectTransform)UI("TapUI", canvas, false).transform;
		Animator(ui.tapUI.gameObject, "TapUI", "SwipeUI-Right", "SwipeThenTap2");
		ui.tapUI.gameObject.AddComponent<CanvasGroup>();
		ui.cutSceneBars = UI("CutSceneBars", canvas, false);
		ui.timeText = Label("Time", gameUI.transform);

		// Close call (a world-space sign).
		var closeCall = Obj("CloseCall", null, false);
		ui.closeCallUI = Anim(closeCall, "Anim");
		closeCall.AddComponent<TextMesh>();
		Particles("Sparks", closeCall.transform);

		// Combo counter.
		ui.comboEffect = BuildComboEffect(camObj.transform);

		// Pause menu.
		ui.pauseMenu = UI("PauseMenu", canvas, false);
		ButtonOn("ResumeButton", ui.pauseMenu.transform, () => Once(ui.Resume));
		ButtonOn("RestartButton", ui.pauseMenu.transform, ui.Restart);

		// Hero banners.
		ui.maleHeroAppearUI = UI("MaleHeroAppear", canvas, false);
		ui.femaleHeroAppearUI = UI("FemaleHeroAppear", canvas, false);

		// Game over and continue screens.
		ui.gameOverUI = BuildGameOverScreen(canvas);
		ui.continueUI = BuildContinueScreen(canvas);

		// Settings.
		ui.settingsUI = BuildSettings(canvas);

		// Character select.
		ui.charSelectUI = BuildCharSelect(canvas);

		// Gender select and intro.
		ui.genderSelectScreen = BuildGenderSelect(canvas, chars);
		BuildIntro(introRoot, camObj.transform);

		// Quest panel.
		ui.questUI = BuildQuest(canvas);

		// Goodie bag.
		ui.goodieBagNode = UI("GoodieBagNode", canvas).transform;
		ui.goodieBagPrefab = BuildGoodieBag();

		ui.replayThumbnail = UI("Image", UI("Thumbnail", UI("ReplayPanel", ui.gameOverUI.transform, false).transform).transform).AddComponent<RawImage>();
		((RectTransform)ui.replayThumbnail.transform).sizeDelta = new Vector2(200f, 100f);

		// Ads and store.
		ui.advert = BuildAdvert(canvas);
		Obj("Purchaser").AddComponent<IAP.Purchaser>();

		// The run: level, waves, spawners and the tutorial on the game root.
		BuildGameRoot(gameRoot, gm);

		follow.target = currentCharNode;

		// Each part of the game adds its objects in its own method below.
		BuildRunPart(gameRoot);
		BuildHazardsPart(gameRoot);
		BuildRoundsPart(gameRoot, gm);
		BuildTutorialAndQuestsPart(gameRoot);
		BuildGameOverPart(canvas);
		BuildMenusPart(canvas);
		BuildVisualsPart(canvas);
	}

	// ---------- the run ----------
	static void BuildRunPart(GameObject gameRoot)
	{
		// The camera keeps its height and distance and follows the player along x.
		ui.mainCamera.target.GetComponent<TranslationTargetSimple>().axis = new Vector3(1f, 0f, 0f);
		// Characters bounce on the castle's floor, which starts in front of the bounce depth.
		ui.playerChars[0].environment.GetComponentInChildren<BouncyCastle>().zStart = -5f;
		// Dead kids fly at this target beside the view, which shakes as they hit it.
		var target = Obj("BounceTarget", ui.mainCamera.transform).AddComponent<BounceTarget>();
		target.transform.localPosition = new Vector3(5f, 1f, 14f);
		target.anim = Anim(target.gameObject, "Anim");
		var helmet = Engine.Prefab("KidHelmet");
		helmet.AddComponent<HelmetEffect>();
		var ninjaMask = Engine.Prefab("KidNinjaMask");
		ninjaMask.AddComponent<FaceSwapEffect>().texture = Tex("NinjaMaskFace");
		foreach (var c in ui.playerChars)
		{
			var p = c.prefab.GetComponent<Player>();
			p.bouncePower = 1.5f;
			p.minimumSpeed = 0.5f;
			p.bounceEffect = 1;
			p.kidAttachment = c.maleName == "Ninja" ? ninjaMask : helmet;
			var tap = Obj("TapMarker", c.prefab.transform, false);
			Particles("TapPFX", tap.transform);
			p.tapPrefab = tap.transform;
		}
		ui.playerChars[0].killEffect.AddComponent<TrailEffect>();

		// Kids: bystanders on the castle that slams knock off.
		var kid = Character("Kid", false, new Color(1f, 0.5f, 0f));
		var k = kid.GetComponent<Player>();
		k.velocity = Vector3.zero;
		k.killEffect = Effect("KidPop");
		k.deathSFX = new List<AudioClip> { Sound("KidPop") };
		var pop = k.killEffect.AddComponent<PlaySound>();
		pop.sounds.Add(Sound("Pop"));
		pop.playRandomClipOnStart = true;
		pop.delay = 0.05f;

		// Each course segment is a stretch of castle floor that spawns kids and a bird and holds a trampoline.
		var segment = gameRoot.GetComponentInChildren<LevelGenerator>(true).tiers[0].segments[0].transform;
		var floor = Obj("Floor", segment).AddComponent<BouncyGround>();
		for (int i = 0; i < 20; i++)
		{
			var n = Obj("FloorNode" + i, floor.transform).transform;
			n.localPosition = new Vector3(i + 0.5f, 0f, -3.5f);
			floor.nodes.Add(n);
		}
		foreach (float x in new[] { 6f, 14f })
		{
			var spawner = Obj("KidSpawner", segment).AddComponent<SimpleSpawner>();
			spawner.transform.localPosition = new Vector3(x, 1f, -3.5f);
			spawner.spawnObjects.Add(new SimpleSpawner.SimpleSpawnType { prefab = kid, weighting = 1f });
		}
		var bird = Obj("Bird", segment);
		bird.transform.localPosition = new Vector3(10f, 6f, 0f);
		Anim(bird, "metarig|Idle", "metarig|Flapping");
		bird.AddComponent<RandomAnimation>().animations = new[] { "metarig|Idle" };
		bird.AddComponent<Bird>().moveSpeed = 6f;
		var trampoline = Obj("Trampoline", segment);
		trampoline.transform.localPosition = new Vector3(18f, 0f, -3.5f);
		trampoline.AddComponent<BoxCollider>().size = new Vector3(1f, 0.5f, 1f);
		trampoline.AddComponent<Trampoline>().bouncePower = 3f;
		var ride = Obj("Ride", segment);
		ride.transform.localPosition = new Vector3(10f, 0f, -3.5f);
		ride.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
		ride.AddComponent<SlamEnabledPlayer>();
		var rider = Character("Rider", false, new Color(1f, 0f, 1f));
		rider.transform.SetParent(ride.transform, false);
		rider.GetComponent<Player>().enabled = false;

		// Distance markers on the course (world x = distance + the run's referenceDistance, -6).
		var marker = Obj("DistanceMarker", gameRoot.transform);
		marker.transform.position = new Vector3(94f, 0f, -2f);
		marker.AddComponent<DistanceMarker>().text = marker.AddComponent<TextMesh>();
		marker.GetComponent<TextMesh>().text = "100<size=26>m</size>";
		var best = Obj("BestDistanceMarker", gameRoot.transform).AddComponent<BestDistanceMarker>();
		best.transform.position = new Vector3(-1000f, 0f, -3.5f);
		best.text1 = Obj("Text1", best.transform).AddComponent<TextMesh>();
		best.text2 = Obj("Text2", best.transform).AddComponent<TextMesh>();
		best.passEffect = Obj("PassEffect", best.transform, false);
		var trigger = best.gameObject.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = new Vector3(0.5f, 20f, 2f);
	}

	// ---------- danger blocks, hazards, balloons, deflation ----------
	static void BuildHazardsPart(GameObject gameRoot)
	{
		// The player characters: the root on layer 11 (what a projectile hits) with the drag the
		// game restores on its body (ReviveFromRagdoll), a close-call trigger zone around the body,
		// and the bounce sounds a danger-block deflection plays.
		foreach (var c in ui.playerChars)
		{
			var root = c.prefab;
			root.layer = 11;
			root.GetComponent<Rigidbody>().drag = 0.1f;
			var zone = root.AddComponent<BoxCollider>();
			zone.isTrigger = true;
			zone.size = new Vector3(3f, 3.5f, 1f);
			zone.center = new Vector3(0f, 0.8f, 0f);
			if (!root.GetComponent<AudioSource>()) root.AddComponent<AudioSource>();
			var p = root.GetComponent<Player>();
			if (p.bounceSounds.Length == 0) p.bounceSounds = new[] { Sound("Bounce") };
		}
		// The castle runs on along x with the course: its right limit is open, so the hazard AIs that keep
		// within it act wherever the course puts them. The blocked limits stay as far from the walkers'
		// spots (limit minus 0.1 to 3) as the limits are, so those spots stand where they stood.
		var castle = ui.playerChars[0].environment.GetComponentInChildren<BouncyCastle>();
		castle.widthLimit = new Vector2(-6f, 100000f);
		castle.blockedWidthLimit = new Vector2(-100000f, 100000f);

		// A course piece holding a danger block (under a "Piece" the explosive swap replaces),
		// the neighbour it knocks off and a fire, all in the player's lane; the explosive block a block
		// may become past 80 m.
		var explosive = Engine.Prefab("ExplosiveBlock");
		var ed = DangerBlock(explosive);
		ed.explosionEffect = Effect("Explosion");
		var seg = Segment("DangerSegment", 20f);
		var piece = Obj("Piece", seg.transform);
		piece.transform.localPosition = new Vector3(8f, 0.5f, -3.5f);
		DangerBlock(Obj("Block", piece.transform)).explosivePrefab = explosive;
		var block2 = Obj("Block2", seg.transform);
		block2.transform.localPosition = new Vector3(10f, 0.5f, -3.5f);
		DangerBlock(block2);
		// The fire burns until the player comes (its segment is laid 25 m ahead) and kills on touch.
		var fire = Obj("Fire", seg.transform);
		fire.transform.localPosition = new Vector3(15f, 2f, -3.5f);
		fire.AddComponent<Fire>().lifetime = 30f;
		DangerBlock(fire).explosive = true;
		Particles("Flames", fire.transform);

		// The course: six plain segments first, then two of plain ones and ones with blocks in the
		// player's lane, then each hazard piece below once, then all of them mixed; after the
		// tutorial's own segments the tutorial run meets such blocks too.
		var level = gameRoot.GetComponentInChildren<LevelGenerator>(true);
		level.tiers[0].countMin = level.tiers[0].countMax = 6;
		var blocks = Segment("BlockSegment", 20f);
		for (int i = 0; i < 2; i++)
		{
			var b = Obj("Block" + i, blocks.transform);
			b.transform.localPosition = new Vector3(8f + 6f * i, 1.5f, -3.5f);
			b.transform.localScale = new Vector3(1f, 3f, 1f);
			DangerBlock(b).explosivePrefab = explosive;
		}
		var mixed = new LevelGenerator.LevelTier { countMin = 2, countMax = 2 };
		mixed.segments.Add(level.tiers[0].segments[0]);
		mixed.segments.Add(blocks);
		level.tiers.Add(mixed);
		level.tutorialSegments.Add(blocks);
		var hazards = new LevelGenerator.LevelTier { countMin = 1000, countMax = 1000 };
		hazards.segments.AddRange(new[] { level.tiers[0].segments[0], blocks });

		// Charger, shockwaves (type 1 ground wave, type 0 lunging bull), missile, shooter, each
		// on a piece of the course in the player's lane.
		var charger = Obj("Charger", Hazard(hazards, "ChargerSegment", 10f, 0f));
		var ca = charger.AddComponent<ChargerAI>();
		ca.velocity = new Vector3(6f, 0f, 0f);
		ca.duration = 0.5f;
		ca.destroyOnCompletion = false;
		ca.glow = Renderer<MeshRenderer>(Obj("Glow", charger.transform), Mat("Glow", new Color(1f, 0f, 0f)));
		var waves = Segment("ShockwaveSegment", 20f);
		hazards.segments.Add(waves);
		for (int t = 0; t < 2; t++)
		{
			// Each wave is laid by a spawner once its segment stands, so its Awake sees where it was laid.
			var wave = Engine.Prefab("Shockwave" + t);
			var spawner = Obj("ShockwaveSpawner" + t, waves.transform).AddComponent<SimpleSpawner>();
			spawner.transform.localPosition = new Vector3(t == 1 ? 16f : 8f, 0f, -3.5f);
			spawner.spawnObjects.Add(new SimpleSpawner.SimpleSpawnType { prefab = wave, weighting = 1f });
			var sw = wave.AddComponent<Shockwave>();
			sw.type = t;
			// It runs toward the coming player from the start, then charges back and forth.
			sw.destroyOnCompletion = false;
			sw.initialDelay = 3f;
			sw.velocity = new Vector3(t == 1 ? -8f : -3f, 0f, 0f);
			sw.duration = 3f;
			sw.jumpRadius = 4f;
			sw.tackleNode = Obj("TackleNode", wave.transform).transform;
			if (t == 0) sw.anim = Anim(wave, "metarig|Lunge", "metarig|PrepareToCharge");
		}
		var missile = Character("Missile", false, new Color(0.5f, 0.5f, 0.5f));
		missile.transform.SetParent(Hazard(hazards, "MissileSegment", 10f, 6f), false);
		missile.AddComponent<Missile>().speed = 6f;
		missile.GetComponent<Player>().killEffect = Effect("MissileBlast");
		missile.GetComponent<Player>().enabled = false;
		DangerBlock(Obj("Warhead", missile.transform)).explosive = true;
		var shooter = Character("Shooter", false, new Color(0.5f, 0.5f, 0.5f));
		shooter.transform.SetParent(Hazard(hazards, "ShooterSegment", 16f, 0f), false);
		shooter.GetComponent<Player>().bounceDecay = 0.5f;
		shooter.GetComponent<Player>().bounceDelay = 1f;
		var projectile = Engine.Prefab("Projectile");
		projectile.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
		projectile.AddComponent<Projectile>();
		shooter.AddComponent<Shooter>().projectile = projectile;

		// A balloon baby (popping its balloon sends the baby flying) and a balloon that
		// pops on touch, on a piece of the course; the reward segments (every 500 m) hold the same.
		var balloons = Segment("BalloonSegment", 20f);
		hazards.segments.Add(balloons);
		level.rewardSegments = new List<LevelSegment> { balloons };
		var baby = Obj("BalloonBaby", balloons.transform);
		baby.transform.localPosition = new Vector3(6f, 0.5f, -3.5f);
		Anim(baby, "Float");
		var pivot = Obj("Baby", baby.transform);
		var bb = pivot.AddComponent<BalloonBaby>();
		bb.enabled = false;
		bb.rootObj = baby;
		bb.pivotNode = pivot.transform;
		bb.balloonString = Obj("String", pivot.transform).transform;
		bb.effect = Effect("Whoosh");
		var balloon = Obj("Balloon", pivot.transform);
		balloon.transform.localPosition = new Vector3(0f, 1f, 0f);
		var target = balloon.AddComponent<SideSlamTarget>();
		target.destructionEffect = Effect("BalloonPop");
		target.triggerCallback.AddListener(bb.FlyOff);
		target.triggerCallback.AddListener(bb.PlayPopSFX);
		var popBalloon = Obj("PopBalloon", balloons.transform);
		popBalloon.transform.localPosition = new Vector3(14f, 1.5f, -3.5f);
		var popBox = popBalloon.AddComponent<BoxCollider>();
		popBox.isTrigger = true;
		popBox.size = new Vector3(1f, 3f, 1f);
		Anim(popBalloon, "Pop");
		var at = popBalloon.AddComponent<AnimationTrigger>();
		at.animationName = "Pop";
		at.isBalloon = true;
		at.destroyOnTrigger = true;
		at.destructionEffect = Effect("BalloonPop");

		// A leak in the castle, mended by touching it (its SideSlamTarget calls
		// OnPlayerBounce), and a kid holding a leak, still until touched, who then bounces off.
		// They deflate the castle from when their piece is laid, slowly enough for the player to come.
		var leaks = Segment("LeakSegment", 20f);
		hazards.segments.Add(leaks);
		var leak = Obj("Leak", leaks.transform);
		leak.transform.localPosition = new Vector3(8f, 0f, -3.5f);
		var lk = leak.AddComponent<Leak>();
		lk.deflationRate = 0.03f;
		lk.onBounceEffect = Effect("LeakPatched");
		var lt = leak.AddComponent<SideSlamTarget>();
		lt.destroyOnSideSlam = false;
		lt.triggerCallback.AddListener(lk.OnPlayerBounce);
		var leakKid = Character("LeakKid", false, Color.white);
		leakKid.transform.SetParent(leaks.transform, false);
		leakKid.transform.localPosition = new Vector3(14f, 0f, -3.5f);
		leakKid.GetComponent<Player>().enabled = false;
		var bo = leakKid.AddComponent<BounceOff>();
		bo.deflationRate = 0.02f;
		bo.OnBounced.AddListener(bo.Bounce);
		var kt = leakKid.AddComponent<SideSlamTarget>();
		kt.destroyOnSideSlam = false;
		kt.triggerCallback.AddListener(bo.OnPlayerBounce);

		// The pieces come once each in this order, then mixed.
		foreach (var name in new[] { "BalloonSegment", "DangerSegment", "ShockwaveSegment", "ChargerSegment", "ShooterSegment", "MissileSegment", "LeakSegment" })
			level.tiers.Add(new LevelGenerator.LevelTier { segments = { hazards.segments.Concat(new[] { seg }).First(x => x.name == name) } });
		hazards.segments.Add(seg);
		level.tiers.Add(hazards);
	}

	// A course segment of the hazard tier holding one piece at x in the player's lane.
	static Transform Hazard(LevelGenerator.LevelTier tier, string name, float x, float y)
	{
		var seg = Segment(name, 20f);
		tier.segments.Add(seg);
		var node = Obj("Node", seg.transform).transform;
		node.localPosition = new Vector3(x, y, -3.5f);
		return node;
	}

	static DangerObject DangerBlock(GameObject g)
	{
		g.AddComponent<BoxCollider>();
		Renderer<MeshRenderer>(g, castleMaterials[0]);
		return g.AddComponent<DangerObject>();
	}

	// ---------- rounds, spawners and walkers, boss ----------
	static void BuildRoundsPart(GameObject gameRoot, GameManager gm)
	{
		// The castle keeper at the menu with its queue of kids; it chases the player once a run starts.
		ui.castleMaster = BuildCastleMaster();

		// The spawn points stand ahead of the player on the camera's follow target, which keeps the player's
		// x as the run carries it along +x: what they spawn comes from ahead, toward the player.
		var ahead = ui.mainCamera.target;

		// The boss: spawned through gm.bossSpawner when the boss status turns on; bouncing it starts its quicktime event.
		gm.bossSpawner = Add<Spawner>(Obj("BossSpawner", ahead));
		gm.bossSpawner.transform.position = ahead.position + new Vector3(14f, -2f, 12f);
		gm.bossSpawner.subObject = false;
		gm.bossSpawner.prefabs = new List<GameObject> { BuildBoss() };
		gm.bossSpawner.maxEntities = 1;
		gm.bossSpawner.checkInterval = 1e6f;

		// Kids walk on from both sides in turns; a ball rider may come along from round 2.
		var ball = Character("BouncyBall", false, Color.white);
		ball.AddComponent<DangerObject>();
		ball.AddComponent<BouncyBall>();
		var kids = new List<GameObject> { Character("Kid", false, new Color(1f, 0.5f, 0f)), Character("Kid2", false, new Color(1f, 1f, 0f)) };
		var manager = Add<SpawnManager>(Obj("SpawnManager", gameRoot.transform));
		manager.spawnInterval = 2.5f;
		manager.spawners = new[] { KidSpawner("KidSpawnerLeft", ahead, 8f, kids, ball), KidSpawner("KidSpawnerRight", ahead, 12f, kids, ball) };

		// Rounds: waves of draining bombs from four tubes, the round sign, the castle growing, rewards.
		var waves = Add<WaveSpawner>(Obj("WaveSpawner", gameRoot.transform));
		waves.generateWaves = true;
		waves.firstWaveTime = 3f;
		waves.waves = new List<WaveSpawner.Wave>();
		var bomb = Character("WaveBomb", false, new Color(1f, 0f, 0f));
		Obj("Danger", bomb.transform).AddComponent<DangerObject>();
		// Each tube's object stands by ahead of the player (on the follow target, in a holder kept
		// inactive) and a wave's object comes where it stands then: no fixed spawn positions.
		var standby = Obj("WaveObjects", ahead, false).transform;
		Vector3[] at = { new Vector3(-7f, 6f, 0f), new Vector3(7f, 6f, 0f), new Vector3(-7f, 2f, 0f), new Vector3(7f, 2f, 0f) };
		foreach (var pos in at)
		{
			var node = Obj("TubeNode", waves.transform);
			node.transform.position = pos;
			var tube = Obj("Tube", node.transform);
			Anim(tube, "PopIn", "PopOut", "Anim");
			Particles("Steam", tube.transform);
			waves.tubes.Add(tube);
			var obj = UnityEngine.Object.Instantiate(bomb, standby);
			obj.name = bomb.name;
			obj.transform.position = new Vector3(ahead.position.x + 17f + pos.x, pos.y, pos.z);
			waves.spawnObjects.Add(obj);
		}
		var sign = Obj("RoundSign", waves.transform, false);
		Anim(sign, "Anim");
		sign.AddComponent<RoundSign>().text = sign.AddComponent<TextMesh>();
		waves.newWaveEffect = sign;
		waves.glowEffect = Anim(Obj("TubeGlow", waves.transform, false), "TubeGlow");
		Obj("DangerText", waves.glowEffect.transform, false);
		waves.rewards = new List<GameObject> { CandyRewardObj("RoundReward", null, new Vector2(10, 20), true) };
		waves.enableObject = new List<GameObject> { null, manager.spawners[1].gameObject };
		manager.spawners[1].gameObject.SetActive(false);
	}

	// A walk-on spawner x ahead of the player: kids walk up at its x and climb on in front of the player.
	static Spawner KidSpawner(string name, Transform ahead, float x, List<GameObject> kids, GameObject ball)
	{
		var s = Add<Spawner>(Obj(name, ahead));
		s.transform.position = new Vector3(ahead.position.x + x, -0.85f, -5.75f);
		s.subObject = false;
		s.adjustWalkerTarget = true;
		s.prefabs = new List<GameObject>(kids);
		s.walkOn = true;
		s.maxEntities = 3;
		s.checkInterval = 1e6f;
		s.attachments = new List<GameObject> { ball };
		s.attachmentChance = 0.3f;
		s.rewardObject = CandyRewardObj("KidReward", null, new Vector2(2, 5), true);
		s.spawnEffect = Animator(Obj(name + "Effect", s.transform, false), "Anim").gameObject;
		return s;
	}

	static GameObject BuildBoss()
	{
		var boss = Character("Boss", false, new Color(0.5f, 0f, 0.5f));
		var p = boss.GetComponent<Player>();
		p.isBoss = true;
		p.hp = 5;
		var body = Anim(p.bodyNode.gameObject);
		for (int i = 0; i < 10; i++) Anim(body.gameObject, "Armature|PinataSequenceHitLeft.00" + i, "Armature|PinataSequenceHitRight.00" + i);
		var box = boss.AddComponent<BoxCollider>();
		box.size = new Vector3(1.6f, 2.4f, 1.6f);
		box.center = new Vector3(0f, 1.2f, 0f);
		var qt = boss.AddComponent<QuicktimeEvent>();
		qt.enabled = false;
		qt.qtTarget = boss.transform;
		qt.hp = 5;
		qt.attackAnimationsLeft = new List<string> { "Attack1" };
		qt.attackAnimationsRight = new List<string> { "Attack1" };
		qt.hitEffect = Effect("BossHit");
		qt.destructionFX = new[] { Effect("BossDestruction") };
		qt.DestructionCallback.AddListener(UIManager.ToggleBossStatus);
		return boss;
	}

	static CastleMaster BuildCastleMaster()
	{
		var g = Obj("CastleMaster");
		g.transform.position = new Vector3(-9f, -0.85f, -5.75f);
		Anim(g, "Shock", "metarig|WaveKidOnCastle", "RunningLookForwardNet", "StopRunning", "Shout");
		var cm = g.AddComponent<CastleMaster>();
		cm.mainRenderer = Renderer<SkinnedMeshRenderer>(Obj("Body", g.transform), Mat("CastleMasterSkin", Color.white));
		cm.mainRenderer.sharedMesh = new Mesh { name = "CastleMasterMesh" };
		cm.shoutAnimations.Add("Shout");
		cm.wallBreakAnim = Anim(Obj("Wall", g.transform), "Break");
		cm.wallBreakAnim.enabled = false;
		cm.wallBreakEffect = Effect("WallBreak");
		cm.wallBreakEffect.SetActive(false);
		var face = Obj("Face", g.transform);
		Renderer<MeshRenderer>(face, Mat("CastleMasterFace", Color.white));
		cm.faceAnimation = Anim(face, "CastleMasterIdleFace", "CastleMasterWaveKidOn");
		var f = face.AddComponent<Face>();
		f.textures = new[] { Tex("CastleMasterFaces") };
		f.animations = new[] { "CastleMasterIdleFace" };
		cm.chaseObjects.Add(Obj("Net", g.transform, false));
		// The queue: kids that walk up and wait until the keeper waves them on.
		var kid = Character("QueueKid", false, new Color(0f, 0.6f, 0.6f));
		kid.AddComponent<Walker>().jumpOn = false;
		kid.GetComponent<Walker>().idleAnimations.Add("BaseIdleAnimation");
		cm.kidQueue = Add<Spawner>(Obj("KidQueue", g.transform));
		cm.kidQueue.prefabs = new List<GameObject> { kid };
		cm.kidQueue.requiresPlayer = false;
		cm.kidQueue.disablePlayer = true;
		cm.kidQueue.fillOnStart = true;
		cm.kidQueue.maxEntities = 4;
		cm.kidQueue.subObject = false;
		return cm;
	}

	// ---------- tutorial and quests ----------
	static void BuildTutorialAndQuestsPart(GameObject gameRoot)
	{
		var canvas = ui.transform;
		var tutorial = gameRoot.GetComponent<Tutorial>();
		var kid = Character("SimpleKid", false, Color.white);
		kid.GetComponent<Player>().velocity = Vector3.zero;
		tutorial.simpleKid = kid;
		tutorial.tapUI = ui.tapUI;
		tutorial.tutorialText = Label("TutorialText", canvas, "", false);
		// The target kid's marker; pressing it starts the paused slam at the pointer.
		tutorial.slamBabyUI = Animator(UI("SlamBabyUI", canvas, false), "TargetBabySuccess");
		tutorial.slamBabyUI.gameObject.AddComponent<Button>().onClick.AddListener(() => tutorial.NextState());

		// The course: blocks to slam between at x 62-66, then the swipe lessons' triggers.
		var level = tutorial.segmentSpawner;
		level.tutorialSegment1 = Segment("Tutorial1", 80f);
		TutorialBlock(level.tutorialSegment1.transform, 62f, 1);
		TutorialBlock(level.tutorialSegment1.transform, 66f, 2);
		level.tutorialSegment2 = Segment("Tutorial2", 40f);
		TutorialTriggerAt(level.tutorialSegment2.transform, 2f, 11);
		TutorialBlock(level.tutorialSegment2.transform, 14f, 3);
		TutorialTriggerAt(level.tutorialSegment2.transform, 24f, 14);

		// Quest 0 is the tutorial's (its progress is the distance travelled); the cycle runs from 1.
		ui.questUI.quests.AddRange(new[] {
			new Quest.QuestData { type = Quest.QuestEvent.AvoidBlocks, max = 3 },
			new Quest.QuestData { type = Quest.QuestEvent.BounceKid, max = 5, singleRound = false },
			new Quest.QuestData { type = Quest.QuestEvent.PopBalloon, max = 2 },
			new Quest.QuestData { type = Quest.QuestEvent.StealCandy, max = 10, singleRound = false },
			new Quest.QuestData { type = Quest.QuestEvent.CloseCalls, max = 3 },
		});
	}

	static void TutorialBlock(Transform segment, float x, int id)
	{
		var block = Obj("TutorialBlock" + id, segment);
		block.transform.localPosition = new Vector3(x, 0f, -3.5f);
		var box = block.AddComponent<BoxCollider>();
		box.size = new Vector3(1f, 1.2f, 1f);
		box.center = new Vector3(0f, 0.6f, 0f);
		block.AddComponent<DangerObject>().tutorialObjectID = id;
	}

	static void TutorialTriggerAt(Transform segment, float x, int state)
	{
		var trigger = Obj("TutorialTrigger" + state, segment);
		trigger.transform.localPosition = new Vector3(x, 5f, -3.5f);
		trigger.AddComponent<BoxCollider>().size = new Vector3(0.5f, 20f, 2f);
		trigger.AddComponent<TutorialTrigger>().state = state;
	}

	// ---------- game over, continue, candy, goodie bag ----------
	static void BuildGameOverPart(Transform canvas)
	{
		// Game-over screen: goodie-bag slide-in, daily gift, double-candy offer, quest bonus, challenge timer, candy rain.
		var g = ui.gameOverUI;
		var screen = g.GetComponent<GameOverScreen>();
		screen.thumbnailImage = UI("Screenshot", g.transform).AddComponent<RawImage>();
		screen.shakerMakerButton = ButtonOn("GoodieBagButton", g.transform, ui.ShowGoodieBagScreen, false).gameObject;
		screen.goodieBagNodes = new[] { UI("GoodieBagReady", g.transform) };
		var bagProgress = UI("GoodieBagProgress", g.transform);
		screen.goodieBagProgressNodes = new[] { bagProgress };
		screen.goodieBagProgress = ProgressUpdater(bagProgress.transform, ShakerMaker.cost);
		screen.goodieBagProgress.textFormat = "{0}/" + ShakerMaker.cost;
		var gift = ButtonOn("DailyGiftButton", g.transform, null, false);
		var dailyGift = gift.gameObject.AddComponent<DailyGift>();
		gift.onClick.AddListener(dailyGift.GiveReward);
		dailyGift.rewardObject = CandyRewardObj("GiftReward", g.transform, new Vector2(10, 30), false);
		// The offer to double it: the doubled gift's label, below it the reward an advert opens (a tenth of the gift, 10 candy each).
		var doubleText = Label("DoubleGiftCountText", dailyGift.rewardObject.transform);
		var doubleGift = CandyRewardObj("DoubleGiftReward", doubleText.transform, Vector2.zero, false, 10).AddComponent<ShowAdThenActivate>();
		ButtonOn("DoubleGiftButton", doubleText.transform, doubleGift.Show);
		screen.dailyGiftButton = gift.gameObject;
		// The double-candy offer and the quest bonus show while the screen's Animator bools are on; the offer
		// holds the rest of the screen's buttons until it is closed.
		var animator = g.GetComponent<Animator>();
		screen.doubleCandySubUI = UI("DoubleCandy", g.transform, false);
		screen.doubleCandyText = Label("DoubleCandyText", screen.doubleCandySubUI.transform);
		ButtonOn("WatchAdButton", screen.doubleCandySubUI.transform, screen.DoubleEarnedCoins);
		ButtonOn("NoThanksButton", screen.doubleCandySubUI.transform, screen.CloseDoubleCandyScreen);
		var held = new[] { g.transform.Find("PlayButton").GetComponent<Button>(), screen.shakerMakerButton.GetComponent<Button>(), gift };
		animator.FollowBool("doubleCandy", on => { screen.doubleCandySubUI.SetActive(on); foreach (var b in held) b.interactable = !on; });
		screen.questProgressSubUI = UI("QuestBonus", g.transform, false);
		animator.FollowBool("questComplete", screen.questProgressSubUI.SetActive);
		screen.questText = Label("QuestText", screen.questProgressSubUI.transform);
		screen.questProgress = ProgressUpdater(screen.questProgressSubUI.transform, 100f);
		screen.doubleCandyButton = UI("ChallengeTimer", g.transform, false);
		screen.questTimerText = Label("Text", screen.doubleCandyButton.transform);
		screen.sessionCandyText = AdvLabel("SessionCandyText", g.transform);
		// The big candy is a child of the small, so neither plays (nor is paused by ParticleTarget) before the rain.
		var rain = CandyFlow("SessionCandyPFX", g.transform, 1, false);
		screen.sessionCandyPFX = new[] { rain, CandyFlow("BigCandyPFX", rain.transform, 1) };
		var doubleRain = CandyFlow("DoubleCandyPFX", g.transform, 1, false);
		screen.doubleCandyPFX = new[] { doubleRain, CandyFlow("BigCandyPFX", doubleRain.transform, 1) };
		ui.advert.internetRequiredWindow = UI("InternetRequired", ui.advert.transform, false);

		// Continue screen: watch an ad, pay 50 candy, tap to skip time, or decline.
		var cont = ui.continueUI.GetComponent<ContinueScreen>();
		cont.continueButton = ButtonOn("WatchAdButton", ui.continueUI.transform, cont.WatchAd);
		cont.payButton = ButtonOn("PayButton", ui.continueUI.transform, cont.PayCoins);
		ButtonOn("SkipButton", ui.continueUI.transform, cont.SkipTime);
		ButtonOn("NoThanksButton", ui.continueUI.transform, cont.Close);

		// Goodie bag: feed candy into the machine, burst the pinata, select, open again or share the prize.
		var bag = ui.goodieBagPrefab;
		bag.AddComponent<CanvasGroup>().alpha = 0f;
		var sm = bag.GetComponent<ShakerMaker>();
		sm.shakerMakerAnim = Anim(UI("Machine", bag.transform), "FeedCandy");
		sm.candyPFX = CandyFlow("FeedPFX", bag.transform, -ShakerMaker.cost / sm.feedAmt, false, sm.shakerMakerAnim.transform);
		sm.feedButton = ButtonOn("FeedButton", bag.transform, sm.Feed).gameObject;
		UI("Icon", sm.feedButton.transform);
		sm.slideInAnimator = Animator(UI("SlideIn", bag.transform), "SlideIn", "SlideOut");
		// The pinata takes taps as the boss does (OnMouseDown on its collider), so the bag stands in front of the
		// camera; it bursts on the last of its hits, each playing the next clip of its hit sequence.
		ui.goodieBagNode.SetParent(ui.mainCamera.transform, false);
		ui.goodieBagNode.localPosition = new Vector3(0f, 0f, 2f);
		sm.pinata = UI("Pinata", bag.transform, false);
		sm.pinata.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
		var qte = sm.pinata.AddComponent<QuicktimeEvent>();
		for (int i = 0; i < 10; i++) Anim(sm.pinata, qte.hitLeftAnim + i, qte.hitRightAnim + i);
		qte.qtTarget = sm.pinata.transform;
		qte.hp = 5;
		qte.hitEffect = Effect("PinataHit");
		qte.scaleTime = false;
		qte.cameraMotion = false;
		qte.destructionFX = new[] { RewardPrefab() };
		sm.selectedCharNode = UI("SelectedChar", bag.transform).transform;
		ButtonOn("NewCharButton", sm.selectedCharNode, sm.SelectNewChar);
		sm.unlockText = AdvLabel("UnlockText", bag.transform, "", false);
		sm.againButton = ButtonOn("AgainButton", bag.transform, sm.OpenNewGoodieBag, false).gameObject;
		sm.shareButton = ButtonOn("ShareButton", bag.transform, sm.ShareScreenshot, false).gameObject;
		sm.backButton = ButtonOn("BackButton", bag.transform, sm.Hide).gameObject;
	}

	// A bar animated by a ProgressBarUpdater with its count label.
	static ProgressBarUpdater ProgressUpdater(Transform parent, float max)
	{
		var bar = ProgressBarUI("Bar", parent, max);
		var up = bar.transform.parent.gameObject.AddComponent<ProgressBarUpdater>();
		up.progressBar = bar;
		up.countText = Label("Count", parent);
		return up;
	}

	// Candy particles that fly to a target (the candy counter unless given) and add amt candy each on arrival.
	static ParticleSystem CandyFlow(string name, Transform parent, int amt, bool active = true, Transform target = null)
	{
		var ps = Particles(name, parent, active);
		ps.playOnAwake = false;
		ps.loop = false;
		ps.emissionRate = 0f;
		ps.startSpeed = 2f;
		var pt = ps.gameObject.AddComponent<ParticleTarget>();
		pt.target = target ?? ui.coinText.transform;
		pt.blendDelay = 0.2f;
		pt.blendSpeed = 1.5f;
		pt.destructionDistance = 0.5f;
		var add = ps.gameObject.AddComponent<AddCoins>();
		add.amt = amt;
		pt.OnReachCallback.AddListener(add.AddCoin);
		return ps;
	}

	// A candy reward: candy flying to the counter and a "+N" label.
	static GameObject CandyRewardObj(string name, Transform parent, Vector2 range, bool active, int candyMultiplier = 1)
	{
		var r = parent == null ? Engine.Prefab(name) : UI(name, parent, active);
		var reward = r.AddComponent<CandyReward>();
		reward.candyRange = range;
		reward.candyMultiplier = candyMultiplier;
		reward.pfx = new List<ParticleSystem> { CandyFlow("CandyPFX", r.transform, candyMultiplier) };
		reward.text = AdvLabel("Text", r.transform);
		return r;
	}

	// What the pinata drops: a random character, or candy when it is a duplicate.
	static GameObject RewardPrefab()
	{
		var r = Engine.Prefab("CharReward");
		r.AddComponent<AudioSource>();
		var reward = r.AddComponent<RandomObjectReward>();
		reward.newCharAudio = Sound("NewChar");
		reward.duplicateAudio = Sound("Duplicate");
		reward.duplicateReward = CandyRewardObj("DuplicateReward", null, new Vector2(20, 40), true);
		return r;
	}

	// ---------- boot, first launch, characters, settings, language, replays, social, pause ----------
	static void BuildMenusPart(Transform canvas)
	{
		// Character select: its buttons and toggles, the buy button on the price, a locked hat (Ninja's own).
		var cs = ui.charSelectUI.GetComponent<CharacterSelection>();
		cs.doneButton.onClick.AddListener(() => cs.Hide(true));
		cs.hatButton.onClick.AddListener(cs.EnableHatMode);
		cs.maleToggle.onValueChanged.AddListener(cs.SetGender);
		cs.femaleToggle.onValueChanged.AddListener(cs.SetGender);
		cs.priceText.AddComponent<Button>().onClick.AddListener(cs.UnlockSelectedCharacter);
		cs.featureAnimations = new[] { "BaseIdleAnimation" };
		ui.accessories.Add(Hat("Hat2"));
		ui.playerChars[2].hat = 2;

		// Settings: toggles saved by the screen, slow-mo saved by PlayerPrefActivated, back (Escape), language.
		var settingsUI = ui.settingsUI.transform;
		var settings = settingsUI.GetComponent<SettingsScreen>();
		settings.soundToggle.onValueChanged.AddListener(v => settings.SoundMuted = v);
		settings.musicToggle.onValueChanged.AddListener(v => settings.MusicMuted = v);
		settings.notificationsToggle.onValueChanged.AddListener(v => settings.NotificationsDisabled = v);
		settings.socialLoginText.text = "Log In";
		var slowMo = ToggleOn("SlowMoToggle", settingsUI, false);
		var slowMoPref = slowMo.gameObject.AddComponent<PlayerPrefActivated>();
		slowMoPref.prefName = "slowMoMode";
		slowMoPref.type = PlayerPrefActivated.ActivationType.ToggleIsOn;
		slowMo.onValueChanged.AddListener(slowMoPref.RememberActivateion);
		BackOn(ButtonOn("BackButton", settingsUI, () => ui.settingsUI.SetActive(false)).gameObject);
		Localized(Label("Title", settingsUI, "Settings"));

		// Language screen: a button per language of the table, a language dropdown, one SetLanguage button.
		var languageUI = UI("LanguageUI", canvas, false);
		ButtonOn("LanguageButton", settingsUI, () => languageUI.SetActive(true));
		Localized(Label("Title", languageUI.transform, "Language"));
		languageUI.AddComponent<I2.Loc.AutoChangeCultureInfo>();
		var buttonPrefab = Engine.Prefab("LanguageButton");
		Label("Text", buttonPrefab.transform);
		buttonPrefab.AddComponent<Button>().onClick.AddListener(buttonPrefab.AddComponent<LanguageButton>().ChangeLanguage);
		UI("Languages", languageUI.transform).AddComponent<LanguageScreen>().languageButtonPrefab = buttonPrefab;
		var languages = UI("LanguageDropdown", languageUI.transform).AddComponent<Dropdown>();
		languages.captionText = Label("Label", languages.transform);
		languages.gameObject.AddComponent<I2.Loc.SetLanguageDropdown>();
		var english = UI("EnglishButton", languageUI.transform).AddComponent<I2.Loc.SetLanguage>();
		english._Language = "English";
		english.gameObject.AddComponent<Button>().onClick.AddListener(english.ApplyLanguage);
		var terms = UI("MenuDropdown", languageUI.transform).AddComponent<Dropdown>();
		terms.captionText = Label("Label", terms.transform);
		terms.gameObject.AddComponent<I2.Loc.LocalizeDropdown>()._Terms = new List<string> { "Play", "Settings" };

		// Localized menu texts: the play label and a greeting with its player parameter; global parameters.
		Localized(Label("Text", ui.startUI.transform.Find("PlayButton"), "Play"));
		var welcome = Localized(Label("Welcome", ui.startUI.transform, "Welcome"));
		welcome.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("PLAYER", "Player", false);
		canvas.gameObject.AddComponent<I2.Loc.RegisterGlobalParameters>();

		// Replays on the game-over screen: play the last one, share by tapping the thumbnail.
		var replayPanel = ui.replayThumbnail.transform.parent.parent;
		ButtonOn("PlayReplayButton", replayPanel, ui.PlayLastReplay);
		replayPanel.Find("Thumbnail").gameObject.AddComponent<Button>().onClick.AddListener(ui.ShareReplay);

		// The advert's window for a video that never loads.
		ui.advert.internetRequiredWindow = UI("InternetRequired", ui.advert.transform, false);
	}

	static Text Localized(Text label)
	{
		label.gameObject.AddComponent<I2.Loc.Localize>();
		return label;
	}

	// The back key presses this button (BackButton fires its PointerUp entries).
	static void BackOn(GameObject button)
	{
		var trigger = button.AddComponent<UnityEngine.EventSystems.EventTrigger>();
		var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
		entry.callback.AddListener(e => button.GetComponent<Button>().onClick.Invoke());
		trigger.triggers.Add(entry);
		button.AddComponent<BackButton>();
	}

	// ---------- visual behaviours and helpers ----------
	static void BuildVisualsPart(Transform canvas)
	{
		// Each player character's face: a quad on the head showing one cell of a 4x4 face sheet, with the
		// expression clips Face picks from and the ones Player plays on the head when shocked or splatted.
		// Named apart from the keeper's face: Face shares one atlas between faces of the same name.
		var faceSheet = Tex("FaceSheet", 256, 256);
		foreach (var c in ui.playerChars)
		{
			var face = Obj("CharFace", c.prefab.GetComponent<Player>().headNode);
			Renderer<MeshRenderer>(face, Mat("CharFace", Color.white));
			Anim(face, "Blink", "LookAround", "Dead", "Shock1", "Splat1", "Smile");
			var f = face.AddComponent<Face>();
			f.textures = new[] { faceSheet };
			f.animations = new[] { "Blink", "LookAround" };
			f.deathFaces = new[] { "Dead" };
			// A shadow that stays on the floor below the character.
			var shadow = Obj("CharShadow", c.prefab.transform);
			Renderer<MeshRenderer>(shadow, Mat("Shadow", new Color(0f, 0f, 0f, 0.6f)));
			var keep = shadow.AddComponent<MaintainRotation>();
			keep.lockHeight = true;
			keep.height = 0.01f;
			// Slam hits: a short burst whose particles end it (the Destroyer only as a backstop), its clip played at double speed.
			var hit = c.prefab.GetComponent<Player>().slamHitEffects[0];
			var burst = hit.GetComponent<ParticleSystem>();
			burst.loop = false;
			burst.duration = 0.2f;
			burst.startLifetime = 0.3f;
			hit.GetComponent<Destroyer>().lifetime = 2f;
			hit.AddComponent<ParticleSystemAutoDestroy>();
			Anim(hit, "Burst").clip = hit.GetComponent<Animation>()["Burst"].clip;
			hit.AddComponent<AnimationSpeed>().animationSpeed = 2f;
		}

		// Walk-on kids carry candy: knocked off by the player, it leaves the kid, flies to the candy counter and pays one.
		foreach (var kid in ui.mainCamera.target.GetComponentsInChildren<Spawner>(true).Where(s => s.walkOn).SelectMany(s => s.prefabs).Distinct())
		{
			var candy = Obj("CandyBag", kid.transform, false);
			var fly = candy.AddComponent<TranslationTarget>();
			fly.target = ui.coinText.transform;
			candy.AddComponent<DetachTransform>();
			fly.destructionDistance = 0.5f;
			fly.initialAudio = GameManager.AudioID.uiCandyGet;
			fly.OnReachCallback.AddListener(candy.AddComponent<AddCoins>().AddCoin);
			kid.GetComponent<Player>().killEffect = candy;
		}
		// A ball that loses its rider falls free; the boss leaves after 30 s, ending the boss battle.
		foreach (var ball in ui.mainCamera.target.GetComponentsInChildren<Spawner>(true).SelectMany(s => s.attachments).Distinct())
			ball.AddComponent<Detachable>();
		var boss = GameObject.Find("GameManager").GetComponent<GameManager>().bossSpawner.prefabs[0].AddComponent<Lifetime>();
		boss.lifetime = 30f;
		boss.progressLevelOnDeath = true;
		// The balloon baby bobs on a layered loop until it flies off (BalloonBaby stops it then).
		var pieces = ui.gameRoot.GetComponentInChildren<LevelGenerator>(true).tiers.SelectMany(t => t.segments).SelectMany(s => s.GetComponentsInChildren<Transform>(true)).ToList();
		var baby = pieces.First(t => t.name == "BalloonBaby").gameObject;
		baby.GetComponent<Animation>().AddClip(Clip("Bob", 1f, WrapMode.Loop), "Bob");
		baby.AddComponent<LayerAnimation>().animationNames = new[] { "Bob" };
		// The charger's charge effect: particles whose clip sends Charge, then EndCharge when the charge's time is up.
		var charger = pieces.First(t => t.name == "Charger").GetComponent<ChargerAI>();
		charger.chargeEffect = Particles("ChargePFX", charger.transform, false).gameObject;
		charger.chargeEffect.AddComponent<ChargeEffect>();
		var charge = Clip("Charge", charger.duration);
		charge.AddEvent(new AnimationEvent { functionName = "Charge", time = 0f });
		charge.AddEvent(new AnimationEvent { functionName = "EndCharge", time = charger.duration });
		Anim(charger.chargeEffect).clip = charge;

		// The castle's dressing: scrolling clouds, a pinwheel, a random flag and banner, a few of its balloons, pinned above the start.
		var castle = ui.playerChars[0].environment.transform;
		Renderer<MeshRenderer>(Obj("Clouds", castle), Mat("Clouds", Color.white)).gameObject.AddComponent<ScrollUVs>().offset = new Vector2(0.02f, 0f);
		Obj("Pinwheel", castle).AddComponent<Rotator>().rotation = new Vector3(0f, 0f, 90f);
		Renderer<MeshRenderer>(Obj("Flag", castle), Mat("Flag", Color.white)).gameObject.AddComponent<RandomMaterial>().materials = castleMaterials.ToArray();
		Renderer<MeshRenderer>(Obj("Banner", castle), Mat("Banner", Color.white)).gameObject.AddComponent<RandomTexture>().textures = new[] { Tex("BannerStars"), Tex("BannerStripes") };
		var balloons = Obj("Balloons", castle);
		for (int i = 0; i < 4; i++) Obj("Balloon" + i, balloons.transform, false);
		balloons.AddComponent<RandomEnableChildren>().count = 2;
		balloons.AddComponent<ObjectPositioner>().position = new Vector3(0f, 6f, 2f);
		// Bounce stars pop, then spin until they are done.
		var star = castle.GetComponentInChildren<BouncyCastle>().bounceStarEffect;
		Anim(star, "StarPop", "StarSpin");
		star.AddComponent<QueueAnimations>().queuedAnimations = new[] { "StarPop", "StarSpin" };
		star.AddComponent<DestroyAfterAnimation>();
		star.GetComponent<Destroyer>().lifetime = 2f;

		// The close-call sign faces the camera; the keeper's face turns to the nearest kid.
		var sign = ui.closeCallUI.gameObject.AddComponent<FaceCamera>();
		sign.randomRotation = sign.randomScale = false;
		ui.castleMaster.faceAnimation.gameObject.AddComponent<FaceClosestPlayer>();

		// The intro: a spotlight that fades, a kid walking its way in; the gender screen's models stay kinematic.
		var intro = ui.introRoot.transform;
		var spot = Obj("Spotlight", intro).AddComponent<Projector>();
		spot.farClipPlane = 10f;
		spot.gameObject.AddComponent<Fader>().fadeSpeed = 2f;
		var walker = Obj("IntroKid", intro).AddComponent<ScriptedMovement>();
		walker.transform.position = new Vector3(-6f, 0f, -3.5f);
		walker.body = Obj("Body", walker.transform).transform;
		walker.destroyOnReachingEnd = true;
		foreach (var (x, delay) in new[] { (-2f, 1f), (6f, 0f) })
		{
			var point = Obj("Waypoint", walker.transform).transform;
			point.position = new Vector3(x, 0f, -3.5f);
			walker.waypoints.Add(new ScriptedMovement.Waypoint { transform = point, delay = delay, OnReachCallback = new UnityEvent() });
		}
		foreach (var model in ui.genderSelectScreen.GetComponent<GenderSelectScreen>().characters) Obj("hips", model).AddComponent<Rigidbody>();
		ui.genderSelectScreen.AddComponent<CharSelectPlayer>();

		// The pause menu holds time still; the settings' Back label sinks while pressed.
		ui.pauseMenu.AddComponent<TimeManipulation>().timeScale = 0f;
		var back = ui.settingsUI.transform.Find("BackButton");
		var press = back.gameObject.AddComponent<ButtonText>();
		press.subTransform = Label("Text", back, "Back").transform;
		var up = new UnityEngine.EventSystems.EventTrigger.Entry();
		up.callback.AddListener(e => press.OnPressUp());
		back.GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers.Add(up);

		// Developer tools on the canvas: the frame counter, the log console, a feedback form in settings.
		Add<FPSCounter>(Label("FPS", canvas).gameObject);
		var console = UI("Console", canvas, false);
		console.AddComponent<Logger>().text = console.AddComponent<Text>();
		console.SetActive(true);
		var form = UI("Feedback", ui.settingsUI.transform).AddComponent<InputField>();
		var save = form.gameObject.AddComponent<SaveInputToFile>();
		save.thanksText = Label("Thanks", ui.settingsUI.transform, "Thanks!", false).gameObject;
		Animator(save.thanksText, "TextFade");
		ButtonOn("SendButton", form.transform, save.SaveToFile);
	}

	// What every character carries on its rig: a head that turns to the player (kids) with the expression texture
	// swapped while hit or attacking, kids' eyes on the player, hands in the body's material, ragdoll hips, and a
	// player character's trail.
	static void CharacterParts(Player p, GameObject head)
	{
		head.AddComponent<SimpleHeadLook>().targetPlayers = !p.isPlayer;
		var skin = Renderer<MeshRenderer>(head, Mat(p.name + "Head", Color.white));
		skin.sharedMaterial.mainTexture = Tex(p.name + "HeadFace");
		var looks = head.AddComponent<FacialExpressions>();
		looks.player = p;
		looks.slamTexture = Tex(p.name + "SlamFace");
		if (!p.isPlayer) Obj("Eyes", head.transform).AddComponent<EyeMovement>().maxMovement = 0.05f;
		Renderer<MeshRenderer>(Obj("Hands", p.bodyNode), Mat("Hands", Color.white)).gameObject.AddComponent<ApplyCharMaterial>();
		var hips = Obj("hips", p.bodyNode);
		hips.AddComponent<Rigidbody>().isKinematic = true;
		hips.AddComponent<CharacterJoint>();
		hips.AddComponent<LimbStretchHack>();
		if (p.isPlayer) p.trail = Renderer<TrailRenderer>(Obj("Trail", p.transform, false), Mat("Trail", Color.white));
	}

	static bool pausing;
	static void Once(UnityAction pauseOrResume)
	{
		if (pausing) return;
		pausing = true;
		try { pauseOrResume(); }
		finally { pausing = false; }
	}

	static ProgressBar ProgressBarUI(string name, Transform parent, float max)
	{
		var back = UI(name, parent);
		((RectTransform)back.transform).sizeDelta = new Vector2(400f, 40f);
		var fill = UI("Fill", back.transform);
		((RectTransform)fill.transform).sizeDelta = new Vector2(400f, 40f);
		fill.AddComponent<Image>();
		var bar = fill.AddComponent<ProgressBar>();
		bar.maxValue = max;
		return bar;
	}

	static GameObject Hat(string name)
	{
		var h = Engine.Prefab(name);
		Renderer<MeshRenderer>(h, Mat(name, Color.white));
		return h;
	}

	// ---------- game manager and audio ----------

	// The mixer is an asset: one object across scene loads, as the game sets its levels once a run.
	static AudioMixer mainMixer;

	static GameManager BuildGameManager()
	{
		var g = Obj("GameManager");
		g.AddComponent<AudioSource>();
		var gm = g.AddComponent<GameManager>();
		if (mainMixer == null)
		{
			mainMixer = new AudioMixer { name = "MainMixer" };
			foreach (var v in new[] { "Master", "Music", "Ambient", "SFX", "UI", "VoiceOver" }) mainMixer.SetFloat(v, 0f);
		}
		gm.mainAudioMixer = mainMixer;
		foreach (GameManager.AudioID id in Enum.GetValues(typeof(GameManager.AudioID)))
		{
			if (id == GameManager.AudioID.NONE) continue;
			var d = new GameManager.AudioClipData { id = id, clips = new List<AudioClip> { Sound(id.ToString()) } };
			if (id == GameManager.AudioID.uiCandyTick) d.queueTime = 0.05f;
			if (id == GameManager.AudioID.voPatronEjected) d.chance = 0.5f;
			gm.audioClips.Add(d);
		}
		var defaultTheme = new GameManager.CastleTheme();
		defaultTheme.castleMaterials.Add(Mat("CastleRed", new Color(1f, 0f, 0f)));
		defaultTheme.castleMaterials.Add(Mat("CastleYellow", new Color(1f, 0.92f, 0.016f)));
		var desertTheme = new GameManager.CastleTheme();
		desertTheme.castleMaterials.Add(Mat("DesertRed", new Color(0.8f, 0.4f, 0.2f)));
		desertTheme.castleMaterials.Add(Mat("DesertYellow", new Color(0.9f, 0.8f, 0.5f)));
		gm.themes.Add(defaultTheme);
		gm.themes.Add(desertTheme);
		castleMaterials = defaultTheme.castleMaterials;
		return gm;
	}
	static List<Material> castleMaterials;

	// ---------- characters ----------

	static readonly string[] playerClips = {
		"Char-Base", "BaseIdlePose", "BaseCharSelect", "BaseIdleAnimation", "Land1", "Shock1", "Splat1", "Death",
		"metarig|SplatIntoScreen", "Slam1", "Jump1", "Jump2", "DoubleJumpLeft", "DoubleJumpRight", "Hit1", "Attack1",
		"SlamJump", "SlamJumpLeft", "sideSlamRight", "metarig|FlyKicktoStanceLeft", "metarig|FlyKicktoStanceRight",
		"metarig|Walk", "metarig|CrawlOntoCastle", "metarig|Lunge", "metarig|PrepareToCharge", "Fly" };

	// A character: Player on the root, a pivot with the body (skinned mesh, animation) and head nodes.
	public static GameObject Character(string name, bool isPlayer, Color color)
	{
		var root = Engine.Prefab(name);
		var rb = root.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		var p = root.AddComponent<Player>();
		p.isPlayer = isPlayer;
		var pivot = Obj("Pivot", root.transform);
		var body = Obj("Body", pivot.transform);
		var head = Obj("Head", body.transform);
		head.transform.localPosition = new Vector3(0f, 1.2f, 0f);
		var mesh = Renderer<SkinnedMeshRenderer>(body, Mat(name + "Skin", color));
		mesh.sharedMaterial.mainTexture = name.Contains("Kid") ? kidSkin : Tex(name + "Skin");
		mesh.sharedMesh = new Mesh { name = name + "Mesh" };
		p.pivotNode = pivot.transform;
		p.bodyNode = body.transform;
		p.headNode = head.transform;
		p.mainPhysicsNode = body.transform;
		p.mesh = mesh;
		p.renderers = new List<Renderer> { mesh };
		p.anim = Anim(body, playerClips);
		p.slamAnimations = new List<string> { "Slam1" };
		p.jumpAnims = new List<string> { "Jump1" };
		p.jumpAnims2 = new List<string> { "Jump2" };
		p.doubleJumpLeftAnims = new List<string> { "DoubleJumpLeft" };
		p.doubleJumpRightAnims = new List<string> { "DoubleJumpRight" };
		p.hitAnimation = "Hit1";
		p.attackAnimations = new[] { "Attack1" };
		p.slamJumpAnim = "SlamJump";
		p.slamJumpAnimLeft = "SlamJumpLeft";
		p.deathTexture = Tex(name + "Dead");
		var col = body.AddComponent<BoxCollider>();
		col.size = new Vector3(0.8f, 1.6f, 0.8f);
		col.center = new Vector3(0f, 0.8f, 0f);
		if (isPlayer) body.AddComponent<PlayerCollider>().player = p;
		CharacterParts(p, head);
		// A kid knocked off plays "Death" on its second animation (Player's anim2).
		if (name.Contains("Kid")) p.anim2 = Anim(pivot, "Death");
		return root;
	}

	static List<UIManager.CharData> BuildCharacters()
	{
		var list = new List<UIManager.CharData>();
		string[] names = { "Jack", "Cactus", "Ninja" };
		Color[] colors = { new Color(0f, 0f, 1f), new Color(0f, 1f, 0f), Color.black };
		var environment = BuildEnvironment("Environment");
		for (int i = 0; i < names.Length; i++)
		{
			var c = Character(names[i], true, colors[i]);
			var p = c.GetComponent<Player>();
			p.killEffect = CharKillEffect(names[i]);
			p.slamHitEffects = new[] { Effect("SlamHit"), Effect("BigSlamHit") };
			p.failSounds = new List<AudioClip> { Sound("Fail") };
			list.Add(new UIManager.CharData {
				prefab = c, rarity = i, hat = 0, maleName = names[i], femaleName = names[i] == "Jack" ? "Jill" : names[i],
				killEffect = p.killEffect, environment = environment,
				maleMesh = p.mesh.sharedMesh, femaleMesh = new Mesh { name = names[i] + "FemaleMesh" },
			});
		}
		return list;
	}

	// The kids share one skin; Cactus's knocked-off kids turn prickly, Ninja's shrink away (and its kids wear its mask).
	static readonly Texture2D kidSkin = Tex("KidSkin");
	static GameObject CharKillEffect(string name)
	{
		if (name == "Cactus")
		{
			var swap = Engine.Prefab("CactusKillEffect").AddComponent<TextureSwapEffect>();
			swap.baseTextures.Add(kidSkin);
			swap.replacementTextures.Add(Tex("KidPricklySkin"));
			return swap.gameObject;
		}
		if (name != "Ninja") return Effect(name + "KillEffect");
		var shrink = Engine.Prefab("NinjaKillEffect").AddComponent<ShrinkEffect>();
		shrink.scaleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f));
		shrink.gameObject.AddComponent<Destroyer>().lifetime = 1f;
		return shrink.gameObject;
	}

	// A plain effect prefab that removes itself.
	public static GameObject Effect(string name)
	{
		var e = Engine.Prefab(name);
		e.AddComponent<ParticleSystem>();
		e.AddComponent<Destroyer>();
		return e;
	}

	// ---------- environment: the bouncy castle ----------

	static GameObject BuildEnvironment(string name)
	{
		var env = Engine.Prefab(name);
		var castleObj = Obj("BouncyCastle", env.transform);
		var castle = castleObj.AddComponent<BouncyCastle>();
		castle.groundHeight = 0f;
		castle.widthLimit = new Vector2(-6f, 6f);
		castle.blockedWidthLimit = new Vector2(-6f, 6f);
		castle.renderers = new List<Renderer>();
		var ground = Obj("Ground", castleObj.transform);
		var bg = ground.AddComponent<BouncyGround>();
		Renderer<MeshRenderer>(ground, castleMaterials[0]);
		castle.renderers.Add(ground.GetComponent<Renderer>());
		castle.groundNodes = new List<Transform>();
		for (int i = 0; i < 9; i++)
		{
			var n = Obj("GroundNode" + i, ground.transform).transform;
			n.localPosition = new Vector3(-8f + 2f * i, 0f, 0f);
			castle.groundNodes.Add(n);
			bg.nodes.Add(n);
		}
		castle.leftWallNodes = Nodes(castleObj.transform, "LeftWall", new Vector3(-8f, 2f, 0f));
		castle.rightWallNodes = Nodes(castleObj.transform, "RightWall", new Vector3(8f, 2f, 0f));
		castle.leftPillarNodes = Nodes(castleObj.transform, "LeftPillar", new Vector3(-8f, 4f, 0f));
		castle.rightPillarNodes = Nodes(castleObj.transform, "RightPillar", new Vector3(8f, 4f, 0f));
		castle.scaleNodes = Nodes(castleObj.transform, "ScaleNode", new Vector3(-8f, 0f, 1f), new Vector3(8f, 0f, 1f));
		castle.scaleNodes2 = Nodes(castleObj.transform, "ScaleNodeB", new Vector3(-8f, 4f, 1f), new Vector3(8f, 4f, 1f));
		castle.bouncePFX = Particles("BouncePFX", castleObj.transform);
		castle.bounceStarEffect = Effect("BounceStar");
		return env;
	}

	static List<Transform> Nodes(Transform parent, string name, params Vector3[] positions)
	{
		var list = new List<Transform>();
		for (int i = 0; i < positions.Length; i++)
		{
			var n = Obj(name + i, parent).transform;
			n.localPosition = positions[i];
			list.Add(n);
		}
		return list;
	}

	// ---------- UI screens ----------

	static ComboEffect BuildComboEffect(Transform camera)
	{
		var g = Obj("ComboEffect", camera);
		var combo = g.AddComponent<ComboEffect>();
		var count = Obj("Count", g.transform);
		combo.countText = count.AddComponent<TextMesh>();
		Anim(count, "ComboCounter");
		combo.countText2 = Obj("Count2", g.transform).AddComponent<TextMesh>();
		combo.tick = Obj("Tick", g.transform, false);
		// Tiers: one kid shows the counter; 2, 3 and 5 kids in a row pay 1, 2 and 5 candy.
		foreach (var (n, candy) in new[] { (1, 0), (2, 1), (3, 2), (5, 5) })
		{
			var unlock = Particles("Unlock" + n, g.transform, false).gameObject;
			combo.effects.Add(new ComboEffect.ComboTierElement { effect = Anim(Obj("Combo" + n, g.transform, false), "Combo1").gameObject, unlock = unlock, requiredCount = n, candyEarned = candy });
		}
		return combo;
	}

	static GameObject BuildGameOverScreen(Transform canvas)
	{
		var g = UI("GameOverUI", canvas, false);
		Animator(g, "GameOver");
		UI("SessionCoins", g.transform);
		ui.gameOverScore = Label("Score", g.transform);
		ui.gameOverScore.gameObject.AddComponent<AdvText>();
		ui.gameOverScore.gameObject.AddComponent<DistanceUI>();
		ui.gameOverHighScore = Label("Best", g.transform);
		ui.gameOverTopRound = Label("TopRound", g.transform);
		ui.gameOverNewTopScore = UI("NewBest", g.transform, false);
		var screen = g.AddComponent<GameOverScreen>();
		screen.candyText = Label("CandyText", g.transform);
		ButtonOn("PlayButton", g.transform, screen.PlayPressed);
		return g;
	}

	static GameObject BuildContinueScreen(Transform canvas)
	{
		var g = UI("ContinueUI", canvas, false);
		Animator(g, "ContinueScreen");
		var screen = g.AddComponent<ContinueScreen>();
		screen.countdownText = AdvLabel("Countdown", g.transform, "5");
		return g;
	}

	static GameObject BuildSettings(Transform canvas)
	{
		var g = UI("SettingsUI", canvas, false);
		var s = g.AddComponent<SettingsScreen>();
		s.soundToggle = ToggleOn("SoundToggle", g.transform, true);
		s.musicToggle = ToggleOn("MusicToggle", g.transform, true);
		s.notificationsToggle = ToggleOn("NotificationsToggle", g.transform, true);
		s.socialLoginText = Label("SocialLoginText", g.transform);
		ButtonOn("ResetButton", g.transform, () => ui.ResetPlayerPrefs());
		ButtonOn("ReportBugButton", g.transform, () => ui.ReportBug());
		return g;
	}

	static CanvasGroup BuildCharSelect(Transform canvas)
	{
		var g = UI("CharSelectUI", canvas, false);
		var group = g.AddComponent<CanvasGroup>();
		group.alpha = 0f;
		var cs = g.AddComponent<CharacterSelection>();
		cs.charListNode = Obj("CharList", g.transform).transform;
		cs.hatListNode = Obj("HatList", g.transform).transform;
		cs.focusedObjectNode = Obj("Focused", g.transform).transform;
		cs.charNameText = Label("CharName", g.transform);
		cs.levelText = Label("Level", g.transform);
		cs.priceText = UI("Price", g.transform);
		Label("Text", cs.priceText.transform);
		cs.doneButton = ButtonOn("DoneButton", g.transform, null);
		cs.hatButton = ButtonOn("HatButton", g.transform, null);
		cs.maleToggle = ToggleOn("MaleToggle", g.transform, true);
		cs.femaleToggle = ToggleOn("FemaleToggle", g.transform, false);
		cs.shadow = Engine.Prefab("CharShadow");
		cs.unlockPFX = Effect("UnlockPFX");
		return group;
	}

	static GameObject BuildGenderSelect(Transform canvas, List<UIManager.CharData> chars)
	{
		var g = UI("GenderSelectScreen", canvas, false);
		var s = g.AddComponent<GenderSelectScreen>();
		s.ribbonAnimator = Animator(UI("Ribbon", g.transform), "RibbonEnd");
		s.characters = new Transform[3];
		s.characterAnim = new Animation[3];
		var exit = Anim(g, "ExitGenderSelectM", "ExitGenderSelectF", "ExitGenderSelectC");
		foreach (var clip in new[] { "ExitGenderSelectM", "ExitGenderSelectF", "ExitGenderSelectC" })
			exit[clip].clip.AddEvent(new AnimationEvent { functionName = "EndAnimation", time = 0.5f });
		string[] names = { "Char M", "Char F", "Char C" };
		string[] buttons = { "MaleButton", "FemaleButton", "CactusButton" };
		for (int i = 0; i < 3; i++)
		{
			int gender = i;
			ButtonOn(buttons[i], g.transform, () => s.SelectGender(gender));
			var c = Obj(names[i], g.transform);
			s.characters[i] = c.transform;
			s.characterAnim[i] = Anim(c, "Selected", "Idle");
		}
		s.selectedCharacterNode = Obj("SelectedCharacter", g.transform).transform;
		return g;
	}

	static void BuildIntro(GameObject introRoot, Transform camera)
	{
		var intro = introRoot.AddComponent<IntroAnimation2>();
		intro.cameraTransform = camera;
		intro.cameraStartTransform = Obj("CameraStart", introRoot.transform).transform;
		intro.cameraStartTransform.position = camera.position + new Vector3(0f, 2f, -6f);
		intro.cameraMoveSpeed = 4f;
		intro.introTapUI = UI("IntroTapUI", introRoot.transform, false);
		Animator(introRoot, "Intro_WorldsLongest_Jack", "Intro_WorldsLongest_Jill", "Intro_WorldsLongest_Cactus");
	}

	static Quest BuildQuest(Transform canvas)
	{
		var g = UI("Quest", canvas);
		Anim(g, "Quest", "QuestSlideIn", "QuestProgress", "QuestComplete");
		UI("Backing", g.transform, false);
		var q = g.AddComponent<Quest>();
		q.text = Label("QuestText", g.transform);
		q.countText = AdvLabel("QuestCount", g.transform);
		q.progressBar = ProgressBarUI("QuestProgress", g.transform, 100f);
		return q;
	}

	static GameObject BuildGoodieBag()
	{
		var g = Engine.Prefab("GoodieBag");
		g.AddComponent<ShakerMaker>();
		return g;
	}

	static Advert BuildAdvert(Transform canvas)
	{
		var g = UI("Advert", canvas, false);
		g.AddComponent<Image>();
		return g.AddComponent<Advert>();
	}

	// ---------- the run ----------

	static void BuildGameRoot(GameObject gameRoot, GameManager gm)
	{
		var tutorial = gameRoot.AddComponent<Tutorial>();
		tutorial.enabled = false;
		var levelObj = Obj("LevelGenerator", gameRoot.transform);
		var level = levelObj.AddComponent<LevelGenerator>();
		var tier = new LevelGenerator.LevelTier();
		tier.segments.Add(Segment("Segment", 20f));
		level.tiers.Add(tier);
		level.blankSegment = Segment("Blank", 20f).gameObject;
		level.tutorialSegment1 = Segment("Tutorial1", 20f);
		level.tutorialSegment2 = Segment("Tutorial2", 20f);
		level.tutorialSegments = new List<LevelSegment> { Segment("TutorialA", 20f) };
		level.rewardSegments = new List<LevelSegment> { Segment("Reward", 20f) };
		tutorial.segmentSpawner = level;
	}

	public static LevelSegment Segment(string name, float length)
	{
		var g = Engine.Prefab(name);
		var box = g.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(length, 1f, 1f);
		box.center = new Vector3(length * 0.5f, -5f, 0f);
		var seg = g.AddComponent<LevelSegment>();
		return seg;
	}
}
