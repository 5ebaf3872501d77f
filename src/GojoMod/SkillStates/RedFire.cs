/*
 * Plays the Red cast clip, spawns a RedOrb from the fingertip, and returns to the main state after
 * a short duration. charge, level and direction come from whoever set this state, and are
 * serialized so every copy spawns the same orb.
 */
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using GojoMod.Components;

namespace GojoMod.SkillStates
{
	public class RedFire : GojoSkill
	{
		internal float charge;
		internal Vector3 direction;
		internal int level = 1;

		private float duration;

		public override void OnEnter()
		{
			base.OnEnter();

			// This is 60% of the clip's length with a 0.35 s floor; a 1 s clip gives 0.6 s.
			duration = Mathf.Max(0.35f, ClipLength("Red3") * 0.6f);
			Anim("Red3", duration);
			Sound("red_fire");
			FaceDirection(direction);

			// Every copy spawns an orb; the last argument is true only on the authority.
			RedOrb.Spawn(characterBody, Red.Fingertip(characterBody, direction), direction, level, charge, RollCrit(), isAuthority);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (isAuthority && fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// The write order must match the read order in OnDeserialize.
			writer.Write(charge);
			writer.Write(level);
			writer.Write(direction);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			charge = reader.ReadSingle();
			level = reader.ReadInt32();
			direction = reader.ReadVector3();
		}

		public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
	}
}
