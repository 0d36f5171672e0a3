/*
 * Inspector-wirable UnityEvent whose Vector2 is the hit source position that Health passes.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class DamageEvent : UnityEvent<Vector2>
{
}
