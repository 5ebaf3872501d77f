/*
 * Awake finds the two GenericSkill slots by skill name. Update triggers them from their configured
 * keys, but only for the local controlling player while the game is unpaused, focused and not in a
 * UI. OnGUI draws a box for each slot to the left of the Cursed Energy bar, with the icon, the
 * cooldown and the key. A slot that isn't found has a dead key and no box.
 */
using UnityEngine;
using RoR2;
using BepInEx.Configuration;

namespace GojoMod.Components
{
	// Hollow Purple and Unlimited Void, from their own configured keys.
	// Reads the keys here instead of from the skill definitions, and draws its own indicators.
	public class GojoExtraKeys : MonoBehaviour
	{
		/// <summary>
		/// These must equal the skillName of the body's GenericSkill components; the lookup runs
		/// once in Awake.
		/// </summary>
		internal const string PurpleSlot = "TaldezoGojoHollowPurple";
		internal const string DomainSlot = "TaldezoGojoUnlimitedVoid";

		CharacterBody body;
		GenericSkill purple;
		GenericSkill domain;

		void Awake()
		{
			body = GetComponent<CharacterBody>();
			foreach (var skill in GetComponents<GenericSkill>())
			{
				if (skill.skillName == PurpleSlot)
				{
					purple = skill;
				}
				else if (skill.skillName == DomainSlot)
				{
					domain = skill;
				}
			}
		}

		bool Controlling => body && body.hasEffectiveAuthority && body.isPlayerControlled;

		void Update()
		{
			if (!Controlling || PauseManager.isPaused || !Application.isFocused)
			{
				return;
			}
			// A missing master, player controller or network user gives null, which skips input.
			var user = body.master && body.master.playerCharacterMasterController && body.master.playerCharacterMasterController.networkUser
				? body.master.playerCharacterMasterController.networkUser.localUser : null;
			if (user == null || user.isUIFocused)
			{
				return;
			}

			if (purple)
			{
				// ExecuteIfReady does nothing while the skill isn't ready, so presses during the
				// cooldown are ignored.
				if (GojoPlugin.PurpleKey.Value.IsDown()) purple.ExecuteIfReady();
			}
			if (domain)
			{
				if (GojoPlugin.DomainKey.Value.IsDown()) domain.ExecuteIfReady();
			}
		}

		void OnGUI()
		{
			if (!Controlling || !body.healthComponent || !body.healthComponent.alive) return;

			if (!white)
			{
				white = new Texture2D(1, 1);
				white.SetPixel(0, 0, Color.white);
				white.Apply();
			}
			keyLabel = keyLabel ?? new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerLeft };
			timeLabel = timeLabel ?? new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };

			// Left of the Cursed Energy bar, around its height.
			float size = 46f;
			// This is the Cursed Energy bar's left edge, rebuilt from the same 22% width formula;
			// both must change together.
			float rightEdge = (Screen.width - Screen.width * 0.22f) * 0.5f;
			// Each box's bottom sits 6 px below the top of the bar.
			float y = Screen.height * 0.8f + 6f - size;
			Draw(purple, GojoPlugin.PurpleKey.Value, rightEdge - 8f - size, y, size);
			// Purple sits at rightEdge - 54 and domain at rightEdge - 108, which leaves an 8 px
			// gap between the 46 px boxes.
			Draw(domain, GojoPlugin.DomainKey.Value, rightEdge - 108f, y, size);
		}

		static Texture2D white;
		static GUIStyle keyLabel;
		static GUIStyle timeLabel;

		// The skill icon, a plate with the remaining seconds, and the key.
		static void Draw(GenericSkill skill, KeyboardShortcut key, float x, float y, float size)
		{
			if (!skill)
			{
				return;
			}

			var area = new Rect(x, y, size, size);
			Fill(new Rect(x - 2f, y - 2f, size + 4f, size + 4f), new Color(0f, 0f, 0f, 0.7f));

			var icon = skill.icon;
			if (icon)
			{
				var texture = icon.texture;
				var source = icon.textureRect;
				GUI.color = Color.white;
				// The sprite's pixel rect becomes normalised coordinates, so only its part of an
				// atlas is drawn; a 64×64 sprite at (128, 0) in a 256×256 texture gives (0.5, 0,
				// 0.25, 0.25).
				GUI.DrawTextureWithTexCoords(area, texture, new Rect(
					source.x / texture.width, source.y / texture.height,
					source.width / texture.width, source.height / texture.height));
			}

			float remaining = skill.cooldownRemaining;
			bool ready = skill.IsReady();
			// The countdown appears only while a cooldown runs and no stock remains; a slot that
			// is not ready without one just gets a lighter shade.
			if (remaining > 0f && skill.stock <= 0)
			{
				Fill(area, new Color(0f, 0f, 0f, 0.65f));
				GUI.color = Color.white;
				GUI.Label(area, Mathf.CeilToInt(remaining).ToString(), timeLabel);
			}
			else if (!ready)
			{
				Fill(area, new Color(0f, 0f, 0f, 0.55f));
			}

			GUI.color = Color.white;
			// Only the main key is shown, not any modifiers.
			GUI.Label(new Rect(x + 3f, y, size, size - 1f), key.MainKey.ToString(), keyLabel);
		}

		static void Fill(Rect rect, Color color)
		{
			GUI.color = color;
			GUI.DrawTexture(rect, white);
		}
	}
}
