/*
 * Decodes a WAVE file into a mono 16-bit array at a requested rate. LoadMono checks the RIFF and
 * WAVE tags, walks the chunks, takes the format from fmt and then averages each frame of the data
 * chunk into one float, which Resample stretches to the target rate. Missing tags, a data chunk
 * that is not 16-bit PCM or that comes before fmt, or no data chunk at all give null, as does an
 * I/O or access error, which is logged.
 */
using System;
using System.IO;
using System.Text;

namespace GojoMod.Audio
{
    // Reads a RIFF WAVE file of 16-bit PCM, any channel count and rate, as mono at the mixer's rate.
    internal static class Wav
    {
        // null for a file it can't read
        internal static short[] LoadMono(string path, int sampleRate)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (Tag(reader) != "RIFF")
                    {
                        return null;
                    }
                    // Skips the RIFF size field; the loop below goes by the stream's real length.
                    reader.ReadInt32();
                    if (Tag(reader) != "WAVE")
                    {
                        return null;
                    }
                    int format = 0, channels = 0, rate = 0, bits = 0;
                    // Continues only while a whole chunk header (tag plus size) is left.
                    while (reader.BaseStream.Length - reader.BaseStream.Position >= 8)
                    {
                        string chunk = Tag(reader);
                        int size = reader.ReadInt32();
                        // Chunks are padded to an even length: a size of 7 puts the next chunk 8
                        // bytes on.
                        long next = reader.BaseStream.Position + size + (size & 1);
                        if (chunk == "fmt ")
                        {
                            format = reader.ReadUInt16();
                            channels = reader.ReadUInt16();
                            rate = reader.ReadInt32();
                            // Byte rate and block align are read past; any extra bytes in a longer
                            // fmt chunk are skipped through next.
                            reader.ReadInt32();
                            reader.ReadUInt16();
                            bits = reader.ReadUInt16();
                        }
                        else if (chunk == "data")
                        {
                            if (format != 1 || bits != 16 || channels < 1 || rate <= 0)
                            {
                                return null;
                            }
                            // Every channel of a frame, mixed down.
                            float[] mono = new float[Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position) / (2 * channels)];
                            for (int i = 0; i < mono.Length; i++)
                            {
                                int sum = 0;
                                for (int c = 0; c < channels; c++)
                                {
                                    sum += reader.ReadInt16();
                                }
                                // Averaging rather than summing keeps the mix inside the 16-bit
                                // range.
                                mono[i] = sum / (float)channels;
                            }
                            return Resample(mono, rate, sampleRate);
                        }
                        reader.BaseStream.Position = next;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                GojoPlugin.Log?.LogWarning("[Audio] Could not read " + path + ": " + e.Message);
            }
            return null;
        }

        private static string Tag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        // Linear interpolation, so the clip keeps its pitch at the new rate.
        private static short[] Resample(float[] mono, int from, int to)
        {
            // Example: 44100 samples at 44100 Hz become 48000 samples at 48000 Hz; the long
            // product avoids overflow on long clips.
            short[] samples = new short[(long)mono.Length * to / from];
            for (int i = 0; i < samples.Length; i++)
            {
                // Position in the source for output sample i, usually between two source samples.
                double at = (double)i * from / to;
                int index = (int)at;
                // At the last source sample the neighbour is the sample itself, so the index never
                // runs past the end.
                float next = mono[Math.Min(index + 1, mono.Length - 1)];
                float value = mono[index] + (next - mono[index]) * (float)(at - index);
                // Rounded and clamped so an interpolated value cannot wrap around the short range.
                samples[i] = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
            }
            return samples;
        }
    }
}
