/*
 * Deforms the castle each physics step. Awake stores the rest local position of every node and
 * publishes the active instance as main, which EmitBounceFX and CastleMaterial read. FixedUpdate
 * then does several things in turn. It eases the current scale toward the target scale, stretching
 * and bulging nodes on the way. It bends both pillars toward targets that BendLeftPillar and
 * BendRightPillar raise, and those targets relax back to jittering rest values. It also squashes
 * the whole object according to the bounce and deflation amounts. Bounce starts a momentum-driven
 * swing that FixedUpdate advances.
 */
using System.Collections.Generic;
using UnityEngine;

public class BouncyCastle : MonoBehaviour {

    public int themeID;
    public List<Renderer> renderers;
    public Dictionary<Transform, Vector3> defaultNodePositions = new Dictionary<Transform, Vector3>();
    public List <Transform> groundNodes, leftWallNodes, rightWallNodes, leftPillarNodes, rightPillarNodes, scaleNodes, scaleNodes2;
    public float groundHeight, windChangeFrequency=1f;
    private float bounceAmt, bounceMomentum;
    private Vector3 leftPillarOrigin;
    private float targetLeftPillarBend, targetRightPillarBend, leftPillarBend, rightPillarBend;
    private float leftPillarRestPos, rightPillarRestPos;
    private float currentScale = 1f;
    [Range(-1f, 1f)]
    public float deflationAmt;

    public float zStart;
    [Range(0.5f, 20f)]
    public float scale = 1f;
    private float bulge = 1f;
    private float scaleChangeEffect = -1f;
    public ParticleSystem bouncePFX;
    public GameObject bounceStarEffect;

    private float scaleVelocity;

    public float wallHeight = 4f;

    public Vector2 widthLimit, blockedWidthLimit;

    public static BouncyCastle main;

    /// <summary>
    /// Theme 0 leaves the renderer's own materials untouched; a higher id applies that theme with
    /// theme 0 passed in alongside it.
    /// </summary>
    public void ApplyTheme(Renderer r) {
        if(themeID > 0) {
            GameManager.main.themes[themeID].ApplyTheme(r, GameManager.main.themes[0]);
        }
    }

    /// <summary>
    /// Only a larger value replaces the target, so several hits in one step keep the strongest
    /// positive bend; the end of FixedUpdate eases the target back toward rest.
    /// </summary>
    public void BendLeftPillar(float amt) {
        if(amt > targetLeftPillarBend) {
            targetLeftPillarBend = amt;
        }
    }

    /// <summary>
    /// The right pillar bends with negative values, so only a smaller value is kept here.
    /// </summary>
    public void BendRightPillar(float amt) {
        if(amt < targetRightPillarBend) {
            targetRightPillarBend = amt;
        }
    }

    public static void EmitBounceFX(Vector3 pos) {
        if(main && main.bouncePFX) {
            main.bouncePFX.transform.position = pos;
            main.bouncePFX.Emit(4);
        }
    }

    void Awake() {
        // Awake still runs on a disabled component, so this check stops an inactive castle from
        // claiming main or caching nodes.
        if(!isActiveAndEnabled) {
            return;
        }
        main = this;
        SaveDefaultPositions(groundNodes);
        SaveDefaultPositions(leftWallNodes);
        SaveDefaultPositions(rightWallNodes);
        SaveDefaultPositions(leftPillarNodes);
        SaveDefaultPositions(rightPillarNodes);
        SaveDefaultPositions(scaleNodes);
        SaveDefaultPositions(scaleNodes2);

        if(leftPillarNodes.Count > 0) {
            // Stores the first left pillar node's world position, flattened onto groundHeight.
            leftPillarOrigin = leftPillarNodes[0].position;
            leftPillarOrigin.y = groundHeight;
        }
    }

    void Start() {
    }

    void OnDestroy() {
    }

    /// <summary>
    /// Entries are keyed by Transform, so a node listed twice keeps a single entry holding the
    /// value saved last.
    /// </summary>
    void SaveDefaultPositions(List<Transform> transformList) {
        for(int i = 0; i < transformList.Count; i++) {
            defaultNodePositions[transformList[i]] = transformList[i].localPosition;
        }
    }

    public void PushNode(Transform t, Vector3 pos) {
    }

