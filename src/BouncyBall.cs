/*
 * Lets a player ride a ball that is itself a Player with a DangerObject. Attach locks the rider's
 * Player and blends the rider toward the ball each Update. Within 0.1 units, DoAttachRider parents
 * the ball under the rider's pivot, switches the rider to the ball jump animation and a higher
 * bounce power, and disables the ball's own Player and DangerObject. Detach restores the defaults
 * and runs on SideSlam or when the ball is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class BouncyBall : MonoBehaviour {

    Player rider;
    bool blendingRider;

	// Update is called once per frame
	public void Update ()
    {
        if(blendingRider)
        {
            // The target is the rider position that puts its pivot node on the ball's centre.
            Vector3 pos = transform.position - (rider.pivotNode.transform.position - rider.transform.position);

            // The rider moves at 9.5 units per second, so a 1.9 unit gap closes in about 0.2 s.
            rider.transform.position = Vector3.MoveTowards(rider.transform.position, pos, Time.deltaTime * 9.5f);

            if(Vector3.Distance(rider.transform.position, pos) <= 0.1f)
            {
                DoAttachRider();
            }
        }
	}

    void OnDestroy()
    {
        if (rider != null)
            Detach(rider);
    }

    void DoAttachRider()
    {

        rider.GetComponent<Player>().enabled = true;
        rider.jumpAnims2.Clear();
        rider.jumpAnims2.Add("metarig|BouncyBall");

        transform.parent = rider.pivotNode.transform;
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(0, -1.25f, 0);
        transform.localRotation = Quaternion.identity;

        // Bounce power is 1.85 here and 1.4 after Detach. Horizontal speed is forced to 0.7,
        // keeping its sign.
        rider.bouncePower = 1.85f;

        rider.velocity = new Vector3(Mathf.Sign(rider.velocity.x) * 0.7f, rider.velocity.y, rider.velocity.z);
        rider.attachemnts.Add(gameObject);

        GetComponent<DangerObject>().enabled = false;

        Player p = GetComponent<Player>();
        p.enabled = false;
        p.Reset();
        p.pivotNode.transform.localScale = Vector3.one;
        p.pivotNode.transform.localRotation = Quaternion.identity;

        // The ball's Player is moved to the front of Player.all, and any earlier entry is removed,
        // so it is listed once.
        if (Player.all.Contains(p))
            Player.all.Remove(p);
        Player.all.Insert(0, p);

        blendingRider = false;
    }
    
    public void Attach(Player p)
    {
        // Refuses a second rider, a dead, hidden or boss rider, a rider that is itself a ball, and
        // a dead ball.
        if (this.rider != null || p.dead || p.hideWhileFalling || p.isBoss || p.GetComponent<BouncyBall>() != null || GetComponent<Player>().dead)
            return;

        this.rider = p;

        rider.GetComponent<Player>().enabled = false;

        blendingRider = true;
        
        if (rider.anim2 != null)
            rider.anim2.Play("metarig|JumpOntoBouncyBall");
        else
            print(rider.gameObject.name);

        // A rider already on the ball attaches at once instead of waiting for Update.
        if (Vector3.Distance(rider.transform.position, transform.position) <= 0.1f)
        {
            DoAttachRider();
        }
    }

    public void Detach(Player p)
    {
        blendingRider = false;

        if (p != null)
        {
            p.jumpAnims2.Clear();
            p.jumpAnims2.Add("Jump1");
            p.jumpAnims2.Add("Jump2");
            p.bouncePower = 1.4f;
        }

        Player anPlayer = GetComponent<Player>();
        if (anPlayer)
            anPlayer.enabled = true;

        DangerObject dg = GetComponent<DangerObject>();
        dg.enabled = true;
        
        if (rider)
        {
            transform.parent = null;
            rider.transform.localScale = Vector3.one;
            if (rider != null)
                rider.GetComponent<Player>().enabled = true;
            rider = null;
        }
    }

    public void SideSlam()
    {
        Detach(rider);
    }
}
