// Stand-in for Risk of Rain 2's effects (EffectManager, EffectData, EffectComponent, VFXAttributes,
// DestroyOnTimer, ShakeEmitter) and LegacyResourcesAPI, written from SatoruGojo's calls. No rendering.
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, positionAtReferencedTransform;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Object.Instantiate(effectPrefab, position, rotation);
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        /// <summary>
        /// This stub returns null and shakes nothing, unlike the game's version, which creates a
        /// shake emitter at the position.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale) => null;
    }

    public static class LegacyResourcesAPI
    {
        // a blank effect for the path, gone after a second
        public static T Load<T>(string path) where T : Object
        {
            // Instead of loading the asset at the path, as the game's API does, this stub builds a
            // blank object named after the path's last part, and any T but GameObject gets null.
            var blank = new GameObject(System.IO.Path.GetFileName(path), false);
            blank.AddComponent<DestroyOnTimer>().duration = 1f;
            return blank as T;
        }
    }
}

namespace RoR2.Projectile
{
    // SatoruGojo names the namespace; none of its types are called.
    public class ProjectileController : MonoBehaviour { }
}
