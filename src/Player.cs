/*
 * Simulates one character bouncing on the castle, the human-controlled player as well as every
 * non-player character, and handles the kills, effects and scoring that bounces cause. Each
 * instance joins the static all list in Awake and leaves it in OnDestroy, and DoStart caches
 * components and registers mainPlayer or boss. Each frame Update runs distance milestones, health
 * drain and hit tinting, then UpdateMotion and UpdateSpringing. UpdateMotion integrates velocity
 * until the character drops below ground height, calls EndBounce once, holds it at bouncePos while
 * squashing ground nodes for bounceDuration, then relaunches and hands off to the springing
 * wobble. Player input runs IsTapping, then StartSlam (which sets slamDelay), then the countdown
 * in UpdateMotion, then Slam; landing from a slam runs BounceOthers, which calls BouncePlayer and
 * ShowKillEffect on each character in range.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
	/// <summary>
	/// Registry of Player instances, filled in Awake and emptied in OnDestroy; BounceOthers walks a
	/// ToArray snapshot of it.
	/// </summary>
	public static List<Player> all= new List<Player>();

	/// <summary>
	/// Set in DoStart when isBoss is true and cleared in OnDestroy; HitBoss does nothing while it
	/// is null.
	/// </summary>
	public static Player boss=null;
	/// <summary>
	/// Set by DoStart for each Player with isPlayer set, so the last one started wins; homing kills
	/// and bombFX read it.
	/// </summary>
	public static Player mainPlayer=null;
	
	/// <summary>
	/// Chance from 0 to 1, tested against Random.Range(0,1) at each relaunch to decide whether
	/// spinning turns on.
	/// </summary>
	public float spinChance=0;
	/// <summary>
	/// Lower bound of the tilt picked at each relaunch: the angle falls in [tilt0, maxTilt] or
	/// [-maxTilt, -tilt0], switching side each bounce.
	/// </summary>
	public float tilt0;
	/// <summary>
	/// While true and not slamming, UpdateMotion spins the pivot at a rate set by the target tilt
	/// instead of blending toward it.
	/// </summary>
	public bool spinning;
	
	/// <summary>
	/// DoAttack picks one of these at random and cross-fades it on layer 1.
	/// </summary>
	public string[] attackAnimations;
	public string hitAnimation;
	/// <summary>
	/// Time of the last attack start; DoAttack waits attackFrequency seconds between starts and
	/// releases the slam 2.24 s after one.
	/// </summary>
	private float lastAttackTime;
	private bool attacking;

	/// <summary>
	/// True from the landing frame (EndBounce) until bounceTime reaches bounceDuration; while it is
	/// set, UpdateMotion pins the position to bouncePos and skips velocity integration.
	/// </summary>
	private bool bouncing;
	private bool bouncingSide;
	/// <summary>
	/// Seconds into the current ground contact, capped at bounceDuration and reset to 0 by
	/// EndBounce.
	/// </summary>
	private float bounceTime;
	/// <summary>
	/// Set by Slam and ForceSlam and cleared at relaunch; while set and alive, motion follows
	/// slamDir and landings hit nearby characters.
	/// </summary>
	public bool slamming;
	/// <summary>
	/// Drives the decaying ground wobble in UpdateSpringing after a contact ends or is cut short.
	/// </summary>
	private bool springing;
	private float springTime;
	/// <summary>
	/// Set each frame the character touches a side wall; afterward, wall nodes ease back to their
	/// defaults over about a third of a second.
	/// </summary>
	private bool wallSprining;
	private float wallSpringTime;
	private Player targetPlayer;

	public bool mustSave;

	/// <summary>
	/// Played after a slam landing that bounced someone; the Left variant is used when the bounced
	/// target lies at a greater x than this character.
	/// </summary>
	public string slamJumpAnim;
	public string slamJumpAnimLeft;

	/// <summary>
	/// When true, slamJumpAnim also needs BounceTarget.target within 16.5 units.
	/// </summary>
	public bool slamJumpRequiresTarget;

	/// <summary>
	/// Animations on anim2, played in order at each relaunch; jumpAnimID wraps back to 0 after the
	/// last one.
	/// </summary>
	[Header("Character Settings")]
	public List<string> jumpAnims2= new List<string>();

	/// <summary>
	/// A random entry cross-fades whenever a slam starts, from StartSlam, Slam and ForceSlam.
	/// </summary>
	public List<string> slamAnimations= new List<string>();
	/// <summary>
	/// Random picks for the side-dodge animation, chosen by the sign of the swipe.
	/// </summary>
	public List<string> doubleJumpLeftAnims= new List<string>();
	public List<string> doubleJumpRightAnims= new List<string>();
	public List<string> jumpAnims= new List<string>();

	public GameObject goalPrefab;
	/// <summary>
	/// Activated and reparented to the main camera in Start; destroyed together with this object.
	/// </summary>
	public GameObject cameraGoalObject;
	
	/// <summary>
	/// DoStart replaces these lists with the female variants only when the female player gender is
	/// selected and the variant list is non-empty.
	/// </summary>
	public List<AudioClip> slamSounds;
	public List<AudioClip> slamSoundsFemale;
	public List<AudioClip> failSounds;
	public List<AudioClip> failSoundsFemale;
	
	/// <summary>
	/// One clip plays at volume 0.7 for each side dodge.
	/// </summary>
	public AudioClip[] doubleJumpSounds;
	
	/// <summary>
	/// Index 0 is used for normal slam landings, DoAttack and HitBoss; index 1 is used for slams
	/// that began above height 3.
	/// </summary>
	public GameObject[] slamHitEffects;
	/// <summary>
	/// Spawned at the character's position when a side dodge starts; jumpDodgePFX is played at the
	/// same moment.
	/// </summary>
	public GameObject jumpDodgeEffect;
	public ParticleSystem jumpDodgePFX;

	/// <summary>
	/// Any value above 0 makes EndBounce emit ground bounce effects at a fixed height and depth.
	/// </summary>
	public int bounceEffect;
		
	/// <summary>
	/// World x of the slam aim from Slam's raycast, or the steering goal in control system 1; in
	/// the approach depth it also sets sideways drift to 20% of its value.
	/// </summary>
	[HideInInspector]
	public float targetX;
	/// <summary>
	/// Aim height from the raycast, clamped to 0 or more; 0 when the ray misses the plane.
	/// </summary>
	private float targetY;
	
	/// <summary>
	/// Aim of the current slam, normalized when a tap slam is committed; a non-zero value at
	/// DoStart starts the character already slamming.
	/// </summary>
	[HideInInspector]
	public Vector3 slamDir=Vector3.zero;
	/// <summary>
	/// Where the slam began; EndBounce treats slams that started above y 3 as high slams, with a
	/// bigger effect and radius.
	/// </summary>
	private Vector3 slamStart=Vector3.zero;
	/// <summary>
	/// Screen position of the press; Slam measures the swipe from it, and mid-slam steering flips
	/// velocity.x when the pointer strays from it. Zero means no press is tracked.
	/// </summary>
	private Vector3 mouseDownPos=Vector3.zero;
	
	/// <summary>
	/// When above 0 at the end of a contact, this replaces the relaunch speed once, with
	/// nextBounceAdd as the x velocity; both are then zeroed.
	/// </summary>
	[HideInInspector]
	public float nextBouncePower=-1;
	/// <summary>
	/// EndBounce plays a random entry at volume 2 on non-slam landings after the first;
	/// bounceSounds is used for slam landings.
	/// </summary>
	public AudioClip[] smallBounceSounds;
	public AudioClip[] bounceSounds;
	
	public AudioClip launchSound;
	
	/// <summary>
	/// True while a side dodge from Slam is in progress; landing clears it.
	/// </summary>
	[HideInInspector]
	public bool sideSlamming;
	/// <summary>
	/// Cleared when a nextBouncePower relaunch is consumed.
	/// </summary>
	[HideInInspector]
	public bool trampolining;
	/// <summary>
	/// Also times the side dodge: UpdateMotion halves vertical speed for doubleJumpDuration seconds
	/// after this.
	/// </summary>
	private float slamStartTime;
	private float sideSlamStartTime;
	/// <summary>
	/// Dodges made since the last landing; Slam allows dodges only while it is below 2.
	/// </summary>
	private int sideSlamCount;

	/// <summary>
	/// Countdown set by StartSlam, run in unscaled time by UpdateMotion. Slam fires when it reaches
	/// 0, and releasing the button zeroes it so the slam fires at once.
	/// </summary>
	private float slamDelay;
	
	/// <summary>
	/// Caps |x| of slamDir relative to |y|; with y = -2 and 1.4, x is limited to ±2.8.
	/// </summary>
	public float maxSlamRatio=1.4f;

	/// <summary>
	/// On a kill each attachment is unparented, reset to unit scale, sent Detach, and the list is
	/// cleared.
	/// </summary>
	public List<GameObject> attachemnts= new List<GameObject>();

	/// <summary>
	/// Prefab taken from the selected character and attached to other characters in
	/// InitKidAttachments; a chance of 1 or more always spawns it.
	/// </summary>
	public GameObject kidAttachment;
	public float kidAttachmentChance=1;

	public Mesh castleMasterMesh;
	public Material[] castleMasterMaterials;



	/// <summary>
	/// Starts true and is cleared once the character is dead or reaches zStart; while it is set,
	/// landing also triggers below y -0.6 before reaching the castle.
	/// </summary>
	private bool walkingOn=true;
	/// <summary>
	/// Seconds of spawn fall; UpdateMotion only runs the fall and returns early, and health drain
	/// waits until this reaches 0.
	/// </summary>
	public float initialFallTime;
	public bool hideWhileFalling;
	public float initialFallSpeed=1;
	
	/// <summary>
	/// When false, Update skips UpdateMotion but still runs UpdateSpringing.
	/// </summary>
	public bool motionEnabled=true;
	
	/// <summary>
	/// Seconds after lastCollisionTime during which StartSlam is refused and EnableAnimation(true)
	/// is ignored.
	/// </summary>
	public float stunDuration=0.5f;
	/// <summary>
	/// Share of the slam's x speed kept in velocity.x while the player slams.
	/// </summary>
	public float bounceMomentum=0.15f;
	/// <summary>
	/// Relaunch blend: velocity.x = Lerp(velocity.x, previousMomentum*momentumAdd, momentumBlend).
	/// With 2, 2, 1.2 and 0.2 the result is 2 + 0.2*(2.4-2) = 2.08.
	/// </summary>
	public float momentumBlend=0.2f;
	public float momentumAdd=1.2f;
	/// <summary>
	/// Slam lead: Slam adds actualVelocity.x * this * slamDir.x to the aim, so a moving player aims
	/// further ahead.
	/// </summary>
	public float slamVelocityScale=0.5f;

	/// <summary>
	/// Multiplies the normalized slamDir, and integration multiplies again by speed: 7.4 * 4 gives
	/// 29.6 units/s.
	/// </summary>
	public float slamVelocity=7.4f;
	/// <summary>
	/// Side dodge launch: y becomes velocity.y and x is the horizontal speed magnitude; after
	/// doubleJumpDuration, x eases toward ±0.65 at doubleJumpFalloff per second.
	/// </summary>
	public Vector3 doubleJumpVelocity= new Vector3(3,1.05f,0);
	public float doubleJumpDuration= 0.02f;
	public float doubleJumpFalloff= 7;

	/// <summary>
	/// Subtracted from velocity.y per second in free fall and after deflation.
	/// </summary>
	public float gravity=1;
	/// <summary>
	/// Relaunch vertical speed, clamped to 0 or more; BouncePlayer also gives its targets 0.7 times
	/// this. bounceDecay lowers it each bounce.
	/// </summary>
	public float bouncePower=1;
	public float speed=4;
	
	/// <summary>
	/// Distance inside the castle width limits at which a bounceOff character leaves and is marked
	/// dead.
	/// </summary>
	public float bounceOffThreshold= 2.5f;
	/// <summary>
	/// Scales the z speed toward bounceDepth; the z step is 1.5/speed*bounceInSpeed, so after
	/// multiplying by speed the character moves 1.5*bounceInSpeed units/s.
	/// </summary>
	public float bounceInSpeed=1;
	
	/// <summary>
	/// Enables the exit check in UpdateMotion when maxWallBounces is 0 or less.
	/// </summary>
	public bool bounceOff= false;
	/// <summary>
	/// Below 0, each relaunch also calls BouncePlayer on this character.
	/// </summary>
	public float maxWallBounces;
	public float bounceOffX= 12;
	/// <summary>
	/// Ground anchor of the current contact, set by EndBounce with y at ground height; node squash
	/// is measured from it and DoBossBounce snaps back to it.
	/// </summary>
	private Vector3 bouncePos= Vector3.zero;
	public Vector2 widthLimit= new Vector2(1,1);
	/// <summary>
	/// Length of the ground contact in seconds; the squash curve peaks halfway through.
	/// </summary>
	public float bounceDuration=0.5f;
	public float springDuration=0.9f;
	/// <summary>
	/// Amplitude of the wobble in UpdateSpringing.
	/// </summary>
	public float springAmt=0.8f;
	/// <summary>
	/// Maximum body squash; it is halved on each relaunch when bounceDecay is non-zero.
	/// </summary>
	public float squashAmt=0.5f;
	public float slamPower=1;
	/// <summary>
	/// Minimum height at which a tap can start a slam.
	/// </summary>
	public float minSlamHeight= 3;
	/// <summary>
	/// Radius of ground nodes gathered at landing (1.3 times larger when slamming or in control
	/// system 1); squashAmt pushes them by castleSquashAmt.
	/// </summary>
	public float castleSquashRadius= 3;
	public float castleSquashAmt= 1;
	/// <summary>
	/// High slams use 1.3 times this radius for BounceOthers; other slams use normalBounceRadius.
	/// </summary>
	public float slamBounceRadius= 3;
	public float normalBounceRadius= 1.5f;
	
	public float wallBendAmt= 0.05f;
	public bool destroyOnDeath= true;
	public bool destroyOnBounce;
	
	/// <summary>
	/// When false, BouncePlayer and BounceOthers ignore this character.
	/// </summary>
	public bool bounceable=true;

	public float maxTilt=70;
	public float tiltBlendSpeed=5;
	
	private int bounceCount=1;

	/// <summary>
	/// Depth that characters move to; while z is less than this, UpdateMotion pushes z forward, and
	/// past it z is clamped to it.
	/// </summary>
	public float bounceDepth=-3.5f;
	
	/// <summary>
	/// hp lost per second, with 0 disabling the drain; below 5 s and below 1 s of remaining health
	/// the character pulses, and at 0 it explodes.
	/// </summary>
	public float healthDrainRate= 0;
	
	/// <summary>
	/// False until the first landing; until then there is no horizontal drift, slam aim bends
	/// downward, and the landing plays launchSound.
	/// </summary>
	public bool doneFirstBounce= false;
	
	/// <summary>
	/// Seconds of immunity; BouncePlayer ignores targets while it is above 0, and Update flashes
	/// the materials and restores their cached colors when it runs out.
	/// </summary>
	public float invulnerable= 0;
	
	/// <summary>
	/// Multiplies the tilt blend speed by 5 until the next relaunch clears it.
	/// </summary>
	private bool wasHit;

	/// <summary>
	/// Besides the death swap, InitKidAttachments only runs when this is set.
	/// </summary>
	public Texture deathTexture;
	/// <summary>
	/// Seconds of hit flash remaining, set by Hit; invulnerability overrides it.
	/// </summary>
	public float flashing=0;
	
	/// <summary>
	/// Set when this player bounces a boss that has a QuicktimeEvent; while set, EndBounce spawns
	/// no slam hit effect.
	/// </summary>
	public bool inQuicktimeEvent= false;

	public GameObject explosionEffect;

	public Transform glowEffect;
	public GameObject bombFX;
	/// <summary>
	/// When true, each landing calls Explode.
	/// </summary>
	public bool killOnBounce=false;

	/// <summary>
	/// Materials of these renderers get the tints and rim pulse; BouncePlayer clears the list when
	/// it cancels a flash, and from then on those loops touch nothing.
	/// </summary>
	public List<Renderer> renderers;

	public List<Transform> headObjects= new List<Transform>();

	/// <summary>
	/// Pivot scale captured in DoStart; the health pulse adds to it.
	/// </summary>
	private Vector3 baseScale= Vector3.one;

	/// <summary>
	/// Position at the end of the previous UpdateMotion; ResetPosition sets it to the current
	/// position.
	/// </summary>
	[HideInInspector]
	public Vector3 lastPosition= Vector3.zero;
	/// <summary>
	/// Velocity measured in units/s from the change in position over the frame, rather than the
	/// velocity field.
	/// </summary>
	[HideInInspector]
	public Vector3 actualVelocity= Vector3.zero;
	/// <summary>
	/// Time of the last collision for stun checks; the starting value of -2 lets the stun checks
	/// pass at once, and override relaunches set it 0.25 s into the future.
	/// </summary>
	[HideInInspector]
	public float lastCollisionTime= -2;

	/// <summary>
	/// Highest distance milestone reached: 0, 250, 500 or 1000.
	/// </summary>
	private float currentBestDist;



	[Header("Player Settings")]
	//Begin declaration
	public SkinnedMeshRenderer mesh;
	public Transform mainPhysicsNode;

	/// <summary>
	/// x velocity of the previous relaunch, blended into the next one by momentumAdd and
	/// momentumBlend.
	/// </summary>
	private float previousMomentum;

	/// <summary>
	/// Floor applied to the player's velocity.x at each relaunch.
	/// </summary>
	public float minimumSpeed;

	/// <summary>
	/// Squashed and stretched during ground contact; DoStart falls back to the own transform when
	/// it is unset.
	/// </summary>
	public Transform bodyNode;
	/// <summary>
	/// Rotated and scaled for tilt, spin, pulses and the death animation; DoStart falls back to the
	/// own transform when it is unset.
	/// </summary>
	public Transform pivotNode;
	public Transform headNode;

	/// <summary>
	/// Main body animation; EnableAnimation toggles it together with the kinematic state of ragdoll
	/// bodies.
	/// </summary>
	public Animation anim;
	private bool playingJumpAnim;
	/// <summary>
	/// Plays Death in ShowKillEffect and jumpAnims2 at each relaunch.
	/// </summary>
	public Animation anim2;
	int jumpAnimID;
	
	/// <summary>
	/// Marker that Slam places at the predicted landing x on the ground plane.
	/// </summary>
	public Transform tapPrefab;
	
	public bool isPlayer;
	/// <summary>
	/// 0 or less reads mouse input; 1 and 2 read touches on the left and right screen halves.
	/// </summary>
	public int playerID=0;
	/// <summary>
	/// When set, velocity.x changes sign at each relaunch.
	/// </summary>
	public bool bounceSwapDir;
	/// <summary>
	/// Subtracted from bouncePower after each relaunch. Example with power 1, decay 0.5 and delay
	/// 1: the power becomes 0.5, 0, -0.5, -1, -1.5, and a Shooter fires at -1 and -1.5 and resets
	/// at -1.5.
	/// </summary>
	public float bounceDecay;
	/// <summary>
	/// With a Shooter, it fires once bouncePower drops below -bounceDelay/2 and the bounce settings
	/// reset once it drops below -bounceDelay.
	/// </summary>
	public float bounceDelay;


	/// <summary>
	/// Scaled by speed in integration; BouncePlayer points x away from the bouncer.
	/// </summary>
	public Vector3 velocity= new Vector3(-1,0,0);

	public TrailRenderer trail;
	Color fadedTrailColor, maxTrailColor;
	
	public bool dead;
	public Player killer;
	/// <summary>
	/// Time.time of the kill; homing toward BounceTarget uses it for the blend delay.
	/// </summary>
	public float killTime;
	/// <summary>
	/// For the boss, each HitBoss removes 1 and 0 triggers a killing bounce; healthDrainRate also
	/// drains it.
	/// </summary>
	public float hp=1;
	public bool isBoss;
	/// <summary>
	/// BounceOthers skips this character unless the bouncer is slamming.
	/// </summary>
	public bool bounceOnSlamOnly=false;
	/// <summary>
	/// If it carries a TranslationTarget it is enabled in place, and only for kills by the player;
	/// otherwise a copy is spawned at the victim.
	/// </summary>
	public GameObject killEffect;
	public bool attachKillEffect=false;
	/// <summary>
	/// Suppresses the kill effect when the player is the bouncer.
	/// </summary>
	public bool bombOnlyKillEffect=false;
	public GameObject multiBounceEffect;
	public List<AudioClip> deathSFX= new List<AudioClip>();
	public List<AudioClip> spawnSounds= new List<AudioClip>();
	
	/// <summary>
	/// Minimum seconds between attack starts in DoAttack.
	/// </summary>
	public float attackFrequency=5;
	
	/// <summary>
	/// Rotation the pivot blends toward when not slamming or spinning.
	/// </summary>
	[HideInInspector]
	public Quaternion targetRotation=Quaternion.identity;

	/// <summary>
	/// Own Rigidbody cached in DoStart; ReviveFromRagdoll takes its velocity.
	/// </summary>
	Rigidbody rb;
	
	/// <summary>
	/// Guard that makes DoStart run its setup once.
	/// </summary>
	bool started=false;
	//End declaration

	public bool Attacking
	{
		get{
			return attacking;
		}
	}

	/// <summary>
	/// Cycles 0 to 1 to 0: 0 is tap to slam, 1 is steering x toward the pointer.
	/// </summary>
	public void ToggleControlSystem()
	{
		controlSystem++;
		if (controlSystem > 1)
			controlSystem = 0;
	}

	public int controlSystem=0;

	/// <summary>
	/// Returns true when at least 0.6 s have passed since the last flashed hit.
	/// </summary>
	public bool Hit(bool flash=false,float flashDuration=1)
	{
		// Set on every call, even when the cooldown rejects the hit.
		flashing=flashDuration;
		if (Time.time - lastHitTime > 0.6f) {
			if (flash)
			{
				// Only flashed hits restart the cooldown, so Hit(false) calls never block later
				// hits.
				lastHitTime= Time.time;
				if (anim && !string.IsNullOrEmpty(hitAnimation))
				{
					anim[hitAnimation].layer=2;
					anim.CrossFade(hitAnimation, 0.1f);
				}
			}
			wasHit= true;
			return true;
		}
		return false;
	}

	private float lastHitTime;

	/// <summary>
	/// Spawns the selected character's kid prefab on this character and activates any DeathEffect
	/// on it.
	/// </summary>
	public void InitKidAttachments(Player playerChar)
	{
		if(deathTexture!=null && playerChar!=null && playerChar.kidAttachment!=null)
		{
			// A chance of 1 or more skips the roll; otherwise Random.Range(0,1) must fall below
			// it.
			if(playerChar.kidAttachmentChance>=1 || Random.Range(0.0f,1)<playerChar.kidAttachmentChance)
			{
				GameObject obj= Instantiate(playerChar.kidAttachment);
				obj.transform.SetParent(transform,false);
				if(obj.GetComponent<DeathEffect>())
				{
					obj.GetComponent<DeathEffect>().Activate(transform);
				}
			}
		}
	}

	void Awake()
	{
		// Store in list of all players.
		if(!all.Contains(this))
			all.Add(this);
		
		

		// Uses the selected character's settings, not this object's own kidAttachment.
		InitKidAttachments(CharacterSelection.SelectedCharacter);
	}

	/// <summary>
	/// The setup is guarded by started, so calling DoStart again has no effect.
	/// </summary>
	public void DoStart()
	{
		if(!started)
		{
			// The female lists replace the defaults only when they hold clips, so an empty variant
			// keeps the default sounds.
			if(CharacterSelection.playerGender==CharacterSelection.Gender.Female)
			{
				if (slamSoundsFemale.Count > 0)
					slamSounds = slamSoundsFemale;
				if (failSoundsFemale.Count > 0)
					failSounds = failSoundsFemale;
			}

			if (isPlayer && failSounds.Count>0)
				GameManager.SetAudio(GameManager.AudioID.voPlayerDeath,failSounds);
			if (trail != null)
				trail.gameObject.SetActive(true);
			
			rb= GetComponent<Rigidbody>();
				
			started=true;
			// A slamDir set beforehand, for example by ForceSlam, starts the character slamming.
			if(slamDir.magnitude>0)	
				slamming= true;
			
			if(bodyNode==null)
				bodyNode= transform;
			if(pivotNode==null)
				pivotNode= transform;
				
			if (isPlayer)
			{
				mainPlayer=this;
				UIManager.EnablePlayer(playerID);
			}
			if (isBoss)
				boss=this;
			
			
			// Captured before hiding so the health pulse scales from the authored size.
			baseScale= pivotNode.localScale;
		
		
			// Hides the visible part, and disables its DangerObject, until initialFallTime runs
			// out in UpdateMotion.
			if (hideWhileFalling)
			{
				pivotNode.gameObject.SetActive(false);
				if (pivotNode.GetComponent<DangerObject>())
					pivotNode.GetComponent<DangerObject>().enabled = false;
			}


			// Renderer.materials gives per-renderer instances, so the same Material keys are seen
			// later in Update when colors are restored after invulnerability.
			foreach (Renderer rend in renderers)
			{
				foreach (Material mat in rend.materials)
				{
					if (mat.HasProperty("_Color"))
					{
						defaultColors[mat]=mat.color;
					}
				}
			}
		}
	}
	
	private Dictionary<Material, Color> defaultColors= new Dictionary<Material, Color>();

	// Use this for initialization
	void Start ()
	{
		// Shared setup runs first so the rigidbody, pivot and scale are ready before the camera
		// hookup.
		DoStart();

		if (cameraGoalObject != null) {
			cameraGoalObject.SetActive(true);
			// worldPositionStays false keeps its authored local offset relative to the camera.
			cameraGoalObject.transform.SetParent(Camera.main.transform,false);
		}
		
		// Makes the main camera's follow target track this player, if that chain of components
		// exists.
		if (isPlayer && Camera.main.GetComponent<CinematicCamera>() && Camera.main.GetComponent<CinematicCamera>().target!=null && Camera.main.GetComponent<CinematicCamera>().target.GetComponent<TranslationTargetSimple>())
		{
			Camera.main.GetComponent<CinematicCamera>().target.GetComponent<TranslationTargetSimple>().target= transform;
		}
	}
	
	
	/// <summary>
	/// Removes the instance from the registry and destroys its camera goal.
	/// </summary>
	void OnDestroy()
	{
		if (all.Contains(this))
			all.Remove(this);
		
		if (cameraGoalObject != null) {
			Destroy(cameraGoalObject);
		}
		
		// Destroying the boss widens the blocked width limit to -6..6 and clears the static
		// reference.
		if (isBoss)
		{
			BouncyCastle.main.blockedWidthLimit= new Vector2(-6,6);
			boss=null;
		}
	}
	
	/// <summary>
	/// Cuts an ongoing ground contact short by switching it to the spring wobble, and clears the
	/// collision time so stun checks pass.
	/// </summary>
	public void Reset()
	{
		if (bouncing)
		{
			bouncing= false;
			springing= true;
			springTime= 0;
		}
		lastCollisionTime= -2;
	}
	
	/// <summary>
	/// Score counts fully when there is no boss battle or when it is a boss score; if UIManager
	/// reports true, boss status toggles.
	/// </summary>
	void AddScore(int scoreAmt=1, bool isBoss=false)
	{
		// isBoss here is the parameter, not the field.
		if (UIManager.AddToScore(scoreAmt, playerID, !UIManager.InBossBattle || isBoss))
		{
			UIManager.ToggleBossStatus();
		}
	}
	
	/// <summary>
	/// Passing through an explosive DangerObject triggers the close-call UI.
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		if (other.GetComponent<DangerObject>() != null && other.GetComponent<DangerObject>().explosive)
			UIManager.TriggerCloseCall(transform.position);
	}
	
	
	/// <summary>
	/// Clears the contact anchor and sets lastPosition so the next actualVelocity has no jump.
	/// </summary>
	public void ResetPosition()
	{
		bouncePos= Vector3.zero;
		lastPosition= transform.position;
	}
	
	/// <summary>
	/// Static and lazily built in Slam; a default Plane has distance 0, which marks it as not yet
	/// built.
	/// </summary>
	static Plane raycastPlane;
	
	/// <summary>
	/// Bounces the given character (killed, with explosion, without score), then stops this
	/// component and frees its kinematic child bodies so physics takes over.
	/// </summary>
	public void RagdollPlayer(Player playerRef)
	{
		BouncePlayer(playerRef, 1, true, 0, true);
		UIManager.HideCloseCall();
			
		EnableAnimation(false);
		// Disable updating for player character.
		enabled = false;
		
		// Only bodies that were kinematic are released, and their drag is zeroed.
		Rigidbody[] rbs= GetComponentsInChildren<Rigidbody>();
		foreach(Rigidbody rb in rbs)
		{
			if (rb.isKinematic)
			{
				rb.isKinematic= false;
				if (rb.GetComponent<LimbStretchHack>()) {
					rb.GetComponent<LimbStretchHack>().enabled = false;
				}
				rb.drag = 0;
			}
		}
	}
	
	public void SetPosition(Vector3 position)
	{
		transform.position = position;
	}
	
	public float nextBounceAdd;
	
	private List<Transform> bounceNodes= new List<Transform>();
	private List<Transform> wallBounceNodes= new List<Transform>();
	
	/// <summary>
	/// Returns false for invulnerable, unbounceable, disabled, boss or already dead targets;
	/// otherwise it applies the bounce and returns true, even when killed is false.
	/// </summary>
	public bool BouncePlayer(Player p, float power=1.0f, bool killed=true, int scoreAmt=1, bool explosion=false)
	{
		// These checks come first so an immune target gets no flash change, score or velocity
		// change.
		if (p.invulnerable > 0 || !p.bounceable || !p.enabled)
			return false;
		
		// Cancelling a flash also empties the target's renderers list.
		if (p.flashing>0)
		{
			p.flashing= 0;
			p.renderers.Clear();
		}
		
		// A boss is never bounced here; when the player touches one with a QuicktimeEvent, that
		// event starts.
		if(p.isBoss)
		{
			if (isPlayer && p.GetComponent<QuicktimeEvent>()!=null)
			{
				p.GetComponent<QuicktimeEvent>().enabled= true;
				p.GetComponent<QuicktimeEvent>().mainPlayer= this;
				inQuicktimeEvent= true;
			}
			return false;
		}
		
		p.enabled= true;
		if (p.GetComponent<Shockwave>() != null)
			p.GetComponent<Shockwave>().enabled = false;

		// Already dead, nothing more to do.
		if (p.dead)
		{
			return false;
		}

		// Only the player earns score, quest progress and the session bounce count, and only by
		// bouncing non-player characters with a non-zero scoreAmt.
		if (isPlayer && !p.isPlayer && scoreAmt != 0)
		{
			AddScore(scoreAmt,p.isBoss);
			Quest.CheckQuest(Quest.QuestEvent.BounceKid,0);
			UIManager.main.sessionBounces++;
			
			if (p.killEffect!=null && p.killEffect.gameObject.name.StartsWith("Candy"))
			{
				Quest.CheckQuest(Quest.QuestEvent.StealCandy, 0);
			}
		}
		
		// Bouncing the player ends the game, whatever killed is set to.
		if (p.isPlayer)
		{
			p.velocity.x= 0;
			UIManager.GameOver("Bounced");
		}
		
		// With power 1 and bouncePower 1 the target rises at 0.7; a kill later replaces this
		// value.
		p.velocity.y = power * bouncePower * 0.7f;
		
		// A target in mid-contact is switched to its spring wobble so it leaves the ground.
		if(p.bouncing)
		{
			p.bouncing=false;
			p.springing=true;
			p.springTime=0;
		}
		
		// Lifts the target just above ground height, because anything below it counts as landing
		// on the next frame.
		if(p.transform.position.y< BouncyCastle.main.groundHeight)
		{
			p.SetPosition(new Vector3(p.transform.position.x, BouncyCastle.main.groundHeight+0.0001f, p.transform.position.z));
		}
		
		// Keeps the magnitude of x but points it away from the bouncer.
		if(p.transform.position.x < transform.position.x)
			p.velocity.x= -Mathf.Abs(p.velocity.x);
		else
			p.velocity.x= Mathf.Abs(p.velocity.x);
			
		// Mark as killed.
		if(killed)
		{
			// The player's face and trail react first; the trail gets a component that turns it
			// off once it stops.
			if (p.isPlayer)
			{
				Face f= p.GetComponentInChildren<Face>();
				if (f)
					f.Die();
				if (p.trail != null)
					p.trail.gameObject.AddComponent<DisableTrailOnStop>();
				
			}
			// Marks the kill; killer and killTime drive the homing toward BounceTarget in
			// UpdateMotion.
			p.dead = true;
			p.killer= this;
			p.killTime= Time.time;
			
			// Detaches attachments in world space before the list is cleared, so they outlive the
			// victim.
			foreach(GameObject attachment in p.attachemnts)
			{
				attachment.transform.parent= null;
				attachment.transform.localScale= Vector3.one;
				attachment.SendMessage("Detach", p, SendMessageOptions.DontRequireReceiver);
			}
			
			p.attachemnts.Clear();
			
			// Death sounds play only when the player is involved: the player's own clip, or a
			// shared patron sound for characters the player kills.
			if (p.deathSFX.Count>0)
			{
				if (isPlayer || p.isPlayer)
				{
					AudioClip clip= p.deathSFX[Random.Range(0,p.deathSFX.Count)];
					if (p.isPlayer)
					{
						GameManager.main.audioSource.PlayOneShot(clip);
					}
					else if (clip!=null)
						GameManager.PlayAudio(GameManager.AudioID.voPatronPop);
				}
			}
			
			if(p.GetComponentInChildren<SimpleHeadLook>())
			{
				p.GetComponentInChildren<SimpleHeadLook>().enabled= false;
			}
			
			// A fixed pop-up replaces the velocities set above, including the away-from-bouncer x.
			p.velocity.y= 2.1f;
			p.velocity.z= -0.4f;
			p.velocity.x= 0.9f;
			
			// A short flash on the victim, which also cross-fades its hit animation if the
			// cooldown allows.
			p.Hit(true, 0.2f);
			ShowKillEffect(p);
			
			// The death texture is used only when the player's object name starts with either of
			// two prefixes.
			if (isPlayer && p.deathTexture!=null)
			{
				if (gameObject.name.StartsWith("Demon") || gameObject.name.StartsWith("Doc"))
				{
					if (p.renderers.Count>0)
						p.renderers[0].material.mainTexture= p.deathTexture;
				}
			}
			
			// The explosion effect is parented to the victim's pivot so it follows the falling
			// body.
			if (explosion && p.explosionEffect!=null)
			{
				GameObject obj= Instantiate(p.explosionEffect, p.pivotNode.position, Quaternion.identity);
				obj.transform.parent= p.pivotNode;
			}
			
			// Characters set to destroyOnBounce are removed right after the kill is processed.
			if (p.destroyOnBounce)
				Destroy(p.gameObject);
		}
		return true;
	}
	
	/// <summary>
	/// Spawns the victim's kill effects and starts its death animation and tilt.
	/// </summary>
	public void ShowKillEffect(Player p)
	{
		p.EnableTrail();
		if (p.killEffect!=null)
		{
			// The kill effect is skipped only when bombOnlyKillEffect is set and the player did
			// the bouncing.
			if (!p.bombOnlyKillEffect || !isPlayer)
			{
				// A kill effect with a TranslationTarget is enabled in place, and only for kills
				// by the player; others are spawned as copies and can be parented.
				if (p.killEffect.GetComponent<TranslationTarget>())
				{
					if (isPlayer)
					{
						p.killEffect.SetActive(true);
						p.killEffect.GetComponent<TranslationTarget>().enabled= true;
					}
				}
				else
				{
					GameObject obj= Instantiate(p.killEffect, p.transform.position, p.transform.rotation);
					
					if (p.attachKillEffect)
						obj.transform.parent= p.transform;
				}
			}
		}
		
		// Death needs anim2 and a Death clip, which plays on layer 2 and turns on spinning.
		if (p.anim2!=null && p.anim2["Death"]!=null)
		{
			p.anim2["Death"].layer= 2;
			p.anim2.CrossFade("Death",0.15f);
			p.spinning= true;
			
			// Random t in [-1,1] sets the death tilt and the ejection roll.
			float t= Random.Range(-1.0f,1);
			
			
			if (isPlayer)
			{
				// Reads as Count==1 or (Count>0, |t|>0.28 and a 60% roll); on success the victim
				// is thrown higher and the ejection voice plays.
				if (p.deathSFX.Count ==1 || p.deathSFX.Count>0 && Mathf.Abs(t)>0.28f && Random.Range(0.0f,1)<0.6f)
				{
					p.velocity.y = 3.34f;
					p.velocity.z = -0.3f;
					
					GameManager.PlayAudio(GameManager.AudioID.voPatronEjected);
				}
			}
			
			
			// Small |t| is squashed to almost no tilt, and positive t is capped; because the angle
			// is t*t*90, it is never negative. Examples: t=0.9 gives 0.8 and 57.6°, t=-0.9 gives
			// 72.9°, t=0.1 gives 0.005 and about 0.002°.
			if (Mathf.Abs(t)<0.2f)
			{
				t*=t;
				t*= 0.5f;
			}
			else if (t>0.8f)
			{
				t= 0.8f;
			}	
			else if (t>0.5f)
			{
				t= 0.6f;
			}	
			
			p.targetRotation= Quaternion.Euler(0,0,t*t* 90);
		}

		// Kills by the player also spawn the global UI kill effect and activate its DeathEffect on
		// the victim.
		if (isPlayer && !p.isPlayer)
		{
			if (UIManager.KillEffect!=null)
			{
				GameObject kill = Instantiate(UIManager.KillEffect, p.transform.position, p.transform.rotation);

				if (kill.GetComponent<DeathEffect>()) {
					kill.GetComponent<DeathEffect>().Activate(p.transform);
				}
			}
		}
	}
	

	// Bounce nearby players away.
	public Player BounceOthers(float bounceRadius, bool onlyBouncing, bool explosion=false)
	{
		// Holds the most recent target that BouncePlayer accepted in iteration order; bounced
		// counts every hit attempted in range, including ones that were refused.
		Player firstTarget=null;
		
		int bounced=0;
		
		// The snapshot keeps iteration stable while BouncePlayer changes the characters it hits.
		foreach(Player p in all.ToArray())
		{
			if (p== this || p.isPlayer || p.dead || !p.bounceable || (!p.isPlayer && !p.enabled))
				continue;
			
			// Depth counts 40% as much as x and y: a z gap of 5 acts like 2.
			Vector3 diff= (p.pivotNode.transform.position-pivotNode.position);
			diff.z*= 0.4f;
			
			if (onlyBouncing && !p.bouncing)
				continue;
			float dist=diff.magnitude;		
			
			// In range, characters set to bounceOnSlamOnly are hit only by a slamming bouncer.
			if (dist < bounceRadius)
			{
				if (slamming || !p.bounceOnSlamOnly)
				{
					if (BouncePlayer(p, 1.0f, true, 1, explosion))
					{
						firstTarget= p;
					}
					bounced++;
				}
			}
		}
		// A player landing in range of nothing ends the combo.
		if (bounced==0 && isPlayer)
		{
			UIManager.EndCombo();
		}
		return firstTarget;
	}
	
	public void EnableTrail()
	{
	}
	
	/// <summary>
	/// Pushes each node's x by x*y*scale from its default and blends by amt; with x 2, y 3 and
	/// scale 0.1 the full offset is +0.6.
	/// </summary>
	void BouncePillars(List<Transform> nodes, float scale, float amt)
	{
		foreach(Transform node in nodes)
		{
			Vector3 original= BouncyCastle.main.defaultNodePositions[node];
			Vector3 pos= original;
			pos.x+= pos.x*pos.y*scale;
			
			node.localPosition= Vector3.Lerp(original,pos,amt);
		}
	}
	
	/// <summary>
	/// Player 1 accepts touches on the left half and player 2 on the right half; other IDs accept
	/// none.
	/// </summary>
	bool CheckTap(Vector2 pos)
	{
		if (playerID==1 && pos.x < Screen.width*0.5f)
			return true;
		if (playerID==2 && pos.x >= Screen.width*0.5f)
			return true;
		return false;
	}
	
	/// <summary>
	/// Returns true on a new press, recording its screen position in mouseDownPos for swipe
	/// measurement.
	/// </summary>
	bool IsTapping()
	{
		if (playerID<= 0)
		{
			if(InputHandler.mouseDown)
			{
				mouseDownPos= Input.mousePosition;
				return true;
			}
		}
		else
		{
			// Only touches in the Began phase count, so a held finger triggers once.
			foreach(Touch touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began)
				{
					if (CheckTap(touch.position))
					{
						mouseDownPos= touch.position;
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Toggles the Animation and the kinematic state of ragdoll bodies together: kinematic while
	/// animated, physical when not.
	/// </summary>
	public void EnableAnimation(bool enable=true)
	{
		if (anim)
		{
			// Turning animation off always applies; turning it on is ignored during the stun
			// window.
			if (!enable || Time.time - lastCollisionTime> stunDuration)
			{
				Rigidbody[] rbs= GetComponentsInChildren<Rigidbody>(true);
				foreach(Rigidbody rb in rbs)
				{
					// Only zero-drag bodies on layer 11 are switched; bodies given drag elsewhere,
					// such as the hips after Revive, stay as they are.
					if (rb.drag <= 0 && rb.gameObject.layer==11)
					{
						rb.isKinematic= enable;
					}
				}
				
				anim.enabled= enable;
			}
		}
	}
	
	/// <summary>
	/// Two stages: after attackFrequency seconds an attack animation starts, and 2.24 s later the
	/// character does a stiff self-bounce and spawns a ground hit.
	/// </summary>
	void DoAttack()
	{
		// The first branch restarts the timer, so the release branch only runs on calls after
		// that.
		if (Time.time - lastAttackTime > attackFrequency)
		{
			lastAttackTime= Time.time;
			attacking= true;
			if (attackAnimations.Length>0 && anim!=null)
			{
				string attackAnim= attackAnimations[Random.Range(0,attackAnimations.Length)];
				anim[attackAnim].layer=1;
				anim.CrossFade(attackAnim, 0.2f);
			}
		}
		else if (attacking && !dead && Time.time - lastAttackTime > 2.24f)
		{
			// These bounce settings are overwritten for good, not restored after the attack.
			attacking= false;
			bouncePower= 1.1f;
			bounceDuration= 0.25f;
			springDuration= 0.6f;
			castleSquashAmt= 2.5f;
			squashAmt=0.3f;
			BouncePlayer(this, 2, false, 0);
			
			Vector3 pos= transform.position;
			pos.y= 0;
			Quaternion rot= Quaternion.identity;
			// The hit effect is placed at ground level, and on the left side (x < 0) its particles
			// and shockwave are mirrored.
			GameObject hit = Instantiate(slamHitEffects[0], pos, rot);
			if (transform.position.x<0)
			{
				if (hit.GetComponentInChildren<ParticleSystem>())
					hit.GetComponentInChildren<ParticleSystem>().startRotation= Mathf.PI;
				if (hit.GetComponentInChildren<Shockwave>())
					hit.GetComponentInChildren<Shockwave>().velocity.x= -hit.GetComponentInChildren<Shockwave>().velocity.x;
			}
		}
	}
	/// <summary>
	/// Returns from ragdoll: bodies go kinematic again, the root moves to the hips body, and the
	/// character relaunches with 3 s of invulnerability.
	/// </summary>
	public void Revive()
	{
		Rigidbody[] rbs= GetComponentsInChildren<Rigidbody>();
		foreach(Rigidbody rb in rbs)
		{
			rb.isKinematic= true;
			if (rb.GetComponent<LimbStretchHack>()) {
				rb.GetComponent<LimbStretchHack>().enabled = true;
			}
			// The hips body gets drag 0.1, which later stops EnableAnimation from changing its
			// kinematic state.
			if (rb.gameObject.name=="hips") {
				transform.position= rb.transform.position;
				rb.drag = 0.1f;
			}
		}
		// z is zeroed again below, so the relaunch is (2,2,0).
		velocity= new Vector3(2,2,0);
		enabled= true;
		
		controlSystem = 0;
		invulnerable= 3;
		dead= false;
		velocity.z=0;
		ResetSlam();
	}
	
	/// <summary>
	/// Clears all slam and side-dodge state, and also any ground contact.
	/// </summary>
	public void ResetSlam()
	{
		bouncing= false;
		slamming= false;
		slamDelay= 0;
		slamDir= Vector3.zero;
		slamStart= Vector3.zero;
		slamStartTime=0;
		sideSlamStartTime=0;
		sideSlamCount=0;
		sideSlamming= false;
	}
	
	/// <summary>
	/// Spawns the death effects, then either removes the character along with blasting nearby ones,
	/// or kills it with a strong self-bounce.
	/// </summary>
	public void Explode()
	{
		enabled= true;
		
		if (killEffect!=null)
		{
			GameObject obj= Instantiate(killEffect, pivotNode.position, Quaternion.identity);
			DangerObject d= gameObject.GetComponentInChildren<DangerObject>();
			if (d)
			{
				// The effect is scaled to 60% of the DangerObject's scale.
				obj.transform.localScale= d.transform.localScale * 0.6f;
			}
		}
		if (deathSFX.Count> 0)
			GameManager.main.audioSource.PlayOneShot(deathSFX[Random.Range(0,deathSFX.Count)]);
		if (mainPlayer!=null && mainPlayer.bombFX != null)
		{
			Instantiate(mainPlayer.bombFX, pivotNode.position, Quaternion.identity);
		}

		UIManager.ToggleBossStatus();
		// The DangerObject is detached and its children removed at once; it lingers 0.3 s before
		// being destroyed.
		if (destroyOnDeath)
		{
			DangerObject d= GetComponentInChildren<DangerObject>();
			if (d!= null)
			{
				foreach(Transform child in d.transform)
				{
					Destroy(child.gameObject);
				}
				d.transform.parent =null;
				Destroy(d.gameObject, 0.3f);
			}
			
			// Blasts everything within 3.1 units before this object is destroyed.
			BounceOthers(3.1f, false, true);
			
			Destroy(this.gameObject);
		}
		else
			BouncePlayer(this,3,true,0);
	}
	
	/// <summary>
	/// Runs milestones, health drain and tinting, then motion; UpdateSpringing runs even when
	/// motion is disabled.
	/// </summary>
	void Update()
	{
		if(isPlayer && !UIManager.TutorialEnabled)
		{
			// Only the player's own distance counts. Each milestone is checked only after the previous
			// one, so achievements unlock in order and each at most once per run.
			if (currentBestDist < 250)
			{
				if (transform.position.x - UIManager.main.referenceDistance >= 250)
				{
					SocialManager.UnlockAchievement(SocialManager.achievement_reach_250m);
					SocialManager.RevealAchievement(SocialManager.achievement_reach_500m);
					currentBestDist= 250;
				}
			}
			else if (currentBestDist < 500)
			{
				if (transform.position.x - UIManager.main.referenceDistance >= 500)
				{
					SocialManager.UnlockAchievement(SocialManager.achievement_reach_500m);
					SocialManager.RevealAchievement(SocialManager.achievement_reach_1000m);
					currentBestDist= 500;
				}
			}
			else if (currentBestDist < 1000)
			{
				if (transform.position.x - UIManager.main.referenceDistance >= 1000)
				{
					SocialManager.UnlockAchievement(SocialManager.achievement_reach_1000m);
					currentBestDist = 1000;
				}
			}
		}
		
		// Drain only starts after the spawn fall ends.
		if (hp > 0 && healthDrainRate>0 && initialFallTime<=0)
		{
			float drain = healthDrainRate * Time.deltaTime;
			hp-= drain;

			float pulse= 0;
			
			// Pulsing starts below five seconds of health and speeds up below one second.
			if (hp < healthDrainRate * 5)
			{
				if (hp < healthDrainRate)
				{
					// Example with rate 0.1 and hp 0.3: sin(0.6*6π) = -0.951, times 1.3 gives
					// -1.236, and squaring gives a pulse of 1.528, so the scale grows by 0.153 and
					// rimPower is about 0.99.
					pulse+= 2 * Mathf.Sin(((hp/healthDrainRate) * Mathf.PI)*6);
				}
				else
					pulse+= 1.3f * Mathf.Sin(((hp/(healthDrainRate * 5)) * Mathf.PI)*6);
				
				// Squaring keeps the pulse non-negative, so the character only swells.
				pulse*= pulse;
				
				pivotNode.localScale= baseScale+ Vector3.one * (pulse * 0.1f);
				
				// A larger pulse lowers the rim power; there is no pulse at 2.5.
				float rimPower = 2.5f/(1+pulse);
				
				foreach (Renderer rend in renderers)
				{
					foreach (Material mat in rend.materials)
					{
						mat.SetFloat("_RimPower",rimPower);
					}
				}
			}

			if (hp <= 0)
			{
				Explode();
			}
		}
		
		// Invulnerability takes priority: it zeroes flashing and flickers with its own pattern.
		if (flashing>0 || invulnerable>0)
		{
			float flashAmt= 1;
			// Flicker runs at 6 Hz between 0 and 2; when the timer expires, each material gets
			// back the color cached in DoStart.
			if (invulnerable>0)
			{
				flashing= 0;
				invulnerable-= Time.deltaTime;
				if (invulnerable <=0)
				{
					foreach (Renderer rend in renderers)
					{
						foreach (Material mat in rend.materials)
						{
							mat.color = defaultColors[mat];
						}
					}
				}
				else
				{
					flashAmt= 1+ 1*Mathf.Sin(Time.time * Mathf.PI * 12);
					foreach (Renderer rend in renderers)
					{
						foreach (Material mat in rend.materials)
						{
							mat.color = new Color(flashAmt,flashAmt,flashAmt);
						}
					}
				}
			}
			else
			{
				// Hit flash runs at 6 Hz between 0.4 and 1; on the frame it expires flashAmt stays
				// 1, so white is written.
				flashing-= Time.deltaTime;
				
				if (flashing > 0)
				{
					flashAmt = 0.7f + 0.3f * Mathf.Sin(flashing * Mathf.PI * 12);
				}
				
				foreach (Renderer rend in renderers)
				{
					foreach (Material mat in rend.materials)
					{
						mat.color = new Color(flashAmt,flashAmt,flashAmt);
					}
				}
			}
		}
		
		// Motion runs before springing, so springing uses the bounceNodes and bouncePos set this
		// frame.
		if (motionEnabled)
			UpdateMotion();
		UpdateSpringing();
	}
	/// <summary>
	/// Tilts the boss by r degrees opposite the sign of its x, removes 1 hp and kills it at 0; this
	/// only happens when Hit's cooldown allows.
	/// </summary>
	void HitBoss(float r=19)
	{
		if (boss!=null)
		{
			if (boss.Hit(true)) {
				// A boss at positive x tilts by -19° with the default r.
				boss.targetRotation= Quaternion.Euler(0,0,Mathf.Sign(boss.transform.position.x)* -r);
				boss.hp--;
				if (boss.hp <= 0)
				{
					BouncePlayer(boss, 3, true, 0);
				}
				AddScore(0,true);
			}
			// The slam hit effect spawns even when the hit was refused.
			if (slamming && slamHitEffects.Length>0)
			{
				Instantiate(slamHitEffects[0], transform.position,transform.rotation);
			}
		}
	}

	/// <summary>
	/// Reflects this character off the boss: snaps back to bouncePos, reverses x and damps y by
	/// 10%, tilting both characters the same way.
	/// </summary>
	void DoBossBounce()
	{
		// The boss uses the castle width limit and others use the blocked limit; the comparison
		// picks the tilt side.
		Vector2 blockedWidth= isBoss?BouncyCastle.main.widthLimit : BouncyCastle.main.blockedWidthLimit;
		
		if (transform.position.y > 2)
		{
			boss.Hit(false);

			if (boss!=null && blockedWidth.x > BouncyCastle.main.widthLimit.x)
			{
				boss.targetRotation= targetRotation= Quaternion.Euler(0,0,14);
			}
			else
			{
				boss.targetRotation= targetRotation= Quaternion.Euler(0,0,-14);
			}
			
		}
		
		// A player touching the boss while its flash is between 0 and 0.9 is bounced and killed,
		// which ends the game through BouncePlayer.
		if (isPlayer && boss.flashing>0 && boss.flashing < 0.9f)
		{
			BouncePlayer(this,1,true,1);
		}
		
		// A slam on the boss damages it and turns into a small rebound.
		if (slamming)
		{
			HitBoss();
			
			slamming= false;
			velocity.y= 2.5f;
		}
		SetPosition(bouncePos);
		velocity.x *= -1;
		velocity.y*= 0.9f;
	}

	/// <summary>
	/// Starts a slam with a given direction and start point, with none of Slam's input checks; the
	/// direction is not normalized.
	/// </summary>
	public void ForceSlam(Vector3 slamDirection, Vector3 slamStartPos)
	{
		slamDir= slamDirection;
		slamming= true;
		slamStart= slamStartPos;
		EnableTrail();
		mouseDownPos= Input.mousePosition;
		
		if (anim != null && slamAnimations.Count > 0)
		{
			EnableAnimation(true);
			anim.CrossFade(slamAnimations[Random.Range(0,slamAnimations.Count)], 0.05f);
		}
	}
	
	/// <summary>
	/// Turns the current pointer into a slam aim or a side dodge, then either commits a slam or
	/// cancels. The swipe is measured from mouseDownPos.
	/// </summary>
	public void Slam(float delay=0)
	{
		Ray ray = Camera.main.ScreenPointToRay(InputHandler.mousePosition);
		
		// The plane faces back at z = -2.7 and is built on the first use.
		if (raycastPlane.distance == 0)
		{
			print("Init raycast plane: "+transform.position);
			raycastPlane = new Plane(Vector3.back, new Vector3(0,0,-2.7f));
		}
		
		// If the ray misses, targetY stays 0 and targetX keeps its previous value.
		targetY= 0;
		float rayDist;
		if (raycastPlane.Raycast(ray, out rayDist))
		{
			Vector3 hitPos = ray.GetPoint(rayDist);
			targetX = hitPos.x;
			targetY = hitPos.y;
		}
		
		if (targetY < 0)
			targetY = 0;
		
		// The aim vector is flattened to the character's own z.
		slamDir= new Vector3(targetX, targetY, transform.position.z)- transform.position;
		
		// Aim never points backward in x and always points at least 0.1 down.
		if (slamDir.x < 0)
			slamDir.x= 0;
		
		if (slamDir.y > -0.1f)
			slamDir.y = -0.1f;
		
		// Example: moving at 4 units/s with scale 0.5 and slamDir.x 2 adds 4 to both targetX and
		// slamDir.x.
		float adv= actualVelocity.x * slamVelocityScale * slamDir.x;
		targetX += adv;
		slamDir.x += adv;
		
		if (tapPrefab)
			tapPrefab.position= new Vector3(targetX+0.2f,0,-2.7f);
			
		slamStart= transform.position;
		slamStartTime= Time.time;
		sideSlamming= false;
		
		// Fractions of the screen, positive when the pointer has moved down (dy) or left (dx)
		// since the press.
		float dy = (mouseDownPos.y - InputHandler.mousePosition.y)/(float) Screen.height;
		float dx = (mouseDownPos.x - InputHandler.mousePosition.x)/(float) Screen.width;
		
		bool canSlam=true;
		
		// A dodge needs fewer than two dodges since the last landing.
		if (sideSlamCount< 2)
		{
			// A dodge needs a move right of over 7% of the width, or up over 3%, with the
			// horizontal part larger than 1.32 times dy. Example: dx -0.1 and dy 0.05 gives 0.1 >
			// 0.066, so it dodges.
			if (dx < 0 && (Mathf.Abs(dx) > 0.07f || dy < -0.03f) && Mathf.Abs(dx) > dy *1.32f)
			{
				sideSlamStartTime= Time.time;
				sideSlamCount++;
				sideSlamming= true;
				if (doubleJumpSounds.Length > 0)
					GetComponent<AudioSource>().PlayOneShot(doubleJumpSounds[Random.Range(0, doubleJumpSounds.Length)],0.7f);

				if (tapPrefab)
				{
					tapPrefab.gameObject.SetActive(false);
				}
				
				// A dodge replaces the slam: velocity is set directly and the tilt follows the new
				// x.
				canSlam = false;
				velocity.y= doubleJumpVelocity.y;
				// dx is negative here, so the x velocity is positive.
				velocity.x= -doubleJumpVelocity.x * Mathf.Sign(dx);
					
				targetRotation= Quaternion.Euler(0,0,-velocity.x*0.1f);
				spinning= false;
				Tutorial.lastSwipeRound= UIManager.SessionPlays;

				// Instantiate jump dodge VFX.
				if (jumpDodgeEffect)
					Instantiate(jumpDodgeEffect, transform.position, Quaternion.identity);

				if(jumpDodgePFX != null)
					jumpDodgePFX.Play(true);
	
				// Animate jump dodge.
				if (anim != null)
				{
					EnableAnimation(true);
					string jumpDodgeAnim;
					if (dx < 0)
						jumpDodgeAnim = doubleJumpLeftAnims[Random.Range(0,doubleJumpLeftAnims.Count)];
					else
						jumpDodgeAnim = doubleJumpRightAnims[Random.Range(0,doubleJumpRightAnims.Count)];
					anim[jumpDodgeAnim].layer = 1;
					anim.CrossFade(jumpDodgeAnim, 0.05f);
				}
			}
			else
			{
				// The ratio clamp keeps the slam steep, e.g. y -1 allows |x| up to 1.4.
				if (Mathf.Abs(slamDir.x) > Mathf.Abs(slamDir.y)*maxSlamRatio)
				{
					slamDir.x= Mathf.Sign(slamDir.x) * (Mathf.Abs(slamDir.y)*maxSlamRatio);
				}
			}
		}
		else
		{
			// After two dodges, a swipe cancels the whole call: a move up over 10%, or a
			// horizontal move beyond 0.1 + 1.5*dy.
			if (dy < -0.1 || Mathf.Abs(dx) > 0.1f+dy*1.5f)
			{
				canSlam= false;
				if (tapPrefab)
				{
					tapPrefab.gameObject.SetActive(false);
				}
				return;
			}
			
			if (Mathf.Abs(slamDir.x) > Mathf.Abs(slamDir.y)*maxSlamRatio)
			{
				slamDir.x= Mathf.Sign(slamDir.x) * (Mathf.Abs(slamDir.y)*maxSlamRatio);
			}
		}
		
		// Tutorial gating: some states need a side swipe matching tapType, and others need a plain
		// tap within 2 units of the current tutorial entity. A mismatch resets the dodge state and
		// aborts.
		if ((Tutorial.State == 12 || Tutorial.State == 14 || Tutorial.State == 17) && (!sideSlamming || (Tutorial.tapType == 1 && slamDir.x < 0) || (Tutorial.tapType == 2 && slamDir.x > 0)) || (Tutorial.State == 1 || Tutorial.State == 2) && (sideSlamming || Mathf.Abs(targetX - Tutorial.main.currentEntity.transform.position.x)>2))
		{
			sideSlamCount= 0;
			sideSlamming=false;
			slamDir= Vector3.zero;
			if (tapPrefab)
			{
				tapPrefab.gameObject.SetActive(false);
			}
			return;
		}
		
		
		if (sideSlamming)
		{
			EnableTrail();
		}
		mouseDownPos= Input.mousePosition;
		if (canSlam)
		{
			// Normalizing makes slamVelocity alone set the slam speed.
			slamDir= slamDir.normalized;
			if (tapPrefab)
			{
				// Turning the marker off and on restarts it; particle times are reset and the
				// marker is unparented in world space.
				tapPrefab.gameObject.SetActive(false);
				tapPrefab.gameObject.SetActive(true);
				
				Vector3 pos= tapPrefab.position;
				
				pos.y=0;
				
				if (slamDir.y < 0)
				{
					// Extends the aim to y = 0: x + dirX/-dirY * y. Example: at x 0 and y 4 with
					// aim (0.6,-0.8), the marker lands at 3.
					pos.x= transform.position.x + slamDir.x/-slamDir.y * transform.position.y;
				}
				
				tapPrefab.position= pos;
				
				ParticleSystem[] tapParticles= tapPrefab.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particles in tapParticles)
				{
					particles.time=0;
				}
				
				tapPrefab.parent= null;
				tapPrefab.transform.rotation= Quaternion.identity;
			
			}
			
			UIManager.main.gameOverStats.taps++;
			// Tap statistics by screen band: right of 62% is region 3, right of 35% is region 2,
			// and the rest is region 1.
			if (Input.mousePosition.x > Screen.width*0.62f)
				UIManager.main.gameOverStats.region3Taps++;
			else if (Input.mousePosition.x > Screen.width*0.35f)
				UIManager.main.gameOverStats.region2Taps++;
			else
				UIManager.main.gameOverStats.region1Taps++;
				
			// The delay parameter becomes the new slamDelay; UpdateMotion calls with 0, which ends
			// the countdown.
			slamming= true;
			slamDelay= delay;
			EnableTrail();
				
			if (slamSounds.Count > 0)
				GetComponent<AudioSource>().PlayOneShot(slamSounds[Random.Range(0,slamSounds.Count)],0.5f);
		}
		else if (sideSlamming)
		{
			UIManager.main.gameOverStats.swipes++;
		}
		
		// The slam animation also plays for dodges.
		if (anim != null && slamAnimations.Count > 0)
		{
			EnableAnimation(true);
			anim.CrossFade(slamAnimations[Random.Range(0,slamAnimations.Count)], 0.4f);
		}
	}
	
	/// <summary>
	/// Zeroes the countdown without the pointer check.
	/// </summary>
	public void CancelSlam()
	{
		slamDelay= 0;
	}
	
	/// <summary>
	/// Starts the slam countdown; the actual Slam fires from UpdateMotion when it ends or when the
	/// button is released.
	/// </summary>
	public void StartSlam()
	{
		// Refused while stunned after a collision.
		if (Time.time - lastCollisionTime < stunDuration)
			return;
		
		mouseDownPos = InputHandler.mousePosition;
		// Presses higher on screen wait longer: above 55% of the height 0.25 s, above 45% 0.22 s,
		// otherwise 0.18 s.
		if (mouseDownPos.y > Screen.height * 0.55f)
		{
			slamDelay= 0.25f;
		}
		else if (mouseDownPos.y > Screen.height * (1.8f/4f))
		{
			slamDelay= 0.22f;
		}
		else
		{
			slamDelay= 0.18f;
		}
		if (anim != null && slamAnimations.Count > 0)
		{
			EnableAnimation(true);
			anim.CrossFade(slamAnimations[Random.Range(0,slamAnimations.Count)],0.1f);
		}

	}
	
	/// <summary>
	/// Resets a dead character to a fresh state: no first bounce, no slam, and neutral pivot
	/// rotation and scale.
	/// </summary>
	public void ReEnable()
	{
		if (dead)
		{
			dead= false;
			
			doneFirstBounce= false;
			
			slamDir= Vector3.zero;
		
			bouncing= false;
			
			pivotNode.transform.localRotation= Quaternion.identity;
			pivotNode.transform.localScale= Vector3.one;
		}
	}
	
	/// <summary>
	/// Characters with destroyOnDeath are destroyed; the rest are only deactivated.
	/// </summary>
	public void DestroyOrDisable()
	{
		if (destroyOnDeath)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Runs once at the start of each ground contact: sounds, effects, player landing logic and
	/// slam hits, then it opens the contact at ground height.
	/// </summary>
	public void EndBounce(Vector3 fxPos)
	{
		if(GetComponent<AudioSource>())
		{
			GetComponent<AudioSource>().pitch = Random.Range(0.9f,1.1f);

			// The first landing plays launchSound; later ones pick slam or small bounce sounds.
			if(doneFirstBounce)
			{
				if(slamming && bounceSounds.Length>0)
					GetComponent<AudioSource>().PlayOneShot(bounceSounds[Random.Range(0,bounceSounds.Length)], 2f);
				else if(smallBounceSounds.Length>0)
					GetComponent<AudioSource>().PlayOneShot(smallBounceSounds[Random.Range(0,smallBounceSounds.Length)], 2f);
			}
			else if(launchSound!=null)
				GetComponent<AudioSource>().PlayOneShot(launchSound);
		}
			
		// From the second landing on, the player's landing point is shared with Bird.
		if (doneFirstBounce && isPlayer)
			Bird.bouncePos= transform.position;
		
		// Set after the sound choice so the first landing is still recognized as the launch.
		doneFirstBounce= true;
		
		if(bounceEffect>0)
		{
			Vector3 fxPos2= transform.position;
			fxPos2.y= -0.15f;
			fxPos2.z= -2.7f;
			
			BouncyCastle.EmitBounceFX(fxPos2);
		}
		
		if(isPlayer)
		{
			sideSlamCount=0;
			sideSlamming= false;
		
			// The player keeps only 15% of x speed on landing; the relaunch blend rebuilds it.
			velocity.x *= 0.15f;
			if (anim)
			{
				if (slamming && jumpAnims.Count>0)
				{
					playingJumpAnim= true;
					EnableAnimation(true);
					string animName= jumpAnims[Random.Range(0, jumpAnims.Count)];
					anim[animName].layer= 1;
					anim.CrossFade(animName,0.1f);
				}
				else if (anim["Land1"]!=null)
				{
					EnableAnimation(true);
					anim["Land1"].layer=1;
					anim.CrossFade("Land1",0.1f, PlayMode.StopAll);
				}
			}
		
		
			// Landing without a slam ends the combo.
			if (!slamming)
				UIManager.EndCombo();
			
		
			// Bounce nearby players.
			float radius=0;
			GameObject hitEffect=null;
			// The radius is only set for slams with hit effects; without one the combo ends below.
			if (slamming && slamHitEffects.Length > 0)
			{
				hitEffect= slamHitEffects[0];
				
				// High slams (started above y 3) use the second effect and 1.3 times
				// slamBounceRadius.
				if(slamStart.y > 3)
				{
					hitEffect= slamHitEffects[1];
					radius= slamBounceRadius*1.3f;
				}
				else
					radius= normalBounceRadius;
			}

			if(radius>0)
			{
				Player target= BounceOthers(radius, !slamming);
				if (target != null)
				{
					Instantiate(BouncyCastle.main.bounceStarEffect, transform.position, transform.rotation);
					if (anim!=null)
					{
						// The slam jump animation plays when BounceOthers hit someone and any
						// required BounceTarget is within 16.5 units.
						if (!slamJumpRequiresTarget || (BounceTarget.target!=null && Vector3.Distance(transform.position, BounceTarget.target.transform.position) < 16.5f))
						{
							if (!string.IsNullOrEmpty(slamJumpAnim))
							{
								playingJumpAnim= true;
								string slamAnim= slamJumpAnim;
								// The Left variant is used when the target is at a greater x than
								// this character.
								if (!string.IsNullOrEmpty(slamJumpAnimLeft))
								{
									if (target.transform.position.x > transform.position.x)
									{
										slamAnim= slamJumpAnimLeft;
									}
								}
								EnableAnimation(true);
								
								this.anim[slamAnim].time= 0;
								this.anim[slamAnim].layer= 1;
								this.anim.CrossFade(slamAnim,0.1f,PlayMode.StopSameLayer);
							}
						}
					}
				}
			}
			else
				UIManager.EndCombo();
			
		
			// The slam hit effect spawns at the fxPos passed in, not at the character.
			if(!inQuicktimeEvent && hitEffect!=null)
			{
				Instantiate(hitEffect, fxPos, Quaternion.identity);
			}
		}
	
		
		// Opens the contact; UpdateMotion pins the character here until bounceDuration passes.
		bounceTime=0;
		bouncing= true;
		bouncePos= transform.position;
		// bouncePos keeps the landing x and z but sits exactly at ground height.
		bouncePos.y= BouncyCastle.main.groundHeight;
		springing=false;
	}
	
	/// <summary>
	/// Returns a living ragdoll to scripted motion once it has been disabled for more than 1.1 s
	/// since the last collision.
	/// </summary>
	public void ReviveFromRagdoll()
	{
		// Requires being disabled, as RagdollPlayer leaves it, and not dead.
		if (!dead && !enabled && Time.time - lastCollisionTime > 1.1f)
		{
			ResetSlam();
			// Resume updating and take over the rigidbody's movement.
			enabled = true;
			// Takes over the body's current velocity so motion continues smoothly.
			velocity= rb.velocity;
			rb.isKinematic= true;
			rb.drag= 0.1f;
			
			EnableAnimation(true);
		}
	}
	
	/// <summary>
	/// Progress from 0 to 1 of the player's death fly-in, and the pose captured at its start.
	/// </summary>
	float deathLerpAmt;
	Vector3 deathPosition, deathScale;
	Quaternion deathTargetRotation;
	Quaternion deathRotation;
	
	/// <summary>
	/// Per-frame motion; early returns handle the player death fly-in, the spawn fall and
	/// off-screen removal before any integration.
	/// </summary>
	void UpdateMotion()
	{
		if (BouncyCastle.main==null)
			return;
		
		if (isPlayer)
		{
			if (dead)
			{
				// On the first dead frame the start pose is captured, the splat animation starts,
				// and heads switch to Shock1.
				if (deathLerpAmt <=0)
				{
					deathPosition= transform.position;
					deathScale= pivotNode.localScale;
					deathRotation=pivotNode.localRotation;
					deathTargetRotation= Quaternion.Euler(0,0,Random.Range(-100.0f,100));
					EnableAnimation(true);
					if(anim)
					{
						anim["metarig|SplatIntoScreen"].speed=2.77f;
						anim["metarig|SplatIntoScreen"].layer=1;
						anim.Play("metarig|SplatIntoScreen");
						
					}
					foreach(Transform head in headNode)
					{
						if (head.GetComponentInChildren<Face>())
						{
							head.GetComponentInChildren<Face>().stateChangeEnabled= false;
							head.GetComponentInChildren<Animation>()["Shock1"].layer=1;
							head.GetComponentInChildren<Animation>().Play("Shock1");
						}
					}
				}
				if (deathLerpAmt < 1)
				{
					// At 2.45 per second the fly-in lasts about 0.41 s; at 1, heads switch to
					// Splat1.
					deathLerpAmt+= Time.deltaTime*2.45f;
					if (deathLerpAmt >=1)
					{
						deathLerpAmt= 1;
						foreach(Transform head in headNode)
						{
							if (head.GetComponentInChildren<Face>())
							{
								head.GetComponentInChildren<Face>().stateChangeEnabled= false;
								head.GetComponentInChildren<Animation>()["Splat1"].layer=1;
								head.GetComponentInChildren<Animation>().Play("Splat1");
							}
						}
						
					}
					// The body glides to SplatTarget along an arc peaking at 0.3 + 2.5 = 2.8
					// halfway through, while the pivot grows to 2.05 times its size.
					SetPosition(Vector3.Lerp(deathPosition, UIManager.SplatTarget.position, deathLerpAmt));
					pivotNode.localPosition= new Vector3(0, 0.3f + 2.5f* Mathf.Sin(deathLerpAmt * Mathf.PI),0);
					pivotNode.localRotation= Quaternion.Lerp(deathRotation, deathTargetRotation,deathLerpAmt);
					pivotNode.localScale= Vector3.Lerp(deathScale, Vector3.one*2.05f, Mathf.Pow(deathLerpAmt,2));
					transform.localScale= Vector3.Lerp(transform.localScale, Vector3.one, deathLerpAmt);
				}
				
				return;
			}
			else if (deathLerpAmt > 0)
			{
				// After a revive, the fly-in is undone: animation back to base, heads smiling, and
				// the scale eased over 1 s.
				if (deathLerpAmt >= 1)
				{
					if (anim)
					{
						anim.Stop("metarig|SplatIntoScreen");
						anim.Play("Char-Base");
						anim.Sample();
						EnableAnimation(false);
					}
					foreach(Transform head in headNode)
					{
						if (head.GetComponentInChildren<Face>())
						{
							head.GetComponentInChildren<Face>().stateChangeEnabled= true;
							head.GetComponentInChildren<Animation>().Stop();
							head.GetComponentInChildren<Animation>().Play("Smile");
						}
					}
				}
				
				// Counts down at 1 per second and ends at 0.
				deathLerpAmt-= Time.deltaTime;
				if (deathLerpAmt <= 0)
					deathLerpAmt= 0;
				pivotNode.localScale= Vector3.Lerp(Vector3.one, transform.localScale, deathLerpAmt);
			}
		}
		// The spawn phase runs until initialFallTime reaches 0, keeping the pivot hidden if
		// hideWhileFalling is set.
		if (initialFallTime > 0)
		{
			if (hideWhileFalling)
			{
				pivotNode.gameObject.SetActive(false);
				if (pivotNode.GetComponent<DangerObject>())
					pivotNode.GetComponent<DangerObject>().enabled = false;
			}
			
			// At 0 the hidden pivot and its DangerObject come back.
			initialFallTime-= Time.deltaTime;
			
			if (hideWhileFalling && initialFallTime <= 0)
			{
				pivotNode.gameObject.SetActive(true);
				if (pivotNode.GetComponent<DangerObject>())
					pivotNode.GetComponent<DangerObject>().enabled = true;
			}
			
			transform.position -=  new Vector3(0,-Time.deltaTime*initialFallSpeed,0);
			return;
		}
		
		// Spawn sounds play once, because the list is cleared after the first play.
		if (spawnSounds.Count>0)
		{
			GetComponent<AudioSource>().PlayOneShot(spawnSounds[Random.Range(0,spawnSounds.Count)]);
			spawnSounds.Clear();
		}

		
		// Dead characters move at a fixed speed of 7.5 and relax their pivot scale toward 1.
		if (dead)
		{
			speed = 7.5f;
			
			if (pivotNode.localScale.y != 1)
				pivotNode.localScale= Vector3.Lerp(pivotNode.localScale, Vector3.one, Time.deltaTime * 3);
		}
		
		Vector3 v= velocity;
		
		
		// There is no horizontal drift before the first landing.
		if (!doneFirstBounce)
			v.x= 0;
		
		
		
		if (!dead)
		{
			// During a side dodge, vertical speed is halved for doubleJumpDuration, then x eases
			// toward ±0.65.
			if (sideSlamming)
			{
				if (Time.time - slamStartTime > doubleJumpDuration)
				{
					velocity.x= Mathf.Lerp(velocity.x, Mathf.Sign(velocity.x) * 0.65f, Time.deltaTime *doubleJumpFalloff);
				}
				else
				{
					v.y*= 0.5f;
				}
			}
			
			if (isPlayer)
			{
				// The player sets off each SideSlamTarget within its radius, walking a snapshot of
				// the list.
				foreach(SideSlamTarget target in SideSlamTarget.targets.ToArray())
				{
					float dist= Vector3.Distance(target.targetTransform.position, transform.position);
					if (dist < target.radius)
					{
						target.Trigger();
					}
				}
			}

			// Moves forward to bounceDepth, twice as fast when slamming, with no x drift except
			// the player's targetX steering after the first landing.
			if (transform.position.z < bounceDepth)				
			{
				// With speed 4 and bounceInSpeed 1 this is 0.375, so after the speed multiply the
				// character moves 1.5 units/s.
				v.z= 1.5f/speed*bounceInSpeed;
				
				if (slamming)
					v.z*= 2;

				v.x= 0;

				if (isPlayer && doneFirstBounce && !slamming)
				{
					v.x = targetX*0.2f;
				}
				
				
			}
			else
			{
				// At or past the depth, forward z motion stops and z is clamped to bounceDepth.
				if (v.z>0) 
					v.z= 0;
				if (transform.position.z > bounceDepth)
				{
					SetPosition(new Vector3(transform.position.x,transform.position.y,bounceDepth));
				}
			}
			
			
			// bounceOff characters leave past bounceOffX or when heading into a wall within
			// bounceOffThreshold; they move backward in z and are marked dead.
			if (bounceOff && maxWallBounces <= 0)
			{
				if (transform.position.x > bounceOffX || (v.x < 0 && transform.position.x < BouncyCastle.main.widthLimit.x + bounceOffThreshold) || (v.x > 0 && transform.position.x > BouncyCastle.main.widthLimit.y - bounceOffThreshold))
				{
					
					velocity.z= -1.5f/speed*bounceInSpeed;
					dead= true;
				}
			}
		}
		else
		{
			// Dead characters are removed below y -4 or more than 10 units above the camera.
			if (transform.position.y < -4 || transform.position.y > Camera.main.transform.position.y+10)
			{
				DestroyOrDisable();
				return;
			}
		}
		
		if (isPlayer)
		{
			// The countdown uses unscaled time, so it runs the same under slow motion.
			if (slamDelay > 0)
			{
				slamDelay-= Time.unscaledDeltaTime;
				
				// Releasing the button zeroes the delay, which fires Slam right away below.
				if (!Input.GetMouseButton(0))
					slamDelay= 0;
				
				if (slamDelay <= 0)
				{
					Slam(0);
				}
				else
				{
					// While the countdown runs, motion is halved, and falling motion is cut
					// further to 32.5%.
					v*= 0.5f;
					if (v.y<0) v*=0.65f;
				}
			}
			
			if (!UIManager.isGameOver)
			{
				// Control system 0: a new tap while alive and past zStart starts a slam once the
				// tutorial is finished.
				if (controlSystem == 0 && !dead && IsTapping() && Tutorial.finished)
				{
					if (transform.position.z >= BouncyCastle.main.zStart)
					{
						if (transform.position.y > minSlamHeight)	// Prevents slam when player is climbing from depth to peak (for y coordinates).
						{
							StartSlam();
						}
					}
				}
				
				if (controlSystem==1)
				{
					if (InputHandler.mousePressed)
					{
						// Control system 1 maps the pointer across the screen to x in -8..8.
						targetX= 16*(Input.mousePosition.x - Screen.width*0.5f)/Screen.width;
					}
					float tX= targetX;
					
					float dist= (tX-transform.position.x);
					
					// Steering speed is at most velocity.x: with velocity.x 2 and 5 units to go,
					// v.x is 2.2.
					v.x= 1.1f*Mathf.Clamp(dist,-velocity.x,velocity.x);
					
					v.y*= 1.1f;
				}
			}
			
			// The jump animation flag clears once the character is airborne and falling.
			if (playingJumpAnim && !bouncing && v.y < 0)
			{
				playingJumpAnim= false;
			}
		}
		
		
		// While slamming, velocity is replaced by the aim times slamVelocity, with no z motion.
		if (slamming && !dead)
		{				
			v.x= 0;

			if (slamDir.magnitude > 0)
			{
				// Before the first landing, the aim bends downward by 1.2 per second.
				if (!doneFirstBounce)
					slamDir.y-= Time.deltaTime * 1.2f;
				
				// For the player, velocity.x keeps a bounceMomentum share of the slam's x speed
				// for after the slam.
				v= slamDir * slamVelocity;
				v.z= 0;	
				if (isPlayer)
					velocity.x = v.x*bounceMomentum;
			}
			// Moving the pointer more than 5% of the width from the press flips velocity.x to that
			// side; releasing the button forgets the press.
			if (mouseDownPos.magnitude >0)
			{
				if (InputHandler.mousePressed)
				{
					float tolerance= Screen.width*0.05f;
					if (Input.mousePosition.x > mouseDownPos.x+tolerance)
					{
						velocity.x= Mathf.Abs(velocity.x);
					}
					else if (Input.mousePosition.x < mouseDownPos.x-tolerance)
					{
						velocity.x= -Mathf.Abs(velocity.x);
					}
				}
				else
				{
					mouseDownPos= Vector3.zero;
				}
			}
		}
		
		// Characters killed by the player home toward BounceTarget when it is within maxDist.
		if (dead && !isPlayer && killer != null && killer.isPlayer && BounceTarget.target!=null && Vector3.Distance(transform.position, BounceTarget.target.transform.position) < BounceTarget.target.maxDist)
		{
			// For the first blendDelay seconds the victim is pulled to one unit above the player's
			// pivot.
			if (Time.time - killTime <= BounceTarget.target.blendDelay)
			{
				Vector3 target= mainPlayer.pivotNode.position + new Vector3(0,1,0);
				Vector3 desiredPos= Vector3.Lerp(transform.position, target,Time.deltaTime *6);
				
				desiredPos= Vector3.MoveTowards(desiredPos, target, Time.deltaTime*4);
				
				SetPosition(desiredPos);
				
				velocity.y= 1.5f;
			}
			else
			{
				// After that it flies toward the target; passing it in depth shakes the target and
				// removes the victim if it is below y 3.
				Vector3 diff= BounceTarget.target.transform.position - transform.position;
			

				// The pass check covers z beyond 0 with the target not ahead, or z below -7 with
				// the target not behind.
				if ( transform.position.z > 0 && diff.z <= 0.1f || transform.position.z < -7 && diff.z >= -0.1f)
				{
					diff= Vector3.zero;
					BounceTarget.target.Shake();
					bouncePower= 0;
					if (transform.position.y < 3)
					{
						DestroyOrDisable();
						return;
					}
				}
				else
					diff= diff.normalized;
				
				// A nudge of 0.1 in z keeps the victim moving in depth even after diff was zeroed.
				diff.z+= 0.1f * Mathf.Sign(diff.z);

				diff.y+= BounceTarget.target.gravity * (v.y + BounceTarget.target.yVelocity) * 0.7f;

				transform.position+= BounceTarget.target.moveSpeed*diff*Time.deltaTime;
			
			
				if (BounceTarget.target.shrink)
				{
					pivotNode.localScale= Vector3.MoveTowards(pivotNode.localScale, Vector3.zero, Time.deltaTime*1.1f);
				}
			}
		}
		else if (!bouncing)
		{
			// Normal integration happens only outside a ground contact, because a contact pins the
			// character to bouncePos.
			transform.position+= speed*v * Time.deltaTime;
		}
		
		
		
		// On the castle within 0.5 of either width limit, the wall pillar bends and nearby wall
		// nodes are pushed.
		if (doneFirstBounce && transform.position.z >= BouncyCastle.main.zStart && (transform.position.x < BouncyCastle.main.widthLimit.x + 0.5f || transform.position.x > BouncyCastle.main.widthLimit.y - 0.5f))
		{
			// The height factor is 1.1*clamp(y-0.1, 0, 5)/5; at y 2.6 it is 0.55.
			float amt= 1.1f * Mathf.Clamp(transform.position.y - 0.1f, 0,5)/5;
			wallSprining= true;
			wallSpringTime= 0;
			 
			if (transform.position.x < BouncyCastle.main.widthLimit.x + 0.5f)
			{
				wallBounceNodes= BouncyCastle.main.leftWallNodes;
				
				// On the left it is multiplied by the depth into the band, so 0.3 inside gives
				// 0.165 and a bend of about 0.18.
				amt*= (BouncyCastle.main.widthLimit.x + 0.5f) - transform.position.x;
				
				BouncyCastle.main.BendLeftPillar(amt*1.1f);
			}
			else
			{
				wallBounceNodes= BouncyCastle.main.rightWallNodes;
				
				// On the right the factor comes out negative, and that signed value is passed to
				// the pillar bend.
				amt*= (BouncyCastle.main.widthLimit.y - 0.5f) - transform.position.x;
				
				BouncyCastle.main.BendRightPillar(amt*1.1f);
			}
			// Wall node distance weighs x by 0.2 and z by 0.1; the falloff reaches 0 at half of
			// castleSquashRadius.
			foreach(Transform node in wallBounceNodes)
			{
				Vector3 diff= node.position - transform.position;
				diff.z*= 0.1f;
				diff.x*= 0.2f;
				float r=1-Mathf.Clamp(diff.magnitude/(castleSquashRadius*0.5f),0,1);
				
				// The falloff is weakened further by the scaled x distance.
				r/= 1+Mathf.Abs(diff.x*0.5f);
				
				Vector3 defaultPos= BouncyCastle.main.defaultNodePositions[node];
				Vector3 pos;
				
				if (transform.position.x < BouncyCastle.main.widthLimit.x + 0.5f)
				{
					pos= defaultPos+ Vector3.forward * castleSquashAmt * 2;
				}
				else
				{
					pos= defaultPos+ Vector3.back * castleSquashAmt * 2;
				}
				
				node.localPosition= Vector3.Lerp(defaultPos, pos, r);
			}
		}
		else if (wallSprining)
		{
			// Once off the wall, wall nodes ease back to their defaults over about a third of a
			// second.
			wallSpringTime+= Time.deltaTime * 3;
			
			if (wallSpringTime >= 1)
			{
				wallSpringTime = 1;
				wallSprining= false;
									
			}
			foreach(Transform node in wallBounceNodes)
			{
				if (BouncyCastle.main.defaultNodePositions.ContainsKey(node))
					node.localPosition = Vector3.Lerp(node.localPosition, BouncyCastle.main.defaultNodePositions[node], wallSpringTime);
			}
		}
		
		// The ground squash radius is 1.3 times larger when slamming or in control system 1.
		float castleRadius= castleSquashRadius;
		
		if (slamming || controlSystem==1)
		{
			castleRadius*= 1.3f;
		}

		// walkingOn is cleared for good once the character is dead or on the castle.
		if (dead || transform.position.z >= BouncyCastle.main.zStart)
		{
			walkingOn= false;
		}

		// A fully deflated castle stops bouncing: the character falls to a floor at y -0.4 with no
		// x motion.
		if (BouncyCastle.main.deflationAmt>=1)
		{
			velocity.y-= gravity * Time.deltaTime;
			
			targetRotation=  Quaternion.Euler(0,0,Random.Range(-2.0f,2));
			spinning= false;
			bounceDuration= 0;
			
			if (transform.position.y < -0.4f)
			{
				SetPosition(new Vector3(transform.position.x, -0.4f, transform.position.z));
				velocity.x=0;
			}
		}
		else if (bouncing || transform.position.y < BouncyCastle.main.groundHeight &&(transform.position.z >= BouncyCastle.main.zStart || (walkingOn && transform.position.y < -0.6f)))
		{
			// This branch is reached while in contact, or below ground height on the castle (or
			// below -0.6 while still walking on).
			if (killOnBounce)
			{
				Explode();
			}
			
			// On the first contact frame, EndBounce sets bouncePos before nodes are gathered
			// around it, so this order must stay.
			if (!bouncing)
			{
				Vector3 effectsPos= transform.position;
				effectsPos.y= -0.1f;
				
				EndBounce(effectsPos);
			
				// Nodes within castleRadius of the landing point are the ones squashed and wobbled
				// for this bounce.
				bounceNodes.Clear();
				foreach(Transform node in BouncyGround.allNodes)
				{
					if ((node.position - bouncePos).magnitude < castleRadius)
					{
						bounceNodes.Add(node);
					}
				}
			}
			else
			{
				bounceTime+= Time.deltaTime;
				
				// End of contact: relaunch, decay, animation and tilt all happen once, here.
				if (bounceTime > bounceDuration)
				{
					bounceTime= bounceDuration;
				
					// A pending override relaunch is used once and extends the stun window by 0.25
					// s.
					if (nextBouncePower>0)
					{
						velocity.y= nextBouncePower;
						velocity.x = nextBounceAdd;
						nextBounceAdd= 0;
						nextBouncePower= 0;
						
						trampolining= false;
						lastCollisionTime= Time.time + 0.25f;
					}
					else
					{
						// Dead characters pop at a fixed 2.1; others use bouncePower clamped to
						// 0..1000.
						velocity.y= dead? 2.1f:Mathf.Clamp(bouncePower,0,1000);
						
					}
					
					
					if (bounceSwapDir)
						velocity.x= -velocity.x;
						
						
					// anim2 plays the next jumpAnims2 entry, wrapping to the first.
					if(anim2!=null)
					{
						if(jumpAnimID>= jumpAnims2.Count)
						{
							jumpAnimID= 0;
						}
						
						anim2.Play(jumpAnims2[jumpAnimID]);
						
						jumpAnimID++;
					}


					// Animation is handed back to physics unless a jump animation is still
					// playing.
					if(!playingJumpAnim)
						EnableAnimation(false);
					
					if (bounceOff && maxWallBounces < 0)
					{
						BouncePlayer(this, 1);
					}
					
					// Decay also halves squashAmt; at 0 power the bounce turns slow and flat.
					if (bounceDecay != 0)
					{
						bouncePower-= bounceDecay;
						squashAmt*= 0.5f;
						
						if (bouncePower <= 0)
						{
							bounceDuration= 0.8f;
							springDuration= 0.8f;
							squashAmt= 0;
							castleSquashAmt=0.8f;
						}
						
						// With a Shooter, shots start below -bounceDelay/2; below -bounceDelay the
						// bounce settings reset to a lively bounce.
						if (bouncePower < -bounceDelay*0.5f && GetComponent<Shooter>()!=null)
						{
							GetComponent<Shooter>().Shoot(velocity);
						}
						
						if (bouncePower < -bounceDelay && GetComponent<Shooter>()!=null)
						{
							bouncePower= 1.4f;
							bounceDuration= 0.2f;
							springDuration= 0.25f;
							squashAmt= 0.5f;
							
							bounceTime= 0;
						}
					}
					
					
					// The contact closes: slam aim is cleared, and the player gets 10% extra lift.
					slamDir= Vector3.zero;
					
					bouncing= false;
					
					if (isPlayer)
					{
						velocity.y*= 1.1f;
					}
					
					if(slamming)
					{
						slamming= false;
					}
					
					
					
					if (isPlayer)
					{
						// Momentum blend, followed by the minimumSpeed floor for the player.
						velocity.x= Mathf.Lerp(velocity.x, previousMomentum * momentumAdd, momentumBlend);
						previousMomentum= velocity.x;
						velocity.x= Mathf.Max(velocity.x,minimumSpeed);
					}
					
					// While a jump animation plays the tilt is near upright and spinning is off.
					if (playingJumpAnim)
					{
						targetRotation= Quaternion.Euler(0,0,Random.Range(-2.0f,2));
						
						spinning= false;
					}
					else
					{
						// eulerAngles.z is in [0,360), so values above 180 mean a negative tilt;
						// the new tilt goes to the other side. Example: -30 (330) is followed by a
						// tilt in [tilt0, maxTilt].
						if (targetRotation.eulerAngles.z < 0 || targetRotation.eulerAngles.z > 180)
							targetRotation=  Quaternion.Euler(0,0,Random.Range(tilt0,maxTilt));
						else
							targetRotation= Quaternion.Euler(0,0,Random.Range(-maxTilt,-tilt0));
							
						// When moving forward in z, the tilt is turned 180° about y.
						if (velocity.z > 0.01f)
						{
							targetRotation*= Quaternion.Euler(0, 180,0);
						}
							
						// The spin is rolled again at each relaunch.
						spinning= Random.Range(0.0f,1) < spinChance;
					}
					
					wasHit= false;
					springing= true;
					springTime= 0;
				}
			}
			
			// During contact the body follows a triangle curve that is 0 at the start and end and
			// 1 halfway through.
			Vector3 pos= bouncePos;
			float bounceCurve= 0;
			
			// Example: 0.125 s into a 0.5 s contact, 1 - |0.25 - 0.5|/0.5 gives 0.5.
			if (bounceDuration > 0)
			{
				bounceCurve= 1-Mathf.Abs((bounceTime/bounceDuration) - 0.5f)/0.5f;
			}
			
			// Slams deepen the curve by 1.5, so 0.5 becomes 0.75.
			if (slamming)
			{
				bounceCurve*= 1.5f;
			}
			
			// With squashAmt 0.5 and curve 0.5, springDist is 0.125, so the scale is (1.125, 0.75,
			// 1.125).
			float springDist= 0.5f*Mathf.Lerp(0,squashAmt,bounceCurve);
			
			bodyNode.localScale= new Vector3(1+springDist, 1-springDist*2,1+springDist);
			
			
			// The character sinks by up to half a unit (0.75 on a slam) below the ground anchor.
			pos.y-= bounceCurve*0.5f;			
			SetPosition(pos);

			// The castle-wide bounce only applies strictly past zStart.
			if (transform.position.z > BouncyCastle.main.zStart)
			{
				BouncyCastle.main.Bounce(bounceCurve*0.075f);
			}
			foreach(Transform node in bounceNodes)
			{
				if (node==null || BouncyCastle.main==null)
					continue;

				Vector3 diff= node.position - bouncePos;
				// Weight falls from 1 at the anchor to 0 at castleRadius, and depth offsets reduce
				// it.
				float r= 1-diff.magnitude/castleRadius;
				r/= 1+Mathf.Abs(diff.z*0.5f);
				
				if (BouncyGround.defaultNodePositions.ContainsKey(node))
				{
					Vector3 defaultPos= BouncyGround.defaultNodePositions[node];
					// Ground nodes are pushed back in z, and Vector3.Lerp clamps the weight times
					// the curve at 1.
					Vector3 pos2= defaultPos+ Vector3.back * castleSquashAmt;
					
					node.localPosition= Vector3.Lerp(defaultPos, pos2, r*bounceCurve);
				}
			}
		}
		else	// Free fall.
		{
			// Outside contact, gravity pulls velocity.y down.
			bouncing= false;
			velocity.y-= gravity * Time.deltaTime;
		}
	
		
		// A slam straightens the pivot quickly; otherwise it tilts toward targetRotation, turned
		// 180° while still approaching bounceDepth.
		if (slamming)
		{
			pivotNode.localRotation= Quaternion.Lerp(pivotNode.localRotation, Quaternion.identity, Time.deltaTime*10);
		}
		else
		{
			// A recent hit makes the tilt blend five times faster.
			float blendSpeed= tiltBlendSpeed;
			
			if (wasHit)
			{
				blendSpeed*= 5;
			}
			
			Quaternion rot= targetRotation;
			if (!dead)
			{
				if (transform.position.z < bounceDepth)
				{
					rot*= Quaternion.Euler(0,180,0);
				}
		
			}
			
			if (spinning)
			{
				// Converts the tilt to its size in degrees, with 320 read as 40.
				float zAmt= rot.eulerAngles.z;
				
				if (zAmt > 180)
				{
					zAmt= -(zAmt - 360);
				}
				// The spin rate is nine times the tilt per second, opposite to the x direction: a
				// 40° tilt spins at 360°/s.
				pivotNode.localRotation*= Quaternion.Euler(0,0,-Mathf.Sign(velocity.x) * zAmt*9*Time.deltaTime);
			}
			else
				pivotNode.localRotation = Quaternion.Lerp(pivotNode.localRotation, rot, Time.deltaTime * blendSpeed);
		}
		
		// Measured after all position changes this frame; the guard avoids dividing by a zero
		// frame time.
		actualVelocity= transform.position - lastPosition;
		
		if (Time.deltaTime > 0)
		{
			actualVelocity/= Time.deltaTime;
		}
		
		lastPosition= transform.position;
	}
	
	/// <summary>
	/// After a contact, ground nodes wobble for springDuration with a damped sine:
	/// springAmt*sin(2πt)/(5t+1) for t from 0 to 1.
	/// </summary>
	void UpdateSpringing()
	{
		if (BouncyCastle.main==null)
			return;
		if (springing)
		{
			springTime+= Time.deltaTime;
			
			if (springTime > springDuration)
			{
				springing= false;
				springTime= springDuration;
			}
			float t= springTime / springDuration;
			
			// With springAmt 0.8: t 0.25 gives +0.356 (nodes forward) and t 0.75 gives -0.168
			// (nodes back); at t 1 the offset is 0.
			float springOffset= springAmt * Mathf.Sin(t * Mathf.PI * 2)/(t*5 + 1);
			
			foreach(Transform node in bounceNodes)
			{
				if (node==null || BouncyCastle.main==null)
					continue;
				
				Vector3 diff= node.position - bouncePos;

				// This falloff uses castleSquashRadius, not the enlarged slam radius, so outer
				// nodes get a weight of 0 or less, which Lerp clamps to the default position.
				float r= 1-diff.magnitude/castleSquashRadius;
				
				r/= 1+Mathf.Abs(diff.z*0.5f);

				Vector3 defaultPos= BouncyGround.defaultNodePositions[node];
	
				// Positive offsets push nodes forward in z and negative ones push them back, each
				// by up to castleSquashAmt.
				if (springOffset >= 0)
				{
					Vector3 pos= defaultPos+ Vector3.forward * castleSquashAmt;
					
					node.localPosition= Vector3.Lerp(defaultPos, pos, r*springOffset);
				}
				else
				{
					Vector3 pos= defaultPos+ Vector3.back * castleSquashAmt;
					
					node.localPosition= Vector3.Lerp(defaultPos, pos, r*-springOffset);
				}
			}
		}
	}
}
