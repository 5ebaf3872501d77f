// Stand-in for Risk of Rain 2's skills and entity states (SkillDef, SkillFamily, GenericSkill,
// SkillLocator, EntityStateMachine, EntityState, BaseSkillState, GenericCharacterMain, Idle) and
// SurvivorDef, written from SatoruGojo's calls.
using System;
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public InterruptPriority interruptPriority;
        public bool isCombatSkill, cancelSprintingOnActivation, canceledFromSprinting, fullRestockOnAssign, mustKeyPress;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetNextState(activationState.Instantiate());
            skillSlot.stock -= stockToConsume;
            if (skillSlot.stock < baseMaxStock && skillSlot.cooldownRemaining <= 0f) skillSlot.cooldownRemaining = baseRechargeInterval;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; }
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        private SkillFamily _skillFamily;
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float cooldownRemaining;

        public SkillFamily skillFamily => _skillFamily;
        public Sprite icon => skillDef ? skillDef.icon : null;
        public EntityStateMachine stateMachine => skillDef
            ? GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == skillDef.activationStateMachineName) : null;

        private void Awake()
        {
            skillDef = _skillFamily && _skillFamily.variants.Length > 0 ? _skillFamily.variants[0].skillDef : null;
            if (skillDef) stock = skillDef.baseMaxStock;
        }

        private void FixedUpdate()
        {
            if (!skillDef || stock >= skillDef.baseMaxStock)
            {
                cooldownRemaining = 0f;
                return;
            }
            if (cooldownRemaining <= 0f) cooldownRemaining = skillDef.baseRechargeInterval;
            cooldownRemaining -= Time.fixedDeltaTime;
            if (cooldownRemaining <= 0f) stock = Mathf.Min(skillDef.baseMaxStock, stock + skillDef.rechargeStock);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool ExecuteIfReady()
        {
            var machine = stateMachine;
            if (!IsReady() || !machine || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            skillDef.OnExecute(this);
            return true;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        private EntityState nextState;

        public void SetNextState(EntityState newState) => nextState = newState;
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());
        public bool CanInterruptState(InterruptPriority priority) =>
            nextState == null && (state == null || state.GetMinimumInterruptPriority() <= priority);

        private void Start()
        {
            if (state == null && nextState == null) SetNextState(initialStateType.Instantiate());
            Apply();
        }

        private void Apply()
        {
            if (nextState == null) return;
            var entering = nextState;
            nextState = null;
            state?.OnExit();
            state = entering;
            state.outer = this;
            state.OnEnter();
        }

        private void Update()
        {
            Apply();
            state?.Update();
        }

        private void FixedUpdate()
        {
            Apply();
            state?.FixedUpdate();
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Instantiate() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age, fixedAge;
        private float aimModeUntil;

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        protected CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => outer.GetComponent<HealthComponent>();
        /// <summary>
        /// Always true in this stub, so every state acts as the local authority; the game's states
        /// check network authority.
        /// </summary>
        protected bool isAuthority => true;
        protected float damageStat => characterBody.damage;
        protected float attackSpeedStat => characterBody.attackSpeed;
        protected float critStat => characterBody.crit;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void Update() => age += Time.deltaTime;
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>
        /// This stub only stores the end time, which nothing reads, and ignores snap; in the game
        /// the body turns to face its aim direction for the duration.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false) => aimModeUntil = Time.time + duration;
        protected bool RollCrit() => UnityEngine.Random.value * 100f < critStat;
        protected TeamIndex GetTeam() => outer.GetComponent<TeamComponent>()?.teamIndex ?? TeamIndex.None;
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseSkillState : EntityState { }

    public class Idle : EntityState { }

    // the body's main state: moves, jumps and fires the skills from the input bank
    public class GenericCharacterMain : EntityState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank) return;
            if (characterMotor)
            {
                characterMotor.moveDirection = inputBank.moveVector;
                // This stub allows only a single jump from the ground and never sprints; the
                // game's main state also counts air jumps up to the body's jump count and handles
                // sprinting.
                if (inputBank.jump.justPressed && characterMotor.isGrounded)
                    characterMotor.velocity.y = characterBody.jumpPower;
            }
            var skills = outer.GetComponent<SkillLocator>();
            if (!skills) return;
            Fire(skills.primary, inputBank.skill1);
            Fire(skills.secondary, inputBank.skill2);
            Fire(skills.utility, inputBank.skill3);
            Fire(skills.special, inputBank.skill4);
        }

        private static void Fire(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && (skill.skillDef.mustKeyPress ? button.justPressed : button.down)) skill.ExecuteIfReady();
        }
    }
}
