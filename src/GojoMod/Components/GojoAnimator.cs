using UnityEngine;
using RoR2;

namespace GojoMod.Components
{
	// Drives the model's own Animator. Locomotion picks the state from speed and grounding,
	// and the casting clips play over their given wall-clock duration.
	public class GojoAnimator : MonoBehaviour
	{
		// The ground speed at which the run clip plays at its normal rate.
		const float runClipSpeed = 7f;
		/// <summary>
		/// Crossfade time in seconds between locomotion states.
		/// </summary>
		const float locomotionFade = 0.15f;

		Animator animator;
		CharacterBody body;
		CharacterMotor motor;
		InputBankTest input;
		string current;
		float actionUntil;

		// True while he is falling with jump held.
		internal bool Floating { get; private set; }

		void Start()
		{
			body = GetComponent<CharacterBody>();
			motor = GetComponent<CharacterMotor>();
			input = GetComponent<InputBankTest>();

			var model = GetComponent<ModelLocator>()?.modelTransform?.Find(GojoModel.VisualName);
			animator = model ? model.GetComponentInChildren<Animator>() : null;
		}

		void Update()
		{
			// Locomotion leaves the Animator alone until actionUntil passes, so a run or idle fade
			// cannot cut a cast.
			if (!animator || Time.time < actionUntil)
			{
				return; // A cast or a dash is still playing.
			}

			Vector3 velocity = motor ? motor.velocity : Vector3.zero;
			float speed = new Vector3(velocity.x, 0f, velocity.z).magnitude;
			// Without a motor he counts as grounded and standing still.
			bool grounded = !motor || motor.isGrounded;

			// Float needs him in the air, falling, with the jump key held.
			Floating = !grounded && velocity.y < 0f && input && input.jump.down;

			string state;
			if (!grounded)
			{
				// Only rising faster than 0.5 plays JumpUp. A slower rise plays Fall.
				state = Floating ? "Float" : (velocity.y > 0.5f ? "JumpUp" : "Fall");
			}
			else
			{
				state = speed > 1f ? "Run" : "Idle";
			}

			// At 14 m/s the run plays at 2x. At 3 m/s it is held at 0.6x.
			animator.speed = state == "Run" ? Mathf.Clamp(speed / runClipSpeed, 0.6f, 2f) : 1f;
			CrossFade(state, locomotionFade);
		}

		// A cast or a finishing dash, played within its wall-clock duration. The arms go back to the
		// game's animation the moment `duration` is up.
		internal void PlayAction(string state, float duration, float fade = 0.08f)
		{
			// A zero or negative duration plays nothing and leaves locomotion running.
			if (!animator || duration <= 0f)
			{
				return;
			}
			float normal = ClipLength(state);
			// A 1.2 s clip given 0.6 s plays at 2x. Because of the 0.4x to 3x limit, the clip may
			// not finish exactly at duration.
			animator.speed = normal > 0f ? Mathf.Clamp(normal / duration, 0.4f, 3f) : 1f;
			// Clearing current forces the crossfade, so a repeated cast restarts even if its state
			// is already playing.
			current = null;
			CrossFade(state, fade);
			actionUntil = Time.time + duration;
		}

		// Hold a finished clip for a while before it releases the arms.
		internal void PlayHold(string state, float holdFor)
		{
			if (!animator)
			{
				return;
			}
			animator.speed = 1f;
			current = null;
			CrossFade(state, 0.08f);
			actionUntil = Time.time + holdFor;
		}

		// Called from the skill states on whichever body is casting.
		internal static void Play(GameObject bodyObject, string state, float duration)
		{
			var animator = bodyObject ? bodyObject.GetComponent<GojoAnimator>() : null;
			if (animator)
			{
				animator.PlayAction(state, duration);
			}
		}

		internal static float Length(GameObject bodyObject, string state)
		{
			var animator = bodyObject ? bodyObject.GetComponent<GojoAnimator>() : null;
			return animator && animator.animator ? animator.ClipLength(state) : 0f;
		}

		void CrossFade(string state, float fade)
		{
			// Repeat requests for the playing state are ignored, so the fade is not restarted
			// every frame.
			if (state == current)
			{
				return;
			}
			current = state;
			animator.CrossFadeInFixedTime(state, fade);
		}

		/// <summary>
		/// Looks for a clip whose name equals the state name. Returns 0 when none does.
		/// </summary>
		float ClipLength(string state)
		{
			foreach (var clip in animator.runtimeAnimatorController.animationClips)
			{
				if (clip.name == state)
				{
					return clip.length;
				}
			}
			return 0f;
		}
	}
}
