using UnityEngine;
using RoR2;

namespace GojoMod.Components
{
	// Cursed Energy is Gojo's resource. It refills on its own and pays for every technique.
	public class GojoController : MonoBehaviour, IOnIncomingDamageServerReceiver
	{
		// Infinity blocks one hit, then needs infinityRecharge seconds before it blocks again.
		const float floatFallSpeed = -2.5f;
		internal const float infinityRecharge = 6f;

		CharacterBody body;
		CharacterMotor motor;
		GojoAnimator animator;
		int lastLevel;
		float infinityReadyAt;
		bool greeted;
		bool eyesUncovered;

		internal float CursedEnergy { get; private set; }

		// 20% of the bar back every 10 seconds.
		internal float RegenProgress { get; private set; }

		internal int Level
		{
			get
			{
				// This counts the breakpoints reached. Level is 0 below the first and equals the
				// array length at or above the last.
				int level = 0;
				foreach (float breakpoint in GojoStaticValues.cursedEnergyLevels)
				{
					if (CursedEnergy >= breakpoint)
					{
						level++;
					}
				}
				return level;
			}
		}

		// Martial Arts stays on until this time.
		internal float MartialArtsUntil { get; set; }

		// The eyes are covered again once Martial Arts ends — see below.
		internal void UncoverEyes()
		{
			eyesUncovered = true;
			GojoModelSwap.SetEyesUncovered(gameObject, true);
		}

		void Update()
		{
			// Out of the domain and out of Martial Arts: back under the blindfold.
			if (eyesUncovered && !MartialArts && !GetComponent<Cinematics.DomainCinematic>()
				&& Time.time > MartialArtsUntil)
			{
				eyesUncovered = false;
				GojoModelSwap.SetEyesUncovered(gameObject, false);
			}
		}

		internal bool MartialArts => Time.time < MartialArtsUntil;

		internal static GojoController Of(GameObject go)
		{
			return go ? go.GetComponent<GojoController>() : null;
		}

		void Awake()
		{
			body = GetComponent<CharacterBody>();
			motor = GetComponent<CharacterMotor>();
			animator = GetComponent<GojoAnimator>();
			CursedEnergy = GojoStaticValues.cursedEnergyMax;
			// Starts full, with lastLevel matching, so the max-level sound is not owed at spawn.
			lastLevel = Level;
		}

		// Greets the controlling player once on spawn.
		void Start()
		{
			if (body && body.hasEffectiveAuthority && body.isPlayerControlled && !greeted)
			{
				greeted = true;
				GojoSounds.Play(gameObject, "spawn");
			}
		}

		void FixedUpdate()
		{
			// Energy, regen and the float cap are only updated on the copy with authority.
			if (!body || !body.hasEffectiveAuthority) return;

			// The config entry may still be null. When it is on, the bar is refilled every step.
			if (GojoPlugin.FreeCursedEnergy != null && GojoPlugin.FreeCursedEnergy.Value)
			{
				CursedEnergy = GojoStaticValues.cursedEnergyMax;
			}

			// Nothing builds up while the bar is full.
			if (CursedEnergy >= GojoStaticValues.cursedEnergyMax)
			{
				// Progress is dropped while full, so after a spend the next refill waits a whole
				// interval.
				RegenProgress = 0f;
			}
			else if ((RegenProgress += Time.fixedDeltaTime) >= GojoStaticValues.cursedEnergyRegenEvery)
			{
				// Subtracting keeps the leftover time, so the length of each fixed step does not
				// drift the refill timing.
				RegenProgress -= GojoStaticValues.cursedEnergyRegenEvery;
				Gain(GojoStaticValues.cursedEnergyRegenAmount);
			}

			// While floating, his fall speed is capped.
			if (motor && animator && animator.Floating && motor.velocity.y < floatFallSpeed)
			{
				motor.velocity = new Vector3(motor.velocity.x, floatFallSpeed, motor.velocity.z);
			}
		}

		internal bool CanSpend(float amount) => CursedEnergy >= amount;

		internal bool Spend(float amount)
		{
			if (CursedEnergy < amount) return false;
			CursedEnergy -= amount;
			// lastLevel follows spends, so Gain sounds only when a climb reaches the full bar.
			lastLevel = Level;
			return true;
		}

		internal void Gain(float amount)
		{
			CursedEnergy = Mathf.Min(GojoStaticValues.cursedEnergyMax, CursedEnergy + amount);
			int level = Level;
			// The sound needs both a level rise and a full bar. A rise that stops short of full is
			// silent.
			if (level > lastLevel && CursedEnergy >= GojoStaticValues.cursedEnergyMax)
			{
				GojoSounds.Play(gameObject, "levelmax");
			}
			lastLevel = level;
		}

		// Unlimited Void drains it to 0%.
		internal void DrainAll()
		{
			CursedEnergy = 0f;
			lastLevel = 0;
		}

		// Runs on the server for every damage event the body takes. Setting rejected=true
		// makes the server cancel it before health is touched.
		public void OnIncomingDamageServer(DamageInfo damageInfo)
		{
			// Rejected hits, zero-damage hits and hits during the recharge pass through without
			// restarting the timer.
			if (damageInfo.rejected || damageInfo.damage <= 0f || Time.time < infinityReadyAt)
			{
				return;
			}

			// His own damage is never blocked.
			if (damageInfo.attacker == gameObject)
			{
				return;
			}

			// Fall damage, armor-piercing hits and damage over time get through Infinity.
			var passesInfinity = DamageType.BypassArmor | DamageType.FallDamage | DamageType.DoT;
			// Any one of these flags lets the hit through and leaves the block unused.
			if ((ulong)(damageInfo.damageType & (DamageTypeCombo)passesInfinity) != 0)
			{
				return;
			}

			// The block is used up and the recharge starts from this hit.
			damageInfo.rejected = true;
			infinityReadyAt = Time.time + infinityRecharge;

			if (GojoFx.infinityEffect && body)
			{
				EffectManager.SpawnEffect(GojoFx.infinityEffect, new EffectData { origin = body.corePosition, rotation = Quaternion.identity }, true);
			}
			GojoSounds.Play(gameObject, "infinity");
			GojoSounds.Play(gameObject, "infinity_voice", 0.3f, false);
		}

		// The Cursed Energy HUD, for the controlling player only.
		void OnGUI()
		{
			if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled || !body.healthComponent || !body.healthComponent.alive)
			{
				return;
			}
			CursedEnergyHud.Draw(CursedEnergy, Level, MartialArts, Time.time >= infinityReadyAt, RegenProgress / GojoStaticValues.cursedEnergyRegenEvery);
		}
	}
}
