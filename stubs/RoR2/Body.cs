// Stand-in for Risk of Rain 2's character parts (body, motor, direction, input, health, team, model,
// hurt box, master and local user), written from SatoruGojo's calls. Plain: no physics engine.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral = 0, Player, Monster, Lunar, Void, Count }

    public struct TeamMask
    {
        private int bits;

        public bool HasTeam(TeamIndex team) => team >= 0 && (bits & (1 << (int)team)) != 0;
        public static TeamMask GetEnemyTeams(TeamIndex team) => new TeamMask { bits = ((1 << (int)TeamIndex.Count) - 1) & ~(1 << (int)team) };
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 10 };
    }

    public class BuffDef : ScriptableObject { }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Nullified = new BuffDef { name = "Nullified" };
            public static readonly BuffDef HiddenInvincibility = new BuffDef { name = "HiddenInvincibility" };
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken, subtitleNameToken;
        public Color bodyColor;
        public Texture portraitIcon;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseArmor, baseDamage, levelDamage;
        public float baseMoveSpeed, baseCrit = 1f, baseAcceleration = 80f, baseJumpPower = 15f, baseAttackSpeed = 1f;
        public int baseJumpCount = 1;
        public CharacterMaster master;
        private readonly List<(BuffDef buff, float until)> buffs = new List<(BuffDef, float)>();

        // level-1 stats
        public float maxHealth => baseMaxHealth;
        public float damage => baseDamage;
        public float moveSpeed => baseMoveSpeed;
        public float crit => baseCrit;
        public float attackSpeed => baseAttackSpeed;
        public float acceleration => baseAcceleration;
        public float jumpPower => baseJumpPower;

        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up;
        /// <summary>
        /// Always true here, with no networking; in the game it depends on which side has authority
        /// over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        public void AddTimedBuff(BuffDef buff, float duration) => buffs.Add((buff, Time.time + duration));
        public bool HasBuff(BuffDef buff) => buffs.Any(b => b.buff == buff && b.until > Time.time);
    }

    public class CharacterMotor : MonoBehaviour
    {
        public const float gravity = -30f;
        public Vector3 velocity, rootMotion, moveDirection;
        public float mass = 100f;
        /// <summary>
        /// Grounded here just means at or below height 0, with no colliders; the game's motor
        /// tracks real ground contact.
        /// </summary>
        public bool isGrounded => transform.position.y <= 0.001f && velocity.y <= 0f;

        public void ApplyForce(Vector3 force) => velocity += force / mass;

        private void FixedUpdate()
        {
            var body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            if (!isGrounded) velocity.y += gravity * dt;
            else
            {
                var flat = new Vector3(velocity.x, 0f, velocity.z);
                var wanted = new Vector3(moveDirection.x, 0f, moveDirection.z) * body.moveSpeed;
                flat = Vector3.MoveTowards(flat, wanted, body.acceleration * dt);
                velocity = new Vector3(flat.x, velocity.y, flat.z);
            }
            Vector3 next = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            if (next.y < 0f)
            {
                next.y = 0f;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            transform.position = next;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            private bool wasDown;
            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump;
        public Vector3 moveVector;
        public Vector3 aimOrigin;
        public Vector3 aimDirection = Vector3.forward;

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public interface IOnIncomingDamageServerReceiver
    {
        void OnIncomingDamageServer(DamageInfo damageInfo);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;
        public float fullCombinedHealth => fullHealth;
        public bool alive => health > 0f;

        private void Awake() => health = fullHealth;

        public float Heal(float amount, ProcChainMask procChainMask = default)
        {
            float before = health;
            if (alive) health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            foreach (var receiver in GetComponents<IOnIncomingDamageServerReceiver>())
                receiver.OnIncomingDamageServer(damageInfo);
            if (damageInfo.rejected) return;
            // Armor is not applied in this stub, unlike the game, where it reduces the damage
            // taken.
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            float left = health - amount;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0 && left < 1f) left = Mathf.Min(health, 1f);
            health = Mathf.Max(0f, left);
            if (GetComponent<CharacterMotor>()) GetComponent<CharacterMotor>().ApplyForce(damageInfo.force);
            if (!alive) GlobalEventManager.Died(new DamageReport(damageInfo, this));
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
        public CharacterBody body => GetComponent<CharacterBody>();

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex team) =>
            FindObjectsOfType<TeamComponent>().Where(t => t.teamIndex == team).ToList().AsReadOnly();
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeStunned = true;

        /// <summary>Stand-in only: when the stun ends.</summary>
        public float stunnedUntil;

        public void SetStun(float duration) => stunnedUntil = Mathf.Max(stunnedUntil, Time.time + duration);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public RendererInfo[] baseRendererInfos;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public SphereCollider collider => GetComponent<SphereCollider>();
        internal Vector3 centre => transform.TransformPoint(collider.center);
        internal float DistanceTo(Vector3 point) =>
            Mathf.Max(0f, Vector3.Distance(centre, point) - collider.radius * transform.lossyScale.x);
    }

    public class LocalUser
    {
        public bool isUIFocused;
    }

    public class NetworkUser : MonoBehaviour
    {
        public LocalUser localUser;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
    }

    public static class PauseManager
    {
        public static bool isPaused;
    }

    public class GenericPickupController : MonoBehaviour { }
}
