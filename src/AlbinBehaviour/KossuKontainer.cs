/*
 * Counts kossu picked up: each OnKossuAdded call adds one, ignoring its argument.
 */
using System;

namespace AlbinBehaviour
{
    [Serializable]
    public class KossuKontainer
    {
        public int kossuCount;

        public void OnKossuAdded(DateVatten vatten)
        {
            kossuCount++;
        }
    }
}
