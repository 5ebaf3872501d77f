/*
 * Spawn places a standalone object at the centre. It pulses every half second until its duration
 * passes or its owner is gone. Each pulse collects bodies on every team except the owner's within
 * the domain radius, stuns and nullifies them, stops their motion, and deals them a slice of their
 * full health. The number of pulses is fixed at spawn, so the slices add up to the whole share
 * over the lifetime.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace GojoMod.Components
{
	// Holds and hurts every enemy near the domain's centre for as long as it lasts.
	public class DomainPulse : MonoBehaviour
	{
		// Everything in reach is held again this often.
		const float pulseEvery = 0.5f;

		CharacterBody owner;
		float age;
		float nextPulse;
		float duration;
		int pulses;

		internal static void Spawn(CharacterBody owner, Vector3 centre, float duration)
		{
			var pulse = new GameObject("GojoUnlimitedVoid").AddComponent<DomainPulse>();
			pulse.transform.position = centre;
			pulse.owner = owner;
			pulse.duration = duration;
			// For example, a 3 s duration gives ceil(6) = 6 pulses, and a 0.2 s duration still
			// gives 1.
			pulse.pulses = Mathf.Max(1, Mathf.CeilToInt(duration / pulseEvery));
		}

		void FixedUpdate()
		{
			age += Time.fixedDeltaTime;

			// The lifetime is checked before pulsing, so no pulse fires once age reaches the
			// duration.
			if (!owner || age >= duration)
			{
				Destroy(gameObject);
				return;
			}

			if (age < nextPulse)
			{
				return;
			}
			nextPulse = age + pulseEvery;

			foreach (var victim in Victims())
			{
				Hold(victim);

				var health = victim.healthComponent;
				// Dead bodies are still held but take no damage, and NonLethal keeps the pulses
				// from killing.
				if (health && health.alive)
				{
					// 30% of their full health, spread over every pulse.
					health.TakeDamage(new DamageInfo
					{
						attacker = owner.gameObject,
						inflictor = gameObject,
						position = victim.corePosition,
						damage = health.fullCombinedHealth * GojoStaticValues.domainHealthShare / pulses,
						damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.BypassBlock,
						damageColorIndex = DamageColorIndex.Void,
						procCoefficient = 0f,
						crit = false,
						procChainMask = default
					});
				}
			}
		}

		IEnumerable<CharacterBody> Victims()
		{
			// Without a team component the owner counts as Player, so Player bodies are spared.
			var team = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;
			// Every team from Neutral up to Count is scanned, so Neutral bodies are caught too.
			for (var index = TeamIndex.Neutral; index < TeamIndex.Count; index++)
			{
				if (index == team)
				{
					continue;
				}
				foreach (var member in TeamComponent.GetTeamMembers(index))
				{
					var body = member ? member.body : null;
					if (!body)
					{
						continue;
					}
					// Within 45 m of the centre.
					if ((body.corePosition - transform.position).sqrMagnitude <= GojoStaticValues.domainRadius * GojoStaticValues.domainRadius)
					{
						// The iterator is lazy, so distances are measured while the pulse loop
						// runs.
						yield return body;
					}
				}
			}
		}

		static void Hold(CharacterBody body)
		{
			// At 0.8 s the hold outlasts the 0.5 s pulse gap, so the stun and buff overlap and
			// never lapse between pulses.
			const float hold = 0.8f;

			// Refreshed every pulse so they stay held.
			var state = body.GetComponent<SetStateOnHurt>();
			if (state && state.canBeStunned)
			{
				state.SetStun(hold);
			}
			body.AddTimedBuff(RoR2Content.Buffs.Nullified, hold);

			if (body.characterMotor)
			{
				// Motion is zeroed only on pulses, not on every frame.
				body.characterMotor.velocity = Vector3.zero;
			}
			if (body.rigidbody)
			{
				body.rigidbody.velocity = Vector3.zero;
			}
		}
	}
}
