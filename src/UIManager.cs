/*
 * Runs the game's screens and session flow from one scene object. Its Awake sets the static main
 * reference that many static members read, so those members need Awake to have run first. Awake
 * restores coins, play count, tutorial state, character, hat and gender from PlayerPrefs.
 * StartGame, which Update may call after a short delay, resets the session counters and spawns the
 * player. Update then drives slow motion, round progress, the character-select fade and the timed
 * game-over sequence that ShowGameOver starts, and Restart reloads the scene. Other components
 * feed candy, combos, scores and analytics events in through the static helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class UIManager : MonoBehaviour {
	/// <summary>
	/// Per-run analytics counters; SendGameOverClosedStats reports the candy, ad, bag, unlock,
	/// thumbnail and tap-region values, and ShareReplay sets clickedThumbnail.
	/// </summary>
	public GameOverStats gameOverStats = new GameOverStats();

	public class GameOverStats {
		public int goodieBagsOpened;
		public bool doubleCandyShown;
		public bool adWatched;
		public int newCharsUnlocked;
		public bool clickedThumbnail;
		public int region1Taps;
		public int region2Taps;
		public int region3Taps;
		public int swipes;
		public int taps;
		public int[] tutorialResets = new int[4];
	}

	[System.Serializable]
	public class CharData {
		public GameObject prefab;
		public int rarity = 0;
		public int hat = 0;
		public string maleName;
		public string femaleName;
		public Mesh maleMesh;
		public Mesh femaleMesh;
		public GameObject maleFace;
		public GameObject femaleFace;
		public Texture maleTexture;
		public Texture femaleTexture;
		public GameObject killEffect;
		public GameObject environment;

		/// <summary>
		/// The character's name is its prefab's name, so prefab must be assigned before Name is
		/// read.
		/// </summary>
		public string Name {
			get {
				return prefab.name;
			}
		}
	}

	/// <summary>
	/// Static, so it survives the scene reloads done by Restart; StartGame resets it to Time.time.
	/// </summary>
	static float sessionStartTime = 0f;

	public static int TotalPlays = 0;
	public static int SessionPlays = 0;

	public static UIManager main;
	public static Canvas canvas;
	/// <summary>
	/// Screen state shared across scene loads: 1 shows character select (Update fades it in), 2 is
	/// set when a game starts or a restart keeps state, 0 otherwise.
	/// </summary>
	public static int state;
	public static bool isGameOver;
	public static bool candyCountLocked;
	public static int lastScore;
	public Camera UICamera;
	public AdvText[] scoreText;
	public GameObject continueUI;
	public GameObject gameOverUI;
	public GameObject settingsUI;
	public GameObject genderSelectScreen;
	public GameObject maleHeroAppearUI;
	public GameObject femaleHeroAppearUI;
	public GameObject charSelectButton;
	public Quest questUI;
	public GameObject cutSceneBars;
	public AdvText coinText;
	public AdvText sessionCoinText;
	public GameObject startUI;
	public GameObject gameRoot;
	public GameObject introRoot;
	public GameObject gameUI;
	public AdvText comboText;
	public RectTransform tapUI;
	public CastleMaster castleMaster;
	public Advert advert;
	public Animation newRoundAnim;
	public Text newRoundText;
	public Text lastRoundText;
	public AdvText roundNumberText;
	public Image roundProgressUI;
	public GameObject checkpointUI;
	/// <summary>
	/// Fraction of the current wave elapsed, driven by SetRoundNumber and Update; it can start
	/// below zero.
	/// </summary>
	float roundProgress = 0f;
	public ParticleSystem fireworks;
	public GameObject goodieBagPrefab;
	public Transform goodieBagNode;
	public CanvasGroup charSelectUI;
	public Transform currentCharNode;
	public CinematicCamera mainCamera;
	protected List<string> accessoryNames = new List<string>();
	public Text timeText;
	public Text highScoreMainMenu;
	public Text topRoundMainMenu;
	public Text gameOverHighScore;
	public Text gameOverTopRound;
	public Text gameOverScore;
	public GameObject gameOverNewTopScore;
	public GameObject pauseMenu;
	public Toggle pauseButton;
	public Transform enviroNode;
	public Transform splatTarget;
	public ComboEffect comboEffect;
	public Animation closeCallUI;
	public Animator gameScoreUI;
	public string[] closeCallStrings;

	public RawImage replayThumbnail;

	public int numCoins = 0;
	public int sessionCoins = 0;
	public int sessionBounces = 0;

	public ProgressBar levelProgress;
	public bool inBossBattle = false;

	public ProgressBar inflationMeter;

	/// <summary>
	/// Per-player score slots keyed by player index; EnablePlayer sets a slot to zero.
	/// </summary>
	Dictionary<int, int> score = new Dictionary<int, int>();
	/// <summary>
	/// Below zero means no game over is running; ShowGameOver sets it to its timeout, after which
	/// Update adds unscaled seconds and uses it as the game-over clock.
	/// </summary>
	float gameOverTime = -1f;
	/// <summary>
	/// Unscaled time of death, used by Update's player-stopped check; reset to -1 once the player
	/// is judged stopped.
	/// </summary>
	float deathTime = -1f;
	float lastComboTime = -1f;

	public bool allowContinue = true;
	bool enableTutorial = true;

	string killerID = "none";

	public static string lastCharacter = string.Empty;
	/// <summary>
	/// -1 until SetRoundNumber runs in a game; Update only advances round progress while it is
	/// above zero.
	/// </summary>
	static int lastRoundNumber = -1;

	[HideInInspector]
	public bool shownGoodieBag;

	public static int level = 1;

	public List<GameObject> accessories;
	public List<int> tempCharSwaps = new List<int>();
	int tempCurrentChar;

	[HideInInspector]
	public List<CharData> playerChars;

	public static float initialTimeScale = 1f;
	public float slowMoTime = 1f;

	Vector3 lastFinalScorePos = Vector3.zero;
	float lastFinalScoreCheckTime;

	int currentTime;
	static bool shownIntro;

	/// <summary>
	/// Reads and writes go through main, so main must be set. Entering a boss battle inverts the
	/// progress bar and turns it red; leaving restores the blue colors.
	/// </summary>
	public static bool InBossBattle {
		get {
			return main.inBossBattle;
		}

		set {
			main.inBossBattle = value;
			main.levelProgress.invert = main.inBossBattle;
			if (main.inBossBattle) {
				main.levelProgress.targetColor = new Color( 0.85f, 0.1f, 0.1f );
				main.levelProgress.glowColor = new Color( 1.2f, 0.4f, 0.4f );
			}
			else {
				main.levelProgress.targetColor = new Color( 0.5f, 0.5f, 0.95f );
				main.levelProgress.glowColor = new Color( 0.9f, 0.9f, 1.3f );
			}
		}
	}

	public static Advert Advert {
		get {
			return main.advert; 
		}
	}

	public static int RoundNumber {
		get {
			return lastRoundNumber;
		}
	}

	/// <summary>
	/// Plays the new-round effects and resets the round progress bar. The checkpoint UI is hidden
	/// on rounds not divisible by 3, e.g. round 4 hides it while rounds 3 and 6 leave it as it is.
	/// </summary>
	public static void SetRoundNumber(int num) {
		if (num % 3 != 0) {
			main.checkpointUI.gameObject.SetActive( false );
		}

		main.fireworks.gameObject.SetActive( true );
		main.fireworks.Clear();
		main.fireworks.Play();

		// The previous number is shown only after a real round has run, since lastRoundNumber
		// starts at -1.
		if ( lastRoundNumber > 0 )
			main.lastRoundText.text = lastRoundNumber.ToString();

		if ( !main.roundNumberText.transform.parent.gameObject.activeSelf ) {
			main.roundNumberText.transform.parent.gameObject.SetActive( true );
		}
		var s = num.ToString();
		main.roundNumberText.ReplaceText( s );
		ShowScoreUI();
		main.roundProgress = 0f;
		// Starting below zero delays the visible fill: with a 20 s wave this sets -0.1, and Update
		// adds 1/18 per second, so the bar spends 1.8 s climbing to zero and 18 s filling.
		if ( WaveSpawner.CurrentWaveDuration > 0f ) {
			main.roundProgress = -2f/WaveSpawner.CurrentWaveDuration;
		}
		main.roundProgressUI.fillAmount = main.roundProgress;
		main.newRoundAnim.Play( "RoundStarUI" );
		// Queued so the default pose plays after the round-start animation ends.
		main.newRoundAnim.PlayQueued( "RoundStarUI-Default" );
		main.newRoundText.text = s;
		
		lastRoundNumber = num;
	}

	public static Transform SplatTarget {
		get {
			return main.splatTarget;
		}
	}

	public static int Coins {
		get {
			return main.numCoins;
		}
	}

	public static int SessionCoins {
		get {
			return main.sessionCoins;
		}
	}

	public static int SessionBounces {
		get {
			return main.sessionBounces;
		}
	}

	public static List<GameObject> Accessories {
		get {
			return main.accessories;
		}
	}

	public static List<string> AccessoryNames {
		get {
			return main.accessoryNames;
		}
	}

	public static List<CharData> PlayerChars {
		get {
			// Returns null when no UIManager has run Awake, so callers may ask before the scene is
			// ready.
			if ( main ) {
				return main.playerChars;
			}
			return null;
		}
	}

	public static GameObject KillEffect {
		get {
			return main.playerChars[CharacterSelection.charID].killEffect;
		}
	}

	/// <summary>
	/// Seconds since the last StartGame, measured in scaled game time.
	/// </summary>
	public static float SessionTime {
		get {
			return Time.time-sessionStartTime;
		}
	}

	/// <summary>
	/// Fraction of the level bar filled, e.g. a value of 3 against a maximum of 5 gives 0.6.
	/// </summary>
	public static float LevelPercentage {
		get {
			return main.levelProgress.Value/main.levelProgress.maxValue;
		}
	}

	public static bool TutorialEnabled {
		get {
			return main.enableTutorial;
		}
	}

	/// <summary>
	/// Records what killed the player for the analytics events. If the object sits under a
	/// LevelSegment the id becomes segmentName.objectName; any exception while looking it up leaves
	/// the plain object name.
	/// </summary>
	public static void SetKiller( GameObject o ) {
		main.killerID = o.name;
		try {
			LevelSegment seg = o.transform.GetComponentInParent<LevelSegment>();
			if ( seg != null ) {
				main.killerID = seg.name+"."+o.name;
			}
		}
		catch {}
		
		Logger.Log( "Killed by: "+main.killerID );
	}

	/// <summary>
	/// main is assigned before the InBossBattle setter and other static members run, because those
	/// read main.
	/// </summary>
	void Awake() {
		Advert.Init();
		SocialManager.InitSocial();
		
		Application.targetFrameRate = 60;
		
		Time.timeScale = UIManager.initialTimeScale;
		// Physics steps at 0.02 s of scaled time, so at a time scale of 0.25 the fixed step
		// becomes 0.005 s.
		Time.fixedDeltaTime = UIManager.initialTimeScale*0.02f;

		main = this;
		canvas = GetComponent<Canvas>();

		numCoins = PlayerPrefs.GetInt( "numCoins", 0 );
		TotalPlays = PlayerPrefs.GetInt( "totalPlays", 0 );
		main.coinText.text = main.numCoins.ToString();

		InBossBattle = false;

		candyCountLocked = false;

		// Null entries are skipped, so accessoryNames can be shorter than accessories and their
		// indices may not line up.
		foreach ( GameObject a in accessories ) {
			if ( a != null ) {
				accessoryNames.Add( a.name );
			}
		}

		PlayerPrefs.SetInt( "betaTester", 1 );
		// A finished tutorial or any unlocked character shows the character-select button.
		if ( PlayerPrefs.GetInt( "doneTutorial", 0 ) > 0 ) {
			enableTutorial = false;
			charSelectButton.SetActive( true );
		}
		
		if ( PlayerPrefs.GetInt( "unlockedChars", 0 ) > 0 ) {
			charSelectButton.SetActive( true );
		}
		
		// Until the intro has been marked as shown, the gender picker replaces the start screen
		// and the coin counter is hidden.
		if ( PlayerPrefs.GetInt( "shownIntro", 0 ) == 0 ) {
			startUI.gameObject.SetActive( false );
			genderSelectScreen.SetActive(true);
			coinText.gameObject.SetActive( false );
		}
		
		// A saved character that CharacterSelection.Select cannot handle is ignored, and the
		// current selection stays.
		try { 
			string charName = PlayerPrefs.GetString( "selectedChar", string.Empty  );
			if ( !string.IsNullOrEmpty( charName ) ) {
				CharacterSelection.Select( charName );
			}
		}
		catch {
		}
		
		// The current hat is the default, so a missing key keeps it; only values above -1 are
		// applied.
		int selectedHat = PlayerPrefs.GetInt( "hatID", CharacterSelection.Hat );
		if ( selectedHat > -1 ) {
			CharacterSelection.Hat = selectedHat;
		}

		if ( PlayerPrefs.GetInt( "playerGender", 0 ) == 1 ) {
			CharacterSelection.playerGender = CharacterSelection.Gender.Female;
		}
		else {
			CharacterSelection.playerGender = CharacterSelection.Gender.Male;
		}
		
		int highScore = PlayerPrefs.GetInt( "highScore", 0 );
		if ( highScore > 0 ) {
			// The size tag draws the metre suffix smaller; a high score of zero hides the whole
			// panel.
			highScoreMainMenu.text = highScore+"<size=24>m</size>";
		}
		else {
			highScoreMainMenu.transform.parent.gameObject.SetActive( false );
		}
		
		UpdateCurrentChar();
	}
	
	public void ResetPlayerPrefs() {
		PlayerPrefs.DeleteAll();
	}

	/// <summary>
	/// Maps a world point to coordinates on the canvas with its centre as origin. With a 1080x1920
	/// canvas, viewport (0.75, 0.25) becomes (270, -480); the Vector2 result widens to a Vector3
	/// with z 0.
	/// </summary>
	public static Vector3 WorldToCanvasPos( Vector3 wPos ) {
		RectTransform rTransform = canvas.GetComponent<RectTransform>();
		Vector2 viewpos;
		viewpos = Camera.main.WorldToViewportPoint (wPos);
		return new Vector2(((viewpos.x*rTransform.sizeDelta.x)-(rTransform.sizeDelta.x*0.5f)),((viewpos.y*rTransform.sizeDelta.y)-(rTransform.sizeDelta.y*0.5f)));
	}

	public static void ShowQuicktimeTapUI( Vector3 pos ) {
		// Only starts while hidden, so repeated calls do not restart the animation or move it; the
		// canvas group is set so the prompt never blocks input.
		if ( !main.tapUI.gameObject.activeSelf ) {
			main.tapUI.anchoredPosition = pos;
			main.tapUI.GetComponent<Animator>().speed = 1.5f;
			main.tapUI.GetComponent<Animator>().Play( "TapUI" );
			main.tapUI.gameObject.SetActive(true);
			main.tapUI.GetComponent<CanvasGroup>().interactable = false;
			main.tapUI.GetComponent<CanvasGroup>().blocksRaycasts = false;
		}
	}

	public static void HideQuicktimeTapUI() {
		main.tapUI.gameObject.SetActive(false);
	}

	public static void ZoomCamera() {
		main.mainCamera.enabled = true;
	}

	/// <summary>
	/// Entering a boss battle spawns the boss and shortens the level bar to 5; leaving restores a
	/// maximum of 10.
	/// </summary>
	public static void ToggleBossStatus() {
		if ( !InBossBattle ) {
			GameManager.SpawnBoss();
			SetMaxProgress( 5 );
			InBossBattle = true;
		}
		else {
			SetMaxProgress( 10 );
			InBossBattle = false;
		}
	}

	public void StartTutorial() {
		enableTutorial = true;
		StartGame( false );
	}

	public void StartIntro( Transform t ) {
		enableTutorial = true;
		introRoot.GetComponent<IntroAnimation2>().SetCharacter( t );
		introRoot.SetActive( true );
	}

	/// <summary>
	/// Puts the selected character into the game under gameRoot at the preview node's position, and
	/// slams it in from a point 5 units above this object. The hero-appear overlays are destroyed
	/// 0.25 s later.
	/// </summary>
	void SpawnPlayer() {
		mainCamera.enabled = true;
		pauseButton.gameObject.SetActive( true );

		Destroy( maleHeroAppearUI, 0.25f );
		Destroy( femaleHeroAppearUI, 0.25f );

		var pInst = CharacterSelection.GenerateCharacter( CharacterSelection.charID, null, null );
		pInst.transform.parent = gameRoot.transform;
		pInst.transform.localScale = Vector3.one;
		pInst.transform.position = currentCharNode.position;
		pInst.transform.rotation = Quaternion.identity;

		lastCharacter = pInst.name;

		Player p = pInst.GetComponent<Player>();

		p.pivotNode.transform.localRotation = currentCharNode.localRotation;

		p.ForceSlam( new Vector3( 0.5f, -0.15f, 0f ), transform.position+new Vector3( 0f, 5f, 0f ) );

		p.targetX = 3.5f;
	}

	public void EnableTutorialQuest() {
		questUI.gameObject.SetActive( true );
		questUI.transform.Find( "Backing" ).gameObject.SetActive( true );
	}

	public void ResetScore() {
		gameScoreUI.Play("ScoreInit");
		// Scores are measured from the player's x at this moment; FinalizeScore and
		// SendContinueStats subtract it.
		referenceDistance = Player.mainPlayer.transform.position.x;
	}

	void EnableTutorial() {
		gameRoot.GetComponent<Tutorial>().enabled = true;
		questUI.stayOnScreen = true;
	}

	void ShowHeroAppearUI() {
		// Update eases the time scale down for the 3.5 s this sets, then brings it back.
		slowMoTime = 3.5f;
		if ( CharacterSelection.playerGender == CharacterSelection.Gender.Male ) {
			maleHeroAppearUI.SetActive( true );
		}
		else {
			femaleHeroAppearUI.SetActive( true );
		}
	}

	/// <summary>
	/// With the tutorial on and no force flag, the start is deferred: Update counts 0.15 unscaled
	/// seconds and then calls StartGame(true).
	/// </summary>
	public void StartGame( bool forceStart = false ) {
		if ( enableTutorial && !forceStart ) {
			delayStartTutorial = 0.15f;
			return;
		}

		isGameOver = false;
		// While locked, AddCoin leaves the total coin count unchanged and only tracks session
		// candy.
		candyCountLocked = true;

		sessionCoins = 0;
		sessionBounces = 0;

		Tutorial.State = 0;

		// Slow-motion mode runs the whole game at a quarter of normal speed; the value is applied
		// to Time at the end of this method.
		if ( PlayerPrefs.GetInt( "slowMoMode", 0 ) > 0 ) {
			UIManager.initialTimeScale = 0.25f;
		}
		else {
			UIManager.initialTimeScale = 1f;
		}

		lastRoundNumber = -1;

		// TotalPlays is saved right away, so it counts every started game, even one that does not
		// reach a game over.
		++SessionPlays;
		++TotalPlays;

		PlayerPrefs.SetInt( "totalPlays", TotalPlays );

		gameOverTime = -1f;
		sessionStartTime = Time.time;
		level = 1;
		UIManager.state = 2;
		startUI.SetActive( false );
		gameRoot.SetActive( true );
		gameUI.SetActive( true );
		
		main.coinText.gameObject.SetActive(false);
		
		// The tutorial path leaves the camera, score animation and Tutorial.finished flag to the
		// Tutorial component; a normal start sets them here.
		if ( enableTutorial ) {
			SpawnPlayer();
			EnableTutorial();
			questUI.gameObject.SetActive( false );
		}
		else {
			mainCamera.enabled = true;
			Tutorial.finished = true;
			SpawnPlayer();
			gameScoreUI.Play("ScoreInit");
		}

		currentCharNode.gameObject.SetActive( false );
		
		Time.timeScale = UIManager.initialTimeScale;
		Time.fixedDeltaTime = UIManager.initialTimeScale*0.02f;

		StartRecording();
	}
	
	public void ShowLeaderboard() {
		SocialManager.ShowLeaderboard();
	}
	
	public void GooglePlayLogin() {
		SocialManager.Login();
	}
	
	public void ShowAchievements() {
		SocialManager.Login();
		SocialManager.ShowAchievements();
	}

	/// <summary>
	/// Recording starts only when the recorder reports it is ready, so a game can run with no
	/// replay.
	/// </summary>
	static void StartRecording() {
		if (Everyplay.IsReadyForRecording()) {
			Everyplay.StartRecording();
		}
	}

	/// <summary>
	/// Score and character metadata are attached after stopping, using the values from the last
	/// FinalizeScore and SpawnPlayer.
	/// </summary>
	static void StopRecording() {
		if ( Everyplay.IsRecording() )
			Everyplay.StopRecording();

		Everyplay.SetMetadata( "score", lastScore );
		Everyplay.SetMetadata( "character", lastCharacter );
	}

	public void PlayLastReplay() {
		StopRecording();
		Everyplay.PlayLastRecording();
	}

	static void PauseEveryplay() {
		if ( Everyplay.IsRecording() )
			Everyplay.PauseRecording();
	}

	static void ResumeEveryplay() {
		if ( Everyplay.IsPaused() )
			Everyplay.ResumeRecording();
	}

	
	public void ShareReplay() {
		StopRecording();
		gameOverStats.clickedThumbnail = true;
		Everyplay.ShowSharingModal();
	}

	/// <summary>
	/// Copies local rotations from one hierarchy to another by matching child names, going depth
	/// first so deeper bones are copied before their parents. Children with no counterpart are
	/// skipped, and when names repeat every match is written, so the last one wins.
	/// </summary>
	void MapTransforms( Transform t0, Transform t1 ) {
		foreach ( Transform t0child in t0 ) {
			foreach ( Transform t1child in t1 ) {
				if ( t1child.name == t0child.name ) {
					MapTransforms( t0child, t1child );
					t1child.localRotation = t0child.localRotation;
				}
			}
		}
	}

	float delayStartTutorial = -1f;

	void Update() {
		// Unscaled time keeps the delayed start on schedule even while the time scale is slowed or
		// zero.
		if ( delayStartTutorial > 0f ) {
			delayStartTutorial -= Time.unscaledDeltaTime;
			if ( delayStartTutorial <= 0f ) {
				StartGame( true );
			}
		}

		// Slow motion lasts slowMoTime unscaled seconds: above 0.4 s left it eases toward a 0.15
		// time scale, in the last 0.4 s it eases back, and at zero it snaps to the initial scale.
		// The fixed step tracks the scale each time.
		if ( slowMoTime > 0f ) {
			slowMoTime -= Time.unscaledDeltaTime;
			if ( slowMoTime <= 0f ) {
				Time.timeScale = UIManager.initialTimeScale;
				Time.fixedDeltaTime = Time.timeScale*0.02f;
			}
			else if ( slowMoTime > 0.4f ) {
				Time.timeScale = Mathf.Lerp( Time.timeScale, 0.15f, Time.unscaledDeltaTime*22f );
				Time.fixedDeltaTime = Time.timeScale*0.02f;
			}
			else {
				Time.timeScale = Mathf.Lerp( Time.timeScale, UIManager.initialTimeScale, Time.unscaledDeltaTime*12f );
				Time.fixedDeltaTime = Time.timeScale*0.02f;
			}
		}

		if ( Input.GetKeyDown( KeyCode.Escape ) && charSelectUI.gameObject.activeSelf ) {
			charSelectUI.gameObject.GetComponent<CharacterSelection>().Hide( false );
		}

		// Swaps the live player for the next entry of tempCharSwaps, which needs at least one
		// entry. The new character gets the old one's position, rotation, motion state and bone
		// poses before the old one is destroyed; the index wraps to 0 after the last entry.
		if ( Input.GetKeyDown( KeyCode.S ) ) {
			int charID = tempCharSwaps[tempCurrentChar];

			++tempCurrentChar;
			if ( tempCurrentChar >= tempCharSwaps.Count ) {
				tempCurrentChar = 0;
			}

			Player p0 = Player.mainPlayer;
			
			p0.gameObject.SetActive( false );

			var p1c = CharacterSelection.GenerateCharacter( charID, null, null );

			var p1 = p1c.GetComponent<Player>();
			// DoStart runs before the copy so the state copied from the old player is not
			// overwritten when the new one initialises.
			p1.DoStart();
			
			p1c.GetComponent<Player>().EnableAnimation( false );
			
			p1c.transform.parent = gameRoot.transform;
			p1c.transform.localScale = Vector3.one;
			p1c.transform.position = p0.transform.position;
			p1c.transform.rotation = p0.transform.rotation;
			p1.pivotNode.localRotation = p0.pivotNode.localRotation;
			p1.pivotNode.localScale = p0.pivotNode.localScale;
			p1.velocity = p0.velocity;
			p1.slamDir = p0.slamDir;
			p1.spinning = p0.spinning;
			p1.targetRotation = p0.targetRotation;

			p1.doneFirstBounce = p0.doneFirstBounce;
			
			MapTransforms( p0.pivotNode.transform.GetChild(0), p1.pivotNode.transform.GetChild(0) );

			// The active castle is the scene's castle, not the one in the new character's environment prefab.
			BouncyCastle.main = enviroNode.GetComponentInChildren<BouncyCastle>();
			
			Destroy( p0.gameObject );
		}
	
		if ( lastRoundNumber > 0 ) {
			if ( WaveSpawner.CurrentWaveDuration > 0f ) {
				// Fills over the wave length minus 2 s, matching the -2/duration head start set in
				// SetRoundNumber.
				main.roundProgress += Time.deltaTime/(WaveSpawner.CurrentWaveDuration-2f);
			}
			main.roundProgressUI.fillAmount = main.roundProgress;
			if ( main.roundProgress >= 1f ) {
				main.newRoundAnim.Play( "RoundComplete" );
			}
		}

		// The Lerp eases the fade and the MoveTowards then adds at least a fixed step, so alpha
		// reaches exactly 1 or 0 instead of creeping toward it; the panel is turned off only once
		// fully clear.
		if ( state == 1 ) {
			charSelectUI.alpha = Mathf.Lerp( charSelectUI.alpha, 1f, Time.deltaTime*1f );
			charSelectUI.alpha = Mathf.MoveTowards( charSelectUI.alpha, 1f, Time.deltaTime );
		}
		else if ( charSelectUI.alpha > 0f ) {
			charSelectUI.alpha = Mathf.Lerp( charSelectUI.alpha, 0f, Time.deltaTime*1f );
			charSelectUI.alpha = Mathf.MoveTowards( charSelectUI.alpha, 0f, Time.deltaTime );
			if ( charSelectUI.alpha <= 0f ) {
				charSelectUI.gameObject.SetActive( false );
			}
		}

		if ( gameOverTime >= 0f ) {
			// After 1.75 unscaled seconds from death, the player's position is sampled every 0.35
			// s; moving less than 0.8 units between samples counts as stopped, and clearing
			// deathTime stops the check.
			if ( deathTime > 0f && Time.time-lastFinalScoreCheckTime > 0.35f && Time.unscaledTime-deathTime > 1.75f ) {
				float movedDistance = Vector3.Distance( Player.mainPlayer.transform.position, lastFinalScorePos );
				if ( movedDistance < 0.8f ) {
					deathTime = -1f;
					GameOverScreen.playerHasStopped = true;
				}

				lastFinalScorePos = Player.mainPlayer.transform.position;
				lastFinalScoreCheckTime = Time.time;
			}

			gameOverTime += Time.unscaledDeltaTime;
			if ( gameOverTime < 1.25f ) {
				// The score is finalized and the game over screen built once, on the first frame
				// the screen is still inactive and no continue screen is open.
				if ( gameOverUI && !gameOverUI.activeSelf && !continueUI.activeSelf ) {
					FinalizeScore();
					DisplayGameOverUI();
				}

				// For the first half second the game runs at 0.005 speed, the player moves to
				// layer 5 and the camera moves to 4.5 units in front of its target; then normal
				// speed, layer 0 and the camera follow come back.
				if ( gameOverTime < 0.5f ) {
					Time.timeScale = 0.005f;
					Player.mainPlayer.transform.SetLayer( 5 );
					CinematicCamera cam = Camera.main.GetComponent<CinematicCamera>();
					var target = cam.target.GetComponent<TranslationTargetSimple>().target.transform;
					cam.enabled = false;
					cam.speed = 8f;
					cam.transform.position = Vector3.Lerp( cam.transform.position, new Vector3( target.position.x, target.position.y, target.position.z-4.5f ), Time.unscaledDeltaTime*4f );
				}
				else {
					Camera.main.GetComponent<CinematicCamera>().enabled = true;
					Time.timeScale = UIManager.initialTimeScale;
					Player.mainPlayer.transform.SetLayer( 0 );
				}

				// After 0.6 s a press skips straight to the end of the sequence.
				if ( gameOverTime > 0.6f && Input.GetMouseButton(0) ) {
					gameOverTime = 1.25f;
				}
			}
			else {
				Time.timeScale = UIManager.initialTimeScale;
				Time.fixedDeltaTime = Time.timeScale*0.02f;
			}
		}

		// A combo lapses 4 s after the last AddCombo; before any combo this clears on every frame.
		if ( Time.time-lastComboTime > 4f ) {
			ClearCombo();
		}
	}
	
	public static void RestartGame( bool keepState = true ) {
		main.Restart( keepState );
	}

	public void Restart() {
		Restart( true );
	}

	/// <summary>
	/// Ignored between 0 and 0.7 s into a game over, so a tap during the death sequence cannot
	/// reload. Keeping state sets state 2, which survives the reload because it is static.
	/// </summary>
	public void Restart( bool keepState ) {
		if ( gameOverTime < 0f || gameOverTime > 0.7f ) {
			if ( keepState )
				UIManager.state = 2;
			else
				UIManager.state = 0;

			StopRecording();

			SceneManager.LoadScene( "Main" );
		}
	}

	public void ShowCharSelect() {
		// During a game over the selection screen opens only after 3 s; earlier presses restart
		// the game.
		if ( gameOverTime < 0f || gameOverTime > 3f ) {
			state = 1;
			charSelectUI.gameObject.SetActive( true );
			main.charSelectUI.interactable = true;
			main.charSelectUI.blocksRaycasts = true;
			charSelectUI.gameObject.GetComponent<CharacterSelection>().Show();
		}
		else {
			Restart( true );
		}
	}

	/// <summary>
	/// Rebuilds everything that depends on the selected character: kid attachments, castle theme
	/// and the environment. Characters without an environment fall back to the first character's.
	/// </summary>
	public void UpdateCurrentChar() {
		foreach ( Transform t in currentCharNode ) {
			Destroy( t.gameObject );
		}

		DeathEffect.ClearAllEffects();
		foreach ( Player p in Player.all ) {
			if ( !p.isPlayer ) {
				p.InitKidAttachments( CharacterSelection.SelectedCharacter );
			}
		}

		if ( castleMaster ) {
			castleMaster.InitTheme( playerChars[CharacterSelection.charID].prefab );
		}
		
		if ( enviroNode != null ) {
			GameObject enviroPrefab = playerChars[CharacterSelection.charID].environment;

			foreach ( Transform t in enviroNode ) {
				// Destroy takes effect at the end of the frame, so the old environment is
				// deactivated first to keep it out of the rest of this frame.
				t.gameObject.SetActive( false );
				Destroy( t.gameObject );
			}
			if ( enviroPrefab == null ) {
				enviroPrefab = playerChars[0].environment;
			}
			GameObject enviro = Instantiate( enviroPrefab );
			enviro.transform.parent = enviroNode;
		}
	}

	public void Resume() {
		pauseButton.isOn = true;
		// Resumes at GameManager.timeScale, not initialTimeScale.
		Time.timeScale = GameManager.timeScale;
		Time.fixedDeltaTime = Time.timeScale*0.02f;
		pauseMenu.SetActive( false );
		ResumeEveryplay();
		GameManager.PlayAudio( GameManager.AudioID.uiResume );
	}

	public void Pause() {
		// Acts as a toggle: it pauses when the game is running, or when GameManager.timeScale is
		// zero; otherwise it resumes. The toggle reads off while paused.
		if ( Time.timeScale > 0f || GameManager.timeScale == 0 ) {
			GameManager.PlayAudio( GameManager.AudioID.uiPause );
			pauseButton.isOn = false;
			Time.timeScale = 0f;
			pauseMenu.SetActive( true );
			PauseEveryplay();
		}
		else {
			Resume();
		}
	}

	public static void HideCharSelect() {
		state = 0;
		main.charSelectUI.interactable = false;
		main.charSelectUI.blocksRaycasts = false;
		main.UpdateCurrentChar();
	}

	public static void SelectChar( int charID ) {
		CharacterSelection.charID = charID;
		main.UpdateCurrentChar();
	}

	public void ShowGoodieBagScreen() {
		GameObject goodieBag = GameObject.Instantiate( goodieBagPrefab );
		goodieBag.transform.SetParent( goodieBagNode, false );
		goodieBag.GetComponent<ShakerMaker>().Show();
		shownGoodieBag = true;
	}

	/// <summary>
	/// The meter shows what is left of the castle, e.g. deflation 0.25 fills it to 75% of its
	/// maximum. Full deflation ends the game once, since gameOverTime is no longer negative
	/// afterwards.
	/// </summary>
	public static void UpdateInflation() {
		float infl = (1f-BouncyCastle.main.deflationAmt);
		main.inflationMeter.Value = infl*main.inflationMeter.maxValue;
		if ( main.gameOverTime < 0f && BouncyCastle.main.deflationAmt >= 1f ) {
			GameOver( "Deflation" );
		}
	}

	/// <summary>
	/// The type argument is not recorded. Only the first game over with allowContinue set opens the
	/// continue screen; the flag is then cleared.
	/// </summary>
	public static void GameOver( string type ) {
		ShowGameOver( 0f );
		if ( main.allowContinue ) {
			main.allowContinue = false;
			main.continueUI.SetActive( true );
		}
	}

	/// <summary>
	/// Setting gameOverTime back to -1 stops Update's game-over sequence, and the run carries on.
	/// </summary>
	public static void HideContinueScreen() {
		GameManager.timeScale = UIManager.initialTimeScale;
		main.continueUI.SetActive( false );
		main.gameUI.SetActive( true );
		main.gameOverTime = -1f;
		isGameOver = false;

		ResumeEveryplay();
	}

	public static void SendGameOverClosedStats() {
		// At least 1, so a run with no taps avoids dividing by zero. Shares are whole percentages:
		// taps of 3, 1 and 0 report 75, 25 and 0.
		int totalTaps = Mathf.Max(1, main.gameOverStats.region1Taps+main.gameOverStats.region2Taps+main.gameOverStats.region3Taps);

		var res = Analytics.CustomEvent("GameOverClosed", new Dictionary<string, object> {
			{ "totalCandy", main.numCoins },
			{ "doubleCandyShown", main.gameOverStats.doubleCandyShown },
			{ "adWatched", main.gameOverStats.adWatched },
			{ "goodieBagsOpened", main.gameOverStats.goodieBagsOpened },
			{ "newCharsUnlocked", main.gameOverStats.newCharsUnlocked },
			{ "clickedThumbnail", main.gameOverStats.clickedThumbnail },
			{ "region1Tap", (main.gameOverStats.region1Taps*100/totalTaps) },
			{ "region2Tap", (main.gameOverStats.region2Taps*100/totalTaps) },
			{ "region3Tap", (main.gameOverStats.region3Taps*100/totalTaps) },
		});

		print( "SendGameOverClosedStats: "+res );
	}

	public static void SendPurchaseStats( string charName ) {
		Logger.Log( "SendPurchaseStats: "+charName );
		var e = Analytics.CustomEvent("PurchasedCharacter", new Dictionary<string, object> {
			{ "charName", charName },
			{ "sessionTime", (int)Time.time },
			{ "sessionPlays", SessionPlays },
			{ "totalPlays", TotalPlays },
			{ "totalCandy", main.numCoins },
		});
	}

	public static void SendContinueStats( int type ) {
		Logger.Log( "SendContinueStats" );
		// Same distance formula as FinalizeScore, truncated toward zero.
		int score = (int)(Player.mainPlayer.transform.position.x-main.referenceDistance);
		var e = Analytics.CustomEvent("Continue", new Dictionary<string, object> {
			{ "type", type },
			{ "time", SessionTime },
			{ "score", score },
			{ "sessionTime", (int)Time.time },
			{ "candy", main.sessionCoins },
			{ "totalCandy", main.numCoins },
			{ "plays", SessionPlays },
			{ "deathObject", main.killerID },
		});
	}

	static void SendGameOverStats() {
		var res = Analytics.CustomEvent("GameOver", new Dictionary<string, object> {
			{ "time", SessionTime },
			{ "sessionTime", (int)Time.time },
			{ "distance", lastScore },
			{ "bestDistance", PlayerPrefs.GetInt( "highScore", 0 ) },
			{ "candy", main.sessionCoins },
			{ "sessionPlays", SessionPlays },
			{ "totalPlays", TotalPlays },
			{ "character", Player.mainPlayer.gameObject.name },
			{ "tutorial", TutorialEnabled },
			{ "deathObject", main.killerID },
		});

		print ( "SendGameOverStats: "+res );
	}

	public static void HideCloseCall() {
		main.closeCallUI.gameObject.SetActive( false );
	}

	public static void TriggerCloseCall( Vector3 pos ) {
		Quest.CheckQuest( Quest.QuestEvent.CloseCalls );
		pos.z = -3.5f;
		main.closeCallUI.gameObject.SetActive( true );

		string closeCallString = main.closeCallStrings[Random.Range( 0, main.closeCallStrings.Length )];
		foreach ( TextMesh m in main.closeCallUI.GetComponentsInChildren<TextMesh>() ) {
			m.text = closeCallString;
		}

		main.closeCallUI.transform.position = pos;
		main.closeCallUI.Play( "Anim" );

		main.closeCallUI.GetComponentInChildren<ParticleSystem>().Play();
	}

	/// <summary>
	/// Called once per game over from Update. It sends the game-over event, banks session candy
	/// into the lifetime total and achievements, swaps the game HUD for the game-over screen and
	/// sets up the replay thumbnail when a recording exists.
	/// </summary>
	static void DisplayGameOverUI() {
		SendGameOverStats();

		if ( SessionCoins > 0 ) {
			int lfCandy = PlayerPrefs.GetInt( "lifetimeCandy", 0 );
			int preLfCandy = lfCandy;
			lfCandy += SessionCoins;
			PlayerPrefs.SetInt( "lifetimeCandy", lfCandy );

			// When the lifetime total first reaches 1000 the larger candy achievement is revealed
			// and credited with the earlier total, then with this session's candy. For example,
			// 900 before and 150 now reveals it, adds 900 and then 150.
			if ( lfCandy >= 1000 ) {
				if ( preLfCandy < 1000 ) {
					SocialManager.RevealAchievement( SocialManager.achievement_collect_10000_candy );
					SocialManager.IncrementAchievement( SocialManager.achievement_collect_10000_candy, preLfCandy );
				}
				SocialManager.IncrementAchievement( SocialManager.achievement_collect_10000_candy, SessionCoins );
			}

			SocialManager.IncrementAchievement( SocialManager.achievement_collect_1000_candy, SessionCoins );
		}
		SocialManager.IncrementAchievement( SocialManager.achievement_bounce_100_kids, SessionBounces );

		if ( main.gameUI ) {
			main.gameUI.SetActive( false );
		}

		if ( main.gameOverUI ) {
			main.gameOverUI.SetActive( true );
		}

		if ( main.sessionCoinText ) {
			// Keeps its world position while moving under the game-over screen's SessionCoins
			// node.
			main.sessionCoinText.transform.SetParent( main.gameOverUI.transform.Find( "SessionCoins" ), true );
		}

		main.coinText.gameObject.SetActive(true);


		Logger.Log( "DisplayGameOverUI: "+Everyplay.IsRecording() );
		if ( Everyplay.IsRecording() || Everyplay.IsPaused() ) {
			main.replayThumbnail.transform.parent.parent.gameObject.SetActive( true );
			EveryplayThumbnailManager emgr = main.GetComponent<EveryplayThumbnailManager>();
			Logger.Log( "EveryplayThumbnailManager: "+emgr );
			if ( emgr ) {
				emgr.Initialize();
				if ( emgr.thumbnailTexture ) {
					Logger.Log( "Thumbnail Update" );
					main.replayThumbnail.texture = emgr.thumbnailTexture;
					RectTransform rt = main.replayThumbnail.GetComponent<RectTransform>();
					// Fits the thumbnail inside its current box at the recording's height-to-width
					// ratio. A 300x150 box with ratio 0.75 becomes 200x150, and a 100x150 box
					// becomes 100x75.
					float aspect = (rt.sizeDelta.y/rt.sizeDelta.x);
					if ( aspect < emgr.aspectRatio ) {
						rt.sizeDelta = new Vector2( rt.sizeDelta.y/emgr.aspectRatio, rt.sizeDelta.y );
					}
					else {
						rt.sizeDelta = new Vector2( rt.sizeDelta.x, rt.sizeDelta.x*emgr.aspectRatio );
					}
				}
			}
		}
	}

	/// <summary>
	/// Distance offset for scoring; it starts at -6 and ResetScore replaces it with the player's x.
	/// </summary>
	[HideInInspector]
	public float referenceDistance = -6f;

	public static void FinalizeScore( ) {
		// A player at x 40.7 with the default offset of -6 scores 46 after truncation.
		int score = (int)(Player.mainPlayer.transform.position.x-main.referenceDistance);
		lastScore = score;
		int round = lastRoundNumber;
		
		// Going past 35 marks the tutorial done, so the next Awake skips it.
		if ( score > 35 ) {
			PlayerPrefs.SetInt( "doneTutorial", 1 );
		}

		int highScore = PlayerPrefs.GetInt( "highScore", 0 );
		int topRound = PlayerPrefs.GetInt( "topRound", 0 );

		// Every score goes to the social leaderboard; only a new local best changes the saved high
		// score and shows the new-best badge.
		SocialManager.SaveHighScore( score );

		if ( score > highScore ) {
			highScore = score;
			PlayerPrefs.SetInt( "highScore", highScore );
			main.gameOverNewTopScore.SetActive( true );
			main.gameOverHighScore.gameObject.SetActive( false );
		}
		if ( round > topRound ) {
			topRound = round;
			PlayerPrefs.SetInt( "topRound", round );
		}

		// The best label is filled in even when hidden by a new best.
		main.gameOverHighScore.text = "Best: "+highScore.ToString()+"<size=26>m</size>";
		main.gameOverScore.text = score.ToString()+"<size=26>m</size>";
		main.gameOverScore.GetComponent< AdvText >().Bulge( false, 1f );
		main.gameOverScore.GetComponent< DistanceUI >().enabled = false;
	}

	public static void ShowGameOver( float timeout = 0f ) {
		isGameOver = true;
		// Update advances this value; the default 0 starts the game-over sequence at once.
		main.gameOverTime = timeout;
		main.deathTime = Time.unscaledTime;
	}

	public static void HideGameOverScreen() {
		SendGameOverClosedStats();

		main.gameOverUI.SetActive( false );
		// The name-based Invoke calls the parameterless Restart 0.5 s later, so the reload keeps
		// state.
		main.Invoke( "Restart", 0.5f );
	}

	public void ShowSettingsMenu() {
		settingsUI.gameObject.SetActive( true );
	}

	public static void EnablePlayer( int playerID = 0 ) {
		main.scoreText[playerID].gameObject.SetActive( true );
		// Resets this player's slot to 0, adding the slot if it does not exist yet.
		main.score[playerID] = 0;
	}

	public void AddCoins( int amt ) {
		AddCoin( amt, true );
	}

	/// <summary>
	/// The total changes and is bulged only when unlocked, but session candy rises for any positive
	/// amount and the total is saved each call. A negative amount lowers the total but never the
	/// session count.
	/// </summary>
	public static void AddCoin( int amt = 1, bool bulge = true ) {
		if ( !candyCountLocked ) {
			main.numCoins += amt;
			main.coinText.text = main.numCoins.ToString();
			if ( bulge )
				main.coinText.Bulge( false, 1f );
		}

		GameManager.PlayAudio( GameManager.AudioID.uiCandyTick );

		if ( amt > 0 ) {
			main.sessionCoins += amt;
		}
		main.sessionCoinText.text = main.sessionCoins.ToString();
		main.sessionCoinText.Bulge( false, 1f );

		PlayerPrefs.SetInt( "numCoins", main.numCoins );
	}
	
	public static void SetMaxProgress( int max ) {
		main.levelProgress.maxValue = max;
	}
	
	int comboInt = 0;
	/// <summary>
	/// Resets both counters that AddCombo compares, so the next combo starts from one.
	/// </summary>
	public void ClearCombo() {
		currentCombo = 0f;
		comboInt = 0;
		comboEffect.SetCount( 0 );
	}

	string EscapeURL( string url ) {
		// EscapeURL turns spaces into +, which mail clients show literally; %20 keeps them as
		// spaces.
		return WWW.EscapeURL( url ).Replace( "+", "%20" );
	}

	/// <summary>
	/// Opens the device mail client with a fixed recipient and an escaped subject line.
	/// </summary>
	public void ReportBug() {
		string email = "support@studio.example";
		string subject = EscapeURL( "Bug Report - Bounce House 0.9.8" );
		string body = EscapeURL( "" );
		Application.OpenURL( "mailto:" + email + "?subject=" + subject + "&body=" + body );
	}

	float currentCombo = 0;

	public static void EndCombo() {
		main.ClearCombo();
	}

	/// <summary>
	/// Candy is awarded only when the whole combo count reaches a new high for this combo; the
	/// amount comes from comboEffect.SetCount.
	/// </summary>
	public void AddCombo() {
		currentCombo += 1f;
		lastComboTime = Time.time;

		Tutorial.SlamBaby();

		if ( (int)currentCombo > comboInt ) {
			comboInt = (int)currentCombo;
			int candy = comboEffect.SetCount( comboInt );
			if ( candy > 0 ) AddCoin( candy );
		}
	}

	public static void ShowScoreUI() {
		main.scoreText[0].transform.parent.gameObject.SetActive( true );
	}
	
	/// <summary>
	/// Any positive amount advances the combo. In the tutorial before round 1 the combo counters
	/// are reset at once, so no combo builds. It returns false in every case.
	/// </summary>
	public static bool AddToScore( int amt, int playerID = 0, bool addProgress = true ) {
		if ( amt > 0 ) {
			if ( TutorialEnabled && RoundNumber < 1 ) {
				main.AddCombo();
				main.comboInt = 0;
				main.currentCombo = 0f;
			}
			else {
				main.AddCombo();
				ShowScoreUI();
			}
		}

		return false;
	}
}
