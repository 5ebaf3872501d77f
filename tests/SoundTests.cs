/*
 * Builds sound files in the host's sounds folder during setup, runs techniques, and measures the
 * mixed output in Engine.AudioOut. That output is interleaved stereo at 48000 Hz, so 96000 floats
 * make one second and Count / 96000 is the current time. Levels are read with TestHost.Peak over a
 * time window, and pitch is read by counting zero crossings. The tests cover which files load, the
 * sound map with its volume and blank events, overlapping voice lines, loops, kill and death
 * lines, and the levelmax cue.
 */
using System;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

public class SoundTests
{
    /// <summary>
    /// Creates the folder if needed and returns its full path.
    /// </summary>
    private static string Sounds(string folder) => Directory.CreateDirectory(Path.Combine(folder, "sounds")).FullName;

    // the output's left channel crosses zero twice a cycle
    private static int Crossings(double from, double to)
    {
        int count = 0;
        // Walks left-channel samples only (even indices) between the two time marks, comparing
        // each with the one before. A 440 Hz tone crosses zero 880 times a second, so 0.8 s gives
        // 704.
        for (int i = (int)(from * 48000) * 2 + 2; i < (int)(to * 48000) * 2; i += 2)
            if (Engine.AudioOut[i - 2] < 0f != Engine.AudioOut[i] < 0f) count++;
        return count;
    }

    [Fact]
    public void ClipsLoadTheMapIsWrittenAndRedPlaysAtTheClipsPitch()
    {
        using var test = new TestHost(setup: folder =>
        {
            string sounds = Sounds(folder);
            TestHost.Wav(Path.Combine(sounds, "SE_CP_050_01101.wav"), 44100, 2, 440, 1.0, 0.5);
            TestHost.Wav(Path.Combine(sounds, "SE_CP_050_01111.wav"), 48000, 1, 1000, 0.2, 0.5);
            TestHost.Wav(Path.Combine(sounds, "SE_CP_050_01121.wav"), 48000, 1, 1000, 0.2, 0.5);
            TestHost.Wav(Path.Combine(sounds, "eight_bit.wav"), 48000, 1, 300, 0.1, 0.5, bits: 8);
            File.WriteAllText(Path.Combine(sounds, "not_a_wav.wav"), "not a wav");
            File.WriteAllText(Path.Combine(sounds, "voice_groups.json"), "{\"start_01\": [\"start_a\"]}");
        });
        // Five .wav files are written but only three load; the 8-bit file and the text file are
        // left out.
        Assert.Contains("[Audio] Loaded 3 clips, 1 voice groups, 25 sound events.", test.Log);
        // With no map present, the mod writes a v2 map listing the default volume of 0.3 and each
        // event's clips.
        string map = File.ReadAllText(Path.Combine(test.Folder, "sounds", "soundmap.txt"));
        Assert.Contains("# Gojo sound map v2", map);
        Assert.Contains("volume = 0.3", map);
        Assert.Contains("red_fire = SE_CP_050_01111, SE_CP_050_01121    # Red fires", map);

        double start = Engine.AudioOut.Count / 96000.0;
        test.Run("aim 0 1 30", "hold skill4 1.3", "wait 1.2");
        // The 44100 Hz clip, made with 440, must come out at 440 Hz on the 48000 Hz output: 700 to
        // 708 crossings, around the expected 704 in 0.8 s.
        Assert.InRange(Crossings(start + 0.1, start + 0.9), 700, 708);
        float nearby = TestHost.Peak(start + 1.35, start + 1.5), far = TestHost.Peak(start + 2.35, start + 2.5);
        // The later fire sound must be heard, but at under a fifth of the earlier one's peak, and
        // everything is silent by 2.6 s.
        Assert.True(far > 0f && nearby > far * 5f);
        Assert.Equal(0f, TestHost.Peak(start + 2.6, start + 2.7));
        // The sound command writes the output to a file and reports it as saved.
        Assert.Contains("saved", test.Run("sound " + Path.Combine(test.Folder, "out.wav")));
    }

