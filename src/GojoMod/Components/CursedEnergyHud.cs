/*
 * Draws the Cursed Energy bar with immediate-mode GUI from whatever state the caller passes on
 * each OnGUI call. Every rectangle is one lazily created 1×1 white texture tinted through
 * GUI.color. The bar is centred, 22% of the screen wide at 80% of its height, and holds a
 * level-coloured fill, tick marks at each level breakpoint, a refill timer while not full, and a
 * status line.
 */
using UnityEngine;

namespace GojoMod.Components
{
	// Drawn with OnGUI.
	internal static class CursedEnergyHud
	{
		static Texture2D white;
		static GUIStyle label;

		internal static void Draw(float energy, int level, bool martialArts, bool infinityReady, float regen)
		{
			// The texture is recreated if Unity has destroyed it.
			if (!white)
			{
				white = new Texture2D(1, 1);
				white.SetPixel(0, 0, Color.white);
				white.Apply();
			}
			label = label ?? new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };

			float width = Screen.width * 0.22f;
			float height = 12f;
			float x = (Screen.width - width) * 0.5f;
			float y = Screen.height * 0.8f;

			Rect(x - 2f, y - 2f, width + 4f, height + 4f, new Color(0f, 0f, 0f, 0.6f));

			// Level 3 and above, level 2, and everything else (including 0) each get their own
			// colour.
			Color fill = level >= 3 ? new Color(0.72f, 0.38f, 1f)
				: level == 2 ? new Color(0.35f, 0.62f, 1f)
				: new Color(0.55f, 0.82f, 1f);
			// The fill width is energy as a share of the maximum; for example, half the maximum
			// fills half the bar.
			Rect(x, y, width * energy / GojoStaticValues.cursedEnergyMax, height, fill);

			// Tick marks where the levels begin.
			float[] breaks = GojoStaticValues.cursedEnergyLevels;
			for (int i = 0; i < breaks.Length; i++)
			{
				Rect(x + width * breaks[i] / GojoStaticValues.cursedEnergyMax - 1f, y, 2f, height, new Color(1f, 1f, 1f, 0.8f));
			}

			// It refills on its own; show how close the next 20% is.
			if (energy < GojoStaticValues.cursedEnergyMax)
			{
				float popX = x + width + 10f;
				float popWidth = 44f;
				Rect(popX - 2f, y - 2f, popWidth + 4f, height + 4f, new Color(0f, 0f, 0f, 0.6f));
				// regen is the fraction of the refill interval already passed, clamped so the fill
				// stays inside its box.
				Rect(popX, y, popWidth * Mathf.Clamp01(regen), height, new Color(0.55f, 0.82f, 1f, 0.9f));
				GUI.color = Color.white;
				// The countdown rounds up: regen 0.25 with a 10 s interval shows ceil(7.5) = 8 s.
				GUI.Label(new Rect(popX + popWidth + 6f, y - 5f, 120f, 22f),
					string.Format("+{0:0}%  {1}s", GojoStaticValues.cursedEnergyRegenAmount,
						Mathf.CeilToInt((1f - regen) * GojoStaticValues.cursedEnergyRegenEvery)), label);
			}

			string text = $"Cursed Energy {energy:0}%  Lv {level}";
			if (energy >= GojoStaticValues.cursedEnergyMax)
			{
				text += "  •  Domain Expansion ready";
			}
			if (martialArts)
			{
				text += "  •  Martial Arts";
			}
			if (infinityReady)
			{
				text += "  •  ∞";
			}
			GUI.color = Color.white;
			GUI.Label(new Rect(x, y - 24f, width + 200f, 22f), text, label);
		}

		/// <summary>
		/// GUI.color stays tinted after this, so callers set it back to white before drawing
		/// labels.
		/// </summary>
		static void Rect(float x, float y, float w, float h, Color color)
		{
			GUI.color = color;
			GUI.DrawTexture(new Rect(x, y, w, h), white);
		}
	}
}
