/*
 * Checks a full load: the version line in the log, the config file written with its defaults, and
 * the content added, which is one survivor, one body, six skill families and eight entity states.
 * It also checks the English names, Commando's stats on the body, the added components and the two
 * extra named skills. The second test removes the bundle and expects warnings and a finished load
 * with Commando's mesh on the display.
 */
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadsSettingsContentAndSurvivor()
    {
        using var test = new TestHost();
        Assert.Contains("SatoruGojo 1.0.2 loaded.", test.Log);
        string config = File.ReadAllText(Path.Combine(test.Folder, "..", "config", "com.cyvoro.SatoruGojo.cfg"));
        Assert.Contains("Free cursed energy = false", config);
        Assert.Contains("Hollow Purple = G", config);
        Assert.Contains("Unlimited Void = X", config);

        var survivor = Assert.Single(ContentAddition.Survivors);
        Assert.Equal("TaldezoSatoruGojo", survivor.cachedName);
        Assert.Equal("TaldezoGojoBody", Assert.Single(ContentAddition.Bodies).name);
        Assert.Equal(6, ContentAddition.SkillFamilies.Count);
        Assert.Equal(8, ContentAddition.EntityStates.Count);
        Assert.Equal("Satoru Gojo", Language.GetString("CYVORO_GOJO_NAME"));
        Assert.Equal("Hollow Purple", Language.GetString("CYVORO_GOJO_PURPLE_NAME"));

        var body = survivor.bodyPrefab.GetComponent<CharacterBody>();
        Assert.Equal(110f, body.baseMaxHealth);
        Assert.Equal(12f, body.baseDamage);
        Assert.NotNull(survivor.bodyPrefab.GetComponent("GojoController"));
        Assert.NotNull(survivor.bodyPrefab.GetComponent("GojoExtraKeys"));
        Assert.Equal(new[] { "TaldezoGojoHollowPurple", "TaldezoGojoUnlimitedVoid" },
            survivor.bodyPrefab.GetComponents<GenericSkill>().Select(s => s.skillName).Where(n => n != null));
        Assert.Contains("display TaldezoGojoDisplay(Clone): mdlGojoDisplay(Clone)", test.Log);
    }

    [Fact]
    public void MissingFilesWarnAndTheLoadGoesOn()
    {
        using var test = new TestHost(bundle: false);
        Assert.Contains("Model bundle not found", test.Log);
        Assert.Contains("No sounds folder", test.Log);
        Assert.Contains("[Cutscene] Unlimited Void: missing", test.Log);
        Assert.Contains("SatoruGojo 1.0.2 loaded.", test.Log);
        // Without the bundle, the display shows Commando's mesh instead of mdlGojoDisplay.
        Assert.Contains("display TaldezoGojoDisplay(Clone): CommandoMesh", test.Log);
    }
}
