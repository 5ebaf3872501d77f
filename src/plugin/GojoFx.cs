/*
 * Indexes every bundle GameObject whose name starts with "FX_" by name, then hands out instances
 * of them. Init must run after GojoBundle has loaded the bundle; it also finds the "Gojo/Fx"
 * shader and builds the networked Infinity effect. Spawn makes one-shot copies and SpawnLooping
 * makes held ones, and Release turns a held copy into a dying one. One-shot and released copies
 * get FxLifetime, which destroys them once their particles are gone, and unknown names give null
 * rather than an error.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;

namespace GojoMod
{
    // Effect prefabs from the model bundle. Every effect is kept by name, so each technique picks the
    // one that fits.
    internal static class GojoFx
    {
        // Melee
        internal const string Melee = "FX_CP_050_00211";
        // Blue: strength 1..3 picks the variant.
        internal static string Blue(int level) => "FX_CP_050_0712" + Mathf.Clamp(level, 1, 3);
        // Red
        internal const string RedCharge = "FX_CP_050_08111";
        internal static readonly string[] RedBlast = { "FX_CP_050_08112", "FX_CP_050_08113", "FX_CP_050_08114" };
        internal const string RedAir = "FX_CP_050_08115";
        // Hollow Purple
        internal const string PurpleCharge = "FX_CP_050_09115";
        internal static readonly string[] PurpleBurst = { "FX_CP_050_09111", "FX_CP_050_09113", "FX_CP_050_09116" };
        internal const string PurpleMass = "FX_CP_050_09112";
        internal const string PurpleEnd = "FX_CP_050_09114";
        // Infinity
        internal static readonly string[] InfinityParts = { "FX_CP_050_11101", "FX_CP_050_11201" };
        /// <summary>
        /// Null until Init runs, and stays null when the bundle did not load.
        /// </summary>
        internal static GameObject infinityEffect;
        // Domain Expansion
        internal static readonly string[] DomainAura = { "FX_CP_050_60301", "FX_CP_050_60302" };
        internal static readonly string[] DomainOpen = { "FX_CP_050_60501", "FX_CP_050_60001", "FX_CP_050_60002" };

        /// <summary>
        /// The first "Gojo/Fx" shader found on any particle renderer in the indexed prefabs, or
        /// null if none uses it.
        /// </summary>
        internal static Shader FxShader { get; private set; }

        /// <summary>
        /// Keyed by asset name; if two assets share a name, the one loaded later replaces the
        /// earlier one.
        /// </summary>
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        internal static void Init()
        {
            // Without a bundle the table stays empty, so every Spawn returns null and
            // infinityEffect is never built.
            if (!GojoBundle.bundle)
            {
                return;
            }
            foreach (GameObject p in GojoBundle.bundle.LoadAllAssets<GameObject>())
            {
                if (p.name.StartsWith("FX_"))
                {
                    prefabs[p.name] = p;
                }
            }
            foreach (GameObject g in prefabs.Values)
            {
                // Passing true includes inactive children; the !FxShader test keeps the first
                // match and ignores the rest.
                foreach (ParticleSystemRenderer r in g.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    if (!FxShader && r.sharedMaterial && r.sharedMaterial.shader != null && r.sharedMaterial.shader.name == "Gojo/Fx")
                    {
                        FxShader = r.sharedMaterial.shader;
                    }
                }
            }
            // Must follow the indexing loop, because MakeNetworkEffect looks its parts up in the
            // table.
            infinityEffect = MakeNetworkEffect("TaldezoGojoInfinityEffect", InfinityParts);
            GojoPlugin.Log.LogInfo("[Fx] " + prefabs.Count + " Cursed Clash effects loaded.");
        }

        // Burst effect (bolt hit, technique flash): cleaned visuals that play once.
        internal static GameObject Spawn(string name, Vector3 position, Quaternion rotation, Transform parent = null, float scale = 1.2f)
        {
            if (!prefabs.TryGetValue(name, out GameObject p))
            {
                return null;
            }
            GameObject fx = UnityEngine.Object.Instantiate(p, position, rotation);
            if (parent)
            {
                // Passing true keeps the spawn position and rotation in world space instead of
                // reinterpreting them relative to the parent.
                fx.transform.SetParent(parent, true);
            }
            // Set after parenting, so the final size also carries the parent's scale.
            fx.transform.localScale = Vector3.one * scale;
            foreach (ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>())
            {
                ParticleSystem.MainModule main = ps.main;
                // Turning looping off lets every system stop on its own, which FxLifetime needs
                // before it can see them all dead.
                main.loop = false;
            }
            fx.AddComponent<FxLifetime>();
            return fx;
        }

        // Looping effect (aura, charge buildup, held technique): with its own lifetime.
        internal static GameObject SpawnLooping(string name, Vector3 position, Quaternion rotation, Transform parent = null, float scale = 1.2f)
        {
            if (!prefabs.TryGetValue(name, out GameObject p))
            {
                return null;
            }
            GameObject fx = UnityEngine.Object.Instantiate(p, position, rotation);
            if (parent)
            {
                fx.transform.SetParent(parent, true);
            }
            fx.transform.localScale = Vector3.one * scale;
            ParticleSystem[] systems = fx.GetComponentsInChildren<ParticleSystem>();
            // If any system already loops, the whole effect is returned untouched and gets no
            // FxLifetime, so the caller must Release it.
            if (systems.Any(ps => ps.main.loop))
            {
                return fx; // left as authored
            }
            foreach (ParticleSystem ps in systems)
            {
                ParticleSystem.MainModule main = ps.main;
                main.loop = true;
                // Burst-only effect: keep it alive with a steady trickle.
                if (ps.emission.burstCount > 0 && ps.emission.rateOverTime.constant <= 0f)
                {
                    ParticleSystem.EmissionModule em = ps.emission;
                    // Roughly one particle per lifetime: a startLifetime of 2 s gives 0.5 per
                    // second, while 0.1 s is raised to 0.2 and gives 5 per second.
                    em.rateOverTime = 1f / Mathf.Max(0.2f, main.startLifetime.constant);
                }
            }
            return fx;
        }

        // Stops a looping effect and lets its particles die out.
        internal static void Release(GameObject effect)
        {
            if (!effect)
            {
                return;
            }
            // Detached so the fading particles stay where they are and are not taken along if the
            // old parent is destroyed.
            effect.transform.SetParent(null, true);
            foreach (ParticleSystem ps in effect.GetComponentsInChildren<ParticleSystem>())
            {
                // StopEmitting stops new particles but lets the ones already out finish, which
                // FxLifetime then waits for.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            effect.AddComponent<FxLifetime>();
        }

        internal static void SpawnAll(IEnumerable<string> names, Vector3 position, Quaternion rotation, Transform parent = null, float scale = 1.2f)
        {
            foreach (string n in names)
            {
                // Names missing from the table are skipped, because Spawn returns null for them.
                Spawn(n, position, rotation, parent, scale);
            }
        }

        // Networked effect (Infinity).
        private static GameObject MakeNetworkEffect(string name, string[] parts)
        {
            // Parts missing from the table are skipped, so the root can end up with no visuals.
            GameObject root = PrefabAPI.InstantiateClone(new GameObject(name), name, false);
            foreach (string part in parts)
            {
                if (!prefabs.TryGetValue(part, out GameObject p))
                {
                    continue;
                }
                GameObject fx = UnityEngine.Object.Instantiate(p, root.transform);
                fx.transform.localScale = Vector3.one * 1.2f;
            }
            // EffectComponent and VFXAttributes are what RoR2's effect system expects on a
            // registered effect prefab.
            EffectComponent ec = root.AddComponent<EffectComponent>();
            ec.applyScale = false;
            ec.positionAtReferencedTransform = false;
            VFXAttributes attrs = root.AddComponent<VFXAttributes>();
            attrs.vfxPriority = VFXAttributes.VFXPriority.Always;
            attrs.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // Each spawned copy removes itself after 2 seconds, whatever its particles are doing.
            root.AddComponent<DestroyOnTimer>().duration = 2f;
            ContentAddition.AddEffect(root);
            return root;
        }
    }

    // Removes the effect once all of its particles have died out.
    public class FxLifetime : MonoBehaviour
    {
        private ParticleSystem[] systems;
        /// <summary>
        /// A grace period of 0.2 s, so systems that have not emitted yet are not taken for dead in
        /// the first frames.
        /// </summary>
        private float minAge = 0.2f;

        private void Start()
        {
            systems = GetComponentsInChildren<ParticleSystem>();
        }

        private void Update()
        {
            minAge -= Time.deltaTime;
            // The systems array is filled in Start; until then, or inside the grace period,
            // nothing is checked.
            if (minAge > 0f || systems == null)
            {
                return;
            }
            foreach (ParticleSystem ps in systems)
            {
                // Destroyed systems count as dead. IsAlive(false) checks only that one system, and
                // its children are checked on their own as array entries.
                if (ps && ps.IsAlive(false))
                {
                    return;
                }
            }
            Destroy(gameObject);
        }
    }
}
