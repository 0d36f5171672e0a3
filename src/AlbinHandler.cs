/*
 * Resets the player after a death and forwards pickups. ResetAlbin starts TragicDeath, restores
 * enemy health through the EnemyController found in Awake and makes the charging station usable
 * again if one is set, while PickUpKossu starts Albin's win sequence.
 */
using System.Collections;
using Cinemachine;
using Enemies;
using UnityEngine;

public class AlbinHandler : MonoBehaviour
{
    public Transform mSpawnPoint;
    public int mTries;
    public Albin mAlbin;
    public CinemachineVirtualCamera cm;
    public ChargingStation cs;
    public EnemyController ec;

    private void Awake()
    {
        ec = FindFirstObjectByType<EnemyController>();
        mTries = 3;
    }

    public void ResetAlbin()
    {
        StartCoroutine(TragicDeath());
        ec.ResetEnemyHealth();
        if (cs != null)
        {
            cs.Reset();
        }
    }

    private IEnumerator TragicDeath()
    {
        // While the camera has no target, Albin is moved to this handler's own position after 0.6
        // s; Die runs and following resumes 0.4 s later.
        cm.Follow = null;
        yield return new WaitForSeconds(.6f);
        mAlbin.transform.position = transform.position;
        yield return new WaitForSeconds(.4f);
        StartCoroutine(mAlbin.Die());
        cm.Follow = mAlbin.transform;
    }

    public void PickUpKossu(DateVatten vatten)
    {
        StartCoroutine(mAlbin.AddKossuToAlbin(vatten));
    }
}
