/*
 * Slows enemies and the player inside the trigger by raising their Rigidbody2D drag to 10.
 */
using UnityEngine;

namespace Environment 
{
    public class Aura : MonoBehaviour 
    {
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Enemy") || other.CompareTag("Albin"))
            {
                other.GetComponent<Rigidbody2D>().drag = 10;
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            // Leaving sets drag to 0, whatever value the body had before it entered.
            if (other.CompareTag("Enemy") || other.CompareTag("Albin"))
            {
                other.GetComponent<Rigidbody2D>().drag = 0;
            }
        }
    }
}
