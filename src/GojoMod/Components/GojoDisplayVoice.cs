using UnityEngine;

namespace GojoMod.Components
{
	// Plays the select line when the character display appears.
	public class GojoDisplayVoice : MonoBehaviour
	{
		void OnEnable()
		{
			// This plays on every enable, so showing the display again repeats the line.
			GojoSounds.Play(null, "select");
		}
	}
}
