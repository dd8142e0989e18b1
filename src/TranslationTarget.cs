/*
 * Moves an object toward a target in LateUpdate on unscaled time, after an optional delay, with
 * decaying extra velocity, camera-following and spin; when within destructionDistance it fires
 * OnReachCallback and destroys itself.
 */
using UnityEngine;

public class TranslationTarget : MonoBehaviour {

	public Transform target;
	public string targetName;

	public float blendSpeed = 1;
	public float blendDelay = 0;
	public Vector3 addedVelocity = Vector3.zero;
	public Vector3 rotation = Vector3.zero;
	public bool fixedBlendTime = true;
	public bool addCameraMovement = true;
	public bool unParent = false;

	private Quaternion addedRotation;
	private Vector3? lastCameraPos;
	public float destructionDistance = 0.0f;
	public GameManager.AudioID initialAudio;
	private float age;

	public UnityEngine.Events.UnityEvent OnReachCallback;

	// Use this for initialization
	void Start () {
		if (!string.IsNullOrEmpty(targetName)){
			target = GameObject.Find(targetName).transform;
		}
		if (unParent){
			transform.parent = null;
		}
		if (initialAudio != GameManager.AudioID.NONE){
			GameManager.PlayAudio(initialAudio);
		}
	}

	/// <summary>
	/// Fires the callback on other destruction paths too; the reach path nulls it first so it runs
	/// only once.
	/// </summary>
	void OnDestroy(){
		if (enabled && gameObject.activeInHierarchy && OnReachCallback != null){
			OnReachCallback.Invoke();
		}
	}
	
	void LateUpdate () {
		float dt = Time.unscaledDeltaTime;
		if (blendDelay > 0){
			blendDelay -= dt;
		}else{
			if (addedVelocity.magnitude > 0){
				transform.position += addedVelocity * dt;
				// Velocity magnitude drops by 1 unit per second until zero.
				addedVelocity = Vector3.MoveTowards(addedVelocity,Vector3.zero,dt);
			}
			float finalBlendSpeed = 0;
			if (fixedBlendTime){
				// The blend factor grows by 0.1 per second times blendSpeed, so with blendSpeed 1
				// it reaches 1 after 10 seconds and the Lerp lands on the target.
				age += dt*0.1f;
				finalBlendSpeed = age*blendSpeed;
			}else{
				finalBlendSpeed = dt*blendSpeed;
			}
			if (addCameraMovement){
				// No camera position is stored yet on the first frame, so it adds no jump.
				if (lastCameraPos != null){
					transform.position += Camera.main.transform.position - lastCameraPos.Value;
				}
				lastCameraPos = Camera.main.transform.position;
			}
			transform.position = Vector3.Lerp(transform.position, target.position, finalBlendSpeed);
			// The same factor is also a distance cap: at distance 10 and factor 0.1, Lerp leaves
			// 9, then MoveTowards leaves 8.9.
			transform.position = Vector3.MoveTowards(transform.position, target.position,finalBlendSpeed);
			transform.rotation = transform.rotation * Quaternion.Euler(rotation * dt);

			if (Vector3.Distance(transform.position,target.position) <= destructionDistance){
				OnReachCallback.Invoke();
				OnReachCallback = null;
				Destroy(gameObject);
			}
		}
	}
}
