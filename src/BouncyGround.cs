/*
 * Records bouncy ground nodes in static collections shared by every instance. Start adds each node
 * and its starting local position, and OnDestroy removes them again.
 */
using UnityEngine;

using System.Collections.Generic;

public class BouncyGround : MonoBehaviour {

    public List<Transform> nodes = new List<Transform>();

    public static List<Transform> allNodes = new List<Transform>();
    public static Dictionary<Transform, Vector3> defaultNodePositions = new Dictionary<Transform, Vector3>();
    public static Dictionary<Transform, Vector3> affectedNodes = new Dictionary<Transform, Vector3>();

    // Use this for initialization
    void Start () {
	    foreach(Transform n in nodes)
        {
            allNodes.Add(n);
            // Local rather than world positions are stored, so the defaults stay valid when a
            // parent moves.
            defaultNodePositions[n] = n.localPosition;
        }
	}

    void OnDestroy()
    {
        foreach(Transform n in nodes)
        {
            if(allNodes.Contains(n))
            {
                allNodes.Remove(n);
                defaultNodePositions.Remove(n);
            }
        }
    }

    public static void Bounce(Vector3 forceVector)
    {
        
    }
}
