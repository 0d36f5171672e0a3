/*
 * Shared behaviour for walking enemies: each physics step drives a force toward either the
 * registered foe or the current waypoint, and a slow periodic scan (RegisterFoe) switches between
 * the two. OnEnable resets visuals and motion and registers the enemy with EnemyController; Death
 * unregisters it. Damage freezes movement, knocks the body back and flashes the sprite until
 * IsDamageable allows control again, and OnDisable stops every stored coroutine so a reused object
 * starts clean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Environment;
using Extension;
using Routines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Enemies
{
    public abstract class Enemy : DamageableBehaviour
    {
        /// <summary>
        /// Waypoint Group to be followed by the enemy when no foe is registered
        /// </summary>
        public WaypointGroup wg;

        /// <summary>
        /// Index into wg.mWaypoints; together with _fromEnd it walks the path back and forth.
        /// </summary>
        private int WaypointIdx = 0;
        private bool _fromEnd;

        //Movement
        protected Rigidbody2D _rb;
        public SpriteRenderer representation;
        protected bool _isFacingRight;
        protected float _horizontal;
        public float aggroRange;
        public float checkAlbinInterval;

        //Jump
        public bool isJumping;
        protected LayerMask _ground;
        public bool ignoreWaypointY;
        public bool foeRegistered;

        /// <summary>
        /// Used to follow a target instead of following wg
        /// </summary>
        [SerializeField] public Transform overrideTransform;

        public bool canJump;

        [FormerlySerializedAs("jumpGapRight")]
        [FormerlySerializedAs("jumpCheck1")]
        public Collider2D jumpGap;

        [FormerlySerializedAs("jumpObstacleRight")]
        public Collider2D jumpObstacle;

        public Collider2D grounded;

        public Collider2D enemyLayerCollider;
        
        protected Coroutine jumpRoutine;

        //Handle Coroutines
        protected Coroutine damageRoutine;
        protected Coroutine dieRoutine;
        protected Coroutine flashRoutine;
        

        protected ContactFilter2D mContactFilter2D;
        protected ContactFilter2D albinContactFilter2D;

        [SerializeField] protected AudioSource enemyJumpSound;
        [SerializeField] protected AudioSource enemyMoveSound;
        [SerializeField] protected AudioSource enemyDeathSound;
        [SerializeField] protected AudioSource enemyHurtSound;
        [SerializeField] public AudioSource enemyHitSound;

        protected EnemyController ec;

        protected TargetFunction TargetReached;

        protected delegate bool TargetFunction(Vector2 pos);

        protected void Awake()
        {
            _rb = GetComponent<Rigidbody2D>();

            _ground = LayerMask.GetMask("Ground");

            // With ignoreWaypointY, a waypoint counts as reached on x alone; otherwise the full 2D
            // distance must be small.
            TargetReached = ignoreWaypointY ? HasReachedTargetX : HasReachedTarget;
            enemyLayerCollider.enabled = true;
            mContactFilter2D = new ContactFilter2D() {layerMask = _ground, useLayerMask = true};
            albinContactFilter2D = new ContactFilter2D()
                {layerMask = LayerMask.GetMask("Albin"), useLayerMask = true};

            health.onPlayerHurt.AddListener(ApplyDamage);
            health.onPlayerDeath.AddListener(Death);
            ec = FindFirstObjectByType<EnemyController>();
        }

        
        public virtual void ResetEnemy()
        {
            health.hitpoints = health._hpMax;
        }

        /// <summary>
        /// Restores a reused enemy: full opacity, damage 1, still body, fresh timers, the first
        /// waypoint and a new foe scan.
        /// </summary>
        protected void OnEnable()
        {
            grounded.enabled = true;
            enemyLayerCollider.enabled = true;
            damage = 1;
            var color = representation.color;
            color.a = 1.0f;
            representation.color = color;
            _rb.velocity = Vector2.zero;
            timeSinceHit = 0f;
            isJumping = false;
            WaypointIdx = 0;
            ec.enemiesInScene.Add(this);
            StartCoroutine(CustomRoutines.SlowUpdate(this, RegisterFoe, checkAlbinInterval));
        }

        /// <summary>
        /// Updates the direction in which the enemy is facing
        /// </summary>
        protected void Flip()
        {
            _isFacingRight = !_isFacingRight;
            Transform myTransform = transform;
            var localScale = myTransform.localScale;
            localScale.x *= -1f;
            myTransform.localScale = localScale;
        }

        protected override void Move()
        {
            if (disableMovement)
            {
                return;
            }

            // Foe direction is used while a foe is registered; otherwise the current waypoint's
            // direction is used.
            Vector2 direction = foeRegistered
                ? GetFoeDirection()
                : GetWaypointDirection();
            _horizontal = direction.normalized.x;
            Vector2 vel = _rb.velocity;
            vel.x = Mathf.Clamp(vel.x, -moveSpeed, moveSpeed);
            _rb.velocity = vel;

            // Force is applied along the body's local x, scaled by the direction's sign and size
            // after x velocity is clamped to ±moveSpeed.
            _rb.AddRelativeForce(new Vector2(acceleration * _horizontal, 0f),
                ForceMode2D.Force);

            // The looping move sound is given the airborne state.
            enemyMoveSound.HandlePlayContinousSound(!IsGrounded());
            
            // Reaching a target also resets the index to 0 while chasing a foe.
            if (TargetReached(direction))
            {
                GetNextWaypoint();
            }
        }

        /// <summary>
        /// Counts Ground colliders touching the grounded probe; the result only needs to be above
        /// zero.
        /// </summary>
        protected bool IsGrounded()
        {
            Collider2D[] results = new Collider2D[2];
            return grounded.OverlapCollider(mContactFilter2D, results) > 0;
        }

        /// <summary>
        /// Reports a gap when the probe ahead touches no Ground.
        /// </summary>
        protected virtual bool CheckJumpGap()
        {
            Collider2D[] results = new Collider2D[1];
            return jumpGap.OverlapCollider(mContactFilter2D,
                results) == 0;
        }

        /// <summary>
        /// Reports an obstacle when the probe ahead touches Ground.
        /// </summary>
        protected virtual bool CheckJumpObstacle()
        {
            Collider2D[] results = new Collider2D[1];
            return jumpObstacle.OverlapCollider(mContactFilter2D,
                results) > 0;
        }

        protected virtual Vector2 GetWaypointDirection()
        {
            return wg.mWaypoints[WaypointIdx].position -
                   transform.position;
        }

        protected virtual Vector2 GetFoeDirection()
        {
            return overrideTransform.position -
                   transform.position;
        }

        protected override IEnumerator Jump()
        {
            _rb.AddRelativeForce(new Vector2(0, jumpForce),
                ForceMode2D.Impulse);
            isJumping = true;
            enemyJumpSound.HandleSoundEffectPlay();
            yield return new WaitUntil(IsGrounded);
            isJumping = false;
        }

        public float Horizontal => _horizontal;

        /// <summary>
        /// Takes the first Albin collider within aggroRange as the target; with none, it clears the
        /// target and falls back to waypoints.
        /// </summary>
        protected virtual void RegisterFoe()
        {
            Collider2D[] results = new Collider2D[1];
            if (Physics2D.OverlapCircle(transform.position,
                aggroRange, albinContactFilter2D, results) > 0)
            {
                foeRegistered = true;
                overrideTransform = results[0].transform;
            }
            else
            {
                foeRegistered = false;
                overrideTransform = null;
            }
        }

        protected virtual void OnCollisionEnter2D(Collision2D other)
        {
            if (damage == 0) return;
            if (other.gameObject.TryGetComponent(out Health h))
            {
                h.TakeDamage(damage, transform.position);
                enemyHitSound.Play();
            }
        }

        protected override IEnumerator OnDamageTaken(Func<bool> predicate, Vector2 hitFrom)
        {
            // Knockback is pushed away from the hit horizontally with a fixed upward lift. For
            // example, a hit from directly to the right gives an impulse of (−15, 10).
            var knockbackDirection = (hitFrom - (Vector2) transform.position).normalized;
            _rb.AddRelativeForce(new Vector2(-knockbackDirection.x * 15f, 10f), ForceMode2D.Impulse);
            yield return new WaitUntil(predicate);
            disableMovement = false;
        }

        protected override void ApplyDamage(Vector2 hitFrom)
        {
            // Hits are ignored until timeSinceHit reaches timeInvulnerable; a hit that lands
            // resets the timer and stops movement until OnDamageTaken's wait ends.
            if (timeInvulnerable > timeSinceHit) return;
            _rb.velocity = Vector2.zero;
            timeSinceHit = 0f;
            disableMovement = true;
            flashRoutine = StartCoroutine(Flash(IsDamageable, 0.05f, representation));
            damageRoutine = StartCoroutine(OnDamageTaken(IsDamageable, hitFrom));
            enemyHurtSound.Play();
        }

        protected override void Death()
        {
            base.Death();
            ec.enemiesInScene.Remove(this);
        }

        /// <summary>
        /// Walks the path back and forth. With 3 waypoints the index runs 0, 1, 2, 1, 0, 1, 2, …
        /// With one waypoint, or while a foe is registered, it stays at 0.
        /// </summary>
        protected virtual void GetNextWaypoint()
        {
            if (wg.mWaypoints.Count == 1 || foeRegistered)
            {
                WaypointIdx = 0;
            }
            else if (WaypointIdx == wg.mWaypoints.Count - 1 || _fromEnd && WaypointIdx > 0)
            {
                _fromEnd = true;
                WaypointIdx--;
            }
            else
            {
                _fromEnd = false;
                WaypointIdx++;
            }
        }

        /// <summary>
        /// For example, with moveSpeed 10 the target is reached within 0.2 units on x, or within
        /// 0.1 units in 2D for HasReachedTarget.
        /// </summary>
        protected virtual bool HasReachedTargetX(Vector2 pos)
        {
            return Mathf.Abs(pos.x) <= moveSpeed * 0.02f;
        }

        protected virtual bool HasReachedTarget(Vector2 pos)
        {
            return pos.magnitude <= moveSpeed * 0.01f;
        }

        bool IgnoreReachingTarget(Vector2 pos)
        {
            return false;
        }

        /// <summary>
        /// Stops stored coroutines and clears the movement and jump flags so that re-enabling does
        /// not inherit a half-finished jump, knockback or death.
        /// </summary>
        private void OnDisable()
        {
            if (jumpRoutine != null) StopCoroutine(jumpRoutine);
            if (damageRoutine != null) StopCoroutine(damageRoutine);
            if (dieRoutine != null) StopCoroutine(dieRoutine);
            if (flashRoutine != null) StopCoroutine(flashRoutine);
            disableMovement = false;
            isJumping = false;
        }
    }
}
