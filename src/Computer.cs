/*
 * Interactable that fires its event, sets the Boot animator bool and plays its sound on every
 * Interact, with no one-shot guard.
 */
using UnityEngine;

public class Computer : Interactable
{
    private static readonly int Boot = Animator.StringToHash("Boot");
    public Animator animator;
    [SerializeField]
    protected AudioSource computerSoundEffect;

    public override void Interact()
    {
        interactionEvent.Invoke();
        animator.SetBool(Boot, true);
        computerSoundEffect.Play();
    }
}
