/*
 * SkillDef that counts as ready only when the body's controller can spend the cost, and that
 * spends the cost on activation when spendOnUse is set.
 */
using GojoMod.Components;
using RoR2;
using RoR2.Skills;

namespace GojoMod
{
    // a skill that needs (and spends) cursed energy to activate
    internal class CursedEnergySkillDef : SkillDef
    {
        public float cost;
        public bool spendOnUse;

        public override bool IsReady(GenericSkill skillSlot)
        {
            var gojo = GojoController.Of(skillSlot.gameObject);
            // A body without a GojoController is never ready.
            return base.IsReady(skillSlot) && gojo && gojo.CanSpend(cost);
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            // With spendOnUse off, the cost is only checked here; Hollow Purple spends its cost in
            // its own state.
            if (spendOnUse) GojoController.Of(skillSlot.gameObject)?.Spend(cost);
            base.OnExecute(skillSlot);
        }
    }
}
