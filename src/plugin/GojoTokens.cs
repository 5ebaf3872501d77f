/*
 * Registers the survivor's display strings with LanguageAPI, under keys prefixed with the plugin
 * token that match the tokens GojoSurvivor sets on the body, skills and SurvivorDef. Most skill
 * descriptions build their numbers from GojoStaticValues and GojoController, so the shown values
 * follow the tuning. Pct turns a coefficient into a whole-number percentage, and Dmg and Util wrap
 * text in the game's damage and utility styles. Init has to run for those tokens to resolve to
 * text.
 */
using GojoMod.Components;
using R2API;

namespace GojoMod
{
    internal static class GojoTokens
    {
        internal const string P = GojoPlugin.TOKEN;

        /// <summary>
        /// Example: 1.6 gives "160%" and 0.333 gives "33%", because the format rounds to a whole
        /// number.
        /// </summary>
        private static string Pct(float coefficient) => $"{coefficient * 100f:0}%";
        private static string Dmg(string text) => $"<style=cIsDamage>{text}</style>";
        private static string Util(string text) => $"<style=cIsUtility>{text}</style>";

        internal static void Init()
        {
            Add("NAME", "Satoru Gojo");
            Add("SUBTITLE", "The Strongest");
            // The numbers in this text are written out, not read from GojoStaticValues.
            Add("DESCRIPTION",
                "A special grade jujutsu sorcerer with the Limitless and the Six Eyes. " +
                "Throughout heaven and earth, he alone is the honored one." +
                $"<color=#CCD3E0>\r\n\r\n< ! > You start with full cursed energy. It regains 20% every 10s, and every enemy your strikes hit gives 1% back." +
                $"\r\n\r\n< ! > Blue pulls enemies together, Red blasts them apart; use both on the same crowd." +
                $"\r\n\r\n< ! > With a full gauge, Unlimited Void holds everyone around you helpless, and your strikes turn into martial arts.</color>");
            Add("OUTRO", "..and so he left, still the strongest.");
            Add("FAILURE", "..and so he was sealed away.");

            Add("PASSIVE_NAME", "Six Eyes / Infinity / Float");
            // These values are printed as stored, rounded to whole numbers; they do not go through
            // Pct.
            Add("PASSIVE_DESC", $"Cursed energy fuels his techniques: starts full, regains {GojoStaticValues.cursedEnergyRegenAmount:0}% every {GojoStaticValues.cursedEnergyRegenEvery:0}s and {GojoStaticValues.cursedEnergyPerHit:0}% per enemy hit by his strikes. " +
                $"{Util("Infinity")} stops the next hit, back after {GojoController.infinityRecharge:0}s. Hold jump to {Util("float")}.");

            Add("PRIMARY_NAME", "Rapid Strikes");
            // The damage coefficient goes through Pct, so 1.5 would read as 150% damage.
            Add("PRIMARY_DESC", $"{Util("Agile.")} Close in and strike for {Dmg(Pct(GojoStaticValues.meleeDamage) + " damage")}, cycling punches, spin kicks and a rising kick.");

            Add("SECONDARY_NAME", "Cursed Technique Lapse: Blue");
            // Range, hold time and cost use :0 and round to whole numbers; only the tick damage
            // goes through Pct.
            Add("SECONDARY_DESC", $"Hold to charge, release to send it {GojoStaticValues.blueRange:0}m to the crosshair. {Util("Drags enemies along")}, then holds {GojoStaticValues.blueHoldTime:0}s {Util("pulling everything in")} for {Dmg(Pct(GojoStaticValues.blueTickDamage) + " damage")} 10x a second. Costs {GojoStaticValues.blueCost:0}%; scales with charge and level.");

            Add("UTILITY_NAME", "Reverse Cursed Technique");
            // The heal rate is printed as stored, and the 1:1 ratio is written out in the text.
            Add("UTILITY_DESC", $"Hold to turn cursed energy into {Util("health")}: 1% of the gauge heals 1% of your max health, {GojoStaticValues.rctRate:0}% a second.");

            Add("SPECIAL_NAME", "Cursed Technique Reversal: Red");
            Add("SPECIAL_DESC", $"Hold to charge, release to fire. Bursts on impact for {Dmg(Pct(GojoStaticValues.redDamage) + " damage")} and {Util("throws everything away")}. Costs {GojoStaticValues.redCost:0}%; scales with charge and level.");

            Add("PURPLE_NAME", "Hollow Purple");
            Add("PURPLE_DESC", $"Collide Blue and Red into imaginary mass that tears through everything in a line for {Dmg(Pct(GojoStaticValues.purpleTickDamage) + " damage")} many times. Costs {GojoStaticValues.purpleCost:0}%.");

            Add("DOMAIN_NAME", "Domain Expansion: Unlimited Void");
            // The bonus shows the multiplier minus one, so a 1.6 multiplier reads +60%. Health
            // share goes through Pct, so 0.25 would read 25%.
            Add("DOMAIN_DESC", $"Full gauge: expand your domain. Everyone within {GojoStaticValues.domainRadius:0}m is {Util("held helpless")} through the cutscene and {GojoStaticValues.domainBindTime:0}s after, losing {Dmg($"{Pct(GojoStaticValues.domainHealthShare)} of max health")} (never lethal). Then your strikes become {Util("martial arts")} for {GojoStaticValues.martialArtsTime:0}s ({Dmg($"+{Pct(GojoStaticValues.martialArtsDamageMultiplier - 1f)}")}).");
        }

        /// <summary>
        /// Every key gets the plugin token prefix, so "NAME" registers under the same token as the
        /// body's baseNameToken.
        /// </summary>
        private static void Add(string key, string value) => LanguageAPI.Add(P + key, value);
    }
}
