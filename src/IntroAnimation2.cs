/*
 * An alternative intro; Start needs SetCharacter to have been called first. Start picks the clip
 * by character name and moves the camera to its start transform. After blendStartTime the camera
 * glides back to its scene position, then the tap prompt shows and a tap starts the game.
 */
using System;
using UnityEngine;

public class IntroAnimation2 : MonoBehaviour {
    public Transform cameraTransform;
    public Transform cameraStartTransform;
    float startTime;

    public float cameraMoveSpeed = 1;

    public float blendStartTime = 4.5f;

    public GameObject introTapUI;
    Vector3 cameraBlendPos;

    Transform introScreenTrans;

	// Use this for initialization
	void Start () {
        startTime = Time.time;
        cameraBlendPos = cameraTransform.position;
        cameraTransform.position = cameraStartTransform.position;
        if (introScreenTrans.gameObject.name == "Char M") {
            GetComponent<Animator>().Play("Intro_WorldsLongest_Jack");
        } else if (introScreenTrans.gameObject.name == "Char F") {
            GetComponent<Animator>().Play("Intro_WorldsLongest_Jill");
        } else {
            GetComponent<Animator>().Play("Intro_WorldsLongest_Cactus");
        }
    }
    public void SetCharacter(Transform characterTrans) {
        introScreenTrans = characterTrans;
    }
	// Update is called once per frame
	void Update () {
        if (Time.time - startTime > blendStartTime) {
            // Moves cameraMoveSpeed units per second until exactly on target; 9 units at speed 1
            // takes 9 seconds after blendStartTime.
            if (Vector3.Distance(cameraTransform.position, cameraBlendPos) > 0) {
                cameraTransform.position = Vector3.MoveTowards(cameraTransform.position, cameraBlendPos, Time.deltaTime * cameraMoveSpeed);

            }
            else {
                introTapUI.SetActive(true);

                if (Input.GetMouseButtonDown(0)) {
                    introTapUI.SetActive(false);
                    UIManager.main.StartGame(false);

                    Destroy(gameObject, 0.2f);

                    // Disabled so the tap is not handled again during the 0.2-second destroy
                    // delay.
                    enabled = false;
                }
            }
        }
	}
}
