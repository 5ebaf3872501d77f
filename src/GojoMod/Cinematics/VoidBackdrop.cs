using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace GojoMod.Cinematics
{
    /// <summary>
    /// The void projected as a space, not a sky box: the scene's world layer, meshes and terrain
    /// stop drawing, its lights dim, and the cameras clear to the void's colour. After the
    /// cutscene the clouds, the stars and the singularity are held around the body for a while.
    /// </summary>
    public class VoidBackdrop : MonoBehaviour
    {
        private readonly List<CameraState> cameras = new List<CameraState>();
        private readonly List<Renderer> hidden = new List<Renderer>();
        private readonly List<Terrain> terrains = new List<Terrain>();
        private readonly List<GameObject> effects = new List<GameObject>();
        private readonly Dictionary<Light, float> dimmed = new Dictionary<Light, float>();
        private Color ambient;
        private float ambientIntensity;
        private bool held;

        private const float cloudScale = 60f;          // matches the sphere
        private static readonly float[] cloudTurns = { 0f, 120f, 240f };   // three casings, as recorded
        private const float starsRadius = 70f;
        // The singularity is the void's own held object, tracked on Gojo's head: the prefabs'
        // own pair -- the hole and its ring.
        private static readonly (string prefab, Vector3 p, float roll)[] singularity = {
            ("Domain_Hole", new Vector3(-5.88f, 0.4f, 13.4f), 0f),
            ("Domain_Ring", new Vector3(-5.88f, 0.4f, 13.99f), 25f),
        };
        // The world around the traversal: dimmed light (scale 0.15) but a gameplay-distance
        // floor tone, so the real props read against it instead of falling to black with the
        // suns and torches.
        private const float lightScale = 0.15f;
        private static readonly Color voidColor = new Color32(7, 5, 26, 255);

        /// <summary>Dims and swaps in the void for every camera and every lit component of the scene.</summary>
        internal static VoidBackdrop Create(IEnumerable<CameraRigController> rigs)
        {
            // The backdrop owns every change it makes, and destroying its object undoes them.
            var backdrop = new GameObject("GojoVoidBackdrop").AddComponent<VoidBackdrop>();
            backdrop.Apply(rigs);
            return backdrop;
        }

        private void Apply(IEnumerable<CameraRigController> rigs)
        {
            int worldMask = 1 << LayerIndex.world.intVal;
            foreach (var rig in rigs)
            {
                var cam = rig ? rig.sceneCam : null;
                if (!cam) continue;
                var s = new CameraState
                {
                    camera = cam,
                    cullingMask = cam.cullingMask,
                    clearFlags = cam.clearFlags,
                    background = cam.backgroundColor,
                    // The game's filmic tone map scales the ambient floor down; as a name lookup
                    // to stay independent of the exact component.
                    postProcess = cam.GetComponent("PostProcessLayer") as Behaviour,
                };
                s.postProcessEnabled = s.postProcess && s.postProcess.enabled;
                cameras.Add(s);
                // Saved before any change, so OnDestroy puts back the exact mask, clear mode,
                // colour and post-process state.
                cam.cullingMask &= ~worldMask;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = voidColor;
                if (s.postProcess) s.postProcess.enabled = false;
            }
            // Every drawn mesh that is not a character, a pickup or a particle effect stops
            // drawing until the void ends.
            foreach (var r in FindObjectsOfType<MeshRenderer>())
                if (r.enabled && !r.GetComponentInParent<CharacterModel>() && !r.GetComponentInParent<CharacterBody>()
                    && !r.GetComponentInParent<GenericPickupController>() && !r.GetComponentInParent<ParticleSystem>())
                {
                    r.enabled = false;
                    hidden.Add(r);
                }
            // The scene's terrain stops drawing its heightmap and foliage, and restores with the scene.
            foreach (var terrain in FindObjectsOfType<Terrain>())
                if (terrain.drawHeightmap) { terrain.drawHeightmap = false; terrain.drawTreesAndFoliage = false; terrains.Add(terrain); }
            foreach (var light in FindObjectsOfType<Light>())
                if (light.enabled) { dimmed[light] = light.intensity; light.intensity *= lightScale; }
            ambient = RenderSettings.ambientLight;
            ambientIntensity = RenderSettings.ambientIntensity;
            // Ambient colour and intensity are both scaled, so the ambient floor drops by the same
            // 0.15 factor in each.
            RenderSettings.ambientLight = ambient * lightScale;
            RenderSettings.ambientIntensity = ambientIntensity * lightScale;
        }

        /// <summary>
        /// The void after the close: clouds, stars and the singularity held around the body for
        /// the given seconds, then torn down with the close sound.
        /// </summary>
        internal void Hold(Vector3 centre, Quaternion rotation, float seconds)
        {
            // The three casings of the cloud sphere, carried to the body's 1.2 view scale. Particle
            // systems need a proper teardown, so they go back to the pool on destroy.
            foreach (var turn in cloudTurns)
            {
                var cloud = GojoFx.SpawnLooping("FX_CP_050_60002", centre, rotation * Quaternion.Euler(0f, turn, 0f), null, cloudScale * GojoModel.GameScale);
                if (cloud) effects.Add(cloud);
            }
            var bundle = GojoBundle.bundle;
            var backdropPrefab = bundle ? bundle.LoadAsset<GameObject>("Domain_Stars") : null;
            if (backdropPrefab)
            {
                var stars = Instantiate(backdropPrefab, centre, rotation);
                // A 70-unit radius needs a scale of 140 on a 2-unit sphere.
                stars.transform.localScale = Vector3.one * starsRadius * 2f;   // built for a 2-unit sphere
                effects.Add(stars);
            }
            // The singularity, raised 3 units and carried to the body's 1.2 view scale.
            foreach (var (prefabName, p, roll) in singularity)
            {
                var prefab = bundle ? bundle.LoadAsset<GameObject>(prefabName) : null;
                if (!prefab) continue;
                // The recorded offset is scaled by GameScale, then raised 3 unscaled units, and
                // the whole is turned by the body's rotation.
                var position = centre + rotation * (p * GojoModel.GameScale + Vector3.up * 3f);
                var node = Instantiate(prefab, position,
                    rotation * Quaternion.LookRotation(Vector3.back, Quaternion.Euler(0f, 0f, roll) * Vector3.up));
                // The hole is drawn 3.5 times larger than the ring, and both get GameScale.
                node.transform.localScale = (prefabName == "Domain_Hole" ? Vector3.one * 3.5f : Vector3.one) * GojoModel.GameScale;
                effects.Add(node);
            }
            transform.position = centre;   // where the close sound plays
            held = true;
            // The delayed destroy runs OnDestroy, which plays the close sound and restores the
            // scene.
            Destroy(gameObject, seconds);
        }

        private void OnDestroy()
        {
            // The close sound plays only after a Hold, never when the backdrop is torn down
            // straight from the cutscene.
            if (held) GojoSounds.PlayAt(transform.position, "domain_close");
            foreach (var fx in effects)
                if (fx)
                {
                    // Anything with a particle system is handed back to the pool; other objects
                    // are destroyed.
                    if (fx.GetComponentInChildren<ParticleSystem>()) GojoFx.Release(fx);
                    else Destroy(fx);
                }
            foreach (var r in hidden)
                if (r) r.enabled = true;
            foreach (var terrain in terrains)
                if (terrain) { terrain.drawHeightmap = true; terrain.drawTreesAndFoliage = true; }
            foreach (var s in cameras)
                if (s.camera)
                {
                    s.camera.cullingMask = s.cullingMask;
                    s.camera.clearFlags = s.clearFlags;
                    s.camera.backgroundColor = s.background;
                    if (s.postProcess) s.postProcess.enabled = s.postProcessEnabled;
                }
            foreach (var kv in dimmed)
                if (kv.Key) kv.Key.intensity = kv.Value;
            RenderSettings.ambientLight = ambient;
            RenderSettings.ambientIntensity = ambientIntensity;
        }

        private class CameraState
        {
            public Camera camera;
            public int cullingMask;
            public CameraClearFlags clearFlags;
            public Color background;
            public Behaviour postProcess;
            public bool postProcessEnabled;
        }
    }
}
