/*
 * Animator state behaviour with no overrides, so it adds no callbacks to the state it is attached
 * to.
 */
using UnityEngine;

public class KossuStopBehaviour : StateMachineBehaviour
{
}
