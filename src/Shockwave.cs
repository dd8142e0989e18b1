/*
 * Moves a charging hazard along the ground and handles what it hits. Awake turns the local
 * velocity into world space; LateUpdate then switches between an active phase, while timeRemaining
 * is above zero, and an idle phase that ramps up the glow. In the active phase the hazard moves,
 * is kept inside the arena width, and checks each eligible Player. A type 1 wave bounces grounded
 * players it sweeps past; any other type lunges at a player ahead of it and carries them off on
 * tackleNode. A single-use wave is destroyed when its time runs out, while a repeating one
 * reverses its velocity every chargeFrequency seconds.
 */
using UnityEngine;

class Shockwave : MonoBehaviour {
	/// <summary>
	/// Set in local space; Awake rotates it into world space, and each recharge negates it.
	/// </summary>
	public Vector3 velocity;
	public float duration;
	public float initialDelay;
	public Renderer glow;
	public GameObject chargeEffect;
	public float jumpRadius;
	public Transform tackleNode;
	public Animation anim;
	public bool dead;
	public float bounceDistance = 1f;
	public bool destroyOnCompletion = true;
	public float chargeFrequency = 2f;
	public bool bounceAIs = true;
	public int type;
	float lastChargeTime;
	float timeRemaining;
	Vector3 jumpVelocity = Vector3.zero;
	Player jumpTarget;
	Player tacklePlayer;
	Vector3 lastPos = Vector3.zero;

	// Use this for initialization
	void Awake() {
		velocity = transform.rotation * velocity;
		lastPos = transform.position;
		// A single-use wave runs for duration and is then destroyed. A repeating wave first moves
		// for initialDelay, and lastChargeTime is set ahead so the first recharge comes
		// chargeFrequency seconds after that delay ends.
		if(destroyOnCompletion) {
			timeRemaining = duration;
		} else {
			timeRemaining = initialDelay;
			lastChargeTime = Time.time + initialDelay;
		}
	}
	
