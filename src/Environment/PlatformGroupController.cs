/*
 * Keeps a group of child platforms in step. It scales each platform's speed by its path length so
 * that all take the same time. It also holds every platform that reaches a waypoint until the rest
 * have reached theirs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Environment 
{
    public class PlatformGroupController : MonoBehaviour
    {
        public MovingPlatform[] mPlatforms;

        private void Start()
        {
            mPlatforms = GetComponentsInChildren<MovingPlatform>();
            float maxDis = Mathf.Max(GetAllDistances());

            foreach (var p in mPlatforms)
            {
                // The longest path gets a multiplier of 1. With paths of 10 and 5 units, the
                // second platform moves at 0.5, so both finish together.
                p.speedMultiplier = p.waypoints.mDistance / maxDis;
            }
        }

        public void SynchronizePlatforms(MovingPlatform platform)
        {
            platform.isAtTarget = true;
            // Each arrival starts its own waiting coroutine. Once every flag is true, the waiting
            // coroutines clear all the flags and the platforms move on together.
            StartCoroutine(HoldUntilAllPlatformsHaveReachedTarget());
        }

        IEnumerator HoldUntilAllPlatformsHaveReachedTarget()
        {
            yield return new WaitUntil(() =>
            {
                bool allAtTarget = true;

                for (int i = 0; i < mPlatforms.Length; i++)
                {
                    if(mPlatforms[i].isAtTarget==false)
                    {
                        allAtTarget = false;
                    }
                }
                return allAtTarget;
            });

            for (int i = 0; i < mPlatforms.Length; i++)
            {
                mPlatforms[i].isAtTarget = false;
            }
        }
        private float[] GetAllDistances()
        {
            float[] dis = new float[mPlatforms.Length];

            for (int i = 0; i < mPlatforms.Length; i++)
            {
                dis[i] = mPlatforms[i].waypoints.mDistance;
            }
            return dis;
        }
    }
}
