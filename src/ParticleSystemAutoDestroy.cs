/*
 * Destroys its object, or its parent when destroyParent is set, once its ParticleSystem has no
 * live particles or has stopped. StopParticleEmmission turns emission off and destroys the object
 * half a second later.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
	public bool destroyParent = false;
	ParticleSystem ps;
	
	public void Start ()
    {
		ps = GetComponent<ParticleSystem>();
	}
	
	public void Update ()
    {
		if( ps )
		{
			if( !ps.IsAlive() || ps.isStopped )
			{
				if( destroyParent )
				{
					GameObject.Destroy(transform.parent.gameObject);
				}
				else
				{
					GameObject.Destroy(gameObject);
				}
			}
		}
	}

	public void StopParticleEmmission()
	{
		var em = GetComponent<ParticleSystem>().emission;
		em.enabled = false;
		GameObject.Destroy(gameObject, 0.5f);
	}
}
