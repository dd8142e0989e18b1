/*
 * Holds a level segment's world bounds, read from its collider when requested, and the x past
 * which LevelGenerator destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSegment : MonoBehaviour
{
	private bool calculatedBounds;
	private Bounds _bounds;
	
	public Bounds bounds
	{
		get
		{
			if (!calculatedBounds)
			{
				RecalculateBounds();
			}
			return _bounds;
		}
	}
		
	public float destructionX;
	
	void Start()
	{

	}

	void RecalculateBounds()
	{
		_bounds = GetComponent<Collider>().bounds;
	}
}