	// Update is called once per frame
	void LateUpdate() {
		if(!destroyOnCompletion) {
			// A recharge clears both targets, so every pass starts with no lunge or tackle.
			if(Time.time - lastChargeTime > chargeFrequency) {
				lastChargeTime = Time.time;
				timeRemaining = duration;
				velocity = -velocity;
				jumpTarget = null;
				tacklePlayer = null;
			}
		}
		// A wave spawned in the air sinks at 6 units per second and is clamped to the ground
		// height.
		if(transform.position.y > BouncyCastle.main.groundHeight) {
			Vector3 wantedPos = transform.position;
			wantedPos.y -= 6f * Time.deltaTime;
			transform.position = wantedPos;
			if(transform.position.y < BouncyCastle.main.groundHeight) {
				transform.position = new Vector3(transform.position.x, BouncyCastle.main.groundHeight, transform.position.z);
			}
		}
		if(timeRemaining > 0) {
			if(glow) {
				glow.material.color = Color.Lerp(glow.material.color, new Color(0,0,0,0), Time.deltaTime * 15f);
			}

			// Gravity of 25 acts on the lunge: a lunge starting at 12.5 upward peaks after 0.5 s
			// and lands after about 1 s, when the ground clamp below zeroes it.
			jumpVelocity.y -= Time.deltaTime * 25f;
			transform.position += (velocity + jumpVelocity) * Time.deltaTime;

			if(transform.position.y < BouncyCastle.main.groundHeight) {
				jumpVelocity = Vector3.zero;
				transform.position = new Vector3(transform.position.x, BouncyCastle.main.groundHeight, transform.position.z);
			}

			// widthLimit.x and widthLimit.y serve as the minimum and maximum x, with a 0.7 margin.
			// Touching a wall leaves at most 0.4 s of movement.
			if(transform.position.x < BouncyCastle.main.widthLimit.x + 0.7f) {
				if(timeRemaining > 0.4f) {
					timeRemaining = 0.4f;
				}
				transform.position = new Vector3(BouncyCastle.main.widthLimit.x + 0.7f, transform.position.y, transform.position.z);
			} else if(transform.position.x > BouncyCastle.main.widthLimit.y - 0.7f) {
				if(timeRemaining > 0.4f) {
					timeRemaining = 0.4f;
				}
				transform.position = new Vector3(BouncyCastle.main.widthLimit.y - 0.7f, transform.position.y, transform.position.z);
			}
			foreach(Player player in Player.all) {
				if(player == Player.boss) {
					continue;
				}
				if(!bounceAIs && !player.isPlayer) {
					continue;
				}
				if(!player.enabled) {
					continue;
				}

				
					if(type == 1) {
						Vector3 wantedPos = transform.position;
						// The swept x-range reaches from the current position back to 1.5 units
						// behind the last position. For example, lastPos.x 0 and a current x of 1
						// give a range from -1.5 to 1. Players below ground height plus 0.2 inside
						// that range are bounced.
						Vector3 lineDir = (wantedPos - lastPos).normalized * 1.5f;

						float minX = Mathf.Min(wantedPos.x,lastPos.x - lineDir.x);
						float maxX = Mathf.Max(wantedPos.x,lastPos.x - lineDir.x);
						if(player.transform.position.x > minX && player.transform.position.x < maxX) {
							if(player.transform.position.y < BouncyCastle.main.groundHeight + 0.2f) {
								player.BouncePlayer(player, 1f, true, 1);
							}
						}
					} else if(tacklePlayer == null) {
						// A negative dot product puts the player ahead along the velocity. The
						// angle test narrows this to a 65° cone ahead, within jumpRadius.
						if(Vector3.Distance(transform.position, player.transform.position) < jumpRadius && Vector3.Dot(velocity, transform.position - player.transform.position) < 0 && Vector3.Angle(-velocity, transform.position - player.transform.position) < 65f) {
							if(anim) {
								anim.CrossFade("metarig|Lunge", 0.01f);
							}
							jumpTarget = player;
							jumpVelocity = new Vector3(0f, 12.5f, 0f);
						}
						if(jumpTarget != null) {
							// Contact within bounceDistance kills the target and parents it to
							// tackleNode, where it is carried from then on.
							if(Vector3.Distance(transform.position, jumpTarget.transform.position) < bounceDistance) {
								jumpTarget.dead = true;
								jumpTarget.motionEnabled = false;
								jumpTarget.Reset();
								tacklePlayer = jumpTarget;
								tacklePlayer.transform.parent = tackleNode;
								jumpTarget = null;
								// Tackling the player ends the round, and the huge chargeFrequency
								// keeps any further charge from starting.
								if(tacklePlayer.isPlayer)
									UIManager.GameOver("Charged");
								chargeFrequency = 999999f;
							}
						}
					}
				
			}
			lastPos = transform.position;
		} else {
			if(glow) {
				// amtPct is the fraction of the charge interval already passed. Alpha climbs
				// linearly with it and, past 0.9, oscillates quickly through the cosine to warn
				// that a charge is coming.
				float amtPct = (Time.time - lastChargeTime) / chargeFrequency;
				if(amtPct > 0.9f) {
					glow.material.color = new Color(1f, 0f, 0f, amtPct * Mathf.Cos((amtPct - 0.9f) * 200));
				} else {
					glow.material.color = new Color(1f, 0f, 0f, amtPct);
				}
			}
		}

		if(tacklePlayer && tackleNode) {
			// Each frame the tackled player's scale, position and rotation are eased toward
			// tackleNode.
			tacklePlayer.transform.localScale = Vector3.Lerp(tacklePlayer.transform.localScale, Vector3.one, Time.deltaTime * 20f);
			tacklePlayer.transform.position = Vector3.Lerp(tacklePlayer.transform.position, tackleNode.position, Time.deltaTime * 18f);
			tacklePlayer.transform.rotation = Quaternion.Lerp(tacklePlayer.transform.rotation, tackleNode.rotation, Time.deltaTime * 20f);
		}

		if(timeRemaining > 0) {
			timeRemaining -= Time.deltaTime;
			// When a tackle is held, the phase ends without the PrepareToCharge animation and
			// without destroying or turning the wave.
			if(timeRemaining <= 0 && tacklePlayer == null) {
				if(anim) {
					anim.CrossFade("metarig|PrepareToCharge", 0.1f);
				}
				if(destroyOnCompletion) {
					Destroy(gameObject);
				} else {
					transform.rotation = Quaternion.Inverse(transform.rotation);
				}
			}
		}
	}
}
