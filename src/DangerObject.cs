/*
 * Hazard block that reacts when a Player collider hits it. On Start it may swap itself for an
 * explosive prefab after a distance-weighted roll, joins the static list and ensures it has a
 * collider. DoCollision either shows a touch effect or marks the block dead, pivots it under a
 * BlockRoot and redirects the player. LateUpdate then ripples the hit into neighbours, squashes
 * the block, flings it under gravity, and bends and springs back its nodes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class DangerObject : MonoBehaviour {

    /// <summary>
    /// Registry read by the ripple in LateUpdate. Start adds a block only when addToDangerList is
    /// set, and OnDestroy removes it.
    /// </summary>
    public static List<DangerObject> all = new List<DangerObject>();

    /// <summary>
    /// Explosive roll: the chance is 0.5 plus 0.0002 per unit beyond referenceDistance + 80. At
    /// 1000 units past that point it is 0.7, and from 2500 units past it the roll always succeeds.
    /// </summary>
    static float explosiveChance = 0.5f;
    static float minExplosiveDistance = 80;
    static float explosiveDistanceModifier = 0.0002f;

    Vector3 bounceVelocity;
    
    public Player ignorePlayer;

    Vector3 lastPos;

    public GameObject killEffect;
    public GameObject explosionEffect;

    public GameObject touchAIEffect;
    public GameObject touchPlayerEffect;
    public bool explodeOnTouch;
    public bool noRipple;
    public bool showCloseCall = true;
    float lastCloseCallTime;

    public Player playerRef;

    public bool attachToAI;

    public bool addToDangerList = true;
    public List<GameObject> extraTouchEffects = new List<GameObject>();

    new Collider collider;
    Vector3 collisionNormal;
    [HideInInspector]
    public Vector3 collisionPoint;

    /// <summary>
    /// True from StartBounce until a squash-only block recovers; it drives the squash and the
    /// flight in LateUpdate.
    /// </summary>
    bool dead;
    float deadTime;
    /// <summary>
    /// Made once by CreateRootTransform. Scaling and rotating it moves the block about the pivot
    /// StartBounce chooses.
    /// </summary>
    Transform rootTransform;
    bool knockedNearby;
    

    public GameObject explosivePrefab;
    public bool explosive;
    public List<AudioClip> explodeSFX = new List<AudioClip>();
    public List<AudioClip> hitSFX = new List<AudioClip>();

    /// <summary>
    /// Set for blocks hit by non-player Players, which squash in place and then become hittable
    /// again instead of flying.
    /// </summary>
    bool squashOnly;

    /// <summary>
    /// Objects that already got a touch effect, so each one gets it only once.
    /// </summary>
    List<GameObject> touchedObjects = new List<GameObject>();

    public List<Transform> nodes = new List<Transform>();
    Dictionary<Transform, Vector3> defaultNodePositions = new Dictionary<Transform, Vector3>();
    /// <summary>
    /// Nodes bent by a bounce that still have to spring back to their defaults.
    /// </summary>
    List<Transform> spriningingNodes = new List<Transform>();


    Dictionary<Player, Vector3> bouncePosition = new Dictionary<Player, Vector3>();
    /// <summary>
    /// Seconds of bend left for each player, starting at bounceTime and counted down in LateUpdate.
    /// </summary>
    Dictionary<Player, float> bouncingPlayers = new Dictionary<Player, float>();
    float bounceTime = 0.08f;

    public Vector3 velocity = new Vector3(20, 11.5f, -1);
    public Vector2 spinSpeedRange = new Vector2(800, 1000);
    float spinSpeed = -900;
    public float gravity = 40;

    /// <summary>
    /// False when a hit lands on a side edge, which makes Squash compress along x instead of y.
    /// </summary>
    bool scaleY = true;
    /// <summary>
    /// A negative value means no tilt. Otherwise it counts from 0 to 1 at twice real time, which
    /// takes about half a second.
    /// </summary>
    float tiltTime = -1;
    Quaternion baseRotation = Quaternion.identity;

    public int tutorialObjectID = -1;

	// Use this for initialization
	void Start ()
    {
        if (GetComponent<Renderer>())
            gameObject.AddComponent<CastleMaterial>();

        float dist = minExplosiveDistance + UIManager.main.referenceDistance;
        if(explosivePrefab != null && transform.position.x > dist)
        {
            // During the tutorial the roll only happens from tutorial state 20 onward.
            if(!UIManager.TutorialEnabled || Tutorial.State >= 20)
                explosive = Random.Range (0f, 1f) < explosiveChance + explosiveDistanceModifier * (transform.position.x - dist);
        }

        if(explosive && explosivePrefab != null)
        {
            // Climbs through parents named Piece or Cylinder, so the whole assembled block is
            // replaced at the same parent, position and rotation.
            Transform topParent = transform;
            while (topParent.parent.name.StartsWith("Piece") || topParent.parent.name.StartsWith("Cylinder"))
                topParent = topParent.parent;
            
            GameObject exp = Instantiate(explosivePrefab);
            exp.transform.parent = topParent.parent;
            exp.transform.position = topParent.position;
            exp.transform.rotation = topParent.rotation; ;
            exp.GetComponentInChildren<DangerObject>().explosive = true;

            Destroy(topParent.gameObject);
        }   

        lastPos = transform.position;
        baseRotation = transform.rotation;

        spinSpeed = -Random.Range(spinSpeedRange.x, spinSpeedRange.y);

        foreach (Transform n in nodes)
        {
            defaultNodePositions[n] = n.position;
        }

        playerRef = GetComponentInParent<Player>();

        if (addToDangerList && !all.Contains(this))
            all.Add(this);

        collider = GetComponent<Collider>();
        // Without a collider, a convex MeshCollider is added, taking the skinned mesh when it has
        // none, because the pivots and squash below all read this collider's bounds.
        if(collider == null)
        {
            MeshCollider c = gameObject.AddComponent<MeshCollider>();
            c.convex = true;
            if (c.sharedMesh == null && GetComponent<SkinnedMeshRenderer>())
                c.sharedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
            collider = c;
        }
    }
    
    /// <summary>
    /// Returns the transform to move: this one, or its parent when the block has bend nodes.
    /// BlockRoot is made only once, as a sibling of that transform.
    /// </summary>
    Transform CreateRootTransform()
    {
        Transform parent = transform;
        if (nodes.Count > 0)
            parent = parent.parent;

        if (rootTransform == null)
        {
            GameObject o = new GameObject();
            o.name = "BlockRoot";
            rootTransform = o.transform;
            rootTransform.parent = parent.parent;
        }

        return parent;
    }

    public void StartBounce()
    {
        // The guard limits this to one run per hit, so a ripple reaching a block that is already
        // dead does nothing.
        if (dead)
            return;

        dead = true;
        deadTime = Time.time;

        Transform parent = CreateRootTransform();
        Vector3 opos = parent.position;
        // A hit within 0.1 of the left edge pivots on the right edge, and the reverse, with a
        // sideways squash. Vertically, a hit above the centre pivots 0.1 below the bottom; any
        // other hit pivots 0.1 above the top.
        if (collisionPoint.x < collider.bounds.min.x + 0.1f)
        {
            opos.x = collider.bounds.max.x;
            scaleY = false;
        }
        if (collisionPoint.x > collider.bounds.max.x - 0.1f)
        {
            opos.x = collider.bounds.min.x;
            scaleY = false;
        }
        
        if (collisionPoint.y > collider.bounds.center.y)
            opos.y = collider.bounds.min.y - 0.1f;
        else
            opos.y = collider.bounds.max.y + 0.1f;

        rootTransform.position = opos;
        // Reparenting keeps the world pose, so later root scaling and rotation act about the
        // chosen pivot.
        parent.parent = rootTransform;
    }

    void OnDestroy()
    {
        if (all.Contains(this))
            all.Remove(this);
    }

    /// <summary>
    /// Eases the root's scale toward a squashed target, or back to one when squashIn is false.
    /// Example, a vertical squash with size.y 2 and amt 1.2: the y target is (2 - 0.6) / 2 = 0.7
    /// and the x target is (2 + 0.12) / 2 = 1.06, clamped to 0.2 and 1.2.
    /// </summary>
    void Squash(bool squashIn, float amt = 1, float speed = 17)
    {
        Vector3 targetScale = Vector3.one;
        Vector3 size = collider.bounds.size;

        if (squashIn)
        {
            if (!scaleY)
            {
                targetScale.x = Mathf.Max(0.2f, (size.x - amt * 0.5f) / size.x);
                targetScale.y = Mathf.Min(1.2f, (size.y + amt * 0.1f) / size.y);
            }
            else
            {
                targetScale.x = Mathf.Min(1.2f, (size.x + amt * 0.1f) / size.x);
                targetScale.y = Mathf.Max(0.2f, (size.y - amt * 0.5f) / size.y);
            }
        }

        // At speed 17 and 60 frames per second, about 28 percent of the remaining gap closes each
        // frame.
        rootTransform.localScale = Vector3.Lerp(rootTransform.localScale, targetScale, Time.deltaTime * speed);
    }

    void LateUpdate()
    {
        if(dead)
        {
            // 0.05 s after the hit, the block knocks, once, every rippling block within 4 units
            // whose x is at most 1 unit left of its own. Each of those does the same in turn,
            // making a chain.
            if (Time.time - deadTime > 0.05f)
            {
                if(!knockedNearby)
                {
                    knockedNearby = true;
                    foreach(DangerObject o in all)
                    {
                        if (!o.noRipple && o != this && Vector3.Distance(o.transform.position, transform.position) < 4)
                        {
                            if (o.transform.position.x > transform.position.x - 1)
                            {
                                o.collisionPoint = transform.position;
                                o.StartBounce();
                            }
                        }
                    }
                }
            }

            if(!squashOnly)
            {
                // Flight starts at 0.18 s. Gravity lowers velocity.y each frame, and the root
                // spins about the collider centre around z.
                if (Time.time - deadTime > 0.18f)
                {
                    velocity.y -= Time.deltaTime * gravity;
                    rootTransform.position += velocity * Time.deltaTime;
                    rootTransform.RotateAround(collider.bounds.center, new Vector3(0, 0, 1), spinSpeed * Time.deltaTime);
                }
            }

            // The block squashes in for the first 0.12 s and relaxes toward full scale until 0.2
            // s. After that, a squash-only block clears dead and can be hit again.
            if(Time.time - deadTime < 0.2f)
                Squash(Time.time - deadTime < 0.12f, 1.2f);
            else if(squashOnly)
                dead = false;
        }
        else if(tiltTime >= 0)
        {
            // A tilt always squashes vertically, at strength 0.3 for its first 0.1 s, then relaxes
            // until tiltTime passes 1.
            scaleY = true;

            tiltTime += Time.deltaTime * 2;
            Squash(tiltTime < 0.2f, 0.3f, 11);
             
            if(tiltTime > 1)
            {
                tiltTime = -1;
            }
        }

        if (bouncingPlayers.Keys.Count > 0)
        {
            // The keys are copied because entries are removed inside the loop.
            List<Player> bp = new List<Player>(bouncingPlayers.Keys);
            foreach(Player p in bp)
            {
                if(bouncingPlayers[p] > 0)
                {
                    bouncePosition[p] += bounceVelocity * bouncingPlayers[p] * Time.deltaTime * 0.5f;

                    bouncingPlayers[p] -= Time.deltaTime;

                    // The bend amount rises from 0 to 1 as the countdown runs out; with 0.04 s of
                    // 0.08 left it is 0.5.
                    BendNodes(p, 1f - Mathf.Max(0, bouncingPlayers[p] / bounceTime));

                    if (bouncingPlayers[p] <= 0)
                        bouncingPlayers.Remove(p);
                }
            }
        }
        else if(spriningingNodes.Count > 0)
        {
            // Once no player is bending the block, every node moves back at 5 units per second.
            // The list clears when all nodes are within 1e-6 of their defaults.
            bool done = true;
            foreach(Transform n in defaultNodePositions.Keys)
            {
                n.position = Vector3.MoveTowards(n.position, defaultNodePositions[n], 5 * Time.deltaTime);
                if (Vector3.Distance(n.position, defaultNodePositions[n]) > 0.000001f)
                    done = false;
            }

            if(done)
            {
                spriningingNodes.Clear();
            }
        }
    }

    int BendParentChain(Transform t, Vector3 pos, int count = 0)
    {
        int result = count;
        if(t != null && defaultNodePositions.ContainsKey(t) && t.parent)
        {
            result = BendParentChain(t.parent, pos, count + 1);
        }

        return result;
    }

    /// <summary>
    /// Each node within 3 units of the player is pulled toward its default plus the player's unit
    /// velocity. Example: amt 0.5 at distance 1.5 gives weight 0.5 * 1.5 / 3 = 0.25.
    /// </summary>
    void BendNodes(Player p, float amt)
    {
        float maxDist = 3;

        foreach(Transform n in nodes)
        {
            float dist = Vector3.Distance(n.position, p.transform.position);
            if (dist < maxDist)
            {
                float weight = amt * ((maxDist - dist) / maxDist);
                n.position = Vector3.Lerp(defaultNodePositions[n], defaultNodePositions[n] + p.actualVelocity.normalized, weight);
                if (!spriningingNodes.Contains(n))
                    spriningingNodes.Add(n);
            }
        }
    }

    void BouncePlayer(Player p)
    {
        Vector3 normal = collisionNormal;
        normal.z = 0;
        normal = normal.normalized;

        Vector3 v = p.actualVelocity;
        Vector3 reflectedVector = (v - 2.0f * Vector3.Dot(v, normal) * normal);

        p.enabled = true;
        p.ResetSlam();
        p.velocity = reflectedVector.normalized * 1.8F;
        p.targetRotation = Quaternion.Euler(0, 0, -p.targetRotation.eulerAngles.z);
        p.EnableAnimation(false);
    }

    void DoCollision(GameObject obj)
    {
        // A disabled block (a ridden ball) and a flying one no longer collide; a squash-only block still does.
        if (!enabled || dead && !squashOnly)
            return;
        
        collisionNormal = Vector3.up;

        PlayerCollider col = obj.GetComponent<PlayerCollider>();
        if (col != null)
        {
            Player p = col.player;

            // Blocks without a kill effect may be touch hazards for an AI or for the player. Every
            // such touch returns without a bounce, and the effect spawns only on the first one.
            if (killEffect == null)
            {
                if(touchAIEffect != null && !p.isPlayer)
                {
                    if (!touchedObjects.Contains(p.gameObject))
                    {
                        touchedObjects.Add(p.gameObject);
                        GameObject aff = Instantiate(touchAIEffect, p.pivotNode.position, p.transform.rotation);
                        aff.transform.parent = p.transform;
                    }
                    return;
                }
                
                if(touchPlayerEffect != null && p.isPlayer)
                {
                    if(!touchedObjects.Contains(p.gameObject))
                    {
                        touchedObjects.Add(p.gameObject);
                        GameObject pff = Instantiate(touchPlayerEffect, transform.position + transform.localScale.y * new Vector3(0, 1, 0), transform.rotation);
                        pff.transform.parent = transform.parent;
                        if(GetComponent<Fire>())
                        {
                            GetComponent<Fire>().lifetime = 0;
                        }
                        // Blocks that explode on touch also spawn each extra effect at the block's
                        // scale and are removed 0.05 s later.
                        if (explodeOnTouch)
                        {
                            foreach(GameObject o in extraTouchEffects)
                            {
                                GameObject eff = Instantiate(o, transform.position + transform.localScale.y * new Vector3(0, 1, 0), Quaternion.identity);
                                eff.transform.localScale = transform.localScale;
                            }

                            Destroy(gameObject, 0.05f);
                        }
                    }
                    
                    return;
                }
            }

            collisionNormal = p.gameObject.transform.position - collider.bounds.center;

            // Players riding a danger object, non-bounceable players and ignorePlayer pass through
            // untouched.
            if (p.pivotNode != null && p.pivotNode.GetComponent<DangerObject>() ||
                !p.bounceable || p == ignorePlayer)
            {
                print ("Ignore");
                return;
            }

            // In the tutorial, a numbered block counts a reset in slot tutorialObjectID - 1 and
            // restarts the step instead of bouncing.
            if(p.isPlayer && tutorialObjectID > 0 && UIManager.TutorialEnabled)
            {
                UIManager.main.gameOverStats.tutorialResets[tutorialObjectID-1]++;
                Tutorial.ResetFromDeath();
                return;
            }
            
            if (playerRef != null)
            {
                playerRef.BounceOthers(3.1F, false, true);
            }

            if(explodeSFX.Count > 0)
                GameManager.main.audioSource.PlayOneShot(explodeSFX[Random.Range(0, explodeSFX.Count)], 3);

            if(killEffect)
            {
                GameObject eff = Instantiate(killEffect, transform.position, Quaternion.identity);
                eff.transform.localScale = transform.localScale * 0.6F;

                if (playerRef != null)
                    Destroy(playerRef.gameObject);
            }

            if (explosionEffect)
            {
                Vector3 pos = collider.bounds.center;
                GameObject eff = Instantiate(explosionEffect, pos, Quaternion.identity);
				
				if( col.player.isPlayer )
				{
					GameManager.PlayAudio(GameManager.AudioID.voPlayerDeath);
				}

                // This is the same climb as in Start, so the whole block goes 0.05 s later.
                // Disabling it first makes DoCollision ignore further hits.
                Transform topParent = transform;

                while (topParent.parent.name.StartsWith("Piece") || topParent.parent.name.StartsWith("Cylinder"))
                    topParent = topParent.parent;

                enabled = false;
                Destroy(topParent.gameObject, 0.05f);
            }

            bouncePosition[p] = col.transform.position;
            bouncingPlayers[p] = bounceTime;
            bounceVelocity = p.actualVelocity;

            // Only the first hit starts the bounce: a player sends the block flying, and any other
            // Player only squashes it.
            if(!dead)
            {
                if (p.isPlayer)
                    Tutorial.Failed();
                
                collisionPoint = p.transform.position;
                StartBounce();

                if (p.isPlayer)
                {
                    squashOnly = false;
                }
                else
                {
                    squashOnly = true;
                }
            }

            // v mirrors the player's vertical velocity and flattens z. It sets the direction of
            // both the player bounce and the explosive launch.
            Vector3 v = p.actualVelocity;
            v.y = -v.y;
            v.z = 0;
            
            // An explosive hit bounces the player through the owning Player when there is one,
            // passes this block to UIManager.SetKiller, and turns the player's Player off with its
            // scales reset.
            if(explosive)
            {
                print(gameObject.name);

                if (playerRef)
                    playerRef.BouncePlayer(p, 1, true, 0, true);
                else
                    p.BouncePlayer(p, 1, true, 0, true);

                if (p.isPlayer)
                {
                    UIManager.HideCloseCall();
                    UIManager.SetKiller(gameObject);
                }
                
                p.enabled = false;
                p.transform.localScale = Vector3.one;
                p.pivotNode.localScale = Vector3.one;
            }
            else if (p.isPlayer)
            {
                // A player above y 3 that was rising is sent down, and any other player up. The
                // slope is a random 0.8 to 1.5 per unit of x, and the speed is 3.05.
                if (p.transform.position.y > 3 && v.y < 0)
                {
                    v = new Vector3(1, -Random.Range(0.8F, 1.5F), 0);
                }
                else
                {
                    v = new Vector3(1, Random.Range(0.8F, 1.5F), 0);
                }

                p.GetComponent<AudioSource>().PlayOneShot(p.bounceSounds[Random.Range(0, p.bounceSounds.Length)], 2.2f);
                
                p.ResetSlam();
                p.velocity = v.normalized * 3.05F;
                p.spinning = true;
                
                // eulerAngles.z lies in 0 to 360, so after folding, rot lies in 0 to 180.
                // Mathf.Sign then returns 1, and the new tilt is 5 to 25 degrees.
                float rot = p.targetRotation.eulerAngles.z;
                if (rot > 180)
                    rot -= 180;

                p.targetRotation = Quaternion.Euler(0, 0, Mathf.Sign(rot) * Random.Range(5f, 25f));
            }
            else
            {
                p.BouncePlayer(p, 1, true, 0, false);
            }
            
            p.EnableAnimation(false);
            p.lastCollisionTime = Time.time;

            // An explosive hit on the player switches it to rigidbody physics with no drag or spin
            // and a launch speed of 180 along v.
            if(explosive && p.isPlayer)
            {
                Rigidbody rb = p.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.drag = 0;
                rb.angularVelocity = Vector3.zero;

                print("v1: " + rb.velocity);

                rb.velocity = v.normalized * 180;

                print("v2: " + rb.velocity);
            }
        }
    }

	void OnCollisionEnter (Collision collision)
    {
        DoCollision(collision.collider.gameObject);
	}

    void OnTriggerEnter(Collider collision)
    {
        DoCollision(collision.gameObject);
    }

    float DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        return Vector3.Magnitude(ProjectPointLine(point, lineStart, lineEnd) - point);
    }

    Vector3 ProjectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 rhs = point - lineStart;
        Vector3 lineVector = lineEnd - lineStart;
        float magnitude = lineVector.magnitude;
        Vector3 lhs = lineVector;
        if (magnitude > 1E-06f)
        {
            lhs = lhs / magnitude;
        }
        float projectedLength = Mathf.Clamp(Vector3.Dot(lhs, rhs), 0f, magnitude);
        return lineStart + lhs * projectedLength;
    }
}
