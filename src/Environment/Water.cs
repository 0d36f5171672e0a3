/*
 * Sends a damaging wave sideways toward a waypoint and deactivates it on arrival. Any Health it
 * touches takes damage from the wave's position.
 */
using UnityEngine;

namespace Environment 
{
    public class Water : MonoBehaviour
    {
        public Transform waypoint;
        public Rigidbody2D rb;
        public int damage;
        [SerializeField] private AudioSource waveSoundEffect;

        public float speed;
        private void Awake()
        {
            Move();
            waveSoundEffect.Play();
        }
        void Move()
        {
            Vector2 position = transform.position;
            // Only the x offset is used, so the wave travels level whatever the waypoint's height.
            Vector2 moveDir = new Vector2(waypoint.position.x - position.x, 0).normalized;

            rb.velocity = moveDir * speed;
            
        }
        private void OnEnable()
        {
            // Re-aims the wave each time it is re-enabled. On first activation, Move runs both in
            // Awake and here.
            Move();
        }
        private void FixedUpdate()
        {
            if (HasReachedTarget(waypoint.position))
            {
                Die();
            }
        }
        void Die()
        {
            gameObject.SetActive(false);
        }

        bool HasReachedTarget(Vector2 pos)
        {
            // The wave travels level, so only x counts. The tolerance scales with speed: at speed 5,
            // the wave stops within 0.5 units of the waypoint's x.
            return Mathf.Abs(transform.position.x - pos.x) <= speed * 0.1f;
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.TryGetComponent<Health>(out Health health))
            {
                health.TakeDamage(damage, transform.position);
            }
        }
    }
}
