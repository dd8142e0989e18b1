/*
 * Plays a randomly chosen clip from animations at jittered intervals and, at each pick, chooses a
 * new random yaw that the object's local rotation eases toward every frame.
 */
using UnityEngine;

public class RandomAnimation : MonoBehaviour {

	private float lastTime;
	private Animation anim;
	public float frequency = 2.5f;
	public float variation = 0.5f;
	public Vector2 rotationRange = new Vector2();

	public string[] animations;

	private float nextAnimTime;
	private Quaternion targetRotation;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animation>();
		// The first clip is due frequency plus or minus variation seconds from now, e.g. 2.0 to
		// 3.0 s with the defaults.
		nextAnimTime = Time.time+frequency+Random.Range(-variation,variation);
		targetRotation = Quaternion.Euler(0,Random.Range(rotationRange.x,rotationRange.y),0);
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time > nextAnimTime){
			nextAnimTime = Time.time+frequency+Random.Range(-variation,variation);
			string animationName = animations[Random.Range(0,animations.Length)];
			anim[animationName].layer = 1;
			anim.CrossFade(animationName);
			targetRotation = Quaternion.Euler(0,Random.Range(rotationRange.x,rotationRange.y),0);
		}
		transform.localRotation = Quaternion.Lerp(transform.localRotation,targetRotation,Time.deltaTime*25.0f);
	}


}
