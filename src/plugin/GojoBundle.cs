/*
 * Loads the model asset bundle from the plugin folder and keeps the body and display prefabs in
 * shared static fields for the model code to read. When the file is absent or fails to load, the
 * fields stay unset and Loaded reports false.
 */
using System.IO;
using UnityEngine;

namespace GojoMod
{
    internal static class GojoBundle
    {
        internal const string FileName = "gojo";

        internal static AssetBundle bundle;
        internal static GameObject gojo;
        internal static GameObject gojoDisplay;

        /// <summary>
        /// Uses Unity's object-to-bool conversion, so this is false while gojo is unset or
        /// destroyed.
        /// </summary>
        internal static bool Loaded => gojo;

        internal static void Init(string pluginFolder)
        {
            string path = Path.Combine(pluginFolder, FileName);
            if (!File.Exists(path))
            {
                GojoPlugin.Log.LogWarning("Model bundle not found at " + path + "; using Commando's model.");
                return;
            }
            bundle = AssetBundle.LoadFromFile(path);
            if (!bundle)
            {
                GojoPlugin.Log.LogError("Could not load model bundle " + path + ".");
                return;
            }
            gojo = bundle.LoadAsset<GameObject>("mdlGojo");
            gojoDisplay = bundle.LoadAsset<GameObject>("mdlGojoDisplay");
            GojoPlugin.Log.LogInfo("Model bundle loaded: gojo=" + (bool)gojo + " display=" + (bool)gojoDisplay);
        }
    }
}
