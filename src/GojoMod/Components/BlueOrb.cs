/*
 * Spawn builds a standalone orb that moves toward its target at a fixed speed on each physics
 * step. On arrival it stays put for the hold time and then destroys itself. While dealsDamage is
 * set, it fires a blast on every tick; the blast is smaller while the orb is still travelling, and
 * its damage and pull scale with Strength. OnDestroy releases the looping effect and sound however
 * the orb ends.
 */
using UnityEngine;
using RoR2;
using GojoMod.Audio;

namespace GojoMod.Components
{
	// Blue is a sphere, not a bullet. It slides out, settles where it was aimed, and does not fall.
	public class BlueOrb : MonoBehaviour
	{
		const float tick = GojoStaticValues.blueTick;

		CharacterBody owner;
		Vector3 target;
		int level;
		float charge;
		float age;
		float nextTick;
		/// <summary>
		/// A negative value means the orb is still travelling; on arrival it becomes the age at
		/// which the orb expires.
		/// </summary>
		float holdUntil = -1f;
		bool crit;
		bool dealsDamage;
		GameObject effect;
		PcmMixer.Voice loop;

		internal static void Spawn(CharacterBody owner, Vector3 from, Vector3 target, int level, float charge, bool crit, bool dealsDamage)
		{
			var orb = new GameObject("GojoBlue").AddComponent<BlueOrb>();
			orb.transform.position = from;
			orb.owner = owner;
			orb.target = target;
			// Level is clamped to at least 1, so the (level - 1) term in Strength is never
			// negative.
			orb.level = Mathf.Max(1, level);
			orb.charge = charge;
			orb.crit = crit;
			orb.dealsDamage = dealsDamage;

			// Lerp clamps charge to 0..1, so the scale runs from 0.6 at no charge to 1.56 at full
			// charge.
			float scale = Mathf.Lerp(0.5f, 1.3f, charge) * 1.2f;
			orb.effect = GojoFx.SpawnLooping(GojoFx.Blue(orb.level), from, Quaternion.LookRotation(target - from), orb.transform, scale);

			orb.loop = GojoSounds.Play(orb.gameObject, "blue_loop", 1f, true);
		}

		// Grows with level and charge.
		float Strength => (1f + 0.35f * (level - 1)) * Mathf.Lerp(0.6f, 1.3f, charge);

		void FixedUpdate()
		{
			age += Time.fixedDeltaTime;

			// The orb cannot outlive its owner, because every blast needs the owner's team and
			// damage.
			if (!owner)
			{
				Destroy(gameObject);
				return;
			}

			if (holdUntil < 0f)
			{
				transform.position = Vector3.MoveTowards(transform.position, target, GojoStaticValues.blueSpeed * Time.fixedDeltaTime);
				// Arrival counts within 0.1 m (0.01 squared); from then on the position is no
				// longer updated.
				if ((transform.position - target).sqrMagnitude < 0.01f)
				{
					holdUntil = age + GojoStaticValues.blueHoldTime;
				}
			}
			else if (age >= holdUntil)
			{
				Destroy(gameObject);
				return;
			}

			// nextTick starts at 0, so the first blast fires on the first physics step.
			if (!dealsDamage || age < nextTick)
			{
				return;
			}
			nextTick = age + tick;

			float radius = GojoStaticValues.blueRadius * (holdUntil < 0f ? 0.6f : 1f) * Mathf.Lerp(0.7f, 1.2f, charge);
			// For example, level 3 at full charge gives Strength (1 + 0.7) × 1.3 = 2.21 times the
			// base damage and force.
			new BlastAttack
			{
				attacker = owner.gameObject,
				inflictor = gameObject,
				teamIndex = owner.teamComponent.teamIndex,
				position = transform.position,
				radius = radius,
				baseDamage = GojoStaticValues.blueTickDamage * Strength * owner.damage,
				baseForce = GojoStaticValues.bluePullForce * Strength, // Pulls things together instead of throwing them apart.
				crit = crit,
				procCoefficient = 0.4f,
				falloffModel = BlastAttack.FalloffModel.None,
				attackerFiltering = AttackerFiltering.NeverHitSelf
			}.Fire();
		}

		void OnDestroy()
		{
			GojoFx.Release(effect);
			GojoSounds.Stop(loop);
		}
	}
}
