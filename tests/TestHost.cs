using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A plugin folder of the test's own (the plugin, the placeholder bundle if wanted, and whatever the
// test writes into it), loaded by the example's host on a fresh engine.
public sealed class TestHost : IDisposable
{
    public readonly Host Host = new Host();
    /// <summary>
    /// The unique parent folder keeps tests apart. The plugin writes its config next to plugins,
    /// inside that parent, so Dispose deletes the parent.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "gojo-test-" + Guid.NewGuid().ToString("N"), "plugins");
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public TestHost(bool bundle = true, Action<string> setup = null)
    {
        Console.SetOut(log);
        Engine.Reset();
        // A fixed seed makes chance-based events, such as kill lines, repeat the same way on every
        // run.
        UnityEngine.Random.InitState(7);
        Directory.CreateDirectory(Folder);
        string built = Host.DefaultPluginFolder();
        File.Copy(Path.Combine(built, "SatoruGojo.dll"), Path.Combine(Folder, "SatoruGojo.dll"));
        if (bundle) File.Copy(Path.Combine(built, "gojo"), Path.Combine(Folder, "gojo"));
        setup?.Invoke(Folder);
        Host.LoadPlugins(Folder);
        Host.CharacterSelect();
        Host.BuildStage();
    }

    public string Log => log.ToString();

    // runs the commands and returns what they printed
    public string Run(params string[] commands)
    {
        // Only the text printed after this point is returned, not the log so far.
        int start = log.GetStringBuilder().Length;
        foreach (string command in commands) Host.Command(command);
        return log.ToString().Substring(start);
    }

    // a 16-bit PCM WAV file of a sine tone (frequency 0: a steady level)
    public static void Wav(string path, int rate, int channels, double frequency, double seconds, double level, short bits = 16)
    {
        var data = new MemoryStream();
        for (int i = 0; i < (int)(rate * seconds) * channels; i++)
        {
            // Integer division gives every channel of one frame the same time, so the channels
            // carry equal samples.
            double value = level * (frequency > 0 ? Math.Sin(2 * Math.PI * frequency * (i / channels) / rate) : 1.0);
            if (bits == 16) data.Write(BitConverter.GetBytes((short)(value * 32767)));
            else data.WriteByte((byte)(value * 127 + 128));
        }
        Host.WriteWav(path, rate, channels, bits, data.ToArray());
    }

    // the loudest sample of the audio output between two times
    public static float Peak(double from, double to)
    {
        float peak = 0f;
        // Times become stereo sample indices, and the end is capped at what has been output so
        // far.
        for (int i = (int)(from * 48000) * 2; i < Math.Min(Engine.AudioOut.Count, (int)(to * 48000) * 2); i++)
            peak = Math.Max(peak, Math.Abs(Engine.AudioOut[i]));
        return peak;
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(Path.GetDirectoryName(Folder), true);
    }
}
