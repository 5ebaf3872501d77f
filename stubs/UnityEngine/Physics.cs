// Stand-in for Unity's physics queries: every collider is a sphere on its GameObject's layer; Raycast
// and SphereCast test the live ones in the mask, nearest hit first. No physics engine.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Raycast is a zero-radius SphereCast, which tests each live SphereCollider in the mask and
    /// keeps the nearest hit within maxDistance.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, 0f, ray.direction, out hit, maxDistance, layerMask, query);

        // A collider the sphere already overlaps at the start is not hit.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit,
            float maxDistance, int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            hit.distance = float.MaxValue;
            direction = direction.normalized;
            foreach (var sphere in Object.FindObjectsOfType<SphereCollider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Vector3 centre = sphere.transform.TransformPoint(sphere.center);
                // Only the x scale widens the sphere; Unity uses the largest scale axis.
                float reach = radius + sphere.radius * sphere.transform.lossyScale.x;
                Vector3 toCentre = centre - origin;
                if (toCentre.sqrMagnitude <= reach * reach) continue;
                float along = Vector3.Dot(toCentre, direction);
                float offSq = toCentre.sqrMagnitude - along * along;
                if (along < 0f || offSq > reach * reach) continue;
                float distance = along - Mathf.Sqrt(reach * reach - offSq);
                if (distance > maxDistance || distance >= hit.distance) continue;
                Vector3 atCentre = origin + direction * distance;
                hit.normal = (atCentre - centre).normalized;
                hit.point = centre + hit.normal * (reach - radius);
                hit.distance = distance;
                hit.collider = sphere;
            }
            return hit.collider;
        }
    }
}
