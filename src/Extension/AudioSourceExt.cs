/*
 * Plays clips with a slightly random pitch so repeated effects sound less alike. It also keeps
 * looping sounds running or stopped on each call.
 */
using System;
using UnityEngine;

namespace Extension 
{
    public static class AudioSourceExt
    {
        public static void HandleSoundEffectPlay(this AudioSource source) 
        {
            source.pitch = 1;
            // Pitch is reset to 1 first so offsets don't pile up, which keeps the result between
            // 0.8 and 1.2.
            source.pitch += UnityEngine.Random.Range(-0.2f, 0.2f);
            source.Play();
        }
        public static void HandlePlayContinousSound(this AudioSource source, Func<bool> playPredicate)
        {
            if (!playPredicate())
            {
                source.Stop();
                return;
            }
            
            if (source.isPlaying)
            {
                return;
            }
            source.HandleSoundEffectPlay();
        }

        /// <summary>
        /// Meant to be called repeatedly. A true argument stops the sound; otherwise the sound
        /// restarts with a fresh pitch only once it has finished.
        /// </summary>
        public static void HandlePlayContinousSound(this AudioSource source, bool stopPredicate)
        {
            if (stopPredicate)
            {
                source.Stop();
                return;
            }

            if (source.isPlaying)
            {
                return;
            }
            source.HandleSoundEffectPlay();
        }
    }
}
