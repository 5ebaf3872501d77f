/*
 * Drains all Cursed Energy and takes its duration from the cinematic if one exists, otherwise from
 * the cast time. During that time Gojo is held in place and made invincible on the server, while
 * either the cinematic or the fallback animation and effects play. The server also spawns a
 * DomainPulse lasting the duration plus the bind time. Once the duration is reached the domain
 * opens once: the fallback path adds the open effects and backdrop, and Martial Arts begins. The
 * authority leaves 0.2 s later.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EntityStates;
using GojoMod.Components;

namespace GojoMod.SkillStates
{
	public class UnlimitedVoid : GojoSkill
	{
		float duration;
		bool opened;

		public override void OnEnter()
		{
			base.OnEnter();

			if (gojo) gojo.DrainAll();

			// The same Length > 0 test is repeated when the domain opens, so both branches pick
			// the same path.
			bool filmed = Cinematics.DomainCinematic.Length > 0f;
			duration = filmed ? Cinematics.DomainCinematic.Length : GojoStaticValues.domainCastTime;

			// The technique is cast where Gojo is standing, and he holds still while it opens.
			if (characterMotor) characterMotor.velocity = Vector3.zero;
			// The extra 0.5 s covers the exit at duration + 0.2.
			StartAimMode(duration + 0.5f);

			if (NetworkServer.active && characterBody)
			{
				characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration + 0.5f);
			}

			if (filmed)
			{
				Cinematics.DomainCinematic.Begin(characterBody, FindTarget(GojoStaticValues.domainRadius, 180f));
			}
			else
			{
				Anim("Domain1", duration * 0.35f);
				Sound("domain_voice");
				Sound("domain_se");
				GojoFx.SpawnAll(GojoFx.DomainAura, characterBody.corePosition, transform.rotation, transform, 1.2f);
			}

			// The server holds everything nearby still.
			if (NetworkServer.active)
			{
				// The pulse outlives this state by the bind time.
				DomainPulse.Spawn(characterBody, characterBody.footPosition, duration + GojoStaticValues.domainBindTime);
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			// Hold him in place while the domain opens; he may still fall.
			if (characterMotor)
			{
				// Upward speed is clipped to zero and horizontal speed removed, while falling is
				// kept.
				characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
			}

			// The flag makes the opening run only once.
			if (!opened && fixedAge >= duration)
			{
				opened = true;
				if (Cinematics.DomainCinematic.Length <= 0f)
				{
					GojoFx.SpawnAll(GojoFx.DomainOpen, characterBody.footPosition, transform.rotation, null, 1.2f);
					Cinematics.VoidBackdrop.Create(CameraRigController.readOnlyInstancesList)
						.Hold(characterBody.footPosition, transform.rotation, GojoStaticValues.domainBindTime);
				}

				// Martial Arts for a while after the domain opens.
				if (gojo)
				{
					// The clock starts at the opening, so Martial Arts covers the bind time plus
					// its own length.
					gojo.MartialArtsUntil = Time.time + GojoStaticValues.domainBindTime + GojoStaticValues.martialArtsTime;
				}
			}

			if (isAuthority && fixedAge >= duration + 0.2f)
			{
				outer.SetNextStateToMain();
			}
		}

		/// <summary>
		/// At Death priority, no lower-priority state can interrupt the cast.
		/// </summary>
		public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
	}
}
