using UnityEngine;

public class LayerAnimation : MonoBehaviour
{
	public string[] animationNames;
	public bool destroyOnCompletion = true;
	public UnityEngine.Events.UnityEvent completionCallback;
	public int layer=1;
	
	private Animation anim;
	private string animationName;
	// Use this for initialization
	void Start ()
	{
		anim = GetComponent<Animation> ();

		// One name is picked at random, so the array must not be empty.
		animationName = animationNames [Random.Range (0, animationNames.Length)];

		anim [animationName].layer = layer;
		anim.Play (animationName);
	}

	// Update is called once per frame
	void Update ()
	{
		// When the clip ends, the callback fires once and then the object is destroyed if
		// destroyOnCompletion says so.
		if (!anim.IsPlaying (animationName))
		{
			if(completionCallback != null )
				completionCallback.Invoke();

			if (destroyOnCompletion)
				Destroy (gameObject);
			else
				enabled = false;
		}	
	}
}
