/*
 * Moves the projectile by hand in FixedUpdate under constant gravity. Velocity starts along
 * forward only when a main player exists; a collision with layer 11 bounces that main player.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private Vector3 velocity;
    public float speed = 2;
    public float gravity = 0.1f;


    // Use this for initialization
    void Start () 
    {
        if(Player.mainPlayer)
            velocity = transform.forward * speed;
	}

    void FixedUpdate()
    {
        transform.position += velocity * Time.fixedDeltaTime;
        velocity.y -= gravity * Time.fixedDeltaTime;
    }

    void OnCollisionEnter(Collision c)
    {
        if (c.gameObject.layer == 11) 
        {
            Player.mainPlayer.BouncePlayer(Player.mainPlayer, 1, true, 1, false);
        }
    }
}
