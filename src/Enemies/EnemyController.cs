/*
 * Holds the enemies that register themselves on enable, and calls ResetEnemy on each of them when
 * asked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Enemies
{
    public class EnemyController : MonoBehaviour
    {
        public List<Enemy> enemiesInScene;
        
        public void ResetEnemyHealth()
        {
            foreach (Enemy e in enemiesInScene)
            {
                e.ResetEnemy();
            }
        }
    }
}
