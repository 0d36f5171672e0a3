/*
 * Moves a platform back and forth along its WaypointGroup. Reaching a waypoint fires
 * targetReached, which the group controller uses to set isAtTarget, and the platform stays still
 * while that flag is set. Bodies that touch the platform are parented to it so they ride along.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Environment 
{
    public class MovingPlatform : MonoBehaviour
    {
        public WaypointGroup waypoints;
        private int _waypointIdx;
        public float speed;
        public float speedMultiplier;

        public PlatformGroupController controller;
        public bool isAtTarget;
        public bool fromEnd;

        private Vector2 direction;

        public UnityEvent<MovingPlatform> targetReached;

        private void Start()
        {
            controller = GetComponentInParent<PlatformGroupController>();
            targetReached.AddListener(controller.SynchronizePlatforms);
            Initialise();
        }

        void Initialise()
        {
            // A zero speed would also make the arrival tolerance zero, so it defaults to 2.
            if (speed == 0) { speed = 2; }

            // If the platform doesn't start on its current waypoint, it is snapped there and sent
            // on to the next one.
            if (!HasReachedTarget(waypoints.mWaypoints[_waypointIdx].transform.position))
            {
                transform.position = waypoints.mWaypoints[_waypointIdx].transform.position;
                GetNextWaypoint();
            }
        }
        
        private void FixedUpdate()
        {
            ComputeMovement();
        }

        void ComputeMovement()
        {
            if (isAtTarget) { return; }
            
            Vector2 position = transform.position;
            Vector2 tgtPos = waypoints.mWaypoints[_waypointIdx].position;
            Vector2 moveDir = (tgtPos - position).normalized;
            transform.Translate(moveDir * ((speed * speedMultiplier) * Time.deltaTime));

            if (HasReachedTarget(tgtPos))
            {
                GetNextWaypoint();
            }
        }
        void GetNextWaypoint()
        {
            targetReached.Invoke(this);

            // Direction flips at either end, so the targets run in a ping-pong order. With three
            // waypoints the targets go 1, 2, 1, 0, 1.
            if(_waypointIdx == waypoints.mWaypoints.Count - 1)
            {
                fromEnd = true;
            } 
            else if(_waypointIdx == 0)
            {
                fromEnd = false;
            }

            if(fromEnd)  _waypointIdx--;
            else _waypointIdx++;

            // Stored so bodies leaving the platform can inherit this heading.
            direction = (waypoints.mWaypoints[_waypointIdx].position - transform.position).normalized;
        }
        bool HasReachedTarget(Vector2 pos)
        {
            // The tolerance scales with speed: at speed 2, anything within 0.02 units counts as
            // arrived.
            return Vector2.Distance(transform.position, pos) <= speed * 0.01f;
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            other.transform.SetParent(transform);
        }
        private void OnCollisionExit2D(Collision2D other)
        {
            other.transform.SetParent(null);
            // Gives the leaving body the platform's base speed along its current heading, so it
            // keeps momentum after being unparented.
            other.rigidbody.velocity += speed * direction;
        }
    }
}
