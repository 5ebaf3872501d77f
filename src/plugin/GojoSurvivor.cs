/*
 * Builds and registers the survivor at load. Init clones a base body, sets its stats and adds the
 * Gojo components. It then creates the skill definitions, with a one-variant family for each of
 * the four locator slots and for two extra slots, and registers the entity states. Last it builds
 * the lobby display and the SurvivorDef. The order matters: the skills need bodyPrefab's
 * SkillLocator and add components to it, and the SurvivorDef reads bodyPrefab and its color. Each
 * family is written into the slot's private field by reflection.
 */
using GojoMod.Components;
using GojoMod.SkillStates;
using RoR2;
using RoR2.Skills;
using R2API;
using UnityEngine;
using EntityStates;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GojoMod
{
    internal static class GojoSurvivor
    {
        private const string P = GojoPlugin.TOKEN;
        /// <summary>
        /// Reflection handle to GenericSkill's private family field, which AssignFamily writes
        /// through.
        /// </summary>
        private static readonly FieldInfo skillFamilyField =
            typeof(GenericSkill).GetField("_skillFamily", BindingFlags.NonPublic | BindingFlags.Instance);

        // slot/skill token suffix -> icon file in the bundle
        private static readonly Dictionary<string, string> iconNames =
            new Dictionary<string, string> {
                { "PRIMARY", "Primary" }, { "SECONDARY", "Blue" }, { "UTILITY", "RCT" },
                { "SPECIAL", "Red" }, { "PURPLE", "Purple" }, { "DOMAIN", "Domain" }
            };

        internal static GameObject bodyPrefab;
        internal static GameObject displayPrefab;

        internal static void Init()
        {
            CreateBody();
            CreateSkills();
            CreateDisplayAndSurvivor();
        }

        private static void CreateBody()
        {
            // Cloned from the stock commando body, so anything not overwritten below keeps that
            // body's values. The true flag registers the clone for networking.
            bodyPrefab = PrefabAPI.InstantiateClone(GojoAssets.commandoBody, "TaldezoGojoBody", true);

            var body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = P + "NAME";
            body.subtitleNameToken = P + "SUBTITLE";
            body.bodyColor = new Color(0.55f, 0.75f, 1f);
            var portrait = Icon("Portrait");
            // The portrait is left unchanged when the bundle or icon is missing.
            if (portrait) body.portraitIcon = portrait.texture;

            body.baseMaxHealth = 110f;
            body.levelMaxHealth = 33f;
            body.baseRegen = 1.5f;
            body.levelRegen = 0.3f;
            body.baseArmor = 15f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseMoveSpeed = 7.5f;
            body.baseJumpCount = 1;

            // Components are added before AddBody, so the registered prefab already carries them.
            bodyPrefab.AddComponent<GojoController>();
            bodyPrefab.AddComponent<GojoExtraKeys>();
            GojoModel.AttachToBody(bodyPrefab);

            ContentAddition.AddBody(bodyPrefab);
        }

        private static void CreateSkills()
        {
            var locator = bodyPrefab.GetComponent<SkillLocator>();

            locator.passiveSkill.enabled = true;
            locator.passiveSkill.skillNameToken = P + "PASSIVE_NAME";
            locator.passiveSkill.skillDescriptionToken = P + "PASSIVE_DESC";
            locator.passiveSkill.icon = Icon("Passive");

            var primaryDef = Skill<SkillDef>("PRIMARY", typeof(GojoMelee),
                "Weapon", 0f, InterruptPriority.Skill);
            // The primary overrides the default set in Skill, so attacking does not stop
            // sprinting.
            primaryDef.cancelSprintingOnActivation = false;
            primaryDef.mustKeyPress = false;                  // auto-repeats while LMB is held
            AssignFamily(locator.primary, "GojoPrimaryFamily", primaryDef);

            var blueDef = Skill<CursedEnergySkillDef>("SECONDARY", typeof(Blue),
                "Weapon", GojoStaticValues.blueCooldown, InterruptPriority.Frozen);
            blueDef.cost = GojoStaticValues.blueCost;
            // Blue and Red spend their cost on activation. Purple and Domain leave spendOnUse off
            // and are only checked against their cost.
            blueDef.spendOnUse = true;
            AssignFamily(locator.secondary, "GojoSecondaryFamily", blueDef);

            var rctDef = Skill<CursedEnergySkillDef>("UTILITY", typeof(ReverseCursedTechnique),
                "Weapon", 0.5f, InterruptPriority.Frozen);
            // RCT needs at least 1 energy to start and takes nothing on activation. Its 0.5
            // cooldown makes it consume a stock and need a fresh press.
            rctDef.cost = 1f;
            rctDef.cancelSprintingOnActivation = false;
            AssignFamily(locator.utility, "GojoUtilityFamily", rctDef);

            var redDef = Skill<CursedEnergySkillDef>("SPECIAL", typeof(Red),
                "Weapon", GojoStaticValues.redCooldown, InterruptPriority.Frozen);
            redDef.cost = GojoStaticValues.redCost;
            redDef.spendOnUse = true;
            AssignFamily(locator.special, "GojoSpecialFamily", redDef);

            var purpleDef = Skill<CursedEnergySkillDef>("PURPLE", typeof(HollowPurple),
                "Weapon", GojoStaticValues.purpleCooldown, InterruptPriority.Death);
            purpleDef.cost = GojoStaticValues.purpleCost;
            // Purple and Domain go into extra GenericSkill components named by GojoExtraKeys, not
            // into locator slots.
            ExtraSlot(GojoExtraKeys.PurpleSlot, "PurpleFamily", purpleDef);

            var domainDef = Skill<CursedEnergySkillDef>("DOMAIN", typeof(UnlimitedVoid),
                "Weapon", 1f, InterruptPriority.Death);
            domainDef.cost = GojoStaticValues.domainCost;
            ExtraSlot(GojoExtraKeys.DomainSlot, "DomainFamily", domainDef);

            // Every state the skills reach is registered, including BlueFire and RedFire, which
            // are entered only through SetNextState.
            foreach (var state in new[] {
                typeof(GojoMelee), typeof(ReverseCursedTechnique), typeof(Blue), typeof(BlueFire),
                typeof(Red), typeof(RedFire), typeof(HollowPurple), typeof(UnlimitedVoid)
            }) ContentAddition.AddEntityState(state, out _);
        }

        private static Sprite Icon(string name)
        {
            // Returns null when the bundle isn't loaded, which leaves the icon empty.
            return GojoBundle.bundle ? GojoBundle.bundle.LoadAsset<Sprite>("Icon_" + name) : null;
        }

        private static T Skill<T>(string tokenKey, Type state, string stateMachine,
            float cooldown, InterruptPriority priority) where T : SkillDef
        {
            var def = ScriptableObject.CreateInstance<T>();
            def.skillName = "TaldezoGojo" + tokenKey;
            def.name = def.skillName;
            def.skillNameToken = P + tokenKey + "_NAME";
            def.skillDescriptionToken = P + tokenKey + "_DESC";
            // Token keys map to icon file names, and unmapped keys fall back to the key itself.
            // Example: SECONDARY loads Icon_Blue.
            def.icon = Icon(iconNames.TryGetValue(tokenKey, out var icon) ? icon : tokenKey);
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = stateMachine;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = 1;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            // A zero cooldown consumes no stock and lets the key be held. Any cooldown spends the
            // single stock and needs a fresh press. Example: the primary (0) repeats while held,
            // but Blue needs each press.
            def.stockToConsume = cooldown > 0f ? 1 : 0;
            def.interruptPriority = priority;
            def.isCombatSkill = true;
            def.cancelSprintingOnActivation = true;
            def.canceledFromSprinting = false;
            // A skill starts with full stock whenever it is assigned.
            def.fullRestockOnAssign = true;
            def.mustKeyPress = cooldown > 0f;

            ContentAddition.AddSkillDef(def);
            return def;
        }

        // an extra skill slot, held by an additional GenericSkill component
        private static GenericSkill ExtraSlot(string slotName, string familyName, SkillDef skill)
        {
            var extra = bodyPrefab.AddComponent<GenericSkill>();
            extra.skillName = slotName;
            AssignFamily(extra, familyName, skill);
            return extra;
        }

        private static void AssignFamily(GenericSkill slot, string familyName, SkillDef skill)
        {
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            // Example: GojoPrimaryFamily becomes PrimaryFamily, then TaldezoGojoPrimaryFamily;
            // PurpleFamily becomes TaldezoGojoPurpleFamily.
            family.name = "TaldezoGojo" + familyName.Replace("Gojo", "");
            family.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = skill,
                    viewableNode = new ViewablesCatalog.Node(skill.skillNameToken, false, null)
                }
            };
            // The slot must get its family before the family is registered and before the body
            // spawns; each family holds exactly one variant.
            skillFamilyField.SetValue(slot, family);
            ContentAddition.AddSkillFamily(family);
        }

        private static void CreateDisplayAndSurvivor()
        {
            // Uses the bundled model when one is present, otherwise a clone of the commando
            // display that is not registered for networking.
            displayPrefab = GojoBundle.gojoDisplay
                ? GojoModel.CreateDisplay()
                : PrefabAPI.InstantiateClone(GojoAssets.commandoDisplay, "TaldezoGojoDisplay", false);

            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = "TaldezoSatoruGojo";
            survivor.bodyPrefab = bodyPrefab;
            survivor.displayPrefab = displayPrefab;
            survivor.displayNameToken = P + "NAME";
            survivor.descriptionToken = P + "DESCRIPTION";
            survivor.outroFlavorToken = P + "OUTRO";
            survivor.mainEndingEscapeFailureFlavorToken = P + "FAILURE";
            // Read after CreateBody set the color, so the lobby color matches the body.
            survivor.primaryColor = bodyPrefab.GetComponent<CharacterBody>().bodyColor;
            survivor.desiredSortPosition = 101f;

            ContentAddition.AddSurvivorDef(survivor);
        }
    }
}
