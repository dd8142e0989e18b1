/*
 * Steers the particles of its ParticleSystem toward a target transform. Each particle waits
 * blendDelay seconds, plus a stagger per particle index, then stops its velocity and moves to the
 * target. Particles within destructionDistance are killed and fire OnReachCallback. OnDestroy
 * fires the callback once for each particle still counted, so listeners get one call per particle.
 * It can play a sound as particles start homing, follow camera motion, and keep simulating while
 * the game is paused.
 */
using UnityEngine;

public class ParticleTarget : MonoBehaviour 
{
	public Transform target;
	public string targetName;
	public float blendDelay;
	public float blendSpeed=1f;
	public bool exponential = true;
	public bool fixedBlendTime=true;

	public float incrementalAmt=0;
	public float destructionDistance=0f;
	public bool addCameraMovement=true;

	private float blendAmt = 0;
	ParticleSystem m_System;
	ParticleSystem.Particle[] m_Particles;
	private Vector3 lastCameraPos = Vector3.zero;
	int activations=0;
	public UnityEngine.Events.UnityEvent OnReachCallback;
	
	public GameManager.AudioID audioID = GameManager.AudioID.NONE;

	/// <summary>
	/// Particles counted last frame, minus those that reached the target this frame; OnDestroy
	/// fires this many leftover callbacks.
	/// </summary>
	int lastPFXCount;

	// Use this for initialization
	void Start ()
	{

		lastCameraPos = Camera.main.transform.position;
				
		if( !string.IsNullOrEmpty( targetName ) )
		{
			// A non-empty targetName replaces any target set in the inspector.
			target = GameObject.Find( targetName ).transform;
		}
	}


	void OnDestroy()
	{
		for( int i = 0; i < lastPFXCount; i++ )
		{
						if (OnReachCallback != null)
						{
								OnReachCallback.Invoke ();
						}
		}

	}

	void LateUpdate()
	{
		InitializeIfNeeded();
		
		if (m_System == null)
			return;

		//if the game gets paused, we need to do the processing manually, it IS depdendent on the timescale as time is used to emit particles
		if( Time.timeScale < 0.01f )
		{
			m_System.Simulate (Time.unscaledDeltaTime, true, false);	
		}
		
		int count = m_System.GetParticles(m_Particles);
		lastPFXCount = count;

		System.Collections.Generic.List<int> particlesToKill = new System.Collections.Generic.List<int>();

		Vector3 cameraOffset = Vector3.zero;

		// cameraOffset is how far the camera moved since the previous LateUpdate; it is only
		// measured when the stored x is non-zero.
		if( lastCameraPos.x != 0 )
		{
			cameraOffset += Camera.main.transform.position - lastCameraPos;
		}

		for (int i=0 ; i<count ; i++)
		{
			float index = i;

			// The stagger grows linearly for the first ten particles, then by square root: index
			// 26 becomes 10 + 4 = 14.
			if( index > 10 )
			{
				index = 10 + Mathf.Sqrt( index - 10) ;
			}
			float incTime = incrementalAmt * index;
			// Particle age minus its stagger, so later particles start homing later.
			float curTime = m_Particles[i].startLifetime - m_Particles[i].remainingLifetime - incTime;
			if( curTime > blendDelay )
			{

				// Plays the sound at most ten times, and only as higher particle indices start
				// homing.
				if( audioID != GameManager.AudioID.NONE && activations <= i && activations < 10 )
				{
					GameManager.PlayAudio( audioID );
					++activations;
				}


				float blend = 0;
				// Fixed mode grows blend with time since the delay, so a particle arrives
				// 1/blendSpeed seconds after it. The other mode uses a per-frame fraction that
				// eases in, with no fixed arrival time.
				if( fixedBlendTime )
				{
					blend = (curTime - blendDelay) * blendSpeed;
				}
				else
				{
					blend = Time.deltaTime * blendSpeed;
				}
				
				
					
					
					if( Vector3.Distance( m_Particles[i].position, target.position ) < destructionDistance )
					{
						
						if( m_Particles[i].remainingLifetime > 0 )
						{
							// A lifetime of zero removes the particle once it is written back; the
							// check stops it from counting twice.
							m_Particles[i].remainingLifetime = 0;
							--lastPFXCount;
							OnReachCallback.Invoke();
						}
					}
					else
					{

				// Squaring eases the start: 0.5 becomes 0.25, and Vector3.Lerp clamps anything
				// above 1.
				if( exponential )
					blend *= blend;



					m_Particles[i].velocity = Vector3.Lerp( m_Particles[i].velocity, Vector3.zero, blend );
				
					if( addCameraMovement )
					{
						// Shifting by camera motion keeps particles in place on screen while they
						// move to the target.
						m_Particles[i].position += cameraOffset;
					}

						m_Particles[i].position = Vector3.Lerp( m_Particles[i].position, target.position, blend );
					}
							

			}
		}



		// Writes the changed particles back; nothing above takes effect without this call.
		m_System.SetParticles(m_Particles, count);

		lastCameraPos = Camera.main.transform.position;
	}

	void InitializeIfNeeded()
	{
		if (m_System == null)
			m_System = GetComponent<ParticleSystem>();

		// The buffer is reallocated only when it is missing or smaller than maxParticles.
		if (m_Particles == null || m_Particles.Length < m_System.maxParticles)
			m_Particles = new ParticleSystem.Particle[m_System.maxParticles];
	}
	
}
