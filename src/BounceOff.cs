/*
 * Once Bounce is called, the Player component on this object is switched back on every late
 * update.
 */
using UnityEngine;

public class BounceOff : BounceObject {

    bool bouncingOff;
    Vector3 bouncePos;

	void LateUpdate () {
	    if(bouncingOff && GetComponent<Player>())
        {
            GetComponent<Player>().enabled = true;
        }
	}

    public void Bounce()
    {
        bouncingOff = true;
        bouncePos = transform.position;
    }
}
