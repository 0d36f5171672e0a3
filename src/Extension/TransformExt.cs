/*
 * Moves a transform along a circular arc, one physics step at a time.
 */
using System.Collections;
using UnityEngine;

namespace Extension
{
    public static class TransformExt
    {
        /// <summary>
        /// Starts where the transform stands, on the circle of radius about center, and swings
        /// through the circle's lowest point to end, reached exactly after duration seconds.
        /// </summary>
        public static IEnumerator FollowArc(this Transform transform, Vector2 center, float halfRange, Vector2 end,
            float radius, float duration)
        {
            // Angles are measured from straight down, so the lowest point lies between the two ends.
            var from = Mathf.Atan2(transform.position.x - center.x, center.y - transform.position.y);
            var to = Mathf.Atan2(end.x - center.x, center.y - end.y);
            var waitFixedUpdate = new WaitForFixedUpdate();
            for (var elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
            {
                var angle = Mathf.Lerp(from, to, elapsed / duration);
                transform.position = center + new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle)) * radius;
                yield return waitFixedUpdate;
            }

            transform.position = end;
        }
    }
}
