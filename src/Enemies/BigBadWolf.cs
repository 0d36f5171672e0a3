/*
 * A hovering enemy that flies toward overrideTransform on the horizontal axis, keeps a set
 * vertical gap above whatever its float ray hits, and attacks once it is horizontally over the
 * target. Awake, which OnEnable reruns, wires the health events and the foe scan and starts two
 * timers: attacks unlock after two seconds and stay locked once the wolf is past endOfDomain,
 * which also raises its hover height. Starting an attack sets chargingUp and disableMovement,
 * which stop Move and the float ray. ChooseAttack then runs either the shake-and-pounce or the arc
 * sweep, and each one clears those flags and restores canAttack after a cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Environment;
using Extension;
using Routines;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Enemies
{
    public class BigBadWolf : Enemy
    {
        /// <summary>
        /// Layer of the Albin target: Awake builds the foe contact filter from it, and CastFloatRay
        /// uses it as the ray's mask.
        /// </summary>
        [SerializeField] private LayerMask _albinLayer;

        /// <summary>
        /// Target vertical gap that CastFloatRay holds; ResetEnemy sets it to 3 and passing
        /// endOfDomain sets it to 30.
        /// </summary>
        public float minDistanceToGround;
        /// <summary>
        /// Seconds waited after either attack before canAttack is restored; TraverseArc uses it
        /// too.
        /// </summary>
        public float primaryAttackCooldown;
        /// <summary>
        /// Hover spring stiffness: vertical force per unit of height error in CastFloatRay.
        /// </summary>
        public float liftForce;
        /// <summary>
        /// Horizontal damping in Move: force removed per unit of x velocity, so the wolf settles
        /// over the target instead of swinging past it.
        /// </summary>
        public float leftRightDamping;
        public float radius;
        public float halfParabolaRange;
        public float upDownDamping;
        /// <summary>
        /// Bounds of the integer draw in ChooseAttack; both weights move by one after every choice.
        /// </summary>
        public int primaryAttackWeight;
        public int secondaryAttackWeight;

        /// <summary>
        /// Set from the start of an attack until the wolf is back under its own control; while set,
        /// Move returns at once and FixedUpdate skips the float ray.
        /// </summary>
        public bool chargingUp;
        private float chargeUpTime;

        /// <summary>
        /// Attack gate; only SetCanAttack turns it on, and OnAboveAlbinBefore clears it so an
        /// attack is not restarted on every physics step.
        /// </summary>
        public bool canAttack;
        public float secondaryAttackSpeedMultiplier;
        public float secondaryAttackDuration;

        public Transform endOfDomain;
        public Transform startOfDomain;

        private Coroutine currentAttack;

        [SerializeField] protected AudioSource enemyAwakeSound;

        /// <summary>
        /// Stands in for Enemy.Awake with an X-only target test and the serialized Albin layer.
        /// Listeners are removed before they are added so that rerunning this from OnEnable does
        /// not register ApplyDamage or Death twice.
        /// </summary>
        private void Awake()
        {
            canAttack = false;

            _rb = GetComponent<Rigidbody2D>();

            _ground = LayerMask.GetMask("Ground");

            TargetReached = HasReachedTargetX;
            enemyLayerCollider.enabled = true;
            mContactFilter2D = new ContactFilter2D() {layerMask = _ground, useLayerMask = true};
            albinContactFilter2D = new ContactFilter2D() {layerMask = _albinLayer, useLayerMask = true};
            ec = FindFirstObjectByType<EnemyController>();
            health.onPlayerHurt.RemoveListener(ApplyDamage);
            health.onPlayerHurt.AddListener(ApplyDamage);
            health.onPlayerDeath.RemoveListener(Death);
            health.onPlayerDeath.AddListener(Death);
            StartCoroutine(CustomRoutines.SlowUpdate(this, RegisterFoe, checkAlbinInterval));
            
            enemyAwakeSound.Play();
            StartCoroutine(WaitALittle());
            StartCoroutine(WaitForEndOfDomain());
        }

        /// <summary>
        /// Runs once per Awake: when the wolf's x passes endOfDomain, it lifts the hover target to
        /// 30 and shuts off attacks.
        /// </summary>
        private IEnumerator WaitForEndOfDomain()
        {
            yield return new WaitUntil(IsEndOfDomain);
            minDistanceToGround = 30f;
            SetCanAttack(false);
        }

        /// <summary>
        /// Also runs right after the first Awake, so StopAllCoroutines drops the first batch of
        /// timers and foe scans before Awake starts them again. The Contains check keeps the
        /// controller's list free of duplicates, since Death removes the wolf from it.
        /// </summary>
        private void OnEnable()
        {
            StopAllCoroutines();
            Awake();
            if (!ec.enemiesInScene.Contains(this))
            {
                ec.enemiesInScene.Add(this);
            }
        }

        /// <summary>
        /// The non-short-circuit &amp; still gives true only when value is true and the wolf is not
        /// past endOfDomain, so no caller can re-enable attacks beyond it.
        /// </summary>
        private void SetCanAttack(bool value)
        {
            canAttack = !IsEndOfDomain() & value;
        }

        /// <summary>
        /// Holds attacks back for two seconds after each Awake.
        /// </summary>
        private IEnumerator WaitALittle()
        {
            yield return new WaitForSeconds(2);
            SetCanAttack(true);
        }

        /// <summary>
        /// Inside FixedUpdate, Time.deltaTime is the fixed step, so timeSinceHit advances in
        /// physics time. The float ray is skipped while charging so the hover spring does not fight
        /// the shake, the pounce or the arc.
        /// </summary>
        private void FixedUpdate()
        {
            timeSinceHit += Time.deltaTime;
            if (!_isFacingRight && _horizontal > 0f || _isFacingRight && _horizontal < 0f)
            {
                Flip();
            }

            if (!disableMovement) Move();
            if (!chargingUp) CastFloatRay();
        }

        /// <summary>
        /// Deactivates the wolf once IsDamageable reports true.
        /// </summary>
        public override IEnumerator Die()
        {
            yield return new WaitUntil(IsDamageable);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Zeroing damage stops both contact handlers from hurting anything during the death delay.
        /// </summary>
        protected override void Death()
        {
            base.Death();
            enemyDeathSound.HandleSoundEffectPlay();
            damage = 0;
            dieRoutine = StartCoroutine(Die());
        }


        private bool IsEndOfDomain()
        {
            return transform.position.x > endOfDomain.position.x;
        }

        /// <summary>
        /// Always steers toward overrideTransform, with no check of foeRegistered.
        /// </summary>
        protected override void Move()
        {
            if (chargingUp)
            {
                return;
            }

            Vector2 direction = GetFoeDirection();

            // The attack starts when the wolf is within moveSpeed × 0.05 of the target on x; for
            // example, with moveSpeed 10 that is 0.5 units.
            if (HasReachedTargetX(direction) && canAttack)
            {
                OnAboveAlbinBefore();
                return;
            }

            // x velocity is clamped to ±moveSpeed before the new force is added.
            _horizontal = direction.normalized.x;
            Vector2 vel = _rb.velocity;
            vel.x = Mathf.Clamp(vel.x, -moveSpeed, moveSpeed);
            _rb.velocity = vel;

            var deltaX = direction.x;

            // Damped spring on x. For example, with acceleration 2, deltaX 5, x velocity 3 and
            // damping 1, forceX is 10 − 3 = 7.
            var forceX = acceleration * deltaX - _rb.velocity.x * leftRightDamping;
            _rb.AddForce(new Vector2(forceX, 0f));
        }

        /// <summary>
        /// Casts up to 50 units toward the target on the Albin layer and pushes the body vertically
        /// toward minDistanceToGround above the hit point; with no hit, only gravity acts.
        /// </summary>
        private void CastFloatRay()
        {
            Vector3 direction = overrideTransform.position - transform.position;

            // Shoot the raycast
            RaycastHit2D hit = Physics2D.Raycast(transform.position, direction, 50, _albinLayer);

            // Check if the ray hits
            if (hit.collider != null)
            {
                var distanceToGround = Mathf.Abs(hit.point.y - transform.position.y);
                var deltaY = minDistanceToGround - distanceToGround;
                // For example, with minDistanceToGround 3, a measured gap of 2, liftForce 5 and no
                // vertical velocity, the push is 5 upward; a gap above 3 gives a downward push.
                var forceY = liftForce * deltaY - _rb.velocity.y * upDownDamping;
                _rb.AddForce(Vector3.up * forceY);
            }
        }

        /// <summary>
        /// Looser than the base threshold of 0.02 × moveSpeed.
        /// </summary>
        protected override bool HasReachedTargetX(Vector2 pos)
        {
            return Mathf.Abs(pos.x) <= moveSpeed * 0.05f;
        }

        /// <summary>
        /// Restores full health and the low hover height; attacks come back only while the wolf is
        /// not past endOfDomain.
        /// </summary>
        public override void ResetEnemy()
        {
            health.hitpoints = health._hpMax;
            minDistanceToGround = 3f;
            SetCanAttack(true);
        }

        /// <summary>
        /// Stops the body and locks movement, the float ray and the attack gate before the chosen
        /// attack runs.
        /// </summary>
        private void OnAboveAlbinBefore()
        {
            _rb.velocity = Vector2.zero;

            canAttack = false;
            chargingUp = true;
            disableMovement = true;
            StartCoroutine(ChooseAttack());
        }


        /// <summary>
        /// Gravity is off for the whole attack, so the pounce travels in a straight line until the
        /// grounded collider touches Ground.
        /// </summary>
        protected override IEnumerator PrimaryAttack()
        {
            var waitBetweenShake = new WaitForSeconds(0.1f);
            var waitUntilGrounded = new WaitUntil(IsGrounded);
            var waitToEnableMovement = new WaitForSeconds(0.7f);
            var cooldown = new WaitForSeconds(primaryAttackCooldown);


            var rX = 0f;
            var rY = 0f;

            Vector2 originalPos = transform.position;
            var gScale = _rb.gravityScale;

            //Disable gravity
            _rb.gravityScale = 0f;

            // Even steps (0, 2, 4, 6) push with a fresh random impulse, and odd steps push back
            // with the negated one, giving four pushes and three counter-pushes 0.1 s apart.
            for (var i = 0; i < 7; i++)
            {
                Vector2 f;
                if (i % 2 == 0)
                {
                    rX = Random.Range(-4f, 4f);
                    rY = Random.Range(-4f, 4f);
                    f = new Vector2(rX, rY);
                    _rb.AddRelativeForce(f, ForceMode2D.Impulse);
                }
                else
                {
                    f = new Vector2(rX, rY);
                    _rb.AddRelativeForce(-f, ForceMode2D.Impulse);
                }

                yield return waitBetweenShake;
            }

            // The snap back to the saved spot and the zeroed velocity undo the drift left by the
            // unmatched fourth push.
            transform.position = originalPos;
            _rb.velocity = Vector2.zero;
            // The impulse is the offset to the target times 30, so a target 2 units away gets an
            // impulse of 60.
            _rb.AddForce(((Vector2) overrideTransform.position - originalPos) * 30f, ForceMode2D.Impulse);

            // Gravity and the float ray come back only after landing; movement returns 0.7 s
            // later, and attacks after the cooldown.
            yield return waitUntilGrounded;

            _rb.velocity = Vector2.zero;
            _rb.gravityScale = gScale;
            chargingUp = false;

            yield return waitToEnableMovement;
            disableMovement = false;

            yield return cooldown;
            SetCanAttack(true);
        }

        /// <summary>
        /// Pulls the wolf to the arc's start once per physics step, ending when the covered
        /// fraction reaches 1, where Lerp lands exactly on start.
        /// </summary>
        private IEnumerator GoToArcStart(Vector2 start)
        {
            float startTime = Time.time;
            float journeyLength = Vector3.Distance(transform.position, start);
            WaitForFixedUpdate waitFixedUpdate = new();
            float fractionOfJourney = 0f;
            while (fractionOfJourney < 1f)
            {
                // Both Lerp ends move: each step lerps from the current position, so the approach
                // eases in while the fraction grows linearly with time.
                var distCovered = (Time.time - startTime) * moveSpeed * secondaryAttackSpeedMultiplier;
                fractionOfJourney = distCovered / journeyLength;
                transform.position = Vector3.Lerp(transform.position, start, fractionOfJourney);

                yield return waitFixedUpdate;
            }
        }

        /// <summary>
        /// Unity runs the nested enumerator to its end before this coroutine finishes.
        /// </summary>
        protected override IEnumerator SecondaryAttack()
        {
            yield return TraverseArc();
        }

        /// <summary>
        /// Returns the chosen attack's enumerator without running it; the caller's StartCoroutine
        /// drives it.
        /// </summary>
        private IEnumerator ChooseAttack()
        {
            // The integer Range excludes the max, and a negative draw picks the arc. For example,
            // with weights −3 and 3 the draw is −3..2, so the arc has a 3-in-6 chance. After an
            // arc, both weights rise to −2 and 3, so the draw is −2..3 and the arc's chance drops
            // to 2 in 6. After a pounce, both fall by one, which shifts the odds back toward the
            // arc.
            var chooser = Random.Range(secondaryAttackWeight, primaryAttackWeight);
            if (chooser < 0)
            {
                secondaryAttackWeight++;
                primaryAttackWeight++;
                return SecondaryAttack();
            }

            primaryAttackWeight--;
            secondaryAttackWeight--;
            return PrimaryAttack();
        }

        /// <summary>
        /// Gravity stays off from the approach to the arc's start until the arc is finished; after
        /// that, control and the float ray return, and attacks return after the cooldown.
        /// </summary>
        private IEnumerator TraverseArc()
        {
            var cooldown = new WaitForSeconds(primaryAttackCooldown);

            var gScale = _rb.gravityScale;
            //Disable gravity
            _rb.gravityScale = 0f;

            (Vector2 start, Vector2 center, Vector2 end) = CreateArc();

            yield return GoToArcStart(start);
            // FollowArc receives the arc's center, half-width, end point, radius and duration.
            yield return transform.FollowArc(center,
                halfParabolaRange, end, radius, secondaryAttackDuration);

            _rb.gravityScale = gScale;
            disableMovement = false;
            chargingUp = false;

            yield return cooldown;
            SetCanAttack(true);
        }

        private void OnDrawGizmos()
        {
        }

        /// <summary>
        /// The arc's center sits radius above a point 0.4 below the target. Its ends lie
        /// halfParabolaRange to each side at the height where a circle of that radius crosses them;
        /// halfParabolaRange must not exceed radius, or Asin's argument goes above 1 and gives NaN.
        /// </summary>
        private (Vector2, Vector2, Vector2) CreateArc()
        {
            var aPos = overrideTransform.position;
            Vector3 a = aPos + Vector3.down * 0.4f;

            var cPos = new Vector2(a.x, a.y + radius);

            if (Math.Abs(radius - halfParabolaRange) < 0.001f) //equal
            {
                var leftCircle = new Vector2(cPos.x - halfParabolaRange, cPos.y);
                var rightCircle = new Vector2(cPos.x + halfParabolaRange, cPos.y);
                return (leftCircle, cPos, rightCircle);
            }

            var chord = 2f * halfParabolaRange;
            // For example, with radius 5 and halfParabolaRange 3, half the central angle is
            // asin(0.6) ≈ 36.87°, height is 5 × 0.8 = 4, and the ends sit at center ±3 on x and 4
            // below it.
            var centralAngle = 2f * Mathf.Asin(chord / radius * 0.5f);
            var height = radius * Mathf.Cos(centralAngle * 0.5f);


            var left = new Vector2(cPos.x - halfParabolaRange, cPos.y - height);
            var right = new Vector2(cPos.x + halfParabolaRange, cPos.y - height);

            return (left, cPos, right);
        }

        /// <summary>
        /// Same construction as CreateArc(), but the arc's center lies radius along arcDir from a
        /// point 0.4 along arcDir from the target. Directions other than the four axis units fall
        /// back to the upward layout.
        /// </summary>
        private (Vector2, Vector2, Vector2) CreateArc(Vector2 arcDir)
        {
            if (Math.Abs(radius - halfParabolaRange) < 0.001f) //equal
            {
                return (Vector2.left, Vector2.up, Vector2.right);
            }

            var chord = 2f * halfParabolaRange;
            var centralAngle = 2f * Mathf.Asin(chord / radius * 0.5f);
            var height = radius * Mathf.Cos(centralAngle * 0.5f);

            var a = (Vector2) overrideTransform.position + arcDir * 0.4f;

            Vector2 cPos, aCorner, bCorner;

            if (arcDir.Equals(Vector2.up))
            {
                cPos = new Vector2(a.x, a.y + radius);
                aCorner = new Vector2(cPos.x - halfParabolaRange, cPos.y - height);
                bCorner = new Vector2(cPos.x + halfParabolaRange, cPos.y - height);
            }
            else if (arcDir.Equals(Vector2.left))
            {
                cPos = new Vector2(a.x - radius, a.y);
                aCorner = new Vector2(cPos.x - height, cPos.y - halfParabolaRange);
                bCorner = new Vector2(cPos.x - height, cPos.y + halfParabolaRange);
            }
            else if (arcDir.Equals(Vector2.down))
            {
                cPos = new Vector2(a.x, a.y - radius);
                aCorner = new Vector2(cPos.x - halfParabolaRange, cPos.y + height);
                bCorner = new Vector2(cPos.x + halfParabolaRange, cPos.y + height);
            }
            else if (arcDir.Equals(Vector2.right))
            {
                cPos = new Vector2(a.x + radius, a.y);
                aCorner = new Vector2(cPos.x - height, cPos.y + halfParabolaRange);
                bCorner = new Vector2(cPos.x - height, cPos.y - halfParabolaRange);
            }
            else
            {
                cPos = new Vector2(a.x, a.y + radius);
                aCorner = new Vector2(cPos.x - halfParabolaRange, cPos.y - height);
                bCorner = new Vector2(cPos.x + halfParabolaRange, cPos.y - height);
            }

            return (aCorner, cPos, bCorner);
        }

        protected override Vector2 GetFoeDirection()
        {
            return overrideTransform.position - transform.position;
        }

        /// <summary>
        /// Deals damage through trigger contacts, which the base class handles only for collisions;
        /// zero damage after death turns this off.
        /// </summary>
        protected void OnTriggerEnter2D(Collider2D other)
        {
            if (damage == 0) return;
            if (other.gameObject.TryGetComponent(out Health h))
            {
                h.TakeDamage(damage, transform.position);
                enemyHitSound.Play();
            }
        }
    }
}
