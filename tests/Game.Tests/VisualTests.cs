using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MainScene;

// Job 28: the small visual behaviours and helpers, on objects built as the scene would hold them.
public class VisualTests : GameTest
{
	static void Near(Vector3 want, Vector3 got, float eps = 0.01f) { Assert.True(Vector3.Distance(want, got) < eps, want + " != " + got); }
	static GameObject Drawn(string name, Material m, Transform parent = null) { var g = Obj(name, parent); Renderer<MeshRenderer>(g, m); return g; }
	static Player Kid(string name) { return Object.Instantiate(Character(name, false, Color.white)).GetComponent<Player>(); }
	class OnUpdate : MonoBehaviour { public System.Action run; void Update() { run?.Invoke(); run = null; } }
	static void Prefs(string dir) { File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"); }
	static int Played(GameManager.AudioID id) { return GameManager.main.audioSource.played.Count(p => p.clip.name == id.ToString()); }

	[Fact]
	public void ThePlayersFaceShowsGridCellsPlaysExpressionsAndDeathFaces()
	{
		Boot(Prefs);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(0.1f);
		var face = Player.mainPlayer.GetComponentInChildren<Face>();
		var anim = face.GetComponent<Animation>();
		var m = face.GetComponent<Renderer>().material;
		Assert.Equal(new Vector2(0f, 0.75f), m.mainTextureOffset);
		Assert.Equal(new Vector2(0.25f, 0.25f), m.mainTextureScale);
		face.frame = 5.5f;
		Host.Frame();
		Assert.Equal(new Vector2(0.25f, 0.5f), m.mainTextureOffset);
		Host.Wait(2f);
		Assert.True(anim.IsPlaying("Blink") || anim.IsPlaying("LookAround"));
		face.Die();
		Host.Frame();
		Assert.True(anim.IsPlaying("Dead"));
		Assert.Equal(1, anim["Dead"].layer);

		var atlas = Drawn("AtlasFace", Mat("AtlasMat", Color.white));
		var af = atlas.AddComponent<Face>();
		af.textures = new[] { new Texture2D(64, 64), new Texture2D(64, 64) };
		af.stateChangeEnabled = false;
		Host.Frame();
		var am = atlas.GetComponent<Renderer>().material;
		Assert.DoesNotContain(am.mainTexture, af.textures);
		Assert.True(am.mainTextureScale.x < 1f);
	}

	[Fact]
	public void HeadsAndEyesTurnToTheirTargetsAndTheFaceSwapsWhileHit()
	{
		Boot();
		var kid = Kid("Kid");
		var head = Drawn("Head", Mat("HeadMat", Color.white));
		var normal = new Texture2D(4, 4);
		head.GetComponent<Renderer>().material.mainTexture = normal;
		var fe = head.AddComponent<FacialExpressions>();
		fe.player = kid;
		fe.slamTexture = new Texture2D(4, 4);
		var target = Obj("LookTarget");
		target.transform.position = new Vector3(10f, 0f, 0f);
		var look = Obj("Look").AddComponent<SimpleHeadLook>();
		look.targetObject = target.transform;
		var eye = Obj("Eye").AddComponent<EyeMovement>();
		eye.target = target.transform;
		eye.maxMovement = 0.2f;
		var watcher = Obj("Watcher").AddComponent<FaceClosestPlayer>();
		var blind = Obj("Blind").AddComponent<FaceClosestPlayer>();
		blind.ignoredPlayer = kid;
		Host.Frame();
		Host.Frame();
		Near(new Vector3(0.2f, 0f, 0f), eye.transform.position);
		Near(Vector3.right, look.transform.forward);
		Assert.Same(normal, head.GetComponent<Renderer>().material.mainTexture);
		kid.Hit(false, 0.5f);
		Host.Frame();
		Assert.Same(fe.slamTexture, head.GetComponent<Renderer>().material.mainTexture);
		Host.Wait(3f);
		Assert.Same(normal, head.GetComponent<Renderer>().material.mainTexture);
		kid.enabled = false;
		Host.Wait(2f);
		Assert.True(Vector3.Angle(watcher.transform.forward, kid.transform.position - watcher.transform.position) < 5f);
		Assert.Equal(Quaternion.identity, blind.transform.rotation);
	}

	[Fact]
	public void ObjectsKeepFacingSpinningAndPlacedAsSet()
	{
		Boot();
		var bill = Obj("Billboard").AddComponent<FaceCamera>();
		bill.randomRotation = false;
		bill.scaleMin = 2f;
		bill.scaleMax = 3f;
		var parent = Obj("Mover");
		parent.transform.position = new Vector3(0f, 5f, 0f);
		var shadow = Drawn("Shadow", Mat("ShadowMat", Color.white), parent.transform);
		shadow.transform.localPosition = new Vector3(1f, 0f, 0f);
		var keep = shadow.AddComponent<MaintainRotation>();
		keep.lockHeight = true;
		keep.height = 1f;
		var spin = Obj("Spin").AddComponent<Rotator>();
		spin.rotation = new Vector3(0f, 90f, 0f);
		var placed = Obj("Placed").AddComponent<ObjectPositioner>();
		placed.position = new Vector3(4f, 2f, 0f);
		var loose = Obj("Loose", parent.transform);
		loose.transform.localPosition = new Vector3(0f, 1f, 0f);
		loose.AddComponent<DetachTransform>();
		Host.Frame();
		parent.transform.position = new Vector3(3f, 5f, 0f);
		parent.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Host.Wait(1f);
		Assert.True(Vector3.Angle(bill.transform.forward, Camera.main.transform.position - bill.transform.position) < 1f);
		Assert.InRange(bill.transform.localScale.x, 2f, 3f);
		Assert.True(Quaternion.Angle(Quaternion.identity, shadow.transform.rotation) < 0.1f);
		Near(new Vector3(4f, 1f, 0f), shadow.transform.position);
		Near(Vector3.one * 1.4f, shadow.transform.localScale);
		Assert.Equal(0.6f, shadow.GetComponent<Renderer>().material.color.a, 3);
		Assert.InRange(spin.transform.eulerAngles.y, 89f, 93f);
		Near(placed.position, placed.transform.position);
		Assert.Null(loose.transform.parent);
		Near(new Vector3(0f, 6f, 0f), loose.transform.position);
	}

	[Fact]
	public void ScriptedMovementWaitsShakesWalksItsWaypointsAndEnds()
	{
		Boot();
		var mover = Obj("Walker");
		var body = Obj("Body", mover.transform);
		var sm = mover.AddComponent<ScriptedMovement>();
		sm.body = body.transform;
		sm.speed = 10f;
		sm.destroyOnReachingEnd = true;
		int reached = 0;
		var first = new ScriptedMovement.Waypoint { transform = Obj("W1", mover.transform).transform, delay = 0.5f, OnReachCallback = new UnityEngine.Events.UnityEvent() };
		first.transform.localPosition = new Vector3(5f, 0f, 0f);
		first.OnReachCallback.AddListener(() => reached++);
		var second = new ScriptedMovement.Waypoint { transform = Obj("W2", mover.transform).transform };
		second.transform.localPosition = new Vector3(5f, 5f, 0f);
		sm.waypoints.Add(first);
		sm.waypoints.Add(second);
		Host.Wait(0.4f);
		Assert.Null(first.transform.parent);
		Near(Vector3.zero, mover.transform.position);
		Assert.NotEqual(Vector3.zero, body.transform.localPosition);
		Host.Wait(0.7f);
		Assert.Equal(1, reached);
		Assert.Equal(5f, mover.transform.position.x, 3);
		Host.Wait(1f);
		Assert.True(mover == null);
	}

	[Fact]
	public void RewardsFlyToTheirTargetWithCallbacksAndSounds()
	{
		Boot();
		var target = Obj("FlyTarget");
		target.transform.position = new Vector3(0f, 10f, 0f);
		var fly = Obj("Fly").AddComponent<TranslationTarget>();
		fly.targetName = "FlyTarget";
		fly.initialAudio = GameManager.AudioID.uiCandyGet;
		int reached = 0;
		fly.OnReachCallback.AddListener(() => reached++);
		var cut = Obj("Cut").AddComponent<TranslationTarget>();
		cut.target = target.transform;
		cut.blendDelay = 10f;
		cut.OnReachCallback.AddListener(() => reached += 10);
		var ps = Obj("Sparkles").AddComponent<ParticleSystem>();
		ps.playOnAwake = false;
		ps.Emit(5);
		var pt = ps.gameObject.AddComponent<ParticleTarget>();
		pt.targetName = "FlyTarget";
		pt.destructionDistance = 0.5f;
		pt.audioID = GameManager.AudioID.uiCandyAwarded;
		int got = 0;
		pt.OnReachCallback.AddListener(() => got++);
		Host.Frame();
		Assert.Equal(1, Played(GameManager.AudioID.uiCandyGet));
		Object.Destroy(cut.gameObject);
		Host.Wait(3f);
		Assert.Equal(11, reached);
		Assert.True(fly == null);
		Assert.Equal(5, got);
		Assert.Equal(5, Played(GameManager.AudioID.uiCandyAwarded));
		Assert.False(ps.IsAlive());
	}

	[Fact]
	public void TheCameraShakesAndSettlesDuringARun()
	{
		Boot(Prefs);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(1.5f);
		var cam = Camera.main.GetComponent<CinematicCamera>();
		Assert.True(cam.enabled);
		cam.Shake(0.4f, 9, .1f, 1f);
		Host.Wait(0.2f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) > 0.1f);
		Host.Wait(1.5f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) < 0.1f);
	}

	[Fact]
	public void LooksScrollAndPickRandomMaterialsTexturesChildrenAndClips()
	{
		Boot();
		var a = Mat("LookA", Color.white);
		var b = Mat("LookB", Color.white);
		var scroll = Drawn("Scroll", a).AddComponent<ScrollUVs>();
		scroll.offset = new Vector2(1f, 0f);
		var rm = Drawn("RandMat", a);
		rm.AddComponent<RandomMaterial>().materials = new[] { b };
		var rt = Drawn("RandTex", a);
		var tex = new Texture2D(4, 4);
		rt.AddComponent<RandomTexture>().textures = new[] { tex };
		var box = Obj("Balloons");
		var balloon = Obj("Balloon", box.transform, false);
		box.AddComponent<RandomEnableChildren>().count = 1;
		var bird = Obj("Bird");
		var anim = Anim(bird, "Peck");
		var ra = bird.AddComponent<RandomAnimation>();
		ra.animations = new[] { "Peck" };
		ra.frequency = 0.5f;
		ra.variation = 0f;
		ra.rotationRange = new Vector2(90f, 90f);
		var kid = Kid("Dressed");
		var hat = Drawn("Hat", a, kid.transform);
		hat.AddComponent<ApplyCharMaterial>();
		Host.Wait(1f);
		Assert.InRange(scroll.GetComponent<Renderer>().material.mainTextureOffset.x, 0.95f, 1.05f);
		Assert.Null(a.mainTexture);
		Assert.Same(b, rm.GetComponent<Renderer>().sharedMaterial);
		Assert.Same(tex, rt.GetComponent<Renderer>().material.mainTexture);
		Assert.True(balloon.activeSelf);
		Assert.Equal(1, anim["Peck"].layer);
		Assert.InRange(bird.transform.localEulerAngles.y, 89f, 91f);
		Assert.Same(kid.renderers[0].material, hat.GetComponent<Renderer>().sharedMaterial);
	}

	[Fact]
	public void CastlePiecesTakeTheThemesMaterialsByNameAndLayersReachChildren()
	{
		Boot();
		var theme0 = GameManager.main.themes[0].castleMaterials;
		var flag = Mat("Flag", Color.white);
		var tower = Drawn("Tower", theme0[0]);
		var r = tower.GetComponent<Renderer>();
		r.sharedMaterials = new[] { theme0[0], Mat(theme0[1].name + " (Instance)", Color.white), flag };
		tower.AddComponent<CastleMaterial>();
		BouncyCastle.main.themeID = 1;
		Host.Frame();
		var desert = GameManager.main.themes[1].castleMaterials;
		Assert.Equal(new[] { desert[0], desert[1], flag }, r.sharedMaterials);
		Assert.Contains(tower.GetComponent<CastleMaterial>(), CastleMaterial.all);

		var leaf = Obj("Leaf", Obj("Branch", tower.transform).transform);
		tower.transform.SetLayer(5);
		Assert.Equal(5, leaf.layer);
	}

	[Fact]
	public void AnimationHelpersQueueSpeedUpLayerAndCleanUp()
	{
		Boot();
		var q = Obj("Queue");
		var qa = Anim(q, "A", "B");
		q.AddComponent<QueueAnimations>().queuedAnimations = new[] { "A", "B" };
		var fast = Obj("Fast");
		var fa = Anim(fast, "Spin");
		fa.clip = fa["Spin"].clip;
		fast.AddComponent<AnimationSpeed>().animationSpeed = 2f;
		var pop = Obj("Pop");
		Anim(pop, "Pop");
		var la = pop.AddComponent<LayerAnimation>();
		la.animationNames = new[] { "Pop" };
		la.layer = 2;
		int done = 0;
		la.completionCallback.AddListener(() => done++);
		var gone = Obj("Gone");
		Anim(gone, "Fade").clip = gone.GetComponent<Animation>()["Fade"].clip;
		gone.AddComponent<DestroyAfterAnimation>();
		var reuse = Obj("Reuse");
		var ra = Anim(reuse, "Fade");
		ra.clip = ra["Fade"].clip;
		reuse.AddComponent<DestroyAfterAnimation>().disable = true;
		Host.Frame();
		Assert.True(qa.IsPlaying("A") && !qa.IsPlaying("B"));
		Assert.Equal(2f, fa["Spin"].speed);
		Assert.Equal(2, pop.GetComponent<Animation>()["Pop"].layer);
		Host.Wait(0.6f);
		Assert.True(qa.IsPlaying("B"));
		Assert.Equal(1, done);
		Assert.True(pop == null && gone == null);
		Assert.False(reuse.activeSelf);
		Assert.Equal(0f, ra["Fade"].time);

		Obj("SlowMo").AddComponent<TimeManipulation>().timeScale = 0.5f;
		Host.Frame();
		Assert.Equal(0.5f, Time.timeScale);
	}

	[Fact]
	public void RagdollPartsHoldStretchDetachAndTrailsStop()
	{
		Boot();
		var limb = Obj("Limb");
		limb.transform.localPosition = new Vector3(1f, 0f, 0f);
		var joint = limb.AddComponent<CharacterJoint>();
		limb.AddComponent<LimbStretchHack>();
		var hat = Obj("Hat");
		var col = hat.AddComponent<BoxCollider>();
		col.enabled = false;
		var rb = hat.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		hat.AddComponent<Detachable>();
		var trail = Obj("Trail");
		trail.AddComponent<TrailRenderer>();
		trail.AddComponent<DisableTrailOnStop>();
		trail.transform.position = new Vector3(1f, 0f, 0f);
		var preview = Obj("Preview", null, false);
		var body = Obj("Body", preview.transform, false).AddComponent<Rigidbody>();
		preview.AddComponent<CharSelectPlayer>();
		preview.SetActive(true);
		var charge = Obj("Charge").AddComponent<ParticleSystem>();
		charge.gameObject.AddComponent<ChargeEffect>();
		Host.Frame();
		Assert.True(joint.enableProjection);
		Assert.True(body.isKinematic);
		limb.transform.localPosition = new Vector3(3f, 0f, 0f);
		trail.transform.position += new Vector3(0.001f, 0f, 0f);
		hat.SendMessage("Detach", Kid("Owner"), SendMessageOptions.DontRequireReceiver);
		charge.SendMessage("Charge");
		charge.SendMessage("EndCharge");
		Host.Frame();
		Near(new Vector3(1f, 0f, 0f), limb.transform.localPosition);
		Assert.True(col.enabled && !rb.isKinematic);
		Assert.False(trail.activeSelf);
		Assert.False(charge.emission.enabled);
	}

	[Fact]
	public void EffectsRemoveThemselvesAndDeathEffectsClearUp()
	{
		Boot();
		var life = Obj("BossTimer").AddComponent<Lifetime>();
		life.lifetime = 0.5f;
		life.progressLevelOnDeath = true;
		var burst = Obj("Burst").AddComponent<Destroyer>();
		burst.lifetime = 0.5f;
		var spark = Obj("Spark", burst.transform);
		var now = Obj("Now").AddComponent<Destroyer>();
		now.lifetime = 0f;
		var puff = Obj("Puff").AddComponent<ParticleSystem>();
		puff.playOnAwake = false;
		puff.startLifetime = 0.3f;
		puff.Emit(3);
		puff.gameObject.AddComponent<ParticleSystemAutoDestroy>();
		var holder = Obj("Holder");
		var idle = Obj("Idle", holder.transform).AddComponent<ParticleSystem>();
		idle.playOnAwake = false;
		idle.gameObject.AddComponent<ParticleSystemAutoDestroy>().destroyParent = true;
		var stream = Obj("Stream").AddComponent<ParticleSystem>();
		var stop = stream.gameObject.AddComponent<ParticleSystemAutoDestroy>();
		var kid = Kid("Swapped");
		var mat = kid.renderers[0].material;
		var skin = new Texture2D(4, 4) { name = "Skin" };
		mat.mainTexture = skin;
		var swap = Obj("Swap").AddComponent<TextureSwapEffect>();
		swap.baseTextures.Add(skin);
		swap.replacementTextures.Add(new Texture2D(4, 4));
		Host.Frame();
		Assert.True(now == null && holder == null && spark.transform.parent == null);
		stop.StopParticleEmmission();
		swap.Activate(kid.transform);
		Assert.Same(swap.replacementTextures[0], mat.mainTexture);
		// As UIManager.UpdateCurrentChar calls it, within a frame.
		Obj("Caller").AddComponent<OnUpdate>().run = DeathEffect.ClearAllEffects;
		Host.Frame();
		Assert.Same(skin, mat.mainTexture);
		Assert.True(swap == null);
		Assert.Empty(DeathEffect.all);
		Host.Wait(0.6f);
		Assert.True(life == null && burst == null && puff == null && stream == null);
		Assert.True(spark != null);
		Assert.True(UIManager.InBossBattle);
	}

	[Fact]
	public void AdvTextTypesMergesBulgesAndFades()
	{
		Boot();
		var t = AdvLabel("Adv", UIManager.main.transform, "100");
		var label = t.GetComponent<Text>();
		Host.Frame();
		t.text = "105";
		Assert.Equal("105", label.text);
		t.incrementalPrinting = true;
		t.SetText("Hello");
		Host.Wait(0.1f);
		Assert.StartsWith("H", label.text);
		Assert.Contains("<color=#ffffffff>", label.text);
		Host.Wait(0.5f);
		Assert.Equal("Hello", label.text);
		t.SetText("Help", false);
		Assert.Equal("Hel<color=#ffffffff>p</color>", label.text);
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
		Boot();
		var back = UI("Bar", UIManager.main.transform);
		((RectTransform)back.transform).sizeDelta = new Vector2(400f, 40f);
		var fill = UI("Fill", back.transform);
		fill.AddComponent<Image>();
		var bar = fill.AddComponent<ProgressBar>();
		int maxed = 0;
		bar.OnMaxCallback.AddListener(() => maxed++);
		var up = back.AddComponent<ProgressBarUpdater>();
		up.progressBar = bar;
		up.countText = Label("Count", back.transform);
		up.initalCount = 20;
		up.targetCount = 100;
		up.blendSpeed = 2f;
		up.setCountTextPosition = true;
		Host.Wait(0.3f);
		Assert.Equal("20/100", up.countText.text);
		Assert.Equal(TextAnchor.MiddleRight, up.countText.alignment);
		Host.Wait(3f);
		Assert.Equal("100/100", up.countText.text);
		Assert.Equal(TextAnchor.MiddleLeft, up.countText.alignment);
		Assert.Equal(1, maxed);
		Assert.Equal(0f, ((RectTransform)fill.transform).sizeDelta.x, 2);
		Object.Destroy(up);
		var green = new Color(0f, 1f, 0f);
		bar.targetColor = green;
		bar.invert = true;
		bar.Value = 25f;
		Host.Wait(3f);
		Assert.Equal(-100f, ((RectTransform)fill.transform).sizeDelta.x, 2);
		Assert.True(XUtils.ColorDiff(green, fill.GetComponent<Image>().color) < 0.05f);
	}

	[Fact]
	public void ButtonLabelsPressFadersShrinkAndRoundSignsCount()
	{
		Boot();
		var button = Obj("Button").AddComponent<ButtonText>();
		button.subTransform = Obj("Label", button.transform).transform;
		button.OnPressDown();
		button.OnPressDown();
		Near(new Vector3(0f, -0.1f, 0f), button.subTransform.localPosition);
		button.OnPressUp();
		Near(Vector3.zero, button.subTransform.localPosition);
		var proj = Obj("Spotlight").AddComponent<Projector>();
		proj.farClipPlane = 1f;
		proj.gameObject.AddComponent<Fader>().fadeSpeed = 1f;
		var sign = Obj("RoundSign");
		var anim = Anim(sign, "Anim");
		var rs = sign.AddComponent<RoundSign>();
		rs.text = sign.AddComponent<TextMesh>();
		sign.SendMessage("OnAnim");
		sign.SendMessage("OnAnim");
		Assert.Equal("Round 2", rs.text.text);
		Assert.True(anim.IsPlaying("Anim"));
		Assert.Equal(2, UIManager.RoundNumber);
		Host.Wait(1.5f);
		Assert.Equal(0.1f, proj.farClipPlane);
	}

	[Fact]
	public void DevToolsLogCountFramesSaveFeedbackAndCaptureTheScreen()
	{
		Boot(dir => File.WriteAllText(Path.Combine(dir, "output.txt"), "old\n"));
		var console = Obj("Console", null, false);
		var logger = console.AddComponent<Logger>();
		logger.text = console.AddComponent<Text>();
		console.SetActive(true);
		Logger.Log("hello");
		Assert.EndsWith("\nhello", logger.text.text);
		string logPath = (string)typeof(Logger).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Equal("log.txt", Path.GetFileName(logPath));
		Assert.EndsWith("hello\n", File.ReadAllText(logPath));

		var fps = UI("FPS", UIManager.main.transform).AddComponent<Text>().gameObject.AddComponent<FPSCounter>();
		var broken = Obj("NoText").AddComponent<FPSCounter>();
		Host.Wait(1f);
		Assert.InRange(double.Parse(fps.GetComponent<Text>().text, System.Globalization.CultureInfo.InvariantCulture), 59.0, 61.0);
		Assert.False(broken.enabled);

		var form = Obj("Feedback");
		form.AddComponent<InputField>().text = "great game";
		var save = form.AddComponent<SaveInputToFile>();
		save.thanksText = Obj("Thanks", null, false);
		Animator(save.thanksText, "TextFade");
		save.SaveToFile();
		Assert.Equal("old\ngreat game\n", File.ReadAllText(Path.Combine(dataDir, "output.txt")));
		Assert.True(save.thanksText.activeSelf && !form.activeSelf);

		int renders = Camera.main.renderCount;
		var shot = ScreenCapture.CaptureScreenshot();
		Assert.Equal((160, 120), (shot.width, shot.height));
		Assert.Equal(renders + 1, Camera.main.renderCount);
		Assert.Null(Camera.main.targetTexture);

		Obj("EventSystem").AddComponent<EventSystem>();
		Assert.False(XUtils.IsUISelected());
	}
}
