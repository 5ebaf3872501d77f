/*
 * BepInEx entry point: binds three config entries, runs every loader inside one try, then hooks
 * global character deaths. The order matters, because GojoFx.Init reads the bundle that
 * GojoBundle.Init loads, and the sound and cinematic loaders take the plugin folder. An exception
 * at any step is logged, and the remaining steps are skipped, including the death hook; steps that
 * already ran stay in effect.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using GojoMod.Cinematics;
using RoR2;
using UnityEngine;

namespace GojoMod
{
    /// <summary>
    /// Hard dependencies: BepInEx will not load this plugin unless these R2API modules are present.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class GojoPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.cyvoro.SatoruGojo";
        public const string NAME = "SatoruGojo";
        public const string VERSION = "1.0.2";
        /// <summary>
        /// Prefix for this mod's language tokens; bodies whose name token is the prefix plus "NAME"
        /// are treated as this survivor.
        /// </summary>
        public const string TOKEN = "CYVORO_GOJO_";

        internal static BepInEx.Logging.ManualLogSource Log;
        /// <summary>
        /// Read by code outside this class; the keys default to G and X.
        /// </summary>
        internal static ConfigEntry<bool> FreeCursedEnergy;
        internal static ConfigEntry<KeyboardShortcut> PurpleKey;
        internal static ConfigEntry<KeyboardShortcut> DomainKey;

        /// <summary>
        /// Victim and attacker are checked separately, so both sounds can fire for one death. The
        /// death line plays at a fixed point, while the kill line follows the attacker and plays on
        /// 40% of kills.
        /// </summary>
        private static void OnCharacterDeath(DamageReport report)
        {
            CharacterBody victim = report.victimBody;
            if (victim && victim.baseNameToken == GojoPlugin.TOKEN + "NAME")
            {
                GojoSounds.PlayAt(victim.corePosition, "death");
            }
            CharacterBody attacker = report.attackerBody;
            if (attacker && attacker.baseNameToken == GojoPlugin.TOKEN + "NAME")
            {
                GojoSounds.Play(attacker.gameObject, "kill", 0.4f);
            }
        }

        private void Awake()
        {
            Log = Logger;

            FreeCursedEnergy = Config.Bind("Testing", "Free cursed energy", false,
                "Keeps the cursed energy gauge full, so every technique can be tried right away.");
            PurpleKey = Config.Bind("Keys", "Hollow Purple", new KeyboardShortcut(KeyCode.G),
                "Key for Hollow Purple.");
            DomainKey = Config.Bind("Keys", "Unlimited Void", new KeyboardShortcut(KeyCode.X),
                "Key for Domain Expansion: Unlimited Void.");

            try
            {
                GojoAssets.Init();
                // The folder holding the plugin DLL, where the bundle, sounds and cinematic
                // loaders look for their files.
                string dir = System.IO.Path.GetDirectoryName(Info.Location);
                GojoBundle.Init(dir);
                GojoFx.Init();
                GojoSounds.Init(dir);
                DomainCinematic.Init(dir);

                GojoTokens.Init();
                GojoSurvivor.Init();
                GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
                Log.LogInfo("SatoruGojo " + VERSION + " loaded.");
            }
            catch (Exception e)
            {
                Log.LogError(NAME + " failed to load: " + e);
            }
        }
    }
}
