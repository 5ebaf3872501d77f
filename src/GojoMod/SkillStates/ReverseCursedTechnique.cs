/*
 * Heals while the key is held. On the authority, each physics step spends energy in proportion to
 * time and leaves the state when the key is released, health is full, or the energy runs out. The
 * server heals rctRate / max of full health per second, so spending the whole bar heals exactly
 * full health.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EntityStates;

namespace GojoMod.SkillStates
{
	public class ReverseCursedTechnique : GojoSkill
	{
		static GameObject healEffect;
		float nextEffect;

		public override void OnEnter()
		{
			base.OnEnter();

			if (!healEffect)
			{
				healEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MedkitHealEffect");
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			const float costPerSecond = GojoStaticValues.rctRate;
			float cost = costPerSecond * Time.fixedDeltaTime;

			if (isAuthority)
			{
				bool held = inputBank && inputBank.skill3.down;
				bool hurt = healthComponent && healthComponent.health < healthComponent.fullHealth;

				// Spend comes last, so energy is taken only when every other check passes.
				if (!held || !hurt || !gojo || !gojo.Spend(cost))
				{
					outer.SetNextStateToMain();
					return;
				}
			}

			if (NetworkServer.active && healthComponent)
			{
				const float healFraction = GojoStaticValues.rctRate / GojoStaticValues.cursedEnergyMax;
				healthComponent.HealFraction(healFraction * Time.fixedDeltaTime, default);
			}

			nextEffect -= Time.fixedDeltaTime;
			if (nextEffect <= 0f && healEffect && characterBody)
			{
				// Effects repeat every 0.35 s and stay local (transmit false), so each copy of the
				// state spawns its own.
				nextEffect = 0.35f;
				EffectManager.SimpleEffect(healEffect, characterBody.corePosition, Quaternion.identity, transmit: false);
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
	}
}
