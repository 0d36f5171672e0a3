/*
 * A ground-walking enemy that jumps when its gap probe finds no ground ahead or its obstacle probe
 * finds some, and that keeps its damaged state visible until the death sound ends.
 */
using System.Collections;
using System.Collections.Generic;
using Extension;
using Routines;
using UnityEngine.Events;
using UnityEngine;

namespace Enemies
{
    public class Dateit : Enemy
    {
        private void FixedUpdate()
        {
            timeSinceHit += Time.deltaTime;
            if (!_isFacingRight && _horizontal > 0f || _isFacingRight && _horizontal < 0f)
            {
                Flip();
            }

            // A jump is allowed only when the enemy is on the ground, not already jumping,
            // movement is on, and one of the probes fires.
            canJump = !isJumping && IsGrounded() && (CheckJumpGap() || CheckJumpObstacle()) &&
                      !disableMovement;

            if (canJump)
                jumpRoutine = jumpRoutine == null ? StartCoroutine(Jump()) : null;
            Move();
        }

        protected override IEnumerator SecondaryAttack()
        {
            return null;
        }

        protected override void Death()
        {
            base.Death();
            enemyDeathSound.HandleSoundEffectPlay();
            damage = 0;
            disableMovement = true;
            dieRoutine = StartCoroutine(Die());
        }

        /// <summary>
        /// Raising timeInvulnerable to the clip length lengthens the IsDamageable wait; the old
        /// value is put back after deactivation, ready for reuse.
        /// </summary>
        public override IEnumerator Die()
        {
            var oldTimeInvulnerable = timeInvulnerable;
            timeInvulnerable = enemyDeathSound.clip.length;
            yield return new WaitUntil(IsDamageable);
            gameObject.SetActive(false);
            timeInvulnerable = oldTimeInvulnerable;
        }
    }
}
