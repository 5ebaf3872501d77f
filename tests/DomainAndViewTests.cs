/*
 * Drives a TestHost through commands such as enemy, key, hold, wait and screen, then checks
 * several things: the Unlimited Void domain, the cutscene it can read from domain_cut.json, the
 * HUD text, the replaced player model and how long spawned effects live. The small helpers read
 * live state: a spawned object by its exact name, the animation state last requested on the
 * player, the scene camera, and whether that camera hides the world layer. That last check is how
 * these tests tell that the void is showing.
 */
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

public class DomainAndViewTests
{
    /// <summary>
    /// Searches every live Transform, so an instantiated effect is found by its "(Clone)" name.
    /// Null means it is gone or was never spawned.
    /// </summary>
    private static GameObject Live(string name) => Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;
    /// <summary>
    /// The Animator here records only the state last passed to CrossFadeInFixedTime, so this reads
    /// the latest animation the mod asked for.
    /// </summary>
    private static string Animator(TestHost test) => test.Host.Player.GetComponentInChildren<Animator>().currentState;
    private static Camera Camera(TestHost test) => test.Host.Rig.sceneCam;
    /// <summary>
    /// True once the world layer's bit is cleared from the culling mask. With the world on layer n,
    /// a mask that still holds 1 &lt;&lt; n gives false.
    /// </summary>
    private static bool VoidShown(TestHost test) => (Camera(test).cullingMask & (1 << LayerIndex.world.intVal)) == 0;

    // 20 frames at 4 fps: Gojo's anchor for 2.5 s, then the opponent's; an effect, a one-shot, a prop and a sound
    internal static void Cutscene(string folder, int frames = 20, float fps = 4f)
    {
        // Frames 0 to 9 use anchor 0 (Gojo), 2 up and 5 ahead, with a 50 degree view. From frame
        // 10 on, which is 2.5 s at 4 fps, they use anchor 1 (the opponent) with a 40 degree view.
        string Frame(int i) => i < 10 ? "{\"p\":[0,2,5],\"f\":[0,0,-1],\"u\":[0,1,0],\"fov\":50,\"a\":0}"
            : "{\"p\":[1,1,1],\"f\":[0,0,1],\"u\":[0,1,0],\"fov\":40,\"a\":1}";
        Directory.CreateDirectory(Path.Combine(folder, "cutscene"));
        // Effect 60301 lasts from 0.5 s to 1.5 s and effect 08111 fires once at 1.2 s, both on
        // anchor 0. The Sphere prop shows on anchor 1 from 1.5 s to 2.5 s, and cut_se is cued at
        // 0.5 s.
        File.WriteAllText(Path.Combine(folder, "cutscene", "domain_cut.json"),
            "{\"name\":\"cut\",\"fps\":" + fps + ",\"frames\":[" + string.Join(",", Enumerable.Range(0, frames).Select(Frame)) + "]," +
            "\"effects\":[{\"t\":0.5,\"t1\":1.5,\"fx\":\"FX_CP_050_60301\",\"p\":[0,0,0],\"f\":[0,0,1],\"u\":[0,1,0],\"s\":1,\"a\":0}," +
            "{\"t\":1.2,\"t1\":1.2,\"fx\":\"FX_CP_050_08111\",\"s\":1,\"a\":0}]," +
            "\"props\":[{\"mesh\":\"Sphere\",\"t0\":1.5,\"t1\":2.5,\"a\":1,\"frames\":[{\"t\":0,\"p\":[0,3,0],\"f\":[0,0,1],\"u\":[0,1,0],\"s\":[1,1,1]}]}]," +
            "\"sounds\":[{\"t\":0.5,\"id\":\"cut_se\"}]}");
    }

