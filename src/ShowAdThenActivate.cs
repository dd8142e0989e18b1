/*
 * Show runs UIManager.Advert.Show; its callback activates this object and, if an animator is set,
 * plays the named animation state.
 */
using UnityEngine;

public class ShowAdThenActivate : MonoBehaviour
{

    public string animation = "DoubleDailyGift-End";
    public Animator animator;
    public void Show()
    {
        UIManager.Advert.Show(() =>
        {
            gameObject.SetActive(true);
            if (animator)
            {
                animator.Play(animation);
            }
        });
    }

}
