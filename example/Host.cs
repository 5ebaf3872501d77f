// The host's part: loads every plugin in a folder as BepInEx's chainloader does, shows character
// select, builds a stage with the player's survivor, and plays the game's part from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using R2API;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the one player body, the spawned enemies and the camera rig, and turns typed commands into
/// timed input that Run feeds to the player's InputBankTest frame by frame. Before BuildStage, or
/// when no survivor was registered, Player is null and the player's parts are skipped.
/// </summary>
public class Host
{
    public GameObject Player;
    public readonly List<CharacterBody> Enemies = new List<CharacterBody>();
    public CameraRigController Rig;
    public MeshRenderer Ground;
    public Light Sun;
    /// <summary>
    /// While null, Run leaves the input's aim direction as it was.
    /// </summary>
    private Vector3? aimPoint;
    private Vector3 moveVector;
    /// <summary>
    /// Game time until which Run pushes moveVector; after it the move input is zero.
    /// </summary>
    private float moveUntil;
    /// <summary>
    /// Button name to the game time it is held until; a button never held counts as up.
    /// </summary>
    private readonly Dictionary<string, float> heldUntil = new Dictionary<string, float>();
    /// <summary>
    /// Last state type name seen for each state machine, so only changes get printed.
    /// </summary>
    private readonly Dictionary<EntityStateMachine, string> shownStates = new Dictionary<EntityStateMachine, string>();

