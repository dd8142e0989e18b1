using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MainScene;

// Job 28: the small visual behaviours and helpers, on the scene's objects or ones built as the scene would.
public class VisualTests : GameTest
{
	static readonly Color W = Color.white;
	static void Near(Vector3 want, Vector3 got) { Assert.True(Vector3.Distance(want, got) < 0.01f, got.ToString()); }
	static T New<T>(string name, Transform parent = null) where T : Component { return Obj(name, parent).AddComponent<T>(); }
	static GameObject Drawn(string name, Material m, Transform parent = null) { var g = Obj(name, parent); Renderer<MeshRenderer>(g, m); return g; }
	static Material Skin(GameObject g) { return g.GetComponent<Renderer>().material; }
	static Player Kid(string name) { return Object.Instantiate(Character(name, false, Color.white)).GetComponent<Player>(); }
	static void Prefs(string dir) { File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "shownIntro=1\ndoneTutorial=1\n"); }
	static int Played(GameManager.AudioID id) { return GameManager.main.audioSource.played.Count(p => p.clip.name == id.ToString()); }
	class OnUpdate : MonoBehaviour { public System.Action run; void Update() { run?.Invoke(); run = null; } }

	[Fact]
	public void DuringARunThePlayersFaceChangesAndTheCameraShakes()
	{
		Boot(Prefs);
		Assert.True(Host.Press("Canvas/StartUI/PlayButton"));
		Host.Wait(0.1f);
		var face = Player.mainPlayer.GetComponentInChildren<Face>();
		var anim = face.GetComponent<Animation>();
		var m = Skin(face.gameObject);
		Assert.Equal((new Vector2(0f, 0.75f), new Vector2(0.25f, 0.25f)), (m.mainTextureOffset, m.mainTextureScale));
		face.frame = 5.5f;
		Host.Frame();
		Assert.Equal(new Vector2(0.25f, 0.5f), m.mainTextureOffset);
		Host.Wait(2f);
		Assert.True(anim.IsPlaying("Blink") || anim.IsPlaying("LookAround"));
		face.Die();
		Host.Frame();
		Assert.True(anim.IsPlaying("Dead") && anim["Dead"].layer == 1);
		var cam = Camera.main.GetComponent<CinematicCamera>();
		cam.Shake(0.4f, 9, .1f, 1f);
		Host.Wait(0.2f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) > 0.1f);
		Host.Wait(1.5f);
		Assert.True(Quaternion.Angle(cam.transform.rotation, cam.target.rotation) < 0.1f);

		var atlas = Drawn("AtlasFace", Mat("AtlasMat", W)).AddComponent<Face>();
		atlas.textures = new[] { new Texture2D(64, 64), new Texture2D(64, 64) }; atlas.stateChangeEnabled = false;
		Host.Frame();
		Assert.DoesNotContain(Skin(atlas.gameObject).mainTexture, atlas.textures);
	}

	[Fact]
	public void HeadsAndEyesTurnToTheirTargetsAndTheFaceSwapsWhileHit()
	{
		Boot();
		foreach (var other in Player.all.ToArray()) Object.Destroy(other.gameObject); // the menu's queue kids
		var kid = Kid("Kid");
		var head = Drawn("Head", Mat("HeadMat", W));
		var normal = Skin(head).mainTexture = new Texture2D(4, 4);
		var fe = head.AddComponent<FacialExpressions>();
		fe.player = kid; fe.slamTexture = new Texture2D(4, 4);
		var target = Obj("LookTarget").transform;
		target.position = new Vector3(10f, 0f, 0f);
		var look = New<SimpleHeadLook>("Look");
		look.targetObject = target;
		var eye = New<EyeMovement>("Eye");
		eye.target = target; eye.maxMovement = 0.2f;
		var watcher = New<FaceClosestPlayer>("Watcher");
		New<FaceClosestPlayer>("Blind").ignoredPlayer = kid;
		Host.Wait(0.05f);
		Near(new Vector3(0.2f, 0f, 0f), eye.transform.position);
		Near(Vector3.right, look.transform.forward);
		kid.Hit(false, 0.5f);
		Host.Frame();
		Assert.Same(fe.slamTexture, Skin(head).mainTexture);
		Host.Wait(1f);
		Assert.Same(normal, Skin(head).mainTexture);
		kid.enabled = false;
		Host.Wait(3f);
		Assert.True(Vector3.Angle(watcher.transform.forward, kid.transform.position) < 5f);
		var blind = GameObject.Find("Blind").transform;
		Assert.True(Vector3.Angle(blind.forward, kid.transform.position - blind.position) > 5f);
	}

	[Fact]
	public void ObjectsFaceTheCameraKeepTheirPoseSpinAndGetPlaced()
	{
		Boot();
		var bill = New<FaceCamera>("Billboard");
		bill.randomRotation = false; bill.scaleMin = 2f;
		bill.scaleMax = 3f;
		var parent = Obj("Mover").transform;
		parent.position = new Vector3(0f, 5f, 0f);
		var shadow = Drawn("Shadow", Mat("ShadowMat", W), parent);
		shadow.transform.localPosition = Vector3.right;
		var keep = shadow.AddComponent<MaintainRotation>();
		keep.lockHeight = true; keep.height = 1f;
		New<Rotator>("Spin").rotation = new Vector3(0f, 90f, 0f);
		New<ObjectPositioner>("Placed").position = new Vector3(4f, 2f, 0f);
		var loose = New<DetachTransform>("Loose", parent).transform;
		loose.localPosition = new Vector3(0f, 1f, 0f);
		Host.Frame();
		parent.position = new Vector3(3f, 5f, 0f); parent.rotation = Quaternion.Euler(0f, 90f, 0f);
		Host.Wait(1f);
		Assert.True(Vector3.Angle(bill.transform.forward, Camera.main.transform.position - bill.transform.position) < 1f);
		Assert.InRange(bill.transform.localScale.x, 2f, 3f);
		Assert.True(Quaternion.Angle(Quaternion.identity, shadow.transform.rotation) < 0.1f);
		Near(new Vector3(4f, 1f, 0f), shadow.transform.position);
		Near(Vector3.one * 1.4f, shadow.transform.localScale);
		Assert.Equal(0.6f, Skin(shadow).color.a, 3);
		Assert.InRange(GameObject.Find("Spin").transform.eulerAngles.y, 89f, 93f);
		Near(new Vector3(4f, 2f, 0f), GameObject.Find("Placed").transform.position);
		Near(new Vector3(0f, 6f, 0f), loose.position);
	}

	[Fact]
	public void ScriptedMovementWaitsShakesWalksItsWaypointsAndEnds()
	{
		Boot();
		var sm = New<ScriptedMovement>("Walker");
		var body = sm.body = Obj("Body", sm.transform).transform;
		sm.speed = 10f; sm.destroyOnReachingEnd = true;
		int reached = 0;
		var first = new ScriptedMovement.Waypoint { transform = Obj("W1", sm.transform).transform, delay = 0.5f, OnReachCallback = new UnityEngine.Events.UnityEvent() };
		first.transform.localPosition = new Vector3(5f, 0f, 0f);
		first.OnReachCallback.AddListener(() => reached++);
		sm.waypoints.Add(first);
		var last = Obj("W2").transform;
		last.position = new Vector3(5f, 5f, 0f);
		sm.waypoints.Add(new ScriptedMovement.Waypoint { transform = last });
		Host.Wait(0.4f);
		Assert.Null(first.transform.parent);
		Near(Vector3.zero, sm.transform.position);
		Assert.NotEqual(Vector3.zero, body.localPosition);
		Host.Wait(0.7f);
		Assert.Equal(1, reached);
		Assert.Equal(5f, sm.transform.position.x, 3);
		Host.Wait(1f);
		Assert.True(sm == null);
	}

	[Fact]
	public void RewardsFlyToTheirTargetWithCallbacksAndSounds()
	{
		Boot();
		var target = Obj("FlyTarget").transform;
		target.position = new Vector3(0f, 10f, 0f);
		var fly = New<TranslationTarget>("Fly");
		fly.targetName = "FlyTarget"; fly.initialAudio = GameManager.AudioID.uiCandyGet;
		int reached = 0, got = 0;
		fly.OnReachCallback.AddListener(() => reached++);
		var cut = New<TranslationTarget>("Cut");
		cut.target = target; cut.blendDelay = 10f;
		cut.OnReachCallback.AddListener(() => reached += 10);
		var ps = New<ParticleSystem>("Sparkles");
		ps.playOnAwake = false;
		ps.Emit(5);
		var pt = ps.gameObject.AddComponent<ParticleTarget>();
		pt.targetName = "FlyTarget"; pt.destructionDistance = 0.5f;
		pt.audioID = GameManager.AudioID.uiCandyAwarded;
		pt.OnReachCallback.AddListener(() => got++);
		Host.Frame();
		Assert.Equal(1, Played(GameManager.AudioID.uiCandyGet));
		Object.Destroy(cut.gameObject);
		Host.Wait(3f);
		Assert.True(fly == null && reached == 11);
		Assert.Equal((5, 5), (got, Played(GameManager.AudioID.uiCandyAwarded)));
		Assert.False(ps.IsAlive());
	}

	[Fact]
	public void LooksScrollPickRandomlyAndFollowTheCastleTheme()
	{
		Boot();
		var a = Mat("LookA", W);
		var b = Mat("LookB", W);
		var scroll = Drawn("Scroll", a);
		scroll.AddComponent<ScrollUVs>().offset = new Vector2(1f, 0f);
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
		ra.animations = new[] { "Peck" }; ra.frequency = 0.5f;
		ra.variation = 0f; ra.rotationRange = new Vector2(90f, 90f);
		var kid = Kid("Dressed");
		var hat = Drawn("Hat", a, kid.transform);
		hat.AddComponent<ApplyCharMaterial>();
		Host.Wait(1f);
		Assert.InRange(Skin(scroll).mainTextureOffset.x, 0.95f, 1.05f);
		Assert.Same(b, rm.GetComponent<Renderer>().sharedMaterial);
		Assert.Same(tex, Skin(rt).mainTexture);
		Assert.True(balloon.activeSelf);
		Assert.Equal(1, anim["Peck"].layer);
		Assert.InRange(bird.transform.localRotation.eulerAngles.y, 89f, 91f);
		Assert.Same(kid.renderers[0].material, hat.GetComponent<Renderer>().sharedMaterial);

		var theme0 = GameManager.main.themes[0].castleMaterials;
		var flag = Mat("Flag", W);
		var tower = Drawn("Tower", flag);
		var r = tower.GetComponent<Renderer>();
		r.sharedMaterials = new[] { theme0[0], Mat(theme0[1].name + " (Instance)", W), flag };
		tower.AddComponent<CastleMaterial>();
		BouncyCastle.main.themeID = 1;
		Host.Frame();
		var desert = GameManager.main.themes[1].castleMaterials;
		Assert.Equal(new[] { desert[0], desert[1], flag }, r.sharedMaterials);

		var leaf = Obj("Leaf", Obj("Branch", tower.transform).transform);
		tower.transform.SetLayer(5);
		Assert.Equal(5, leaf.layer);
	}

	[Fact]
	public void AnimationHelpersQueueSpeedUpLayerAndCleanUp()
	{
		Boot();
		var qa = Anim(Obj("Queue"), "A", "B");
		qa.gameObject.AddComponent<QueueAnimations>().queuedAnimations = new[] { "A", "B" };
		var fa = Anim(Obj("Fast"), "Spin");
		fa.clip = fa["Spin"].clip;
		fa.gameObject.AddComponent<AnimationSpeed>().animationSpeed = 2f;
		var pop = Anim(Obj("Pop"), "Pop");
		var la = pop.gameObject.AddComponent<LayerAnimation>();
		la.animationNames = new[] { "Pop" }; la.layer = 2;
		int done = 0;
		la.completionCallback.AddListener(() => done++);
		var gone = Anim(Obj("Gone"), "Fade");
		gone.clip = gone["Fade"].clip;
		gone.gameObject.AddComponent<DestroyAfterAnimation>();
		var reuse = Anim(Obj("Reuse"), "Fade");
		reuse.clip = reuse["Fade"].clip;
		reuse.gameObject.AddComponent<DestroyAfterAnimation>().disable = true;
		Host.Frame();
		Assert.True(qa.IsPlaying("A") && !qa.IsPlaying("B"));
		Assert.Equal(2f, fa["Spin"].speed);
		Assert.Equal(2, pop["Pop"].layer);
		Host.Wait(0.6f);
		Assert.True(qa.IsPlaying("B"));
		Assert.True(done == 1 && pop == null && gone == null);
		Assert.False(reuse.gameObject.activeSelf);

		New<TimeManipulation>("SlowMo").timeScale = 0.5f;
		Host.Frame();
		Assert.Equal(0.5f, Time.timeScale);
	}

	[Fact]
	public void RagdollPartsHoldStretchDetachAndTrailsStop()
	{
		Boot();
		var limb = Obj("Limb").transform;
		limb.localPosition = Vector3.right;
		var joint = limb.gameObject.AddComponent<CharacterJoint>();
		limb.gameObject.AddComponent<LimbStretchHack>();
		var col = New<BoxCollider>("Hat");
		col.enabled = false;
		var rb = col.gameObject.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		col.gameObject.AddComponent<Detachable>();
		var trail = New<TrailRenderer>("Trail").gameObject;
		trail.AddComponent<DisableTrailOnStop>();
		trail.transform.position = Vector3.right;
		var preview = Obj("Preview", null, false);
		var body = New<Rigidbody>("Body", preview.transform);
		body.gameObject.SetActive(false);
		preview.AddComponent<CharSelectPlayer>();
		preview.SetActive(true);
		var charge = New<ParticleSystem>("Charge");
		charge.gameObject.AddComponent<ChargeEffect>();
		Host.Frame();
		Assert.True(joint.enableProjection && body.isKinematic);
		limb.localPosition = new Vector3(3f, 0f, 0f);
		trail.transform.position += new Vector3(0.001f, 0f, 0f);
		col.SendMessage("Detach", Kid("Owner"), SendMessageOptions.DontRequireReceiver);
		charge.SendMessage("Charge");
		charge.SendMessage("EndCharge");
		Host.Frame();
		Near(Vector3.right, limb.localPosition);
		Assert.True(col.enabled && !rb.isKinematic);
		Assert.False(trail.activeSelf || charge.emission.enabled);
	}

	[Fact]
	public void EffectsRemoveThemselvesAndDeathEffectsClearUp()
	{
		Boot();
		var life = New<Lifetime>("BossTimer");
		life.lifetime = 0.5f; life.progressLevelOnDeath = true;
		var burst = New<Destroyer>("Burst");
		burst.lifetime = 0.5f;
		var spark = Obj("Spark", burst.transform);
		var now = New<Destroyer>("Now");
		now.lifetime = 0f;
		var puff = New<ParticleSystem>("Puff");
		puff.playOnAwake = false; puff.startLifetime = 0.3f;
		puff.Emit(3);
		puff.gameObject.AddComponent<ParticleSystemAutoDestroy>();
		var holder = Obj("Holder");
		var idle = New<ParticleSystem>("Idle", holder.transform);
		idle.playOnAwake = false;
		idle.gameObject.AddComponent<ParticleSystemAutoDestroy>().destroyParent = true;
		var kid = Kid("Swapped");
		var mat = kid.renderers[0].material;
		var skin = mat.mainTexture = new Texture2D(4, 4) { name = "Skin" };
		var swap = New<TextureSwapEffect>("Swap");
		swap.baseTextures.Add(skin);
		swap.replacementTextures.Add(new Texture2D(4, 4));
		Host.Frame();
		Assert.True(now == null && holder == null && spark.transform.parent == null);
		swap.Activate(kid.transform);
		Assert.Same(swap.replacementTextures[0], mat.mainTexture);
		// As UIManager.UpdateCurrentChar calls it, within a frame.
		New<OnUpdate>("Caller").run = DeathEffect.ClearAllEffects;
		Host.Frame();
		Assert.Same(skin, mat.mainTexture);
		Assert.True(swap == null);
		Assert.Empty(DeathEffect.all);
		Host.Wait(0.6f);
		Assert.True(life == null && burst == null && puff == null && spark != null);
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
		var fill = (RectTransform)UI("Fill", back.transform).transform;
		fill.gameObject.AddComponent<Image>();
		var bar = fill.gameObject.AddComponent<ProgressBar>();
		int maxed = 0;
		bar.OnMaxCallback.AddListener(() => maxed++);
		var up = back.AddComponent<ProgressBarUpdater>();
		up.progressBar = bar;
		var count = up.countText = Label("Count", back.transform);
		up.initalCount = 20; up.targetCount = 100;
		up.blendSpeed = 2f; up.setCountTextPosition = true;
		Host.Wait(0.3f);
		Assert.Equal(("20/100", TextAnchor.MiddleRight), (count.text, count.alignment));
		Host.Wait(3f);
		Assert.Equal(("100/100", TextAnchor.MiddleLeft, 1), (count.text, count.alignment, maxed));
		Assert.Equal(0f, fill.sizeDelta.x, 2);
		Object.Destroy(up);
		var green = bar.targetColor = new Color(0f, 1f, 0f);
		bar.invert = true; bar.Value = 25f;
		Host.Wait(3f);
		Assert.Equal(-100f, fill.sizeDelta.x, 2);
		Assert.True(XUtils.ColorDiff(green, fill.GetComponent<Image>().color) < 0.05f);
	}

	[Fact]
	public void ButtonLabelsPressFadersShrinkAndRoundSignsCount()
	{
		Boot();
		var button = New<ButtonText>("Button");
		var label = button.subTransform = Obj("Label", button.transform).transform;
		button.OnPressDown();
		button.OnPressDown();
		Near(new Vector3(0f, -0.1f, 0f), label.localPosition);
		button.OnPressUp();
		Near(Vector3.zero, label.localPosition);
		var proj = New<Projector>("Spotlight");
		proj.farClipPlane = 1f;
		proj.gameObject.AddComponent<Fader>().fadeSpeed = 1f;
		var sign = Anim(Obj("RoundSign"), "Anim");
		var text = sign.gameObject.AddComponent<RoundSign>().text = sign.gameObject.AddComponent<TextMesh>();
		sign.SendMessage("OnAnim");
		sign.SendMessage("OnAnim");
		Assert.Equal("Round 2", text.text);
		Assert.True(sign.IsPlaying("Anim") && UIManager.RoundNumber == 2);
		Host.Wait(1.5f);
		Assert.Equal(0.1f, proj.farClipPlane);
	}

	[Fact]
	public void DevToolsLogCountFramesSaveFeedbackAndCaptureTheScreen()
	{
		Boot(dir => File.WriteAllText(Path.Combine(dir, "output.txt"), "old\n"));
		var console = Obj("Console", null, false);
		var log = console.AddComponent<Logger>().text = console.AddComponent<Text>();
		console.SetActive(true);
		Logger.Log("hello");
		Assert.EndsWith("\nhello", log.text);
		var path = (string)typeof(Logger).GetField("path", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Equal("log.txt", Path.GetFileName(path));
		Assert.EndsWith("hello\n", File.ReadAllText(path));

		var fps = UI("FPS", UIManager.main.transform).AddComponent<Text>();
		fps.gameObject.AddComponent<FPSCounter>();
		var broken = New<FPSCounter>("NoText");
		Host.Wait(1f);
		Assert.InRange(double.Parse(fps.text, System.Globalization.CultureInfo.InvariantCulture), 59.0, 61.0);
		Assert.False(broken.enabled);

		var form = New<InputField>("Feedback");
		form.text = "great game";
		var save = form.gameObject.AddComponent<SaveInputToFile>();
		save.thanksText = Obj("Thanks", null, false);
		Animator(save.thanksText, "TextFade");
		save.SaveToFile();
		Assert.Equal("old\ngreat game\n", File.ReadAllText(Path.Combine(dataDir, "output.txt")));
		Assert.True(save.thanksText.activeSelf && !form.gameObject.activeSelf);

		var shot = ScreenCapture.CaptureScreenshot();
		Assert.Equal((160, 120), (shot.width, shot.height));
		Assert.Null(Camera.main.targetTexture);
		New<EventSystem>("EventSystem");
		Assert.False(XUtils.IsUISelected());
	}
}
