/*
 * Runs a slow-motion tapping sequence against a target. Start registers the instance in the static
 * list all, moves the camera to a temporary target partway toward qtTarget and plays the player's
 * stance. Taps can come from a mouse click on the object, from TapAll, or from any click when
 * fullScreenInput is set. Each tap costs one hp, plays a sound, hit animations and an effect. The
 * last tap restores the camera, hides the renderers and fires the destruction effects and
 * callback. LateUpdate works in unscaled time: while active it eases time toward near-stop;
 * afterwards it eases time back, returns control and destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuicktimeEvent : MonoBehaviour
{
	public Player mainPlayer;
	public Transform qtTarget;
	public bool fullScreenInput;

    [Header("Animation")]
	public string leftAnim = "metarig|FlyKicktoStanceLeft";
	public string rightAnim = "metarig|FlyKicktoStanceRight";
    /// <summary>
    /// Remembered so the same attack clip is not picked twice in a row when another one is
    /// available.
    /// </summary>
    private string lastAttackAnim = null;
    /// <summary>
    /// Appended to the hit clip name and increased on every tap that does not finish the event. A
    /// hit name ending ".00" with values 0 and 1 gives clips ending ".000" and ".001", so the
    /// target needs one numbered clip per tap.
    /// </summary>
    public int animSeqNum = 0;
    [Header("Attack Animation")]
	public List<string> attackAnimationsLeft = new List<string>();
	public List<string> attackAnimationsRight = new List<string>();
    [Header("Hit Animation")]
	public string hitLeftAnim = "Armature|PinataSequenceHitLeft.00";
	public string hitRightAnim = "Armature|PinataSequenceHitRight.00";

	public List<AudioClip> sfx = new List<AudioClip>();
	public int hp = 1;
	public bool active = true;
	public Vector3 hitEffectOffset = new Vector3(0, 0.5f, 0.4f);
	public Vector3 destructionFXOffset = new Vector3(0, 0.5f, 0);
    public float zoomAmt = 0.45f;
	public bool scaleTime = true;
	public bool cameraMotion = true;

    private CinematicCamera cam;
    private Transform oldCameraTarget;

	private Animation targetAnimation;
    private int currentSFX;
    private string stanceAnim;
	private List<ParticleSystem> pfx = new List<ParticleSystem>();

	public GameObject hitEffect;
	public GameObject[] destructionFX;
	public bool scaleDestructionFX;
	public UnityEngine.Events.UnityEvent DestructionCallback;

    private float startTime;
	/// <summary>
	/// While positive, LateUpdate only counts it down in unscaled seconds and skips all other work.
	/// </summary>
	public float prestartDelay;
	/// <summary>
	/// Counts down in unscaled seconds; until it reaches zero, DoTap ignores taps.
	/// </summary>
	public float invulnTime;

    void Start () 
	{
        // sfxNum is static, so all events share one sound index, and it resets whenever an event
        // starts.
        sfxNum = 0;
        all.Add(this);

		targetAnimation = qtTarget.GetComponentInChildren<Animation>();

        if(qtTarget.GetComponent<Player>())
            qtTarget.GetComponent<Player>().squashAmt = 0;

        cam = Camera.main.GetComponent<CinematicCamera>();
        if (cam)
        {
            oldCameraTarget = cam.target;

            // A fresh empty object becomes the camera target, placed zoomAmt of the way toward the
            // target (45% at 0.45). The last tap destroys it and puts the old target back.
            cam.target = new GameObject().transform;
            cam.target.position = Vector3.Lerp(oldCameraTarget.position, qtTarget.position, zoomAmt);
        }

        startTime = Time.unscaledTime;

        if (mainPlayer != null)
        {
            stanceAnim = mainPlayer.transform.position.x > qtTarget.position.x ? rightAnim : leftAnim;
            mainPlayer.anim.Play(stanceAnim);
        }
    }

    void OnDestroy()
    {
        if (all.Contains(this))
        {
            all.Remove(this);
        }
    }

    /// <summary>
    /// Taps every registered event that still has hp. Returns true whenever any event is
    /// registered, even if none of them had hp left.
    /// </summary>
    public static bool TapAll()
    {
        bool activeTappable = all.Count > 0;

        foreach(var q in all)
        {
            if(q.hp > 0)
                q.DoTap();
        }

        return activeTappable;
    }

    void OnMouseDown()
    {
        // A quicktime still switched off (a boss not yet bounced) takes no taps.
        if(hp > 0 && enabled)
            DoTap();
    }

    static int sfxNum = 0;

    public void DoTap()
    {
		if(invulnTime > 0)
			return;
		
		// Animations are sped up by 1 / timeScale so they play at normal speed in slow motion; at
		// a time scale of 0.01 the speed is 100.
		var invScaleTime = 1f / Time.timeScale;

		if(cameraMotion)
		{
			// Each tap narrows the field of view by 1.9% and rolls the camera by a random angle
			// within ±3.2 degrees.
			cam.GetComponent<Camera>().fieldOfView =  cam.GetComponent<Camera>().fieldOfView * 0.981f;
        	cam.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(-3.2f,3.2f));
		}
		    
        hp--;

        startTime = Time.unscaledTime;

        UIManager.HideQuicktimeTapUI();

		if(sfx.Count > 0)
		{
			// Clamped so later taps repeat the last clip: with three clips, the fourth tap and
			// every tap after it play sfx[2].
			if (sfxNum >= sfx.Count)
                sfxNum = sfx.Count - 1;
			
            GameManager.main.audioSource.GetComponent<AudioSource>().PlayOneShot(sfx[sfxNum]);
            sfxNum++;
		}

        if(hp <= 0)
        {
            active = false;

            // Last tap: the temporary camera target is destroyed before the old one is restored.
            Destroy(cam.target.gameObject);
            cam.target = oldCameraTarget;

			foreach(var r in GetComponentsInChildren<Renderer>())
				r.enabled = false;

            if (mainPlayer != null && !mainPlayer.dead)
            {
                mainPlayer.anim.Stop();
                mainPlayer.anim.Play("BaseIdleAnimation");

                mainPlayer.anim.Sample();
                // controlSystem is set to 999 here and back to 0 once the time scale recovers in
                // LateUpdate.
                mainPlayer.controlSystem = 999;
                mainPlayer.enabled = true;
			}
			
			foreach(var p in pfx)
			{
				if(p != null)
					p.Play(true);
			}

			foreach(var dfx in destructionFX)
			{
				var boom = GameObject.Instantiate(dfx, transform.position + destructionFXOffset, Quaternion.identity);
				boom.transform.parent = transform;
				if(scaleDestructionFX)
					boom.transform.localScale = Vector3.one;
				boom.transform.SetLayer(5);
			}
			if(DestructionCallback != null)
				DestructionCallback.Invoke();
        }
        else
        {
			string currentAttackAnimation;

			float playerX = 0;
			if (mainPlayer)
				playerX = mainPlayer.transform.position.x;
			else
				playerX = Input.mousePosition.x - Screen.width * 0.5f;

			List<string> animationList = new List<string>();

			if(playerX > qtTarget.position.x)
            {
				animationList.AddRange(attackAnimationsRight);

				var currentHitAnim = hitRightAnim + animSeqNum;    
                animSeqNum++;    
                
                targetAnimation[currentHitAnim].speed = invScaleTime;
                targetAnimation.Play(currentHitAnim);
            }
            else
            {
				animationList.AddRange(attackAnimationsLeft);

				var currentHitAnim = hitLeftAnim + animSeqNum;                    
                animSeqNum++;    
                
                targetAnimation[currentHitAnim].speed = invScaleTime;
				targetAnimation.Play(currentHitAnim);
			}

			if (mainPlayer != null && !mainPlayer.dead)
			{
				// Runs only when at least one clip exists on the player. Missing clips are
				// filtered out, the last-used clip is dropped if more than one remains, and one of
				// the rest is picked at random.
				if(animationList.Exists(a => mainPlayer.anim[a] != null))
				{
					foreach(var a in animationList.ToArray())
					{
						if(mainPlayer.anim[a] == null)
						{
							animationList.Remove(a);
						}
					}

					if(animationList.Count > 1 && lastAttackAnim != null && animationList.Contains(lastAttackAnim))
						animationList.Remove(lastAttackAnim);

					currentAttackAnimation = animationList[Random.Range(0, animationList.Count)];
					lastAttackAnim = currentAttackAnimation;
					

					// Playing on layer 1 with StopSameLayer replaces only the previous attack and
					// leaves the base-layer stance running.
					mainPlayer.anim[currentAttackAnimation].layer = 1;
					mainPlayer.anim[currentAttackAnimation].time = 0;
					mainPlayer.anim[currentAttackAnimation].speed = invScaleTime;
					mainPlayer.anim.Play(currentAttackAnimation, PlayMode.StopSameLayer);

				}
			}
			
		    var fx = GameObject.Instantiate(hitEffect, transform.position + hitEffectOffset, transform.rotation);
			if(gameObject.layer == 5)
				fx.transform.SetLayer(5);
			// Particle systems are kept so LateUpdate can advance them in unscaled time and the
			// last tap can replay them.
			pfx.AddRange(fx.GetComponentsInChildren<ParticleSystem>());
                 
        }
    }
	
	public static List<QuicktimeEvent> all = new List<QuicktimeEvent>();

    void LateUpdate() {

		if(invulnTime > 0)
			invulnTime -= Time.unscaledDeltaTime;

		if(prestartDelay > 0)
		{
			prestartDelay -= Time.unscaledDeltaTime;
			return;
		}

        if (active)
        {
			// Eases toward a near-stop of 0.01 at a rate tied to real frame time, so the slowdown
			// is the same whatever the current scale.
			if(scaleTime)
				GameManager.timeScale = Mathf.Lerp(GameManager.timeScale, 0.01f, Time.unscaledDeltaTime * 1.75f);


            // Recomputed every frame because the original target may still be moving.
            cam.target.position = oldCameraTarget.position * (1 - zoomAmt) + qtTarget.position * zoomAmt;
            var p = qtTarget.GetComponent<Player>();
			Transform pOrientation = transform;
			if(p)
            {
                p.bodyNode.transform.localScale = Vector3.Lerp(p.bodyNode.transform.localScale, Vector3.one, Time.unscaledDeltaTime * 2);
                pOrientation = p.pivotNode.transform;
                pOrientation.rotation = Quaternion.Lerp(pOrientation.rotation, Quaternion.identity, Time.unscaledDeltaTime * 5);
            }

			if (mainPlayer != null && !mainPlayer.dead)
			{
				// startTime resets on each tap, so the tap prompt appears after three real seconds
				// without a tap.
				if(Time.unscaledTime - startTime > 3)
					UIManager.ShowQuicktimeTapUI(new Vector3(0, -120, -110));

				// Half of real-time speed, whatever the current time scale.
				mainPlayer.anim[stanceAnim].speed = 0.5f / Time.timeScale; 

				mainPlayer.bodyNode.transform.localScale = Vector3.Lerp(mainPlayer.bodyNode.transform.localScale, Vector3.one, Time.unscaledDeltaTime);
				mainPlayer.pivotNode.transform.rotation = Quaternion.Lerp(mainPlayer.pivotNode.transform.rotation, Quaternion.identity, Time.unscaledDeltaTime * 4);

				// Pulls the player to a point 1.4 units beside the target on the side it is
				// already on and 0.5 units up, at 20 units per real second.
				if(mainPlayer.transform.position.x > qtTarget.position.x)
                {
                    var localTarget = qtTarget.position +  new Vector3(1.4f, 0.5f, 0f);
                    mainPlayer.transform.position = Vector3.MoveTowards(mainPlayer.transform.position, localTarget, Time.unscaledDeltaTime * 20);
                }
				else
                {
					var localTarget = qtTarget.position +  new Vector3(-1.4f, 0.5f, 0f);
                    mainPlayer.transform.position = Vector3.MoveTowards(mainPlayer.transform.position, localTarget, Time.unscaledDeltaTime * 20);
                }
			}

			if(scaleTime)
			{
				foreach(var FX in pfx)
				{
					if(FX != null)
						FX.Simulate(Time.unscaledDeltaTime * 0.25f, true, false);
				}
			}

            // Counts a click here only when InputHandler has not already registered the mouse as
            // down.
            if (!InputHandler.mouseDown && fullScreenInput && Input.GetMouseButtonDown(0))
            {
                DoTap();
            }
        }
        else if(scaleTime)
        {
			// Lerp alone slows down as it gets closer, so MoveTowards adds at least one unit per
			// real second. Within 0.05 of the initial scale it snaps, hands control back and
			// destroys the object.
			GameManager.timeScale = Mathf.Lerp(GameManager.timeScale, UIManager.initialTimeScale, Time.unscaledDeltaTime * 1.5f);
			GameManager.timeScale = Mathf.MoveTowards(GameManager.timeScale, UIManager.initialTimeScale, Time.unscaledDeltaTime * 1);
            
            if(GameManager.timeScale > UIManager.initialTimeScale - 0.05f)
			{
				GameManager.timeScale = UIManager.initialTimeScale;
				if(mainPlayer != null && !mainPlayer.dead)
				{
					mainPlayer.controlSystem = 0;
					mainPlayer.inQuicktimeEvent = false;
				}
                Destroy(gameObject, 0.1f);
            }
        }



    }

}
