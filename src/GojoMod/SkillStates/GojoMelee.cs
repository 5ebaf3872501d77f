/*
 * Basic attack state. Each swing picks the next animation from a cycle shared by all instances, or
 * the martial-arts animation while that mode is on. It searches for a target and lunges toward it
 * until the hit time, which is 40% of a duration shortened by attack speed. At that moment it
 * fires one area hit in front of the body, then it returns to the main state when the duration
 * ends.
 */
using EntityStates;
using UnityEngine;

namespace GojoMod.SkillStates
{
    // basic attack: rushes the target and strikes
    public class GojoMelee : GojoSkill
    {
        private static readonly string[] steps = {
            "Punch1", "Punch2", "Punch3", "Kick1", "Kick2", "Kick3", "UpKick1", "UpKick2"
        };
        /// <summary>
        /// Static, so the punch and kick cycle carries over between swings and between instances;
        /// the modulo keeps the index inside the array.
        /// </summary>
        private static int nextStep;

        private float duration;
        private float hitTime;
        private bool hasHit;
        private Vector3 lunge;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: if meleeDuration were 0.5 and attack speed 2, duration would be 0.25s and
            // hitTime 0.1s.
            duration = GojoStaticValues.meleeDuration / attackSpeedStat;
            hitTime = duration * 0.4f;      // lands as the strike snaps out
            StartAimMode(duration + 0.5f);
            var step = gojo && gojo.MartialArts ? "MartialArts" : steps[nextStep++ % steps.Length];
            Anim(step, duration);
            Sound("melee_voice", 0.35f);    // some of the swings carry a voice

            var target = FindTarget(13f, 25f);
            if (target)
            {
                var toward = target.transform.position - characterBody.corePosition;
                FaceDirection(toward);
                // close the gap over the first part of the swing
                lunge = Vector3.ClampMagnitude(new Vector3(toward.x, 0f, toward.z), Mathf.Max(0f, toward.magnitude - 2f)) / hitTime;
            }
            else FaceDirection(GetAimRay().direction);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge < hitTime && characterMotor)
                characterMotor.rootMotion += lunge * Time.fixedDeltaTime;

            // hasHit makes the strike happen once. Every copy spawns the effect, but only the
            // authority deals damage and plays the hit sound.
            if (!hasHit && fixedAge >= hitTime)
            {
                hasHit = true;
                var point = characterBody.corePosition + characterDirection.forward * 2.8f;
                GojoFx.Spawn(GojoFx.Melee, point, Quaternion.LookRotation(characterDirection.forward));
                if (isAuthority && Hit(point, GojoStaticValues.meleeRadius, GojoStaticValues.meleeDamage, 600f) > 0)
                    GojoSounds.PlayAt(point, "melee_hit");
            }

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        // the hit lands under a light window, so any real attack cancels the tail
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return fixedAge < hitTime ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}