    // The plugin's build output beside this program's: src/bin/<configuration>/netstandard2.1
    public static string DefaultPluginFolder() => Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "bin",
        new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "netstandard2.1");

    // BepInEx's chainloader: each public plugin type in each DLL goes onto a live GameObject.
    public void LoadPlugins(string folder)
    {
        // Set before any plugin is created, since the stub BaseUnityPlugin constructor builds its
        // config file path from Paths.ConfigPath.
        Paths.ConfigPath = Path.Combine(Path.GetFullPath(folder), "..", "config");
        foreach (string dll in Directory.GetFiles(folder, "*.dll"))
        {
            // Each DLL is loaded into its own load context, named after its file.
            Assembly assembly = new AssemblyLoadContext(Path.GetFileName(dll)).LoadFromAssemblyPath(Path.GetFullPath(dll));
            foreach (Type type in assembly.GetExportedTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                // Only concrete BaseUnityPlugin types that carry BepInPlugin are created, each on
                // an object named after its GUID.
                if (info != null) new GameObject(info.GUID).AddComponent(type);
            }
        }
    }

    public void CharacterSelect()
    {
        // These are the survivors the plugins registered through ContentAddition while they
        // loaded.
        foreach (SurvivorDef survivor in ContentAddition.Survivors)
        {
            Console.WriteLine($"survivor {survivor.cachedName}: {Language.GetString(survivor.displayNameToken)}");
            // Line breaks become spaces so each description prints on one line.
            Console.WriteLine("  " + Language.GetString(survivor.descriptionToken).Replace("\r\n", " "));
            GameObject display = Object.Instantiate(survivor.displayPrefab);
            Console.WriteLine($"  display {display.name}: " + string.Join(", ", display.GetComponentsInChildren<Renderer>().Select(r => r.name)));
            // One frame lets the display copy's components run once before it is destroyed.
            Engine.Frame();
            Object.Destroy(display);
        }
    }

    public void BuildStage()
    {
        Ground = new GameObject("Ground") { layer = LayerIndex.world.intVal }.AddComponent<MeshRenderer>();
        Sun = new GameObject("Sun").AddComponent<Light>();
        var localUser = new LocalUser();
        var master = new GameObject("PlayerMaster");
        master.AddComponent<CharacterMaster>();
        // The master carries NetworkUser and PlayerCharacterMasterController, which makes the
        // body's isPlayerControlled true; the same LocalUser is given to the camera rig below.
        master.AddComponent<NetworkUser>().localUser = localUser;
        master.AddComponent<PlayerCharacterMasterController>().networkUser = master.GetComponent<NetworkUser>();
        // Only the first registered survivor is spawned.
        SurvivorDef survivor = ContentAddition.Survivors.FirstOrDefault();
        if (survivor == null)
        {
            Console.WriteLine("no survivor registered");
            return;
        }
        Player = Object.Instantiate(survivor.bodyPrefab, Vector3.zero, Quaternion.identity);
        Player.GetComponent<CharacterBody>().master = master.GetComponent<CharacterMaster>();
        Player.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
        Rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
        Rig.sceneCam = new GameObject("SceneCamera").AddComponent<Camera>();
        Rig.localUserViewer = localUser;
        Rig.target = Player;
        Console.WriteLine($"spawned {Player.name} for {master.name}");
        Run(Engine.FrameTime);
    }

    // Runs the frames for this long, with the player's input pushed each frame.
    public void Run(float seconds)
    {
        // Rounds to whole frames, at least one: 2.5 frame times gives 2, since Math.Round rounds
        // halves to even, and zero or negative seconds still run one frame.
        int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
        for (int i = 0; i < frames; i++)
        {
            // Input is set before each frame so the body reads it during that frame.
            var input = Player ? Player.GetComponent<InputBankTest>() : null;
            if (input)
            {
                input.aimOrigin = Player.GetComponent<CharacterBody>().corePosition;
                if (aimPoint.HasValue) input.aimDirection = (aimPoint.Value - input.aimOrigin).normalized;
                input.moveVector = Time.time < moveUntil ? moveVector : Vector3.zero;
                // PushState moves the previous state back each frame, so justPressed holds only on
                // the first frame a button is down.
                input.skill1.PushState(Held("skill1"));
                input.skill2.PushState(Held("skill2"));
                input.skill3.PushState(Held("skill3"));
                input.skill4.PushState(Held("skill4"));
                input.jump.PushState(Held("jump"));
            }
            Engine.Frame();
            ShowStateChanges();
        }
    }

    // what the player's state machines turn to, as it happens
    private void ShowStateChanges()
    {
        if (!Player) return;
        foreach (var machine in Player.GetComponents<EntityStateMachine>())
        {
            // A machine with no state gives a null name, which counts as a state of its own.
            string state = machine.state?.GetType().Name;
            // A machine seen for the first time is only recorded, so starting states are not
            // printed.
            if (shownStates.TryGetValue(machine, out string shown) && shown != state)
                Console.WriteLine($"  {Time.time:0.00}s {machine.customName}: {state}");
            shownStates[machine] = state;
        }
    }

    private bool Held(string button) => heldUntil.TryGetValue(button, out float until) && Time.time < until;

    public void Command(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // hold, key and sound take a name before their numbers
        float[] n = new float[words.Length - 1];
        // n[i - 1] holds the number at words[i]; for hold, key and sound n[0] stays 0 and their
        // first number is n[1].
        for (int i = words[0] is "hold" or "key" or "sound" ? 2 : 1; i < words.Length; i++)
            if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]))
            {
                // One non-number word rejects the whole line, so an unknown command with extra
                // words reports a bad number, not an unknown command.
                Console.WriteLine("bad number: " + line);
                return;
            }
        // A missing number gives the fallback: "key Space" has no seconds, so Arg(1, FrameTime)
        // runs one frame.
        float Arg(int i, float fallback = 0f) => i < n.Length ? n[i] : fallback;
        switch (words[0])
        {
            case "enemy":
                // Enemies are copies of the vanilla Commando body put on the Monster team at X, 0,
                // Z.
                GameObject enemy = Object.Instantiate(VanillaPrefabs.Load("RoR2/Base/Commando/CommandoBody.prefab"),
                    new Vector3(Arg(0), 0f, Arg(1)), Quaternion.identity);
                enemy.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
                Enemies.Add(enemy.GetComponent<CharacterBody>());
                Console.WriteLine($"enemy {Enemies.Count} at {enemy.transform.position}");
                break;
            case "aim":
                aimPoint = new Vector3(Arg(0), Arg(1), Arg(2));
                // One frame so the new aim direction reaches the body.
                Run(Engine.FrameTime);
                break;
            case "move":
                // Only the direction of X Z counts: 3 4 becomes (0.6, 0, 0.8).
                moveVector = new Vector3(Arg(0), 0f, Arg(1)).normalized;
                moveUntil = Time.time + Arg(2);
                Run(Arg(2));
                break;
            // Any other button name falls to the unknown-command message; "hold skill1 0.5" holds
            // until now plus 0.5 s and runs that long.
            case "hold" when words.Length > 1 && new[] { "skill1", "skill2", "skill3", "skill4", "jump" }.Contains(words[1]):
                heldUntil[words[1]] = Time.time + Arg(1);
                Run(Arg(1));
                break;
            // Key names match KeyCode names without regard to case.
            case "key" when words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key):
                Input.Press(key);
                Run(Arg(1, Engine.FrameTime));
                break;
            case "wait":
                Run(Arg(0));
                break;
            // This guarded case has to stay above plain hit, which reads Enemies[0] and Player.
            case "hit" when Enemies.Count == 0 || !Player:
                Console.WriteLine("no enemy to hit with: spawn one with enemy X Z");
                break;
            case "hit":
                var health = Player.GetComponent<HealthComponent>();
                float before = health.health;
                // The first enemy spawned is named as the attacker; the damage lands at the
                // player's core position.
                health.TakeDamage(new DamageInfo { attacker = Enemies[0].gameObject, damage = Arg(0), position = health.body.corePosition });
                Console.WriteLine($"hit for {Arg(0)}: health {before:0.#} -> {health.health:0.#}");
                break;
            case "status":
                Status();
                break;
            case "screen":
                foreach (var drawn in GUI.LastFrame.Where(d => d.text != null))
                    Console.WriteLine($"{drawn.rect} {drawn.text}");
                break;
            case "sound" when words.Length > 1:
                SaveSound(words[1]);
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    public float CursedEnergy => Gojo<float>("CursedEnergy");

    /// <summary>
    /// Reads a non-public instance property of the player's component named GojoController by
    /// reflection, with no compile-time reference to the plugin; with no player or no such
    /// component it returns default(T).
    /// </summary>
    private T Gojo<T>(string property)
    {
        Component gojo = Player ? Player.GetComponent("GojoController") : null;
        return gojo ? (T)gojo.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gojo) : default;
    }

    private void Status()
    {
        if (Player)
        {
            var body = Player.GetComponent<CharacterBody>();
            Console.WriteLine($"player: cursed energy {CursedEnergy:0.#} level {Gojo<int>("Level")}, health {body.healthComponent.health:0.#}/{body.healthComponent.fullHealth:0}, " +
                $"position {Player.transform.position}, velocity {body.characterMotor.velocity}");
            Console.WriteLine("  states: " + string.Join(", ", Player.GetComponents<EntityStateMachine>().Select(m => m.customName + " " + m.state?.GetType().Name)) +
                "; animator: " + (Player.GetComponentInChildren<Animator>()?.currentState ?? "none"));
        }
        for (int i = 0; i < Enemies.Count; i++)
        {
            var enemy = Enemies[i];
            // Remaining stun in seconds, 0 once it has passed.
            float stun = Mathf.Max(0f, enemy.GetComponent<SetStateOnHurt>().stunnedUntil - Time.time);
            Console.WriteLine($"enemy {i + 1}: health {enemy.healthComponent.health:0.##}, position {enemy.transform.position}, stunned {stun:0.0}s" +
                (enemy.HasBuff(RoR2Content.Buffs.Nullified) ? ", Nullified" : ""));
        }
        // BuildStage sets Ground and Sun before Rig, so with a rig they are set too.
        if (Rig)
        {
            Camera cam = Rig.sceneCam;
            Console.WriteLine($"camera: position {cam.transform.position}, fov {cam.fieldOfView:0.#}, culling {cam.cullingMask}, clear {cam.clearFlags} {cam.backgroundColor}");
            Console.WriteLine($"stage: ground mesh {(Ground.enabled ? "on" : "off")}, light {Sun.intensity:0.##}");
        }
        // Effects are recognised by name alone; same-named copies are grouped, as in "Name x3".
        var effects = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("FX_") || t.name.EndsWith("Effect(Clone)"))
            .GroupBy(t => t.name).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key);
        Console.WriteLine("effects: " + string.Join(", ", effects));
    }

    // a RIFF WAVE file of PCM samples, already laid out as bytes
    public static void WriteWav(string path, int rate, int channels, short bits, byte[] data)
    {
        using var writer = new BinaryWriter(File.Create(path));
        // These chars are ASCII, so BinaryWriter's default UTF-8 writes one byte each.
        writer.Write("RIFF".ToCharArray());
        // The RIFF size counts the file after its first 8 bytes: the 36 header bytes that follow
        // plus the data.
        writer.Write(36 + data.Length);
        writer.Write("WAVEfmt ".ToCharArray());
        // 16 is the fmt chunk's size, and the 1 below is the PCM format code.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)channels);
        writer.Write(rate);
        // Byte rate and block align: 48000 Hz stereo 16-bit gives 192000 and 4.
        writer.Write(rate * channels * bits / 8);
        writer.Write((short)(channels * bits / 8));
        // bits is a short, so it fills the two bytes the header has for it.
        writer.Write(bits);
        writer.Write("data".ToCharArray());
        writer.Write(data.Length);
        writer.Write(data);
    }

    private static void SaveSound(string path)
    {
        // AudioOut is taken as interleaved stereo floats in -1..1 at 48 kHz; each becomes a
        // little-endian 16-bit sample, clamped so values past full scale don't wrap.
        WriteWav(path, 48000, 2, 16, Engine.AudioOut.SelectMany(s => BitConverter.GetBytes((short)Math.Clamp(s * 32767f, -32768f, 32767f))).ToArray());
        // Two samples per frame: 96000 samples make 1.00 s.
        Console.WriteLine($"saved {Engine.AudioOut.Count / 2 / 48000f:0.00}s of sound to {path}");
    }
}
