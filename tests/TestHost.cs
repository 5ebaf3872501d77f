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
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "gojo-test-" + Guid.NewGuid().ToString("N"), "plugins");
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public TestHost(bool bundle = true, Action<string> setup = null)
    {
        Console.SetOut(log);
        Engine.Reset();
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
        int start = log.GetStringBuilder().Length;
        foreach (string command in commands) Host.Command(command);
        return log.ToString().Substring(start);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(Path.GetDirectoryName(Folder), true);
    }
}
