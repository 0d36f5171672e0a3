/*
 * Flies an enemy's shot toward the parent's override target each time it is enabled. It damages
 * any Health it enters and deactivates itself on contact or once timeToLive seconds pass.
 * Deactivating rather than destroying lets the same object be enabled and aimed again.
 */
using UnityEngine;
using Extension;

namespace Projectiles 
{
    public class Projectile : MonoBehaviour 
    {
        public Enemies.Enemy parent;
        public int damage;
        public float range;
        public Rigidbody2D rb;
        public float timeToLive;
        public float projectileSpeed;
        public float projectileForce;
        private float time;
        private void Awake()
        {
            time = 0;
        }
        private void OnEnable()
        {
            if(parent.overrideTransform != null)
            {
                SeekTarget(parent.overrideTransform.position);
            }
        }
        /// <summary>
        /// Aims from the parent enemy's position, not the projectile's. For example, a target
        /// offset of (4,3) normalizes to (0.8,0.6), so a projectileForce of 100 pushes with (80,60)
        /// along the projectile's local axes. Only the carried-over x speed is clamped, to
        /// ±projectileSpeed.
        /// </summary>
        void SeekTarget(Vector2 targetPosition)
        {
            Vector2 diff = targetPosition - (Vector2)parent.transform.position;
            Vector2 velocity = rb.velocity;
            velocity.x = Mathf.Clamp(velocity.x, -projectileSpeed, projectileSpeed);
            rb.velocity = velocity;
            rb.AddRelativeForce(diff.normalized * projectileForce);
        }
        private void OnDrawGizmos()
        {
        }
        private void Hit(Collider2D col)
        {
            // With zero damage the projectile ignores contacts and keeps flying.
            if(damage == 0) {  return;  }

            if(col.gameObject.TryGetComponent<Health>(out Health health))
            {
                health.TakeDamage(damage, transform.position);
                parent.enemyHitSound.HandleSoundEffectPlay();
            }
            // Reached for any collider, so hitting scenery also ends the shot.
            ResetThis();
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            Hit(other);
        }
        private void FixedUpdate()
        {
            CheckIfOutsideRange();
        }
        void CheckIfOutsideRange()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the lifetime advances
            // once per physics tick.
            time += Time.deltaTime;
            if(timeToLive < time)
            {
                ResetThis();
            }
        }
        protected virtual void ResetThis()
        {
            time = 0;
            gameObject.SetActive(false);
        }
    }
}
