/*
 * Runs the special skill as a charge state that hands off to RedFire. While the key is held it
 * keeps a growing charge effect at the fingertip and an air effect parented to the body, plays a
 * charge sound it can stop later, and halves horizontal speed each tick. After the first clip it
 * switches to a holding animation. The authority fires when the key is released, the input bank is
 * missing or 2s have passed, passing the charge fraction, the level and the current aim direction.
 * OnExit removes the effects and the sound.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using GojoMod.Audio;

namespace GojoMod.SkillStates
{
    // hold: charges at the finger, release: it fires
    public class Red : GojoSkill
    {
        private GameObject orb, air;
        /// <summary>
        /// Handle to the charge sound, kept so OnExit can stop it.
        /// </summary>
        private PcmMixer.Voice charging;
        private int level;
        private bool holding;

        internal static Vector3 Fingertip(CharacterBody body, Vector3 forward)
        {
            return body.corePosition + forward * 0.8f + Vector3.up * 0.35f;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Non-authority copies use level 1, as in Blue.
            level = gojo && isAuthority ? Mathf.Max(1, gojo.Level) : 1;
            Anim("Red1", Mathf.Max(0.3f, ClipLength("Red1")));
            Sound("red_voice");
            charging = GojoSounds.Play(gameObject, "red_charge");
            var aim = GetAimRay().direction;
            FaceDirection(aim);

            orb = GojoFx.SpawnLooping(GojoFx.RedCharge, Fingertip(characterBody, aim),
                Quaternion.LookRotation(aim), null, 0.4f);
            air = GojoFx.SpawnLooping(GojoFx.RedAir, characterBody.corePosition,
                Quaternion.LookRotation(aim), transform, 1.2f);
            StartAimMode(2.2f);
        }

        public override void Update()
        {
            base.Update();
            if (!orb) return;
            orb.transform.position = Fingertip(characterBody, GetAimRay().direction);
            var grown = Mathf.Clamp01(age / GojoStaticValues.redMaxCharge);
            // The scale grows from 1.2 to 3.0 over redMaxCharge.
            orb.transform.localScale = Vector3.one * Mathf.Lerp(1f, 2.5f, grown) * 1.2f;
            // holding makes the switch to Red2 happen once, after the first clip has played.
            if (!holding && age > ClipLength("Red1"))
            {
                // the hand stays out while it sits
                holding = true;
                Anim("Red2", 2.2f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceDirection(GetAimRay().direction);
            // Halving horizontal speed every tick slows the body quickly while charging; vertical
            // speed is kept.
            if (characterMotor)
                characterMotor.velocity = new Vector3(characterMotor.velocity.x * 0.5f, characterMotor.velocity.y,
                    characterMotor.velocity.z * 0.5f);
            if (!isAuthority) return;
            // Red passes a direction and not a target point, so the shot follows the aim at the
            // moment of release.
            if (!inputBank || !inputBank.skill4.down || fixedAge >= 2f)
                outer.SetNextState(new RedFire
                {
                    charge = Mathf.Clamp01(fixedAge / GojoStaticValues.redMaxCharge),
                    level = level,
                    direction = GetAimRay().direction
                });
        }

        public override void OnExit()
        {
            if (orb) Destroy(orb);
            GojoFx.Release(air);
            GojoSounds.Stop(charging);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
    }
}
