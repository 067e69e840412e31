/*
 * Adds FadeOut to AudioSource. It lowers the volume linearly to zero over the given duration, then
 * stops playback and restores the starting volume. The coroutine runs on a MonoBehaviour found on
 * the same GameObject. With a null source, or no MonoBehaviour there, nothing happens.
 */
using System.Collections;
using UnityEngine;

namespace UnityEngine
{
    public static class AudioSourceExtensions
    {
        public static void FadeOut(this AudioSource a, float duration)
        {
            if (a == null)
            {
                return;
            }

            if (a.GetComponent<MonoBehaviour>() == null)
            {
                return;
            }

            a.GetComponent<MonoBehaviour>().StartCoroutine(FadeOutCore(a, duration));
        }

        private static IEnumerator FadeOutCore(AudioSource a, float duration)
        {
            float startVolume = a.volume;
            while (a.volume > 0)
            {
                // For example, from volume 0.8 over 2 s, the volume drops 0.4 per second. A source
                // that starts at volume 0 skips the loop and stops at once.
                a.volume -= startVolume * Time.deltaTime / duration;
                yield return new WaitForEndOfFrame();
            }
            a.Stop();
            a.volume = startVolume;
        }
    }
}
