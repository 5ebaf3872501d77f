/*
 * Base class for the skill states. On entry it looks up the body's GojoController, then offers
 * helpers that subclasses call for animation, sound, area hits, target search, aim points and
 * turning the body. All damage goes through Hit, which applies the martial-arts multiplier and
 * returns cursed energy to the controller for each enemy hit. Target search and AimPoint both
 * start from the state's aim ray.
 */
using EntityStates;
using GojoMod.Components;
using UnityEngine;
using RoR2;

namespace GojoMod.SkillStates
{
    // shared by all of his skill states: hitting, finding targets, aiming and facing
    public abstract class GojoSkill : BaseSkillState
    {
        protected GojoController gojo;

        public override void OnEnter()
        {
            base.OnEnter();
            // gojo is null when the body has no controller. The helpers here and the subclasses
            // test it before using it.
            gojo = GojoController.Of(gameObject);
        }

        // play an animation state on the body over `duration`
        protected void Anim(string state, float duration)
        {
            GojoAnimator.Play(gameObject, state, duration);
        }

        protected float ClipLength(string state)
        {
            return GojoAnimator.Length(gameObject, state);
        }

        // plays a sound on the body with the given chance
        protected void Sound(string eventKey, float chance = 1f)
        {
            GojoSounds.Play(gameObject, eventKey, chance);
        }

        // returns how many were hit
        protected int Hit(Vector3 point, float radius, float damageCoefficient, float force,
            DamageType type = DamageType.Generic, float procCoefficient = 1f)
        {
            // empowered strikes hit harder (+60%)
            if (gojo && gojo.MartialArts) damageCoefficient *= GojoStaticValues.martialArtsDamageMultiplier;
            // One sphere blast with no falloff, so every enemy inside the radius takes the full
            // coefficient times the damage stat, and the attacker is never hit. Crit is rolled
            // once per call for all targets.
            var result = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = point,
                radius = radius,
                baseDamage = damageCoefficient * damageStat,
                baseForce = force,
                crit = RollCrit(),
                procCoefficient = procCoefficient,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = type
            }.Fire();

            // Energy scales with the number of enemies hit: three enemies give three times
            // cursedEnergyPerHit.
            if (result.hitCount > 0 && gojo) gojo.Gain(GojoStaticValues.cursedEnergyPerHit * result.hitCount);
            return result.hitCount;
        }

        protected HurtBox FindTarget(float range, float maxAngle = 25f)
        {
            var aim = GetAimRay();
            // what you are looking at first, then anything near
            return Search(aim, range, maxAngle, BullseyeSearch.SortMode.Angle, true)
                ?? Search(aim, range * 0.5f, 180f, BullseyeSearch.SortMode.Distance, false);
        }

        private HurtBox Search(Ray aim, float range, float maxAngle, BullseyeSearch.SortMode sort, bool lineOfSight)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = lineOfSight,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = range,
                maxAngleFilter = maxAngle,
                sortMode = sort
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            // Results come in sort order, so the first hurt box with living health is the best
            // match; dead ones are skipped.
            foreach (var hurtBox in search.GetResults())
                if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive) return hurtBox;
            return null;
        }

        // where the crosshair points, stopped by whatever it would hit
        protected Vector3 AimPoint(float range)
        {
            var aim = GetAimRay();
            // Only world geometry and precise entity hitboxes stop the ray, and triggers are
            // ignored. With no hit, the point lies at full range along the aim.
            return Physics.Raycast(aim, out var hit, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask,
                    QueryTriggerInteraction.Ignore)
                ? hit.point : aim.GetPoint(range);
        }

        protected void FaceDirection(Vector3 direction)
        {
            // Only the horizontal part is used, so the body turns but never tilts. A near-vertical
            // or zero direction (squared length under 0.01) leaves the facing unchanged.
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f) return;
            if (characterDirection) characterDirection.forward = direction.normalized;
        }
    }
}