    // Red with a steady-level charge clip under this map: the charge's level, and the fire sound's
    private static float Red(string map, out float fire)
    {
        // The charge clip red_charge.wav holds a steady level. Its peak from 0.1 s to 0.5 s is
        // returned, and the fire sound's peak from 1.35 s to 1.5 s goes to fire.
        using var test = new TestHost(setup: folder =>
        {
            string sounds = Sounds(folder);
            TestHost.Wav(Path.Combine(sounds, "red_charge.wav"), 48000, 1, 0, 1.0, 0.5);
            TestHost.Wav(Path.Combine(sounds, "SE_CP_050_01111.wav"), 48000, 1, 0, 0.2, 0.5);
            TestHost.Wav(Path.Combine(sounds, "SE_CP_050_01121.wav"), 48000, 1, 0, 0.2, 0.5);
            File.WriteAllText(Path.Combine(sounds, "soundmap.txt"), map);
        });
        double start = Engine.AudioOut.Count / 96000.0;
        test.Run("aim 0 1 30", "hold skill4 1.3", "wait 0.3");
        // A map without the v2 header is kept byte for byte as soundmap.old.txt, and a fresh v2
        // map replaces it.
        if (!map.Contains("sound map v2"))
        {
            Assert.Equal(map, File.ReadAllText(Path.Combine(test.Folder, "sounds", "soundmap.old.txt")));
            Assert.Contains("sound map v2", File.ReadAllText(Path.Combine(test.Folder, "sounds", "soundmap.txt")));
        }
        fire = TestHost.Peak(start + 1.35, start + 1.5);
        return TestHost.Peak(start + 0.1, start + 0.5);
    }

    [Fact]
    public void AnEditedMapSetsTheVolumeAndSilencesAnEventAnOldOneIsKept()
    {
        float quiet = Red("# Gojo sound map v2\nvolume = 0.3\n", out float fire);
        Assert.True(fire > 0f);
        // Level scales with volume: the 0.3 result divided by 0.3 equals the volume 1 result.
        Assert.Equal(quiet / 0.3f, Red("# Gojo sound map v2\nvolume = 1\n", out _), 3);
        // A blank red_fire line silences the fire sound.
        Red("# Gojo sound map v2\nvolume = 1\nred_fire =\n", out fire);
        Assert.Equal(0f, fire);
        // A map without the header is set aside, so its volume 1 and blank red_fire are ignored:
        // the level matches the default 0.3 and the fire sound plays.
        Assert.Equal(quiet, Red("volume = 1\nred_fire =\n", out fire), 3);
        Assert.True(fire > 0f);
    }

    [Fact]
    public void AVoiceLineWaitsForTheOneSpeakingAndAStingerCutsIn()
    {
        using var test = new TestHost(setup: folder =>
        {
            string sounds = Sounds(folder);
            TestHost.Wav(Path.Combine(sounds, "long.wav"), 48000, 1, 0, 3.0, 0.5);
            TestHost.Wav(Path.Combine(sounds, "short.wav"), 48000, 1, 0, 0.3, 0.5);
            TestHost.Wav(Path.Combine(sounds, "VoBtl_CP_050_SpAtk_1_011010.wav"), 48000, 1, 0, 0.5, 0.25);
            File.WriteAllText(Path.Combine(sounds, "voice_groups.json"),
                "{\"start_01\": [\"long\"], \"start_02\": [\"long\"], \"start_03\": [\"long\"], \"cursedenergyattack1_1_01_01\": [\"short\"]}");
            GameplayTests.Config(folder, "Testing", "Free cursed energy = true");
            DomainAndViewTests.Cutscene(folder);
        });
        // 0.5 × 0.6 × 0.3 = 0.09, the peak expected while long.wav is speaking.
        const float speaking = 0.5f * 0.6f * 0.3f;
        double start = Engine.AudioOut.Count / 96000.0;
        test.Run("hold skill2 0.2");
        Assert.Equal(speaking, TestHost.Peak(start, start + 0.2), 4);
        test.Run("key X 1.4");
        // long.wav is 3 s long and would still be speaking at 1.45 s, yet the peak is 0.045. That
        // is half of 0.09, as the 0.25 stinger gives against long.wav's 0.5, so the stinger has
        // replaced it.
        Assert.Equal(speaking / 2f, TestHost.Peak(start + 1.45, start + 1.6), 4);
        test.Run("wait 6");
        start = Engine.AudioOut.Count / 96000.0;
        test.Run("hold skill2 0.2");
        // Later, another Blue's voice must be heard, but below the full 0.09.
        Assert.InRange(TestHost.Peak(start, start + 0.2), 0.01f, speaking * 0.99f);
    }

