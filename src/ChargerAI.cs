/*
 * Moves an object along a fixed velocity in bursts, bouncing nearby players and clamping x to half
 * a unit inside the castle's width limits. With destroyOnCompletion, the object charges once for
 * duration seconds and is then destroyed. Otherwise it charges every chargeFrequency seconds,
 * reversing velocity each time; a Player on the same object is disabled during the charge and
 * reset afterwards. A glow fades out during a charge and ramps up in red between charges,
 * flickering near the end.
 */
using UnityEngine;

class ChargerAI : MonoBehaviour {
    public float chargeFrequency = 2.0f;
    public float bounceDistance = 1.0f;
    public Vector3 velocity;
    public float duration;
    public bool destroyOnCompletion = true;
    private float lastChargeTime;
    private float timeRemaining;

    public float initialDelay;

    public Renderer glow;
    public bool bounceAIs = true;

    public GameObject chargeEffect;

    void Awake() {
        // The inspector velocity is local; it is turned into world space once here.
        velocity = transform.rotation * velocity;
        if ( destroyOnCompletion ) {
            timeRemaining = duration;
        } else {
            timeRemaining = initialDelay;
            // The first repeating charge fires chargeFrequency after initialDelay, e.g. delay 1
            // and frequency 2 give a charge 3 seconds after Awake.
            lastChargeTime = Time.time + initialDelay;
        }
    }

    void LateUpdate() {
        if ( !destroyOnCompletion && Time.time - lastChargeTime > chargeFrequency ) {
            if ( GetComponent<Player>() ) {
                // A dead Player on this object stops the charger for good.
                if ( GetComponent<Player>().dead ) {
                    enabled = false;
                    return;
                }
                GetComponent<Player>().enabled = false;
                if ( chargeEffect ) chargeEffect.SetActive( true );
            }
            lastChargeTime = Time.time;
            timeRemaining = duration;
            // Each charge flips velocity, so successive charges alternate direction.
            velocity = -velocity;
        }

        //flash out
        if ( timeRemaining > 0 ) {
            if ( glow )
                glow.material.color = Color.Lerp( glow.material.color, new Color( 0, 0, 0, 0 ), Time.deltaTime * 15.0f );
        } else {
            if ( glow ) {
                // amt is the fraction of the wait elapsed and becomes the red alpha, e.g. 0.5
                // halfway; past 0.9 a fast cosine makes it flicker.
                float amt = ( Time.time - lastChargeTime ) / chargeFrequency;
                if ( amt > 0.9f )
                    glow.material.color = new Color( 1, 0.0f, 0.0f, amt * Mathf.Cos( ( amt - 0.9f ) * 200 ) );
                else
                    glow.material.color = new Color( 1, 0.0f, 0.0f, amt );
            }
        }

        if ( timeRemaining > 0 ) {
            transform.position = transform.position + velocity * Time.deltaTime;

            // The x position is kept half a unit inside the castle's width limits.
            if ( transform.position.x < BouncyCastle.main.widthLimit.x + 0.5f ) {
                transform.position = new Vector3( BouncyCastle.main.widthLimit.x + 0.5f, transform.position.y, transform.position.z );
            } else if ( transform.position.x > BouncyCastle.main.widthLimit.y - 0.5f ) {
                transform.position = new Vector3( BouncyCastle.main.widthLimit.y - 0.5f, transform.position.y, transform.position.z );
            }

            foreach ( Player p in Player.all ) {
                // The boss is never bounced, and non-player characters only when bounceAIs is set.
                if ( p == Player.boss ) continue;
                if ( !bounceAIs && !p.isPlayer ) continue;
                if ( Vector3.Distance( transform.position, p.transform.position ) < bounceDistance )
                    p.BouncePlayer( p, 1.0f );
            }
        }

        if ( timeRemaining > 0 ) {
            timeRemaining -= Time.deltaTime;
            // At the end of a charge, a Player on this object is re-enabled and reset; a one-shot
            // charger is destroyed, while a repeating one inverts its rotation.
            if ( timeRemaining <= 0 ) {
                if ( GetComponent<Player>() ) {
                    if ( chargeEffect ) chargeEffect.SetActive( false );
                    GetComponent<Player>().enabled = true;
                    GetComponent<Player>().Reset();
                }
                if ( destroyOnCompletion ) Destroy( gameObject );
                else transform.rotation = Quaternion.Inverse( transform.rotation );
            }
        }


    }
}
