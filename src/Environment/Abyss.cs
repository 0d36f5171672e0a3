/*
 * Catches whatever falls into the trigger. The object tagged "Albin" fires the reset event, and
 * anything else is deactivated.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Environment 
{
    public class Abyss : MonoBehaviour
    {
        public UnityEvent reset;
        private void Awake()
        {
            // Turns off collisions between these two layers, so ground colliders pass through the
            // pit without physical contact.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Abyss"), LayerMask.NameToLayer("Ground"));
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Albin"))
            {
                reset.Invoke();
                return;
            }
            other.gameObject.SetActive(false);
        }
    }
}
