/*
 * A straight-line projectile. Spawn builds a bare GameObject, stores the owner, the normalized
 * direction and the flags, parents a looping mass effect to it and starts a camera shake. Each
 * physics step moves it by purpleSpeed times the step length. When the owner is gone or the
 * distance reaches purpleRange, it spawns the end effect and destroys itself, and OnDestroy then
 * releases the looping effect. While alive, and only if dealsDamage is set, it fires a blast with
 * no falloff at its position every purpleTickInterval seconds.
 */
using RoR2;
using UnityEngine;

namespace GojoMod.Components
{
    // large slow-moving sphere that blasts everything it crosses
    public class PurpleSphere : MonoBehaviour
    {
        CharacterBody owner;
        Vector3 direction;
        bool crit;
        bool dealsDamage;

        float travelled;
        /// <summary>
        /// nextTick starts at 0, so the first step that deals damage fires a blast at once.
        /// </summary>
        float nextTick;

        GameObject mass;

        const float speed = GojoStaticValues.purpleSpeed;
        const float range = GojoStaticValues.purpleRange;
        const float strikeInterval = GojoStaticValues.purpleTickInterval;

        internal static void Spawn(CharacterBody owner, Vector3 origin, Vector3 direction, bool crit, bool dealsDamage)
        {
            var gameObject = new GameObject("GojoHollowPurple");
            var sphere = gameObject.AddComponent<PurpleSphere>();

            sphere.transform.SetPositionAndRotation(origin, Quaternion.LookRotation(direction));
            sphere.owner = owner;
            sphere.direction = direction.normalized;
            sphere.crit = crit;
            sphere.dealsDamage = dealsDamage;

            // Parenting to the sphere's transform makes the mass travel with it.
            sphere.mass = GojoFx.SpawnLooping(GojoFx.PurpleMass, origin, sphere.transform.rotation,
                sphere.transform, 3.6f);

            ShakeEmitter.CreateSimpleShakeEmitter(origin, new Wave
            {
                amplitude = 4f,
                frequency = 25f,
                cycleOffset = 0f
            }, 0.8f, 60f, true);
        }

        void OnDestroy()
        {
            GojoFx.Release(mass);
        }

        void FixedUpdate()
        {
            float step = speed * Time.fixedDeltaTime;

            transform.position += direction * step;
            travelled += step;

            // Movement is applied before this check, so the last step can overshoot range by up to
            // one step.
            if (!owner || travelled >= range)
            {
                GojoFx.Spawn(GojoFx.PurpleEnd, transform.position, transform.rotation, null, 1.2f);
                Destroy(gameObject);
                return;
            }

            // With dealsDamage false the sphere still travels and ends normally, as a purely
            // visual shot.
            if (!dealsDamage) return;

            nextTick -= Time.fixedDeltaTime;
            if (nextTick > 0f) return;
            // The counter is reset to the full interval rather than carrying over the remainder,
            // so ticks land on whole fixed steps.
            nextTick = strikeInterval;

            new BlastAttack
            {
                attacker = owner.gameObject,
                inflictor = gameObject,
                teamIndex = owner.teamComponent.teamIndex,
                position = transform.position,
                radius = GojoStaticValues.purpleRadius,
                baseDamage = GojoStaticValues.purpleTickDamage * owner.damage,
                baseForce = 300f,
                crit = crit,
                procCoefficient = 0.5f,
                falloffModel = BlastAttack.FalloffModel.None,
                // never the caster
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }
    }
}
