/*
 * Loads three vanilla Commando prefabs through Addressables into static fields that later setup
 * reads. Load blocks on WaitForCompletion, so Init finishes before it returns. A missing asset or
 * a thrown exception is logged as a warning and gives null instead of stopping setup, so anyone
 * reading these fields must check for null.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GojoMod
{
    // Vanilla Commando prefabs the survivor is built from.
    internal static class GojoAssets
    {
        internal static GameObject commandoBody;
        internal static GameObject commandoDisplay;
        internal static GameObject commandoMaster;

        internal static void Init()
        {
            commandoBody = Load("RoR2/Base/Commando/CommandoBody.prefab");
            commandoDisplay = Load("RoR2/Base/Commando/CommandoDisplay.prefab");
            commandoMaster = Load("RoR2/Base/Commando/CommandoMonsterMaster.prefab");
        }

        private static GameObject Load(string key)
        {
            try
            {
                GameObject asset = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
                // Unity's bool operator treats both a null reference and a destroyed object as
                // missing.
                if (!asset)
                {
                    GojoPlugin.Log.LogWarning("Missing vanilla asset: " + key);
                }
                return asset;
            }
            catch (System.Exception e)
            {
                GojoPlugin.Log.LogWarning("Could not load " + key + ": " + e.Message);
                return null;
            }
        }
    }
}