    /// <summary>
    /// Every node gets the same absolute local rotation about X, ten degrees per unit of bend (for
    /// example 0.25 gives 2.5 degrees); rotations are not accumulated.
    /// </summary>
    void BendPillar(List<Transform> pillarNodes, float bendAmt) {
        var q = Quaternion.Euler(bendAmt * 10f, 0f, 0f);
        foreach(Transform t in pillarNodes) {
            t.transform.localRotation = q;
        }
    }

    /// <summary>
    /// Only a stronger bounce than the current one restarts the swing; the amount is capped at 0.5,
    /// and the momentum starts equal to it.
    /// </summary>
    public void Bounce(float amt) {
        if(bounceAmt < amt) {
            bounceAmt = Mathf.Clamp(amt, 0f, 0.5f);
            bounceMomentum = bounceAmt;
        }
    }

    void FixedUpdate() {
        if(Time.timeScale <= 0.01f) {
            return;
        }
        // Requiring a positive target keeps currentScale, which starts at 1 and only moves toward
        // scale, away from zero, so the ratios below stay defined.
        if(currentScale != scale && scale > 0f) {
            float blend1 = 2.6f;
            float blend2 = 0.45f;
            if(scaleChangeEffect < 0f) {
                scaleChangeEffect = 0f;
            }
            // Proportional easing followed by a fixed minimum step makes the scale land exactly on
            // its target, which the equality test above needs. At a 0.02 step, going from 1 to 2
            // gives 1.052 after the Lerp and 1.061 after MoveTowards.
            float scaleAmt = Mathf.Lerp(currentScale, scale, blend1 * Time.fixedDeltaTime);
            scaleAmt = Mathf.MoveTowards(scaleAmt, scale, blend2 * Time.fixedDeltaTime);
            bulge = Mathf.Lerp(bulge, 1.3f, 4.5f * Time.fixedDeltaTime);
            float sValue = scaleAmt / currentScale;
            float sValue2 = scaleVelocity + (scaleAmt / currentScale);
            // World x is multiplied, so these nodes spread out from world x = 0; rest positions
            // are rescaled on y for the settling pass below.
            foreach(Transform t in scaleNodes) {
                t.transform.position = new Vector3(t.transform.position.x * sValue2, t.transform.position.y, t.transform.position.z);
                if(defaultNodePositions.ContainsKey(t)) {
                    defaultNodePositions[t] = new Vector3(defaultNodePositions[t].x, defaultNodePositions[t].y * sValue, defaultNodePositions[t].z);
                }
                t.transform.localScale = new Vector3(1f, 1f, bulge * bulge);
            }
            foreach(Transform t in scaleNodes2) {
                t.transform.localScale = new Vector3(t.transform.localScale.x, t.transform.localScale.y, t.transform.localScale.z * sValue);
            }
            currentScale = scaleAmt;

            // Both limits follow the same ratio, so once the change completes they have been
            // multiplied by scale divided by the starting scale.
            widthLimit *= sValue;
            blockedWidthLimit *= sValue;

            foreach(Renderer r in renderers) {
                foreach(Material m in r.materials) {
                    if(m.name.StartsWith("CastleBack")) {
                        // The texture is cropped to the middle: at scale 1, f is 0.5 and the
                        // offset is 0.25, so the centre half shows.
                        float f = Mathf.Clamp(0.5f * currentScale, 0.4f, 1f);
                        m.mainTextureScale = new Vector2(f, 1f);
                        m.mainTextureOffset = new Vector2((1f - f) * 0.5f, 1f);
                    }
                }
            }
        }
        else {
            if(bulge != 1f) {
                bulge = Mathf.Lerp(bulge, 1f, 2.25f * Time.fixedDeltaTime);
                bulge = Mathf.MoveTowards(bulge, 1f, 0.4f * Time.fixedDeltaTime);

                foreach(Transform t in scaleNodes) {
                    t.transform.localScale = new Vector3(1f, 1f, bulge * bulge);
                }
            }

            // While scaleVelocity is positive, the pillars are pushed outward and nodes settle; it
            // returns to zero only when every node sits exactly on its rest position, which the
            // MoveTowards step makes reachable.
            if(scaleVelocity > 0f) {
                targetLeftPillarBend = 0.25f;
                targetRightPillarBend = -0.25f;
                bool complete = true;
                foreach(Transform t in scaleNodes) {
                    t.transform.localPosition = Vector3.Lerp(t.transform.localPosition, defaultNodePositions[t], 3.5f * Time.fixedDeltaTime);
                    t.transform.localPosition = Vector3.MoveTowards(t.transform.localPosition, defaultNodePositions[t], 1.8f * Time.fixedDeltaTime);
                    if(Vector3.Distance(t.transform.localPosition, defaultNodePositions[t]) > 0f) {
                        complete = false;
                    }
                }
                if(complete) {
                    scaleVelocity = 0f;
                }
            }
        }

        // The shimmer runs from 0 toward 1 over about 0.45 s (1 / 2.2), then writes 0 and switches
        // itself off by going back to -1.
        if(scaleChangeEffect >= 0f) {
            scaleChangeEffect += Time.fixedDeltaTime * 2.2f;
            float sce = scaleChangeEffect;
            if(scaleChangeEffect >= 1f) {
                scaleChangeEffect = -1f;
                sce = 0f;
            }

            foreach(Renderer r in renderers) {
                foreach(Material m in r.materials) {
                    m.SetFloat("_Shimmer", sce);
                }
            }
        }

        // Recovery happens only when no BounceObject exists and the amount is below 1; at 1 or
        // above the castle stays collapsed.
        if(deflationAmt > 0f) {
            if(BounceObject.all.Count == 0) {
                if(deflationAmt < 1f) {
                    // 0.04 per second of game time, one fixed step at a time.
                    deflationAmt = Mathf.MoveTowards(deflationAmt, 0f, Time.fixedDeltaTime * 0.04f);
                    UIManager.UpdateInflation();
                }
            }
        }

        float tScale = Time.fixedDeltaTime;
        float tScale2 = Time.fixedDeltaTime;

        leftPillarBend = Mathf.Lerp(leftPillarBend, targetLeftPillarBend, tScale * 5f);
        rightPillarBend = Mathf.Lerp(rightPillarBend, targetRightPillarBend, tScale * 5f);

        // Bulge subtracts from the left bend and adds to the right, opening both pillars
        // symmetrically.
        BendPillar(leftPillarNodes, leftPillarBend - (bulge - 1f));
        BendPillar(rightPillarNodes, rightPillarBend + (bulge - 1f));

        // For example, deflation 0.5 with no bounce gives a rest amount of 0.25.
        float restAmount = deflationAmt * 0.5f + bounceAmt * 0.1f;
        
        if(bounceAmt > 0f) {
            // The whole momentum is added each step while it drops by one step's time, so
            // bounceAmt climbs and then falls; once it reaches zero or below, the else branch
            // eases it back toward zero.
            bounceMomentum -= tScale;
            bounceAmt += bounceMomentum;
        }
        else {
            bounceAmt = Mathf.Lerp(bounceAmt, 0f, tScale);
        }

        // Past full deflation the castle flattens toward a height of 0.1 and the pillars lose
        // their rest lean.
        if(deflationAmt > 1f) {
            rightPillarRestPos = 0f;
            leftPillarRestPos = 0f;
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1.2f, 0.1f, 1.2f), tScale2 * 2.5f);
        }
        else {
            // The rest bends are ±restAmount plus a small random walk clamped to ±0.05. Both sides
            // take the walk from the left value, and the right side is computed first, so it uses
            // last step's left value.
            rightPillarRestPos = restAmount + Mathf.Clamp(leftPillarRestPos + tScale * Random.Range(-0.2f, 0.2f), -0.05f, 0.05f);
            leftPillarRestPos = -restAmount + Mathf.Clamp(leftPillarRestPos + tScale * Random.Range(-0.2f, 0.2f), -0.05f, 0.05f);
            // With a rest amount of 0.25 the height becomes 1.2 / 1.05, about 1.143.
            transform.localScale = new Vector3(1.2f, 1.2f / (1f + restAmount * 0.2f), 1.2f);
        }

        // Targets drift to the rest values at the same 5× rate that the bends chase the targets,
        // so pushes from BendLeftPillar and BendRightPillar fade out.
        targetLeftPillarBend = Mathf.Lerp(targetLeftPillarBend, leftPillarRestPos, tScale2 * 5f);
        targetRightPillarBend = Mathf.Lerp(targetRightPillarBend, rightPillarRestPos, tScale2 * 5f);
    }
}