    [Fact]
    public void UnlimitedVoidHoldsEnemiesAndShowsTheVoid()
    {
        using var test = new TestHost();
        // Pressing X with a full gauge spends all 100 cursed energy at once.
        test.Run("enemy 0 10", "key X 0.5");
        Assert.Equal(0f, test.Host.CursedEnergy);
        // The player is hit for 50 while the domain opens, and the reported health stays at 110.
        Assert.Contains("health 110 -> 110", test.Run("hit 50"));
        var enemy = test.Host.Enemies[0];
        // Inside the domain the enemy is both stunned past the current time and Nullified.
        Assert.True(enemy.GetComponent<SetStateOnHurt>().stunnedUntil > Time.time);
        Assert.True(enemy.HasBuff(RoR2Content.Buffs.Nullified));
        Assert.Equal("Domain1", Animator(test));
        Assert.NotNull(Live("FX_CP_050_60301(Clone)"));

        // By 3.6 s after the key the void is up: solid-colour clear, ground hidden and the sun
        // dimmed to 0.15.
        test.Run("wait 3.1");
        Assert.True(VoidShown(test));
        Assert.Equal(CameraClearFlags.SolidColor, Camera(test).clearFlags);
        Assert.False(test.Host.Ground.enabled);
        Assert.Equal(0.15f, test.Host.Sun.intensity, 3);
        float lost = 110f - enemy.healthComponent.health;
        // Damage in the void lands in whole ticks of 33/27, about 1.222. For example, 4 ticks take
        // 4.889, so lost / (33/27) must equal its own rounding to two places.
        Assert.Equal(System.Math.Round(lost / (33f / 27f)), lost / (33f / 27f), 2);

        // Ten seconds later the scene is restored and the enemy has not moved from where it
        // spawned. A health of 77 means 33 lost, exactly 27 ticks of 33/27.
        test.Run("wait 10");
        Assert.False(VoidShown(test));
        Assert.True(test.Host.Ground.enabled);
        Assert.Equal(1f, test.Host.Sun.intensity);
        Assert.Equal(new Vector3(0f, 0f, 10f), enemy.transform.position);
        Assert.Equal(77f, enemy.healthComponent.health, 1);

        // The HUD now names Martial Arts. Holding the primary at the enemy plays the MartialArts
        // state for a 42.24 hit: 77 - 42.24 = 34.76.
        Assert.Contains("Martial Arts", test.Run("screen"));
        test.Run("aim 0 1 10", "hold skill1 0.3");
        Assert.Equal("MartialArts", Animator(test));
        Assert.Equal(77f - 42.24f, enemy.healthComponent.health, 2);
        // Pressing X again after the domain has ended leaves no UnlimitedVoid state in the status
        // report.
        test.Run("key X 1");
        Assert.DoesNotContain("UnlimitedVoid", test.Run("status"));
    }

    [Fact]
    public void TheCutsceneFliesTheCamerasAndRunsItsTimeline()
    {
        // Setup writes the cutscene before the plugin loads. The log sums it up: 20 frames at 4
        // fps is 5.0 s, with its 2 effects.
        using var test = new TestHost(setup: folder => Cutscene(folder));
        Assert.Contains("[Cutscene] Unlimited Void: 20 frames, 5.0s, 2 effects", test.Log);
        Transform gojo = test.Host.Player.GetComponent<ModelLocator>().modelTransform.Find("GojoVisual");
        var eyes = gojo.GetComponent<SkinnedMeshRenderer>();
        // Eyes lists the material names on Gojo's skinned renderer. The value stored in covered is
        // the look before the domain.
        string Eyes() => string.Join(" ", eyes.sharedMaterials.Select(m => m.name));
        string covered = Eyes();
        test.Run("enemy 0 10", "key X 1");
        // One second after X, the camera sits on frame 0's point (0,2,5) in Gojo's local space,
        // compared as strings.
        Assert.Equal(gojo.TransformPoint(new Vector3(0f, 2f, 5f)).ToString(), Camera(test).transform.position.ToString());
        Assert.Equal(50f, Camera(test).fieldOfView);
        Assert.NotNull(Live("FX_CP_050_60301(Clone)"));
        test.Run("wait 0.4");
        // At 1.4 s the domain's second animation plays and the 1.2 s one-shot 08111 is emitting,
        // while the eyes are still covered. By 1.8 s they have changed.
        Assert.Equal("Domain2", Animator(test));
        Assert.True(Live("FX_CP_050_08111(Clone)").GetComponent<ParticleSystem>().isEmitting);
        Assert.Equal(covered, Eyes());
        test.Run("wait 0.4");
        Assert.NotEqual(covered, Eyes());
        Assert.NotNull(Live("Domain_Hole(Clone)"));
        // At 2.8 s, Domain_Hole and effect 60301 (which ended at 1.5 s) are gone. The later frames
        // place the camera off the opponent at (0,0,10), but the void is not shown yet.
        test.Run("wait 1");
        Assert.Null(Live("Domain_Hole(Clone)"));
        Assert.Null(Live("FX_CP_050_60301(Clone)"));
        Assert.Equal(new Vector3(-1.2f, 1.2f, 8.8f).ToString(), Camera(test).transform.position.ToString());
        Assert.Equal(40f, Camera(test).fieldOfView);
        Assert.False(VoidShown(test));

        // Reads the second EntityStateMachine in the order GetComponents returns them, which these
        // checks treat as the weapon machine.
        string Weapon() => test.Host.Player.GetComponents<EntityStateMachine>()[1].state.GetType().Name;
        // At 4.8 s the void shows and the weapon machine is in UnlimitedVoid. At 5.3 s, past the
        // 5.0 s cutscene, it is back to Idle and the camera has left the cutscene path, while the
        // void stays.
        test.Run("wait 2");
        Assert.True(VoidShown(test));
        Assert.Equal("UnlimitedVoid", Weapon());
        test.Run("wait 0.5");
        Assert.Equal("Idle", Weapon());
        Assert.Equal(new Vector3(0f, 3f, -7f).ToString(), Camera(test).transform.position.ToString());
        Assert.True(VoidShown(test));
        // The void ends ten seconds later, yet the eyes stay uncovered for another 15.1 s before
        // returning to the covered look.
        test.Run("wait 10");
        Assert.False(VoidShown(test));
        Assert.NotEqual(covered, Eyes());
        test.Run("wait 15.1");
        Assert.Equal(covered, Eyes());
    }

