/*
 * Builds endless coroutines that run a callback and then wait a fixed interval. The caller must
 * pass the result to StartCoroutine and stop it with StopCoroutine or by disabling the owner,
 * because no loop ever exits.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Routines 
{
    public static class CustomRoutines
    {
        /// <summary>
        /// The first call happens immediately, before any wait. After that the callback runs once
        /// per intervalSeconds of scaled game time.
        /// </summary>
        public static IEnumerator SlowUpdate(this MonoBehaviour gObj, Action callback, float intervalSeconds)
        {
            while (true)
            {
                callback();
                yield return new WaitForSeconds(intervalSeconds);
            }
        }
        public static IEnumerator SlowUpdate<T>(this GameObject gObj, Action<T> callback, T value, int intervalSeconds)
        {
            while (true)
            {
                callback(value);
                yield return new WaitForSeconds(intervalSeconds);
            }
        }
        public static IEnumerator SlowUpdate<T>(this GameObject gObj, Func<T> callback, int intervalSeconds)
        {
            while (true)
            {
                // The callback's result is yielded, so if it returns a YieldInstruction or
                // IEnumerator, Unity waits on it before the interval starts. These overloads take
                // whole seconds only.
                yield return callback();
                yield return new WaitForSeconds(intervalSeconds);
            }
        }
        public static IEnumerator SlowUpdate<T1, T2>(this GameObject gObj, Func<T1, T2> callback, T1 value, int intervalSeconds)
        {
            while (true)
            {
                yield return callback(value);
                yield return new WaitForSeconds(intervalSeconds);
            }
        }
    }
}
