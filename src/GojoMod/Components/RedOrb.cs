/*
 * A charged projectile that explodes once. Spawn builds a bare GameObject with a looping charge
 * effect scaled by charge. FixedUpdate sphere-casts one step ahead against the world and precise
 * entity layers and bursts at the first hit that isn't the owner. Otherwise it advances and bursts
 * when the owner is gone or range is reached. Burst sets a flag that stops further steps, scales
 * effects, shake and blast by charge and level, then destroys the object, and OnDestroy releases
 * the looping effect.
 */
using RoR2;
using UnityEngine;

namespace GojoMod.Components
{
    // released red: a charged orb that bursts into a heavy explosion
    public class RedOrb : MonoBehaviour
    {
        CharacterBody owner;
        Vector3 direction;
        int level;
        float charge;
        float travelled;
        bool crit;
        bool dealsDamage;
        bool burst;

        GameObject effect;

        const float speed = GojoStaticValues.redSpeed;
        const float range = GojoStaticValues.redRange;

        internal static void Spawn(CharacterBody owner, Vector3 from, Vector3 direction,
            int level, float charge, bool crit, bool dealsDamage)
        {
            var gameObject = new GameObject("GojoRed");
            var orb = gameObject.AddComponent<RedOrb>();

            orb.transform.SetPositionAndRotation(from, Quaternion.LookRotation(direction));
            orb.owner = owner;
            orb.direction = direction.normalized;
            // Clamping level to at least 1 keeps the (level - 1) terms in Burst from going
            // negative.
            orb.level = Mathf.Max(1, level);
            orb.charge = charge;
            orb.crit = crit;
            orb.dealsDamage = dealsDamage;

            // Mathf.Lerp clamps charge to 0..1. Charge 0 gives scale 3 * 1.2 = 3.6, and charge 1
            // gives 5 * 1.2 = 6.
            orb.effect = GojoFx.SpawnLooping(GojoFx.RedCharge, from, orb.transform.rotation, orb.transform,
                Mathf.Lerp(3f, 5f, charge) * 1.2f);
        }

        void FixedUpdate()
        {
            // Destroy only takes effect at the end of the frame, so this stops a second fixed step
            // in the same frame from bursting again.
            if (burst) return;

            float step = speed * Time.fixedDeltaTime;

            // sweep so a fast orb cannot pass through a wall in one frame
            if (Physics.SphereCast(transform.position, 0.4f, direction, out RaycastHit hit, step,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)
                && !IsOwner(hit.collider))
            {
                // Snapping to the hit point puts the explosion at the contact and not a full step
                // past it. A cast whose first hit is the owner counts as no hit, and the orb moves
                // the whole step.
                transform.position = hit.point;
                Burst();
                return;
            }

            transform.position += direction * step;
            travelled += step;

            if (!owner || travelled >= range) Burst();
        }

        // the muzzle starts the shot under the hero's own collider
        bool IsOwner(Collider c)
        {
            // Returns true only when the collider carries a HurtBox whose health component sits on
            // the owner's object. World geometry always returns false.
            HurtBox hurtbox = c ? c.GetComponent<HurtBox>() : null;
            return hurtbox && hurtbox.healthComponent && owner &&
                   hurtbox.healthComponent.gameObject == owner.gameObject;
        }

        void Burst()
        {
            burst = true;

            // At charge 0.5 and level 3, size is Lerp(0.9, 1.8, 0.5) = 1.35 times 1.3, which gives
            // 1.755. The effect scales, the shake amplitude and range, and the blast radius all
            // use it.
            float size = Mathf.Lerp(0.9f, 1.8f, charge) * (1f + 0.15f * (level - 1));

            // the blast plus an impact core
            GojoFx.SpawnAll(GojoFx.RedBlast, transform.position,
                Quaternion.LookRotation(direction), null, size * 1.2f);
            GojoFx.Spawn(GojoFx.RedCharge, transform.position,
                Quaternion.LookRotation(direction), null, size * 1.6f * 1.2f);
            GojoSounds.PlayAt(transform.position, "red_fire", false);

            ShakeEmitter.CreateSimpleShakeEmitter(transform.position, new Wave
            {
                amplitude = 2.5f * size,
                frequency = 30f,
                cycleOffset = 0f
            }, 0.5f, 35f * size, true);

            // The visuals and sound always play. Damage needs both the flag and a living owner.
            if (dealsDamage && owner)
            {
                // At charge 0.5 and level 3, power is 1.6 * Lerp(0.6, 1.4, 0.5) = 1.6. It
                // multiplies the damage and the force, but not the radius.
                float power = (1f + 0.3f * (level - 1)) * Mathf.Lerp(0.6f, 1.4f, charge);

                // throws hard enough to launch whatever it hits
                new BlastAttack
                {
                    attacker = owner.gameObject,
                    inflictor = gameObject,
                    teamIndex = owner.teamComponent.teamIndex,
                    position = transform.position,
                    radius = GojoStaticValues.redRadius * size,
                    baseDamage = GojoStaticValues.redDamage * power * owner.damage,
                    baseForce = GojoStaticValues.redForce * power,
                    crit = crit,
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.Linear,
                    // never the caster
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }

            Destroy(gameObject);
        }

        void OnDestroy()
        {
            GojoFx.Release(effect);
        }
    }
}
