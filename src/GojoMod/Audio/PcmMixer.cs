/*
 * Mixes the mod's short PCM clips into the game's own audio output buffer. Play creates the hidden
 * output object on its first call and adds a voice; Update on the main thread refreshes each
 * spatial voice's distance gain, and OnAudioFilterRead on the audio thread sums every voice into
 * the buffer, advancing its cursor and dropping voices that have ended. Stop removes a voice
 * early. The voice list is shared by both threads, so every read and change of it happens under a
 * lock on that list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GojoMod.Audio
{
    // Plays the mod's own clips (mono, 48 kHz) straight into the game's audio output: a hidden object
    // with an AudioSource adds every playing voice to the buffer the game hands to OnAudioFilterRead.
    internal static class PcmMixer
    {
        /// <summary>
        /// Clips are assumed to be at this rate; Output compares it with the device rate to get how
        /// far a voice moves per output frame.
        /// </summary>
        private const int ClipRate = 48000;
        // A spatial voice is at full volume up to this far from the listener, then fades with distance.
        private const float FullVolumeDistance = 5f;

        /// <summary>
        /// Scales every voice, applied together with the voice's own volume and distance gain.
        /// </summary>
        internal static float MasterVolume = 1f;

        private static readonly List<Voice> voices = new List<Voice>();
        private static Output output;

        internal class Voice
        {
            internal short[] samples;
            internal Transform follow;
            internal Vector3 position;
            internal bool spatial;
            internal float volume;
            internal bool loop;
            /// <summary>
            /// Fractional read position in the clip, advanced by Output's step for each output
            /// frame.
            /// </summary>
            internal double cursor;
            /// <summary>
            /// Stays 1 for a voice that is not spatial, since Place returns before changing it.
            /// </summary>
            internal float distanceGain = 1f;

            /// <summary>
            /// Set by Stop, or by the mixer when a clip that does not loop runs out.
            /// </summary>
            internal bool Finished { get; set; }
        }

        /// <summary>
        /// Gives null for a null or empty clip. Place runs before the voice is added, so the first
        /// mix already has its distance gain.
        /// </summary>
        internal static Voice Play(short[] samples, Transform follow, Vector3 position, bool spatial, float volume, bool loop)
        {
            if (samples == null || samples.Length == 0)
            {
                return null;
            }
            // Unity's null check also catches an output object that was destroyed, so a new one is
            // made.
            if (!output)
            {
                GameObject go = new GameObject("GojoPcmMixer");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                // The AudioSource is what makes Unity call OnAudioFilterRead on Output, which sits
                // on the same object.
                go.AddComponent<AudioSource>();
                output = go.AddComponent<Output>();
            }
            Voice voice = new Voice { samples = samples, follow = follow, position = position, spatial = spatial, volume = volume, loop = loop };
            Place(voice);
            lock (voices)
            {
                voices.Add(voice);
            }
            return voice;
        }

        /// <summary>
        /// Setting Finished under the same lock tells a mix in progress on the audio thread that
        /// the voice is gone.
        /// </summary>
        internal static void Stop(Voice voice)
        {
            lock (voices)
            {
                voice.Finished = true;
                voices.Remove(voice);
            }
        }

        // Transforms and the camera can only be read on the main thread, so the distance is worked out here.
        private static void Place(Voice voice)
        {
            if (!voice.spatial)
            {
                return;
            }
            if (voice.follow)
            {
                voice.position = voice.follow.position;
            }
            Camera listener = Camera.main;
            float distance = listener ? Vector3.Distance(listener.transform.position, voice.position) : 0f;
            // Example: 10 units away gives 5 / 10 = 0.5; anything within 5 units, or no main
            // camera (distance 0), gives 1.
            voice.distanceGain = FullVolumeDistance / Mathf.Max(FullVolumeDistance, distance);
        }

        private class Output : MonoBehaviour
        {
            private double step = 1.0;

            private void Awake()
            {
                // Example: a 44100 Hz device gives 48000 / 44100, about 1.088 clip samples per
                // output frame; a 48000 Hz device gives 1.
                step = (double)ClipRate / AudioSettings.outputSampleRate;
            }

            private void Update()
            {
                lock (voices)
                {
                    foreach (Voice voice in voices)
                    {
                        Place(voice);
                    }
                }
            }

            // Runs on the audio thread.
            private void OnAudioFilterRead(float[] data, int channels)
            {
                lock (voices)
                {
                    // Walks backwards so RemoveAt below does not skip the next voice.
                    for (int v = voices.Count - 1; v >= 0; v--)
                    {
                        Voice voice = voices[v];
                        // Dividing by 32768 brings the short samples into the -1..1 range of the
                        // float buffer.
                        float gain = voice.volume * voice.distanceGain * MasterVolume / 32768f;
                        // Steps one whole frame at a time; a leftover partial frame at the end of
                        // the buffer is not written.
                        for (int i = 0; i + channels <= data.Length; i += channels)
                        {
                            if (voice.cursor >= voice.samples.Length)
                            {
                                if (!voice.loop)
                                {
                                    voice.Finished = true;
                                    break;
                                }
                                // A looping voice wraps by subtracting the length, which keeps the
                                // fractional part of the cursor.
                                voice.cursor -= voice.samples.Length;
                            }
                            float sample = voice.samples[(int)voice.cursor] * gain;
                            for (int c = 0; c < channels; c++)
                            {
                                // The mono sample is added to every channel, so voices and the
                                // game's own sound are summed rather than replaced.
                                data[i + c] += sample;
                            }
                            voice.cursor += step;
                        }
                        if (voice.Finished || voice.cursor >= voice.samples.Length && !voice.loop)
                        {
                            voice.Finished = true;
                            voices.RemoveAt(v);
                        }
                    }
                }
            }
        }
    }
}
