/*
 * Writes the first active Albin's SaveToJson text to albin.json under persistentDataPath,
 * replacing any earlier file.
 */
using System.IO;
using UnityEngine;

namespace UI
{
    public static class Persistance
    {
        public static void Save()
        {
            var albin = Object.FindFirstObjectByType<Albin>();
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "albin.json"), albin.SaveToJson());
        }
    }
}
