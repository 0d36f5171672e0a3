/*
 * Win pickup: Interact hides the prompt, passes this object to the interactionEvent listeners and
 * plays the win animation and sound. After 2 s it shows the win canvas and deactivates this
 * object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DateVatten : Interactable<DateVatten>
{
    private static readonly int Win = Animator.StringToHash("Win");

    public Animator animator;
    public Canvas winCanvas;
    [SerializeField]
    private AudioSource winSoundEffect;

    public override void Interact()
    {
        interactText.enabled = false;
        interactionEvent.Invoke(this);
        animator.SetBool(Win, true);
        winSoundEffect.Play();
        StartCoroutine(WaitAndDisable());
    }

    private IEnumerator WaitAndDisable()
    {
        yield return new WaitForSeconds(2f);
        winCanvas.enabled = true;
        gameObject.SetActive(false);
    }
}
