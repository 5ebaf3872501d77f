/*
 * Runs the secondary skill as two entity states. Blue lasts while the key is held: it keeps a
 * looping orb effect beside the hand and scales it with charge time. When the key is released it
 * hands off to BlueFire, passing the charge fraction, the level and an aimed target point.
 * BlueFire spawns the projectile orb from the same hand point and returns to the main state after
 * a fixed time. Only the authority makes the hand-off, and BlueFire's fields are written and read
 * in OnSerialize and OnDeserialize so the other copies get the same charge, level and target.
 */
using EntityStates;
using GojoMod.Components;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace GojoMod.SkillStates
{
    // hold: cursed energy gathers at the hand, release: it flies out
    public class Blue : GojoSkill
    {
        private GameObject orb;
        private int level;

        // where the orb sits - next to the hand (authority and the proxies use the same spot)
        internal static Vector3 HandPoint(CharacterBody body, Vector3 forward)
        {
            // Right is the horizontal perpendicular of forward. When forward points straight up or
            // down the cross product is zero and normalizing it gives zero, so the orb then has no
            // sideways offset.
            var right = Vector3.Cross(Vector3.up, forward).normalized;
            return body.corePosition + forward * 0.7f + right * 0.25f + Vector3.up * 0.3f;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Non-authority copies use level 1 for their visual, because the real level reaches
            // them only through BlueFire's serialized field. Max keeps the level at least 1 even
            // if the controller reports 0.
            level = gojo && isAuthority ? Mathf.Max(1, gojo.Level) : 1;
            // The animation gets at least 0.3s, even when ClipLength returns a shorter or zero
            // length.
            Anim("Blue1", Mathf.Max(0.3f, ClipLength("Blue1")));
            Sound("blue_voice");
            Sound("blue_cast");
            var aim = GetAimRay().direction;
            FaceDirection(aim);

            orb = GojoFx.SpawnLooping(GojoFx.Blue(level), HandPoint(characterBody, aim),
                Quaternion.LookRotation(-aim), null, 0.25f);
            StartAimMode(2.5f, false);
        }

        public override void Update()
        {
            base.Update();
            if (!orb) return;
            var aim = GetAimRay().direction;
            orb.transform.position = HandPoint(characterBody, aim);
            // it grows as it charges
            var grown = Mathf.Clamp01(age / GojoStaticValues.blueMaxCharge);
            orb.transform.localScale = Vector3.one * Mathf.Lerp(0.25f, 1f, grown) * 1.2f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceDirection(GetAimRay().direction);
            if (!isAuthority) return;
            // Releasing the key, a missing input bank or 2.1s of holding all fire. The charge is
            // clamped to 1, so holding past blueMaxCharge adds nothing.
            if (!inputBank || !inputBank.skill2.down || fixedAge >= 2.1f)
                outer.SetNextState(new BlueFire
                {
                    charge = Mathf.Clamp01(fixedAge / GojoStaticValues.blueMaxCharge),
                    level = level,
                    target = AimPoint(GojoStaticValues.blueRange)
                });
        }

        public override void OnExit()
        {
            // The charging orb is not passed on; it is destroyed here and BlueFire spawns its own
            // projectile.
            if (orb) Destroy(orb);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }

    // fires the orb towards the aimed point
    public class BlueFire : GojoSkill
    {
        internal float charge;
        internal int level = 1;
        internal Vector3 target;
        private const float duration = 0.45f;

        public override void OnEnter()
        {
            base.OnEnter();
            Anim("Blue2", duration);
            var aim = GetAimRay().direction;
            FaceDirection(aim);
            // Runs on every copy of the state. Charge, level and target come from Blue on the
            // authority and from OnDeserialize on the other copies, and isAuthority is passed
            // along to the spawn.
            BlueOrb.Spawn(characterBody, Blue.HandPoint(characterBody, aim), target,
                level, charge, RollCrit(), isAuthority);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charge);
            writer.Write(level);
            writer.Write(target);
        }

        /// <summary>
        /// Must read the same types in the same order that OnSerialize writes them, or every later
        /// value is misread.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
            level = reader.ReadInt32();
            target = reader.ReadVector3();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }
    }
}
