/*
 * Collects the ordered waypoints of a path and its total length. The platforms follow these
 * points, and the controller compares the lengths to scale speeds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Environment 
{
    public class WaypointGroup : MonoBehaviour
    {
        public List<Transform> mWaypoints;
        public float mDistance;

        private void Awake()
        {
            if (transform.childCount != 0) 
            {
                mWaypoints = GetComponentsInChildren<Transform>().ToList();
                // GetComponentsInChildren also returns this transform, so it is removed from the
                // list.
                mWaypoints.Remove(transform); 
            }
            for (int i = 1; i < mWaypoints.Count; i++)
            {
                // Sums the straight 2D segments. For example, points (0,0), (3,4) and (3,10) give
                // 5 + 6 = 11.
                mDistance += ((Vector2)mWaypoints[i - 1].position - (Vector2)mWaypoints[i].position).magnitude;
            }
        }

        private void OnDrawGizmos()
        {
        }
    }

}
