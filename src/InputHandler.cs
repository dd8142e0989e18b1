/*
 * Collects mouse and touch input once per frame into static fields that other code reads. Two
 * fingers become a pinch-zoom scroll delta, one finger emulates the mouse, and presses that start
 * on UI are suppressed. A press records mouseDownLocation and counts as a click through Clicked
 * until the pointer moves more than maxClickDistance pixels or everything is released. LatchInput
 * lets only one caller claim input until UnLatchInput is called, and while input is latched the
 * touch-specific handling is skipped.
 */
using UnityEngine;

using UnityEngine.EventSystems;

public class InputHandler : MonoBehaviour {

    public static Vector2 mouseScrollDelta;
    public static Vector3 mousePosition;

    static bool uiInteraction = false;

    static Vector2 mouseDownLocation;
    public float maxClickDistance = 10;
    public static bool Clicked {
        get {
            // Vector2.zero serves as "no press recorded".
            return mouseDownLocation != Vector2.zero;
        }
    }

    static bool inputLatched = false;
    

    
    public static bool LatchInput() {
        if (!inputLatched) {
            inputLatched = true;
            return true;
        }
        return false;
    }
    public static void UnLatchInput() {
        inputLatched = false;
    }

    void Start() {
    }

    public static bool mouseDown;
    public static bool mousePressed;
    public static bool mouseUp;

    public static bool interactionEnabled = false;

    public static void CancelMousePress() {
        mouseDown = false;
        mouseDownLocation = Vector2.zero;
        interactionEnabled = false;
        // Setting uiInteraction keeps mouseDown and mousePressed false every frame until all
        // buttons and touches are released.
        uiInteraction = true;
    }

    public static void CancelUIInteraction() {
        mouseDownLocation = Input.mousePosition;
        interactionEnabled = true;
        uiInteraction = false;
    }

    static bool pinchZooming = false;

    void Update() {
        mouseScrollDelta = Input.mouseScrollDelta;

        mouseDown = Input.GetMouseButtonDown(0);
        mousePressed = Input.GetMouseButton(0);
        mouseUp = Input.GetMouseButtonUp(0);
        mousePosition = Input.mousePosition;

        if (Input.touches.Length >= 2 && !inputLatched) {
            mouseDown = false;
            mousePressed = false;
            if (Input.touches[0].phase == TouchPhase.Began || Input.touches[1].phase == TouchPhase.Began) {
                pinchZooming = true;
            }
            if (pinchZooming) {
                Vector2 td1 = Input.touches[0].position - Input.touches[0].deltaPosition;
                Vector2 td2 = Input.touches[1].position - Input.touches[1].deltaPosition;
                float oldD = (td1 - td2).magnitude;

                float newD = (Input.touches[0].position - Input.touches[1].position).magnitude;
                // The previous finger distance minus the current one, scaled by -0.05: fingers
                // moving apart from 100 to 120 pixels give a deltaD of -20 and a scroll of +1.
                float deltaD = oldD - newD;
                mouseScrollDelta.y = -0.05f * deltaD;
                interactionEnabled = false;
            }
            
        }
        else {
            pinchZooming = false;
            if (Input.touches.Length == 1 && !inputLatched) {
                mouseDown = Input.touches[0].phase == TouchPhase.Began;
                mousePressed = true;

                // A touch that begins over a UI element is not reported as a press.
                if (EventSystem.current && EventSystem.current.IsPointerOverGameObject(0) && mouseDown) {
                    // This object is under touch position!
                    mouseDown = false;
                    mousePressed = false;
                }

                mouseUp = Input.touches[0].phase == TouchPhase.Ended  || Input.touches[0].phase == TouchPhase.Canceled;
            }

            if (mouseDown) {
                // When XUtils.IsUISelected() returns true, the press is treated as UI interaction
                // instead of a click.
                if (XUtils.IsUISelected()) {
                    uiInteraction = true;
                    mouseDown = false;
                }
                else {
                    mouseDownLocation = Input.mousePosition;
                    interactionEnabled = true;
                }
            }
            if (mousePressed) {
                if (Vector3.Distance(mouseDownLocation, Input.mousePosition) > maxClickDistance) {
                    mouseDownLocation = Vector2.zero;
                    interactionEnabled = false;
                }
            }
            else if (!mouseDown && !mousePressed && !mouseUp) {
                mouseDownLocation = Vector2.zero;
                interactionEnabled = false;
                uiInteraction = false;
            }
            if (uiInteraction) {
                mouseDown = false;
                mousePressed = false;
            }
        }
        if (pinchZooming) {
            mousePressed = false;
        }
    }
}
