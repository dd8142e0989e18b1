/*
 * Plays the intro after character selection, and SetCharacter must be called before the first
 * LateUpdate. LateUpdate parents the character under characterNode and plays the clip for it once
 * the animator is active. After 14.4 seconds a tap starts the game, and from 15.6 seconds a tap
 * prompt appears and the canvas switches back to the UI camera.
 */
using System;
using UnityEngine;

public class IntroAnimation : MonoBehaviour {


    public Transform characterNode;

    public Transform introCameraTransform;

    public Animator introAnimator;

    float startTime;

    Transform characterTransform;

    public GameObject introTapUI;

    bool initGenderAnim = false;

	// Use this for initialization
	void Start () {
        startTime = Time.time;

    }
    public void SetCharacter(Transform characterTrans) {
        UIManager.main.GetComponent<Canvas>().worldCamera = introCameraTransform.GetComponent<Camera>();
        characterTransform = characterTrans;
    }
	// Update is called once per frame
	void LateUpdate () {
        if (characterTransform.parent == null) {
            characterTransform.parent = characterNode.transform;
        }

        if (!initGenderAnim && introAnimator.gameObject.activeInHierarchy) {
            initGenderAnim = true;
            // The character's name selects the clip, and any other name gets the Cactus clip.
            if (characterTransform.name == "Char F") {
                introAnimator.Play("IntroJill");
            } else if (characterTransform.name == "Char M") {
                introAnimator.Play("IntroJack");
            } else {
                introAnimator.Play("IntroCactus");
            }
        }

        if (Time.time - startTime > 14.4f) {
            if (Input.GetMouseButtonDown(0)) {
                UIManager.main.GetComponent<Canvas>().worldCamera = UIManager.main.UICamera;
                introTapUI.SetActive(false);
                UIManager.main.StartGame(false);
                introAnimator.Play("IntroEnd");

                Destroy(gameObject, 0.2f);

                // Disabling the component stops further taps from being handled during the
                // 0.2-second destroy delay.
                enabled = false;
            } else if (Time.time - startTime > 15.6f && !introTapUI.activeSelf) {
                UIManager.main.GetComponent<Canvas>().worldCamera = UIManager.main.UICamera;
                introTapUI.SetActive(true);
            }
        }
	}
}