    [Fact]
    public void BluesLoopStopsWhenItsOrbGoes()
    {
        using var test = new TestHost(setup: folder => TestHost.Wav(Path.Combine(Sounds(folder), "blue_loop.wav"), 48000, 1, 0, 0.5, 0.5));
        double start = Engine.AudioOut.Count / 96000.0;
        // The loop is heard from 2 s to 5 s and is silent by 7 s, once the orb is gone.
        test.Run("aim 0 1 30", "hold skill2 0.2", "wait 7");
        Assert.True(TestHost.Peak(start + 2.0, start + 5.0) > 0f);
        Assert.Equal(0f, TestHost.Peak(start + 7.0, start + 7.2));
    }

    [Fact]
    public void KillsSometimesAndDeathAlwaysHaveTheirLines()
    {
        using var test = new TestHost(setup: folder =>
        {
            TestHost.Wav(Path.Combine(Sounds(folder), "kill.wav"), 48000, 1, 0, 0.05, 0.5);
            TestHost.Wav(Path.Combine(Sounds(folder), "death.wav"), 48000, 1, 0, 0.5, 0.5);
        });
        int spoken = 0;
        // Sixty enemies are each killed by 500 from the player, and a kill line counts when any
        // sound comes within 0.1 s. A count of 14 to 34 out of 60 means some kills get a line but
        // not all.
        for (int i = 0; i < 60; i++)
        {
            test.Run("enemy 0 5");
            double start = Engine.AudioOut.Count / 96000.0;
            test.Host.Enemies[i].healthComponent.TakeDamage(new DamageInfo { attacker = test.Host.Player, damage = 500f });
            test.Run("wait 0.1");
            if (TestHost.Peak(start, start + 0.1) > 0f) spoken++;
        }
        Assert.InRange(spoken, 14, 34);

        double fell = Engine.AudioOut.Count / 96000.0;
        // The first 500 is absorbed by Infinity and the second kills the player.
        test.Run("hit 500", "hit 500", "wait 0.2");
        var body = test.Host.Player.GetComponent<CharacterBody>();
        Assert.False(body.healthComponent.alive);
        float distance = Vector3.Distance(test.Host.Rig.sceneCam.transform.position, body.corePosition);
        // The death line plays scaled by 5 / distance from the camera. At 10 units that is 0.5 ×
        // 0.3 × 5 / 10 = 0.075.
        Assert.Equal(0.5f * 0.3f * 5f / distance, TestHost.Peak(fell, fell + 0.2), 3);
    }

    [Fact]
    public void LevelmaxPlaysWhenAGainLiftsTheLevelAndFillsTheGauge()
    {
        using var test = new TestHost(setup: folder => TestHost.Wav(Path.Combine(Sounds(folder), "levelmax.wav"), 48000, 1, 0, 0.2, 0.5));
        // Red aimed behind lowers the gauge to 75. Punches on an enemy at z 2, respawned whenever
        // it dies, then raise it to at least 80.
        test.Run("aim 0 1 -10", "hold skill4 0.1", "wait 0.5", "enemy 0 2", "aim 0 1 2");
        while (test.Host.CursedEnergy < 80f)
        {
            if (!test.Host.Enemies.Last().healthComponent.alive) test.Run("enemy 0 2");
            test.Run("hold skill1 0.2");
        }
        Assert.InRange(test.Host.CursedEnergy, 80f, 85.7f);
        double start = Engine.AudioOut.Count / 96000.0;
        // Waiting refills the gauge to 100, and levelmax plays within those 9 s.
        test.Run("wait 9");
        Assert.Equal(100f, test.Host.CursedEnergy);
        Assert.True(TestHost.Peak(start, start + 9) > 0f);

        // After a second Red and 10.5 s the gauge is at 95, and refilling from there to 100 plays
        // nothing.
        test.Run("hold skill4 0.1", "wait 10.5");
        Assert.Equal(95f, test.Host.CursedEnergy);
        start = Engine.AudioOut.Count / 96000.0;
        test.Run("wait 10");
        Assert.Equal(100f, test.Host.CursedEnergy);
        Assert.Equal(0f, TestHost.Peak(start, start + 10));
    }
}
