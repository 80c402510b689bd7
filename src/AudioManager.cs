/*
 * Loads one SoundEffect per SoundEffects name into static arrays. It then plays each one either as
 * a fire-and-forget sound or through a single reused instance, which is what lets single and
 * looping effects be restarted, given a new volume or stopped. The constructor must run before any
 * static call, since only it fills the arrays.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace CircuitCracker
{
    public class AudioManager
    {
        private static SoundEffect[] effects;
        private static SoundEffectInstance[] instances;

        public AudioManager(ContentManager content)
        {
            // Enum.GetNames returns names in value order, so slot i matches (int)effect only while
            // the values run 0, 1, 2 without gaps; each name is also the content asset that gets
            // loaded.
            string[] names = Enum.GetNames(typeof(SoundEffects));
            effects = new SoundEffect[names.Length];
            instances = new SoundEffectInstance[names.Length];
            for (int i = 0; i < names.Length; i++)
                effects[i] = content.Load<SoundEffect>(names[i]);
        }

        /// <param name="single">Only one instance of this effect plays at a time: restart it</param>
        /// <param name="loop">Loop until StopEffect; playing it again only changes its volume</param>
        public static void PlayEffect(SoundEffects effect, float volume = 1, bool single = false, bool loop = false)
        {
            int i = (int)effect;
            if (!single && !loop)
            {
                effects[i].Play(volume, 0, 0);
                return;
            }
            if (instances[i] == null)
            {
                instances[i] = effects[i].CreateInstance();
                instances[i].IsLooped = loop;
            }
            if (single)
                instances[i].Stop();
            instances[i].Volume = volume;
            if (instances[i].State != SoundState.Playing)
                instances[i].Play();
        }

        public static void StopEffect(SoundEffects effect)
        {
            instances[(int)effect]?.Stop();
        }
    }
}
