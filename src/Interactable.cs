/*
 * Base for objects the player can use: it needs a Collider2D and hides its prompt canvas in Awake,
 * showing it while a collider is in the trigger. The generic subclasses only add an
 * interactionEvent with zero to four arguments.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider2D))]
public abstract class InteractableBase : MonoBehaviour
{
    public Canvas interactText;

    public abstract void Interact();

    protected void Awake()
    {
        interactText.enabled = false;
    }

    /// <summary>
    /// The other collider isn't checked, so any collider entering the trigger shows the prompt, not
    /// only the player.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        interactText.enabled = true;
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        interactText.enabled = false;
    }
}

public abstract class Interactable : InteractableBase
{
    public UnityEvent interactionEvent;
}

public abstract class Interactable<T0> : InteractableBase
{
    public UnityEvent<T0> interactionEvent;
}

public abstract class Interactable<T0, T1> : InteractableBase
{
    public UnityEvent<T0, T1> interactionEvent;
}

public abstract class Interactable<T0, T1, T2> : InteractableBase
{
    public UnityEvent<T0, T1, T2> interactionEvent;
}

public abstract class Interactable<T0, T1, T2, T3> : InteractableBase
{
    public UnityEvent<T0, T1, T2, T3> interactionEvent;
}
