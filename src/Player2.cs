/*
 * Handles one player's side of a two-player castle game. On Start it falls back to its own
 * transform for the body and pivot nodes and registers its player ID with UIManager. Scoring goes
 * through UIManager and switches a boss battle on and off. Tap detection splits the screen into
 * left and right halves by player ID. The castle deformation works on BouncyCastle ground nodes:
 * UpdateBounceNodes must run first to fill bounceNodes and bouncePos, which SquashCastle and
 * UpdateSpringing then read to push nearby nodes toward or away from their default positions.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player2 : MonoBehaviour {

    public int playerID;
    public Transform bodyNode;
    public Transform pivotNode;

    Vector3 velocity = Vector3.zero;

    // Use this for initialization
    void Start () {
        if (bodyNode == null)
            bodyNode = transform;
        if (pivotNode == null)
            pivotNode = transform;


        UIManager.EnablePlayer(playerID);
    }

    /// <summary>
    /// When AddToScore returns true, the battle state flips. Outside a boss battle this spawns a
    /// boss and sets the progress maximum to 5; inside one it sets 10 and ends the battle. The
    /// third argument is true outside boss battles, but inside one it is true only for boss hits.
    /// </summary>
    void AddScore(int scoreAmt = 1, bool isBoss = false)
    {
        if(UIManager.AddToScore(scoreAmt, playerID, !UIManager.InBossBattle || isBoss))
        {
            if (!UIManager.InBossBattle)
            {
                GameManager.SpawnBoss();
                UIManager.SetMaxProgress(5);
                UIManager.InBossBattle = true;
            }
            else
            {
                UIManager.SetMaxProgress(10);
                UIManager.InBossBattle = false;
            }
        }
    }

    /// <summary>
    /// Player 1 owns the left half and player 2 the right. On a screen 1080 wide, x 539.9 counts
    /// for player 1 and x 540 for player 2; any other ID never matches.
    /// </summary>
    bool CheckTap(Vector2 pos)
    {
        if (playerID == 1 && pos.x < Screen.width * 0.5f)
            return true;

        if (playerID == 2 && pos.x >= Screen.width * 0.5f)
            return true;

        return false;
    }

	/// <summary>
	/// An ID of zero or less reads the shared mouse flag. Positive IDs look only at touches that
	/// began this frame, on their own half of the screen.
	/// </summary>
	bool IsTapping()
    {
        if (playerID <= 0)
        {
            if (InputHandler.mouseDown) return true;
        }
        else
        {
            foreach (var t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    if (CheckTap(t.position))
                        return true;
                }
            }
        }
        return false;
    }

    public float bounceDuration = 0.5f;
    public float springDuration = 0.9f;

    public float springAmt = 0.8f;
    bool springing;
    float springTime;

	public float castleSquashAmt = 1.0f;
    public float castleSquashRadius = 3.0f;
    List<Transform> bounceNodes = new List<Transform>();
    Vector3 bouncePos;

    // Update is called once per frame
    void Update () 
    {
        UpdateMotion();
        UpdateSpringing();
	}

	/// <summary>
	/// Takes a snapshot of the current position and of the ground nodes closer than
	/// castleSquashRadius. Later squash and spring passes measure from this snapshot, not from
	/// where the player is now.
	/// </summary>
	void UpdateBounceNodes()
    {
        bounceNodes.Clear();

        bouncePos = transform.position;
        foreach (var t in BouncyCastle.main.groundNodes)
        {
            if ((t.position - bouncePos).magnitude < castleSquashRadius)
                bounceNodes.Add(t);
        }
    }

	void SquashCastle(float bounceAmt, float squashRadius)
	{
		BouncyCastle.main.Bounce(bounceAmt * 0.075f);
		foreach(var n in bounceNodes)
		{
			Vector3 v = (n.position - bouncePos);
			// Linear falloff from 1 at the centre to 0 at squashRadius. With a radius of 3, a node
			// 1.5 away gets 0.5; a z offset of 2 then divides that by 2, giving 0.25.
			float scaleAmt = 1 - v.magnitude / squashRadius;
			//scale back since castle is far away from this player
			scaleAmt /= 1 + Mathf.Abs(v.z * 0.5f);
			Vector3 defaultPosition = BouncyCastle.main.defaultNodePositions[n];
			Vector3 squashPosition = defaultPosition + Vector3.back * castleSquashAmt;
			// With bounceAmt 1 and a scale of 0.25, the node moves a quarter of castleSquashAmt
			// back from its default position.
			n.localPosition = Vector3.Lerp(defaultPosition, squashPosition, scaleAmt * bounceAmt);
		}
	}

    void UpdateMotion()
    {
        
    }

    /// <summary>
    /// Runs a decaying sine over springDuration: springAmt * sin(2π t1) / (5 t1 + 1). At t1 = 0.25
    /// with springAmt 0.8 this gives 0.8 / 2.25 ≈ 0.356. The value is then scaled by |velocity.y| *
    /// |t2| / 3, which keeps its sign. Positive values push nodes forward and negative values push
    /// them back.
    /// </summary>
    void UpdateSpringing()
    {
		if (springing) 
		{
			springTime += Time.deltaTime;
			if (springTime > springDuration) 
			{
				springing = false;
				// Clamping makes the last frame use t1 = 1, where the sine is zero, so the nodes
				// settle at their default positions.
				springTime = springDuration;
			}

			float t1 = springTime / springDuration;
			float t2 = springAmt * Mathf.Sin(t1 * Mathf.PI * 2) / (t1 * 5 + 1);
			t2 *= Mathf.Abs (velocity.y) * Mathf.Abs (t2) / 3;

			foreach (var n in bounceNodes) 
			{
				Vector3 v = (n.position - bouncePos);
				float scaleAmt = 1 - v.magnitude / castleSquashRadius;
				//scale back since castle is far away from this player
				scaleAmt /= 1 + Mathf.Abs(v.z * 0.5f);
				Vector3 defaultPosition = BouncyCastle.main.defaultNodePositions[n];
				if (t2 >= 0) 
				{
					Vector3 squashPosition = defaultPosition + Vector3.forward * castleSquashAmt;
					n.localPosition = Vector3.Lerp (defaultPosition, squashPosition, scaleAmt * t2);
				} 
				else 
				{
					Vector3 squashPosition = defaultPosition + Vector3.back * castleSquashAmt;
					n.localPosition = Vector3.Lerp (defaultPosition, squashPosition, scaleAmt * -t2);
				}
			}
		}
    }
}
