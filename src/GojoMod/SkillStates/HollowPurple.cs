/*
 * Runs Hollow Purple as one timed state. On entry it spends the energy, which its skill definition
 * leaves to the state because spendOnUse is off there. During the charge it holds the body almost
 * still and slides looping Blue and Red effects from either side toward a point in front. At 70%
 * of the charge it replaces them with one purple effect, and at chargeTime it launches a
 * PurpleSphere along the aim. It returns to the main state after the launch animation. The merged
 * and fired flags make each stage happen once.
 */
using EntityStates;
using GojoMod.Components;
using UnityEngine;

namespace GojoMod.SkillStates
{
    // blue and red squeeze together into a purple sphere held at the hand, then they are thrown
    // away together: a long charge, a quick launch
    public class HollowPurple : GojoSkill
    {
        private const float mergeAt = 0.7f;     // fraction of the charge at which the two merge

        private float chargeTime;
        private float duration;
        private bool merged, fired;
        private GameObject blue, red;

        private Vector3 Forward { get { return GetAimRay().direction; } }
        private Vector3 Right { get { return Vector3.Cross(Vector3.up, Forward).normalized; } }

        // in front of the body; Blue sits to its left, Red to its right
        private Vector3 Centre
        {
            get { return characterBody.corePosition + Forward * 0.9f + Vector3.up * 0.3f; }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (gojo) gojo.Spend(GojoStaticValues.purpleCost);
            // The charge lasts at least 1.2s and the launch at least 0.5s, so the whole cast takes
            // at least 1.7s whatever the clip lengths.
            chargeTime = Mathf.Max(1.2f, ClipLength("Purple1"));
            duration = chargeTime + Mathf.Max(0.5f, ClipLength("Purple2"));
            Anim("Purple1", chargeTime);
            Sound("purple_voice");
            Sound("purple_charge");
            FaceDirection(Forward);
            StartAimMode(duration + 0.5f);
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            blue = GojoFx.SpawnLooping(GojoFx.Blue(1), Centre - Right * 0.8f, Quaternion.LookRotation(-Forward), null, 0.54f);
            red = GojoFx.SpawnLooping(GojoFx.RedCharge, Centre + Right * 0.8f, Quaternion.LookRotation(Forward), null, 0.72f);
        }

        public override void Update()
        {
            base.Update();
            if (merged) return;
            // Example: with chargeTime 1.2 the merge comes at 0.84s. At 0.42s part is 0.5, its
            // square is 0.25, and each effect sits 0.6 from the centre, so they close slowly at
            // first and fast at the end.
            float part = Mathf.Clamp01(age / (chargeTime * mergeAt));
            float offset = Mathf.Lerp(0.8f, 0f, part * part);
            if (blue) blue.transform.position = Centre - Right * offset;
            if (red) red.transform.position = Centre + Right * offset;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            FaceDirection(Forward);
            if (characterMotor)
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y) * 0.2f, 0f);

            if (!merged && fixedAge >= chargeTime * mergeAt)
            {
                merged = true;
                GojoFx.Release(blue);
                GojoFx.Release(red);
                // Parented to the body, so the merged effect moves with it.
                GojoFx.Spawn(GojoFx.PurpleCharge, Centre, Quaternion.LookRotation(Forward), transform);
            }

            if (!fired && fixedAge >= chargeTime)
            {
                fired = true;
                Anim("Purple2", duration - chargeTime);
                Sound("purple_fire");
                var aim = GetAimRay();
                // it leaves a little ahead of the hands, along the aim
                var originPoint = Centre + aim.direction * 1.5f;
                GojoFx.SpawnAll(GojoFx.PurpleBurst, originPoint,
                    Quaternion.LookRotation(aim.direction));
                // Spawns on every copy of the state, with isAuthority passed on to the sphere.
                PurpleSphere.Spawn(characterBody, originPoint, aim.direction, RollCrit(), isAuthority);
            }

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // Releases the two effects if the state ends before the merge.
            GojoFx.Release(blue);
            GojoFx.Release(red);
            base.OnExit();
        }

        /// <summary>
        /// Only a Death-level interrupt can cut the cast short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
