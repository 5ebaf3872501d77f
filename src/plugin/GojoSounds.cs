/*
 * Loads each .wav in the plugin's sounds folder as a sample array keyed by file name, then reads
 * the voice groups and reads or writes the event map. Init must run before any play call; without
 * the folder nothing loads and every call returns null. Pick turns an event key into one sample
 * array, and Play, PlayAt and PlayClip pass it to PcmMixer. All voice lines share the speaking
 * slot: Play and PlayAt drop a new line while one is speaking, and PlayClip cuts the current line
 * off.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GojoMod.Audio;
using UnityEngine;

namespace GojoMod
{
    // Map (sounds/soundmap.txt, written on first run):
    //   event = piece, piece, ...
    //   a piece names a wav in sounds/ (the file name without .wav), or  vo:<group>  for one of the game's
    //   own voice lines (groups in voice_groups.json).
    // One of a line's pieces is picked at random each time it plays.
    internal static class GojoSounds
    {
        /// <summary>
        /// Keys are case-sensitive file names. A wav named exactly like an event key replaces that
        /// event's mapped pieces (see Pick).
        /// </summary>
        private static readonly Dictionary<string, short[]> clips = new Dictionary<string, short[]>();
        /// <summary>
        /// Group name to the clip names it may pick from.
        /// </summary>
        private static readonly Dictionary<string, string[]> groups = new Dictionary<string, string[]>();
        /// <summary>
        /// Event key to its pieces; keys read from the map file are stored in lowercase.
        /// </summary>
        private static readonly Dictionary<string, string[]> events = new Dictionary<string, string[]>();

        private const string MapFile = "soundmap.txt";
        /// <summary>
        /// A map file that does not contain this text is treated as outdated and rewritten from the
        /// defaults.
        /// </summary>
        private const string MapVersion = "Gojo sound map v2";
        private const float DefaultVolume = 0.3f;
        private const string GroupPrefix = "vo:";
        private const float VoiceGain = 0.6f;
        /// <summary>
        /// Each entry is an event key, its comma-separated pieces, and a description that becomes a
        /// trailing comment in a newly written map.
        /// </summary>
        private static readonly (string key, string pieces, string desc)[] defaults =
        {
            ("spawn", "vo:start_01, vo:start_02, vo:start_03", "stage start"),
            ("select", "vo:start_01", "character select"),
            ("jump", "vo:jump_01", "jump (plays sometimes)"),
            ("dash", "vo:dash_01", "dash"),
            ("melee_voice", "vo:normalattack1_01_01, vo:normalattack2_01_01, vo:normalattack3_01_01", "melee combo shout"),
            ("melee_hit", "SE_CP_000_06011, SE_CP_000_06101, SE_CP_000_06111", "melee hit"),
            ("teleport", "SE_CP_000_02001", "Teleport: vanishes"),
            ("teleport_end", "SE_CP_000_02002", "Teleport: arrives"),
            ("blue_voice", "vo:cursedenergyattack1_1_01_01", "Blue"),
            ("blue_cast", "SE_CP_050_01011", "Blue appears"),
            ("blue_loop", "SE_CP_050_01001", "Blue pulling"),
            ("red_voice", "vo:cursedenergyattack2_1_01_01", "Red"),
            ("red_charge", "SE_CP_050_01101", "Red charging"),
            ("red_fire", "SE_CP_050_01111, SE_CP_050_01121", "Red fires"),
            ("purple_voice", "vo:extraattack1_01_01", "Hollow Purple"),
            ("purple_charge", "SE_CP_050_01201", "Hollow Purple: Blue and Red meet"),
            ("purple_fire", "SE_CP_050_01211", "Hollow Purple fires"),
            ("domain_voice", "vo:supercursedenergyattack_01_01", "Domain Expansion: Unlimited Void"),
            ("domain_se", "SE_CP_050_02001", "Domain Expansion opens"),
            ("domain_close", "SE_CP_050_02301", "Domain Expansion closes"),
            ("infinity", "SE_CP_050_03001", "Infinity stops a hit"),
            ("infinity_voice", "vo:guard_01", "Infinity"),
            ("levelmax", "vo:levelup_max_01_01", "cursed energy full"),
            ("kill", "vo:attack_kill_01", "after a kill"),
            ("death", "vo:dead_01", "death"),
        };

        /// <summary>
        /// The last voice line started; Speaking is true until that line finishes.
        /// </summary>
        private static PcmMixer.Voice speaking;

        internal static void Init(string pluginFolder)
        {
            string folder = Path.Combine(pluginFolder, "sounds");
            if (!Directory.Exists(folder))
            {
                GojoPlugin.Log.LogWarning("[Audio] No sounds folder at " + folder + ".");
                return;
            }
            foreach (string path in Directory.GetFiles(folder, "*.wav"))
            {
                short[] samples = Wav.LoadMono(path, 48000);
                // Files that LoadMono returns null for are left out.
                if (samples != null)
                {
                    clips[Path.GetFileNameWithoutExtension(path)] = samples;
                }
            }
            LoadGroups(Path.Combine(folder, "voice_groups.json"));
            LoadMap(Path.Combine(folder, MapFile));
            GojoPlugin.Log.LogInfo("[Audio] Loaded " + clips.Count + " clips, " + groups.Count + " voice groups, " + events.Count + " sound events.");
        }

        // Playable voice lines, grouped by the voice set's own description strings.
        private static void LoadGroups(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            // Scans the text with a regex instead of parsing JSON. For example "x": ["a", "b"]
            // becomes group x with clips a and b. Nested brackets and escaped quotes are not
            // handled, and a repeated name keeps its last list.
            foreach (Match m in Regex.Matches(File.ReadAllText(path), "\"([^\"]+)\"\\s*:\\s*\\[([^\\]]*)\\]"))
            {
                groups[m.Groups[1].Value] = Regex.Matches(m.Groups[2].Value, "\"([^\"]+)\"").Cast<Match>().Select(x => x.Groups[1].Value).ToArray();
            }
        }

        private static void LoadMap(string path)
        {
            // Defaults and the default volume go in first, so any key the file leaves out keeps
            // its default and volume falls back to 0.3.
            foreach (var (key, pieces, _) in defaults)
            {
                events[key] = Split(pieces);
            }
            PcmMixer.MasterVolume = DefaultVolume;

            if (File.Exists(path) && !File.ReadAllText(path).Contains(MapVersion))
            {
                // The sound set changed shape: keep the old file, start from the new defaults.
                File.Copy(path, Path.ChangeExtension(path, ".old.txt"), true);
                File.Delete(path);
            }

            // Writes a fresh map whose header contains MapVersion, so the next run reads it
            // instead of replacing it. The defaults are already in effect, so it returns without
            // reading the file.
            if (!File.Exists(path))
            {
                IEnumerable<string> extra = defaults.Select(d => d.key + " = " + d.pieces + "    # " + d.desc);
                List<string> script = new List<string>
                {
                    "# Gojo sound map v2: event = clip, clip, ...  (one is picked at random; empty = no sound)",
                    "# Clip names are the .wav files in this folder without the extension; vo:<group> is one of the game's voice groups (voice_groups.json).",
                    "volume = " + DefaultVolume.ToString(CultureInfo.InvariantCulture)
                };
                script.AddRange(extra);
                File.WriteAllLines(path, script);
                return;
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                // Everything after '#' is dropped, so comment lines become empty and fall to the
                // next check.
                string line = raw.Split('#')[0].Trim();
                int eq = line.IndexOf('=');
                // Skips lines with no '=' and lines that begin with '='.
                if (eq <= 0)
                {
                    continue;
                }
                // Lowercased, so "Spawn = x" sets the spawn event. Pick does not lowercase, so
                // callers must pass keys in lowercase.
                string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                string value = line.Substring(eq + 1).Trim();
                if (key == "volume" && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float vol))
                {
                    // Clamped, so 1.5 becomes 1 and -0.2 becomes 0.
                    PcmMixer.MasterVolume = Mathf.Clamp01(vol);
                }
                else
                {
                    // A line such as "jump =" stores an empty array, which Pick treats as no
                    // sound.
                    events[key] = Split(value);
                }
            }
        }

        private static string[] Split(string list)
        {
            // "a, , b" gives {"a", "b"}, and an empty string gives an empty array.
            return list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private static bool Pick(string eventKey, out short[] samples, out bool voice)
        {
            samples = null;
            voice = false;
            // A wav named after the event wins over the map and never counts as a voice line;
            // HasOwnClip tests this case.
            if (clips.TryGetValue(eventKey, out samples))
            {
                return true;
            }
            if (!events.TryGetValue(eventKey, out string[] pieces) || pieces.Length == 0)
            {
                return false;
            }
            // The integer Random.Range excludes its upper bound, so any index from 0 to Length-1
            // can be chosen.
            string picked = pieces[UnityEngine.Random.Range(0, pieces.Length)];
            if (picked.StartsWith(GroupPrefix))
            {
                voice = true;
                // For "vo:guard_01" the group key is "guard_01"; a missing or empty group gives no
                // sound.
                if (!groups.TryGetValue(picked.Substring(GroupPrefix.Length), out string[] group) || group.Length == 0)
                {
                    return false;
                }
                picked = group[UnityEngine.Random.Range(0, group.Length)];
            }
            // A picked name with no loaded wav gives false, and samples stays null.
            return clips.TryGetValue(picked, out samples);
        }

        private static bool Speaking
        {
            get { return speaking != null && !speaking.Finished; }
        }

        // Plays the event from this object (follows it); returns the voice so the caller can stop it
        internal static PcmMixer.Voice Play(GameObject at, string eventKey, float chance = 1f, bool loop = false, float volume = 1f)
        {
            // With chance 0.4 the event plays only when Random.value is at most 0.4, about 40% of
            // calls; a chance of 1 always passes.
            if (UnityEngine.Random.value > chance || !Pick(eventKey, out short[] samples, out bool voice))
            {
                return null;
            }
            // A new voice line is dropped, not queued, while another is still speaking.
            if (voice && Speaking)
            {
                return null;
            }
            if (voice)
            {
                volume *= VoiceGain;
            }
            // With a null object there is no transform to follow, and the sound starts at the
            // world origin.
            PcmMixer.Voice v = PcmMixer.Play(samples, at ? at.transform : null, at ? at.transform.position : Vector3.zero, at, volume, loop);
            if (voice)
            {
                speaking = v;
            }
            return v;
        }

        // Same, at a fixed point
        internal static PcmMixer.Voice PlayAt(Vector3 position, string eventKey, bool loop = false)
        {
            // Unlike Play, there is no chance argument and the caller cannot set the volume; voice
            // lines get only VoiceGain.
            if (!Pick(eventKey, out short[] samples, out bool voice) || (voice && Speaking))
            {
                return null;
            }
            PcmMixer.Voice v = PcmMixer.Play(samples, null, position, true, voice ? VoiceGain : 1f, loop);
            if (voice)
            {
                speaking = v;
            }
            return v;
        }

        internal static bool HasOwnClip(string eventKey)
        {
            return clips.ContainsKey(eventKey);
        }

        /// <summary>
        /// Plays a named clip directly and bypasses the event map. With voice set, it stops the
        /// current line and takes over the speaking slot.
        /// </summary>
        internal static PcmMixer.Voice PlayClip(GameObject at, string clipName, bool voice = false)
        {
            if (!clips.TryGetValue(clipName, out short[] samples))
            {
                return null;
            }
            if (voice && Speaking)
            {
                PcmMixer.Stop(speaking); // a stinger beats the current line
            }
            PcmMixer.Voice v = PcmMixer.Play(samples, at ? at.transform : null, at ? at.transform.position : Vector3.zero, false, voice ? VoiceGain : 1f, false);
            if (voice)
            {
                speaking = v;
            }
            return v;
        }

        internal static void Stop(PcmMixer.Voice voice)
        {
            // Null handles from the play methods are ignored here, so callers can pass back
            // whatever they were given.
            if (voice != null)
            {
                PcmMixer.Stop(voice);
            }
        }
    }
}
