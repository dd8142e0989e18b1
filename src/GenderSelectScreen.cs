/*
 * Character choice screen. SelectGender starts the intro with the chosen character, stores the
 * choice in PlayerPrefs and plays the matching exit animation. EndAnimation detaches that
 * character before destroying the screen so that the character survives.
 */
using UnityEngine;

using UnityEngine.UI;

public class GenderSelectScreen : MonoBehaviour {
    public Animation[] characterAnim;
    public Transform[] characters;
    private float characterTransitionT;

    public float characterTransitionDuration = 0.5f;

    private CanvasGroup canvasGrp;

    private Vector3 lastCharacterPositon;
    private Vector3 lastCharacterScale;
    private Vector3 targetScale;
    float delay = 0.01f;
    public Animator ribbonAnimator;

    void Start() {
        canvasGrp = GetComponent<CanvasGroup>();
    }

    int selectedChar = -1;
    public Transform selectedCharacterNode;

    /// <summary>
    /// gender indexes characters: 1 is female, 2 is the Cactus character, and any other value plays
    /// the male exit.
    /// </summary>
    public void SelectGender(int gender) {
        ribbonAnimator.Play("RibbonEnd");
        UIManager.main.StartIntro(characters[gender]);
        selectedChar = gender;
        PlayerPrefs.SetInt("shownIntro", 1);

        if (gender == 1) {
            CharacterSelection.playerGender = CharacterSelection.Gender.Female;
            PlayerPrefs.SetInt("playerGender", 1);

            GetComponent<Animation>().Play("ExitGenderSelectF");
        }
        else if (gender == 2) {
            PlayerPrefs.SetString("selectedChar", "Cactus");
            CharacterSelection.Select("Cactus");

            GetComponent<Animation>().Play("ExitGenderSelectC");
        }
        else {
            GetComponent<Animation>().Play("ExitGenderSelectM");
        }
    }

    public void UnlinkCharacter() {
        if (selectedChar >= 0) {
            // Detaches while keeping world position, since destroying this GameObject would
            // otherwise destroy the character with it; IntroAnimation then reparents it under its
            // own node.
            characters[selectedChar].SetParent(null, true);
            selectedChar = -1;
        }
    }

    public void EndAnimation() {
        UnlinkCharacter();
        Destroy(gameObject);
    }

}