    [Theory]
    [InlineData(1, 4f)]
    [InlineData(20, 0f)]
    public void AShortOrStillCutsceneIsLeftOff(int frames, float fps)
    {
        // A single frame, or 20 frames at 0 fps, is logged as missing rather than loaded.
        using var test = new TestHost(setup: folder => Cutscene(folder, frames, fps));
        Assert.Contains("[Cutscene] Unlimited Void: missing", test.Log);
    }

    [Fact]
    public void TheHudShowsEnergyRefillAndCooldowns()
    {
        using var test = new TestHost();
        // At start the HUD shows a full gauge at level 3, Domain Expansion ready, Infinity, and
        // key hints for G and X.
        string screen = test.Run("screen");
        Assert.Contains("Cursed Energy 100%  Lv 3  •  Domain Expansion ready  •  ∞", screen);
        Assert.Contains(") G", screen);
        Assert.Contains(") X", screen);
        // After Red is aimed behind, the gauge reads 75% at level 2 and shows a refill line of
        // +20% and 10s.
        screen = test.Run("aim 0 1 -10", "hold skill4 0.1", "screen");
        Assert.Contains("Cursed Energy 75%  Lv 2  •  ∞", screen);
        Assert.Contains("+20%  10s", screen);
        // Half a second after G, a 46 by 46 item at (695, 824) reads 2.
        Assert.Contains("(695, 824, 46x46) 2", test.Run("key G 0.5", "screen"));
    }

    [Fact]
    public void GojosModelReplacesCommandosAndFollowsTheMotion()
    {
        using var test = new TestHost();
        Transform model = test.Host.Player.GetComponent<ModelLocator>().modelTransform;
        Transform gojo = model.Find("GojoVisual");
        Assert.NotNull(gojo);
        // Commando's mesh stays but is forced off, and the CharacterModel's single renderer entry
        // now points at Gojo's MeshRenderer.
        Assert.True(model.Find("CommandoMesh").GetComponent<Renderer>().forceRenderingOff);
        var info = Assert.Single(model.GetComponent<CharacterModel>().baseRendererInfos);
        Assert.Same(gojo.GetComponent<MeshRenderer>(), info.renderer);
        // Animation follows the motion: Idle at rest, JumpUp while rising, Fall 0.5 s later, and
        // Run when moving after landing.
        Assert.Equal("Idle", Animator(test));
        test.Run("hold jump 0.2");
        Assert.Equal("JumpUp", Animator(test));
        test.Run("wait 0.5");
        Assert.Equal("Fall", Animator(test));
        test.Run("wait 1", "move 1 0 0.5");
        Assert.Equal("Run", Animator(test));
    }

    [Fact]
    public void EffectsFollowPlayOnceAndAreRemoved()
    {
        using var test = new TestHost();
        test.Run("aim 0 1 30", "hold skill4 0.5");
        var body = test.Host.Player.GetComponent<CharacterBody>();
        // Red's charge effect 08111 sits 0.8 ahead of and 0.35 above the body's core, while 08115
        // is parented to the player so it moves with it.
        Assert.Equal((body.corePosition + Vector3.forward * 0.8f + Vector3.up * 0.35f).ToString(), Live("FX_CP_050_08111(Clone)").transform.position.ToString());
        Assert.Same(test.Host.Player.transform, Live("FX_CP_050_08115(Clone)").transform.parent);
        test.Run("wait 0.1");
        // 08115 stops emitting within 0.1 s. 08112 is present 1.2 s later, and both 08112 and
        // 08115 are destroyed by 2.9 s.
        Assert.False(Live("FX_CP_050_08115(Clone)").GetComponent<ParticleSystem>().isEmitting);
        test.Run("wait 1.1");
        Assert.NotNull(Live("FX_CP_050_08112(Clone)"));
        test.Run("wait 1.7");
        Assert.Null(Live("FX_CP_050_08112(Clone)"));
        Assert.Null(Live("FX_CP_050_08115(Clone)"));
        test.Run("enemy 0 30", "hit 10");
        // A blocked hit spawns the Infinity effect, which is removed after 2.05 s.
        Assert.NotNull(Live("TaldezoGojoInfinityEffect(Clone)"));
        test.Run("wait 2.05");
        Assert.Null(Live("TaldezoGojoInfinityEffect(Clone)"));
    }
}
