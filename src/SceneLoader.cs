/*
 * Loads the "Main" scene additively behind a loading-screen animation. Activation is held until
 * loading reaches 0.9 and an animation event reports a state, then the end clip plays and the
 * loader destroys itself and its camera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour {

    private AsyncOperation loadOpperation;
    private Animator animator;
    private Camera cam;

    private System.DateTime loadStart;

    /// <summary>
    /// Set through AnimationFinished by animation events. Above 0 allows activation, above 1 plays
    /// the end clip, and above 2 destroys the loader.
    /// </summary>
    private int animationState;

	void Start ()
    {
        animator = GetComponent<Animator>();
        cam = GetComponentInChildren<Camera>();
	}

    public void AnimationFinished(int state)
    {
        animationState = state;
    }
	
	void Update ()
    {

        if (loadOpperation == null)
        {
            loadStart = System.DateTime.Now;

            loadOpperation = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
            loadOpperation.allowSceneActivation = false;
        }
        else
        {
            // Unity stops progress at 0.9 while activation is held. Time is frozen and the
            // animator is paused while the scene activates.
            if (loadOpperation.progress >= 0.9f && animationState > 0)
            {
                animator.speed = 0;
                animator.updateMode = AnimatorUpdateMode.UnscaledTime;
                Time.timeScale = 0;
                loadOpperation.allowSceneActivation = true;
            }

            if (loadOpperation.isDone)
            {
                // Restores time and animator speed once activation completes.
                Time.timeScale = 1;
                animator.speed = 1;

                if (animationState > 1)
                    animator.Play("LoadingScreenEnd");
            }

            if (animationState > 2)
            {
                if (cam != null)
                {
                    Destroy(cam.gameObject);
                    cam = null;
                }

                Destroy(gameObject);
            }
        }
	}
}
