// Stand-in for Risk of Rain 2's damage: damage types, DamageInfo and DamageReport, the death event,
// BlastAttack and BullseyeSearch, written from SatoruGojo's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, BypassBlock = 4, FallDamage = 8, DoT = 16
    }

    public struct DamageTypeCombo
    {
        public DamageType damageType;

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageTypeCombo b) => a.damageType & b.damageType;
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => a.damageType | b.damageType;
        public static explicit operator ulong(DamageTypeCombo combo) => (ulong)combo.damageType;
    }

    public enum DamageColorIndex { Default, Void }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly CharacterBody victimBody, attackerBody;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            victimBody = victim.body;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;

        static GlobalEventManager() => Engine.Resetting += () => onCharacterDeathGlobal = null;

        internal static void Died(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce, procCoefficient;
        public bool crit;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public DamageTypeCombo damageType;

        // each living body once, by its nearest hurt box, never the attacker's team or the attacker
        public Result Fire()
        {
            var hits = UnityEngine.Object.FindObjectsOfType<HurtBox>()
                .Where(h => h.healthComponent && h.healthComponent.alive && h.DistanceTo(position) <= radius)
                .Where(h => h.healthComponent.gameObject != attacker
                    && h.healthComponent.GetComponent<TeamComponent>()?.teamIndex != teamIndex)
                .GroupBy(h => h.healthComponent).Select(g => g.OrderBy(h => h.DistanceTo(position)).First()).ToList();
            foreach (var hurtBox in hits)
            {
                float falloff = falloffModel == FalloffModel.Linear ? 1f - hurtBox.DistanceTo(position) / radius : 1f;
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    position = hurtBox.centre,
                    damage = baseDamage * falloff,
                    force = (hurtBox.centre - position).normalized * baseForce * falloff,
                    crit = crit,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
            return new Result { hitCount = hits.Count };
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle }

        public TeamMask teamMaskFilter;
        /// <summary>
        /// filterByLoS is never read, so hurt boxes behind walls stay candidates; the game's search
        /// drops targets out of line of sight when this is set.
        /// </summary>
        public bool filterByLoS;
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public SortMode sortMode;
        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            candidates = UnityEngine.Object.FindObjectsOfType<HurtBox>()
                .Where(h => h.healthComponent && teamMaskFilter.HasTeam(h.healthComponent.GetComponent<TeamComponent>().teamIndex))
                .Where(h => Vector3.Distance(h.transform.position, searchOrigin) <= maxDistanceFilter
                    && Angle(h) <= maxAngleFilter).ToList();
            if (sortMode == SortMode.Distance) candidates = candidates.OrderBy(h => Vector3.Distance(h.transform.position, searchOrigin)).ToList();
            if (sortMode == SortMode.Angle) candidates = candidates.OrderBy(Angle).ToList();
        }

        private float Angle(HurtBox h) => Vector3.Angle(searchDirection, h.transform.position - searchOrigin);

        public void FilterOutGameObject(GameObject gameObject) =>
            candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates;
    }
}
