/*
 * Makes a sprite-like object face Camera.main in LateUpdate, with an optional random or spinning
 * roll around its facing axis and a fixed rotationOffset. In Start it randomizes roll, uniform
 * scale and position once. With an orthographic camera it keeps its starting rotation instead.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public bool randomRotation = true;
	public bool randomScale = true;
	public float scaleMin = 0.8f;
	public float scaleMax = 1.2f;
	public float pulseSpeed = 0;
	public float pulseAmt = 0;
	public Vector3 rndOffset = new Vector3(0,0,0);
	public Vector3 rotationOffset = new Vector3(0,0,0);
	public float rotationSpeed = 0;

	private float scale=1;
	public float rotation = 0;
	private Camera mainCamera = null;
	private Quaternion baseRotation;

	// Use this for initialization
	void Start ()
	{
		baseRotation = transform.rotation;

		if (randomRotation)
		{
			rotation = Random.Range( 0f, 360f );
		}

		if (randomScale)
		{
			scale = Random.Range( scaleMin, scaleMax );
			transform.localScale = new Vector3( scale, scale, scale );
		}
		else
		{
			scale = transform.localScale.x;
		}

		// Each axis moves by a random amount within plus or minus that axis of rndOffset.
		transform.position += new Vector3( Random.Range( -rndOffset.x, rndOffset.x ), Random.Range( -rndOffset.y, rndOffset.y ), Random.Range( -rndOffset.z, rndOffset.z ) );

		UpdateRotation ();
	}

	
	// Update is called once per frame
	void LateUpdate ()
	{
		UpdateRotation ();

		if (pulseSpeed > 0)
		{
			// Oscillates around the base scale: scale 1 with pulseAmt 0.2 swings between 0.8 and
			// 1.2.
			float pulseScale = scale + Mathf.Sin (Time.time * pulseSpeed) * scale * pulseAmt;
			transform.localScale = new Vector3( pulseScale, pulseScale, pulseScale );
		}
	}

	void UpdateRotation()
	{
		// Camera.main is looked up again on every call, so a camera switch is followed.
		mainCamera = Camera.main;

		if( mainCamera != null )
		{
			if( mainCamera.orthographic )
			{
                transform.rotation = baseRotation;
            }
			else
			{
				transform.LookAt( mainCamera.transform, mainCamera.transform.up );

				if( rotationSpeed > 0 )
				{
					rotation += rotationSpeed * Time.deltaTime;
				}

				if( rotation != 0 || randomRotation || rotationSpeed > 0)
				{
					// The roll is applied around the facing direction, so the object spins in
					// place while still looking at the camera.
					transform.rotation = Quaternion.AngleAxis( rotation, transform.forward ) * transform.rotation;
				}

				// Multiplying on the right applies rotationOffset in the object's own axes, after
				// it faces the camera and rolls.
				transform.rotation = transform.rotation * Quaternion.Euler(rotationOffset);
			}
		}
	}
}
