/*
 * Holds compile-time tuning constants for cursed energy, the melee attack and each technique.
 * Costs and level thresholds sit on the same 0 to 100 scale as cursedEnergyMax.
 */
namespace GojoMod
{
    internal static class GojoStaticValues
    {
        internal const float cursedEnergyMax = 100f;
        /// <summary>
        /// At one point per hit, 100 hits span the whole gauge from empty to full.
        /// </summary>
        internal const float cursedEnergyPerHit = 1f;
        internal const float cursedEnergyRegenAmount = 20f;   // 20 per 10 s = 2/s, so an empty bar refills in ~50 s
        internal const float cursedEnergyRegenEvery = 10f;    // real seconds

        internal const float meleeDamage = 2.2f;
        internal const float meleeRange = 7f;
        internal const float meleeRadius = 3.5f;
        internal const float meleeDuration = 0.55f;

        internal const float rctRate = 20f;

        /// <summary>
        /// A quarter of the gauge and the same as redCost, so a full gauge covers four such casts.
        /// </summary>
        internal const float blueCost = 25f;
        internal const float blueCooldown = 5f;
        internal const float blueMaxCharge = 1.5f;
        internal const float blueRange = 25f;
        internal const float blueSpeed = 22f;
        internal const float blueHoldTime = 5f;
        internal const float blueRadius = 9f;
        internal const float blueTick = 0.1f;
        internal const float blueTickDamage = 0.25f;
        /// <summary>
        /// Negative, the opposite sign to the positive redForce.
        /// </summary>
        internal const float bluePullForce = -380f;

        internal const float redCost = 25f;
        internal const float redCooldown = 6f;
        internal const float redMaxCharge = 1.2f;
        internal const float redSpeed = 70f;
        internal const float redRange = 70f;
        internal const float redDamage = 10f;
        internal const float redRadius = 8f;
        internal const float redForce = 7000f;

        /// <summary>
        /// Seventy points lies above the second level threshold of 57.14 and below the third at
        /// 85.71.
        /// </summary>
        internal const float purpleCost = 70f;
        internal const float purpleCooldown = 2f;
        internal const float purpleSpeed = 16f;
        internal const float purpleRange = 80f;
        internal const float purpleRadius = 7f;
        internal const float purpleTickDamage = 8f;
        internal const float purpleTickInterval = 0.12f;

        /// <summary>
        /// Equal to cursedEnergyMax, so this cost takes the entire gauge.
        /// </summary>
        internal const float domainCost = 100f;
        internal const float domainCastTime = 3.5f;
        internal const float domainRadius = 45f;
        internal const float domainBindTime = 10f;
        internal const float domainHealthShare = 0.3f;
        internal const float martialArtsTime = 15f;
        internal const float martialArtsDamageMultiplier = 1.6f;

        // Cursed energy levels (1..3): 2/7, 4/7, 6/7 of the gauge
        internal static readonly float[] cursedEnergyLevels = { 28.571428f, 57.142857f, 85.71429f };
    }
}
