/*
 * Tracks one object's hit points and shows its health canvas; TakeDamage and the heal loop each
 * show the canvas and restart a 2 s timer that hides it. The hurt event fires before damage is
 * subtracted, and reaching zero fires the death event and refills at once. Awake, OnEnable and
 * Reset all refill to _hpMax and hide the canvas.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class Health : MonoBehaviour
{
    [SerializeField]
    public int hitpoints;

    public int _hpMax;

    [FormerlySerializedAs("OnPlayerDeath")]
    public UnityEvent onPlayerDeath = new UnityEvent();

    [FormerlySerializedAs("OnPlayerHurt")]
    public DamageEvent onPlayerHurt = new DamageEvent();

    public UnityEvent onPlayerHeal = new UnityEvent();

    public Canvas canvas;

    public Image representation;
    private Coroutine _waitRoutine;
    private Coroutine _healRoutine;

    private void Awake()
    {
        hitpoints = _hpMax;
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
        }

        canvas.enabled = false;
    }

    private void OnEnable()
    {
        hitpoints = _hpMax;
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
        }

        canvas.enabled = false;
    }

    public void Reset()
    {
        hitpoints = _hpMax;
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
        }

        canvas.enabled = false;
    }

    public void TakeDamage(int damage, Vector2 hitFrom)
    {
        // Only one hide timer runs at a time; stopping the old one keeps the canvas up a full 2 s
        // after the latest hit.
        if (_waitRoutine != null)
        {
            StopCoroutine(_waitRoutine);
        }

        _waitRoutine = StartCoroutine(DisableCanvas());
        onPlayerHurt.Invoke(hitFrom);
        hitpoints -= damage;
        // The float cast avoids integer division, so 7 of 10 gives 0.7 instead of 0.
        representation.fillAmount = (float)hitpoints / _hpMax;
        if (hitpoints <= 0)
        {
            onPlayerDeath.Invoke();
            // onPlayerDeath listeners still read the zero or negative value; the refill happens
            // after they return.
            hitpoints = _hpMax;
            if (_waitRoutine != null)
            {
                StopCoroutine(_waitRoutine);
            }
        }
    }

    private IEnumerator IncrementHealth()
    {
        // Adds one point per second, half a second on either side of the increment, so 7 of 10
        // takes 3 s. The canvas stays up because its 2 s timer restarts on every pass.
        while (hitpoints != _hpMax)
        {
            if (_waitRoutine != null)
            {
                StopCoroutine(_waitRoutine);
            }

            _waitRoutine = StartCoroutine(DisableCanvas());
            yield return new WaitForSeconds(.5f);
            hitpoints++;
            onPlayerHeal.Invoke();
            representation.fillAmount = (float)hitpoints / _hpMax;
            yield return new WaitForSeconds(.5f);
        }


    }

    public void HealToFull()
    {
        // Restarting keeps a single heal loop running.
        if (_healRoutine != null)
        {
            StopCoroutine(_healRoutine);
        }

        _healRoutine = StartCoroutine(IncrementHealth());
    }

    private IEnumerator DisableCanvas()
    {
        canvas.enabled = true;
        yield return new WaitForSeconds(2f);
        canvas.enabled = false;
    }
}
