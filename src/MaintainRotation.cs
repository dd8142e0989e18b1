/*
 * Keeps an object's world rotation fixed at its Start value and follows the parent's position by a
 * fixed offset. It can also lock its height to a set y. When locked below its parent, it grows and
 * fades with the vertical gap, like a shadow.
 */
using UnityEngine;


public class MaintainRotation : MonoBehaviour 
{
	public bool lockHeight=false;
	public float height=0;
	public float scaleFactor = 0.1f;
	public float alphaFactor = 0.1f;

	private Quaternion initialRotation;
	private Vector3 offset;
	private Vector3 localOffset;
	private Vector3 initialScale;
	private Color initialColor;

	// Use this for initialization
	void Start () 
	{
		initialScale = transform.localScale;

		initialRotation = transform.rotation;

		if( transform.parent )
		{
			offset = transform.position - transform.parent.position;
		}

		localOffset = transform.localPosition;

		if( GetComponent<Renderer>()!=null && GetComponent<Renderer>().material!=null )
		{
			initialColor = GetComponent<Renderer>().material.GetColor("_Color");
		}
	}

	void LateUpdate ()
	{
		transform.rotation = initialRotation;
		
		if( transform.parent )
		{
			// localOffset is added as a world-space vector, so the parent's rotation and scale
			// don't swing or stretch it.
			transform.position = transform.parent.position + localOffset;
		}
		
		if( lockHeight )
		{
			transform.position = new Vector3( transform.position.x, height, transform.position.z );

			if( scaleFactor>0 && transform.parent )
			{
				// Positive only while the parent is above the locked height.
				float dist = transform.parent.position.y - transform.position.y;
				if( dist>0 )
				{
					// With scaleFactor 0.1 and a gap of 2, the scale becomes 1.2 times the initial
					// scale.
					transform.localScale = initialScale * (1+ dist*scaleFactor);

					if( GetComponent<Renderer>() )
					{
						// With alphaFactor 0.1 and a gap of 2, alpha is 0.8 times the initial
						// value. Gaps of 10 or more clamp it to 0.
						float a = Mathf.Max( 0, initialColor.a*(1f - dist*alphaFactor) );
						GetComponent<Renderer>().material.SetColor("_Color", new Color( initialColor.r, initialColor.g, initialColor.b, a ) );
					}
				}
				else
				{
					// At or above the parent, the initial scale and color are restored.
					transform.localScale = initialScale;
					
					if( GetComponent<Renderer>() )
					{
						GetComponent<Renderer>().material.SetColor("_Color", initialColor );
					}
				}
			}
		}
	}
}
