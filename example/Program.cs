// Starts the host: dotnet run --project example -- [PLUGIN_FOLDER]
using System;

// A folder given as the first argument replaces the plugin's build output.
string folder = args.Length > 0 ? args[0] : Host.DefaultPluginFolder();
var host = new Host();
// Plugins load first, as character select and the stage read the survivors they register.
host.LoadPlugins(folder);
host.CharacterSelect();
host.BuildStage();
Console.WriteLine("commands: enemy X Z, aim X Y Z, move X Z S, hold skill1..skill4|jump S, key K [S], wait S, hit N, status, screen, sound FILE");
string line;
while ((line = Console.ReadLine()) != null) host.Command(line);
