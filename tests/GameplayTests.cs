/*
 * Plays the mod through TestHost commands and checks each technique's numbers: what cursed energy
 * costs, regains and refuses, the damage each skill deals, movement from Float and the lunge, and
 * the one-hit Infinity block. It also checks that the fire states keep their fields through a
 * network write and read. Config writes a plugin config file before the host loads, so a test can
 * change one setting. The health and energy checks lean on costs seen across these tests: 25 for
 * Red or Blue and 70 for Hollow Purple.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class GameplayTests
{
    private static float Health(TestHost test, int enemy) => test.Host.Enemies[enemy].healthComponent.health;
    private static GameObject Live(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;
    private static string Animator(TestHost test) => test.Host.Player.GetComponentInChildren<Animator>().currentState;

    /// <summary>
    /// Writes a one-section, one-line file into a config folder beside the plugin folder, replacing
    /// any earlier one. Tests pass it as TestHost's setup so the setting is on disk when the plugin
    /// reads it.
    /// </summary>
    internal static void Config(string folder, string section, string line)
    {
        Directory.CreateDirectory(Path.Combine(folder, "..", "config"));
        File.WriteAllText(Path.Combine(folder, "..", "config", "com.cyvoro.SatoruGojo.cfg"), $"[{section}]\n{line}\n");
    }

    [Fact]
    public void CursedEnergySpendsRegainsAndRefuses()
    {
        using var test = new TestHost();
        Assert.Contains("cursed energy 100 level 3", test.Run("status"));
        // Red aimed behind, with no enemy there, costs 25: level 3 at 100 drops to level 2 at 75.
        test.Run("aim 0 1 -10", "hold skill4 1.3", "wait 1");
        Assert.Contains("cursed energy 75 level 2", test.Run("status"));
        // Waiting refills the gauge, to 95 after 8 s and to the cap of 100 after 10 more.
        test.Run("wait 8");
        Assert.Equal(95f, test.Host.CursedEnergy, 3);
        test.Run("wait 10");
        Assert.Equal(100f, test.Host.CursedEnergy, 3);

        // G (Hollow Purple, 70) and then Red (25) leave 100 - 70 - 25 = 5.
        test.Run("key G 2.5", "hold skill4 0.5", "wait 1");
        Assert.Equal(5f, test.Host.CursedEnergy, 3);
        // With 5 left, Blue and Red are refused: nothing is spent and neither state starts on any
        // machine.
        test.Run("hold skill2 1", "hold skill4 1");
        Assert.Equal(5f, test.Host.CursedEnergy, 3);
        Assert.DoesNotContain(test.Host.Player.GetComponents<EntityStateMachine>(), m => m.state.GetType().Name is "Blue" or "Red");
    }

    [Fact]
    public void FreeCursedEnergyKeepsItFull()
    {
        using var test = new TestHost(setup: folder => Config(folder, "Testing", "Free cursed energy = true"));
        // With the Testing option on, the same Red leaves the gauge at 100.
        test.Run("aim 0 1 -10", "hold skill4 1.3", "wait 1");
        Assert.Equal(100f, test.Host.CursedEnergy);
    }

    [Fact]
    public void RapidStrikesLungeHitAndCycle()
    {
        using var test = new TestHost();
        // Red aimed behind first drops the gauge to 75, so gains from hits show below the cap.
        test.Run("aim 0 1 -10", "hold skill4 0.2", "wait 0.6", "enemy 0 8", "aim 0 1 8");
        var steps = new System.Collections.Generic.List<string>();
        // Forty taps of a 60th of a second each, logging every new animation state as it appears.
        for (int i = 0; i < 40; i++)
        {
            test.Run("hold skill1 0.0167");
            if (steps.LastOrDefault() != Animator(test)) steps.Add(Animator(test));
        }
        // The lunge carries the player past z 4 toward the enemy at z 8.
        Assert.True(test.Host.Player.transform.position.z > 4f);
        Assert.Equal(new[] { "Punch1", "Punch2", "Punch3" }, steps.Take(3));
        float lost = 110f - Health(test, 0);
        // Each strike takes 26.4 health and adds 1 energy, so 3 hits would mean 79.2 lost and 78
        // energy.
        int hits = (int)Math.Round(lost / 26.4f);
        Assert.Equal(hits * 26.4f, lost, 2);
        Assert.Equal(75f + hits, test.Host.CursedEnergy, 3);
    }

    [Fact]
    public void BlueSettlesAtTheAimAndPullsEnemiesIn()
    {
        using var test = new TestHost();
        // Enemies stand at x = ±3, z = 20, and the orb is aimed at z = 25.
        test.Run("enemy 3 20", "enemy -3 20", "aim 0 1 25", "hold skill2 1.5", "wait 1");
        Assert.Equal(75f, test.Host.CursedEnergy);
        float lost = 110f - Health(test, 0);
        Assert.True(lost > 0f);
        // Blue damages in ticks of 5.265, so lost / 5.265 must be a whole number.
        Assert.Equal(Math.Round(lost / 5.265f), lost / 5.265f, 2);
        test.Run("wait 1");
        // The GojoBlue orb has settled on the aim point, and both enemies have been pulled inward
        // from |x| = 3.
        Assert.True(Vector3.Distance(Live("GojoBlue").transform.position, new Vector3(0f, 1f, 25f)) < 0.01f);
        Assert.True(Mathf.Abs(test.Host.Enemies[0].transform.position.x) < 3f);
        Assert.True(Mathf.Abs(test.Host.Enemies[1].transform.position.x) < 3f);
        // A second Blue right after the first costs nothing.
        test.Run("hold skill2 0.5");
        Assert.Equal(75f, test.Host.CursedEnergy);
    }

    [Fact]
    public void ReverseCursedTechniqueHealsWhileHeld()
    {
        using var test = new TestHost();
        // The first hit of 30 is absorbed by Infinity, so only the 50 lands: 110 - 50 = 60.
        test.Run("enemy 0 30", "hit 30", "hit 50");
        var health = test.Host.Player.GetComponent<HealthComponent>();
        Assert.Equal(60f, health.health);
        test.Run("hold skill3 1");
        // One second of holding gives 22 health for 20 energy, and letting go stops the healing.
        Assert.Equal(82f, health.health, 0);
        Assert.Equal(80f, test.Host.CursedEnergy, 0);
        test.Run("wait 1");
        Assert.Equal(82f, health.health, 0);
        // Three more seconds top health off at 110. The 54 to 55 left fits spending only while
        // healing: 28 missing / 22 ≈ 1.27 s, and at 20 a second that is about 25.5 energy.
        test.Run("hold skill3 3");
        Assert.Equal(110f, health.health);
        Assert.InRange(test.Host.CursedEnergy, 54f, 55f);
    }

    [Fact]
    public void RedBurstsOnTheFirstEnemyAndCoolsDown()
    {
        using var test = new TestHost();
        // Red bursts on the enemy at z 30 and kills it, while the one behind it at z 100 is
        // untouched.
        test.Run("enemy 0 30", "enemy 0 100", "aim 0 1 30", "hold skill4 1.3", "wait 1");
        Assert.False(test.Host.Enemies[0].healthComponent.alive);
        Assert.Equal(110f, Health(test, 1));
        Assert.Equal(75f, test.Host.CursedEnergy);
        // A Red fired straight away leaves the new enemy (index 2) untouched, while one fired 4 s
        // later lands.
        test.Run("enemy 0 20", "aim 0 1 20", "hold skill4 1.3", "wait 1");
        Assert.Equal(110f, Health(test, 2));
        test.Run("wait 4", "hold skill4 0.5", "wait 1");
        Assert.True(Health(test, 2) < 110f);
    }

    [Fact]
    public void HollowPurpleFromItsConfiguredKey()
    {
        // With Hollow Purple moved to H, G does nothing and H spends 70.
        using var test = new TestHost(setup: folder => Config(folder, "Keys", "Hollow Purple = H"));
        test.Run("enemy 0 20", "aim 0 1 20", "key G 1");
        Assert.Equal(100f, test.Host.CursedEnergy);
        test.Run("key H 1.9");
        Assert.Equal(30f, test.Host.CursedEnergy);
        // Steps in 60ths of a second, for up to 2 s, until the first damage lands. That damage is
        // 96: 110 - 96 = 14.
        for (int i = 0; i < 120 && Health(test, 0) == 110f; i++) test.Run("wait 0.0167");
        Assert.Equal(14f, Health(test, 0), 2);
        test.Run("wait 2");
        Assert.False(test.Host.Enemies[0].healthComponent.alive);
    }

    [Fact]
    public void InfinityBlocksOneHitThenRecharges()
    {
        using var test = new TestHost();
        // The first hit is blocked and shows the Infinity effect, the next lands in full, and
        // after 6 s the block is back.
        Assert.Contains("health 110 -> 110", test.Run("enemy 0 30", "hit 30"));
        Assert.NotNull(Live("TaldezoGojoInfinityEffect(Clone)"));
        Assert.Contains("health 110 -> 80", test.Run("hit 30"));
        Assert.Contains("health 80 -> 80", test.Run("wait 6", "hit 30"));
    }

    [Fact]
    public void FloatCapsTheFallWhileJumpIsHeld()
    {
        using var test = new TestHost();
        // Holding jump for 1.2 s ends in Float, with the fall held at exactly -2.5.
        test.Run("hold jump 1.2");
        Assert.Equal("Float", Animator(test));
        Assert.Equal(-2.5f, test.Host.Player.GetComponent<CharacterMotor>().velocity.y, 3);
        // After a short hop with jump released, the body is in Fall and dropping faster than 5.
        test.Run("wait 2", "hold jump 0.1", "wait 0.8");
        Assert.Equal("Fall", Animator(test));
        Assert.True(test.Host.Player.GetComponent<CharacterMotor>().velocity.y < -5f);
    }

    [Theory]
    [InlineData("BlueFire", "target")]
    [InlineData("RedFire", "direction")]
    public void FireStatesCarryTheirDataOverTheNetwork(string stateName, string aim)
    {
        using var test = new TestHost();
        // Finds the registered state by its short name. It then sets the private charge, level and
        // aim field (target for Blue, direction for Red) by reflection.
        Type type = ContentAddition.EntityStates.Single(t => t.Name == stateName);
        FieldInfo Field(string name) => type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        var sent = Activator.CreateInstance(type);
        Field("charge").SetValue(sent, 0.6f);
        Field("level").SetValue(sent, 3);
        Field(aim).SetValue(sent, new Vector3(1f, 2f, 3f));
        // Writes with OnSerialize, then reads the same bytes into a fresh instance with
        // OnDeserialize. All three fields must come back, with the vector compared by its string
        // form.
        var writer = new NetworkWriter();
        type.GetMethod("OnSerialize").Invoke(sent, new object[] { writer });
        var received = Activator.CreateInstance(type);
        type.GetMethod("OnDeserialize").Invoke(received, new object[] { new NetworkReader(writer.ToArray()) });
        Assert.Equal(0.6f, Field("charge").GetValue(received));
        Assert.Equal(3, Field("level").GetValue(received));
        Assert.Equal(new Vector3(1f, 2f, 3f).ToString(), Field(aim).GetValue(received).ToString());
    }
}
