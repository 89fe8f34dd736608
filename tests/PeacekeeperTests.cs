// PeacekeeperChargeFore: the foregrip trigger charges a choke on a latched break-action shotgun.
using System.Linq;
using Dravirix;
using FistVR;
using UnityEngine;
using Xunit;

public class PeacekeeperTests : HostTest
{
    /// <summary>
    /// Builds a lever-action weapon whose chamber holds a ClassA round with spread 1, adds the
    /// charge component with a latched break action and three tick clips, activates the root and
    /// grabs the foregrip. The round is handed back through the out parameter, so the tests can
    /// read its spread directly instead of going through the chamber.
    /// </summary>
    private static PeacekeeperChargeFore Peacekeeper(out FVRFireArmRound round, out FVRViveHand hand)
    {
        GameObject root = Go("Peacekeeper");
        var w = root.AddComponent<LeverActionFirearm>();
        w.Chamber = Add<FVRFireArmChamber>(root, "Chamber");
        round = Round(ClassA);
        // Spread starts at 1, which is the value the tests expect back once a charge has ended.
        round.ProjectileSpread = 1f;
        w.Chamber.SetRound(round, false);
        var pk = root.AddComponent<PeacekeeperChargeFore>();
        pk.Weapon = w;
        pk.Foregrip = Add<HingeForegrip>(root, "Foregrip");
        pk.BreakAction = root.AddComponent<BreakActionAlt>();
        pk.BreakAction._isLatched = true;
        pk.MuzzleHolder = Go("MuzzleHolder", root).transform;
        pk.ChargeStartClip = Clip(0.1f);
        pk.ChargeLoopClip = Clip(1f);
        pk.ChargeEndClip = Clip(0.1f);
        pk.LevelTickClips = new[] { Clip(0.1f), Clip(0.1f), Clip(0.1f) };
        pk.ChargeBuzzProfile = new FVRHapticBuzzProfile();
        // Activation comes after every field is assigned. The effect test reads the Glow and
        // Sparks particle systems right after this helper returns without running a step, so they
        // exist as soon as the root is active.
        root.SetActive(true);
        hand = Grab(pk.Foregrip, false);
        return pk;
    }

    /// <summary>
    /// Counts recorded sound events whose first clip is the given one. Events with a null Event are
    /// skipped, so the clip lookup never touches a missing event.
    /// </summary>
    private static int Plays(AudioClip clip) { return SM.Played.Count(s => s.Event != null && s.Event.Clips[0] == clip); }

    [Fact]
    public void HoldingTheForegripTriggerChargesTheChokeWithTicksLoopVibrationAndParticles()
    {
        PeacekeeperChargeFore pk = Peacekeeper(out FVRFireArmRound round, out FVRViveHand hand);
        hand.Input.TriggerFloat = 1f;
        // Sixty steps with the trigger fully pressed are enough to reach full charge, as the level
        // check of exactly 1 shows.
        Steps(60);

        Assert.True(pk.IsCharging);
        Assert.Equal(1f, pk.ChargeLevel01);
        // At full charge the muzzle holder has shrunk to 0.1 and the round's spread has fallen
        // from 1 to 0.25. The decay test relies on the same scale mapping.
        Near(0.1f, pk.MuzzleHolder.localScale.x);
        Near(0.25f, round.ProjectileSpread);
        Assert.Equal(1, Plays(pk.ChargeStartClip));
        // With three tick clips, one full charge plays each of them exactly once.
        Assert.All(pk.LevelTickClips, c => Assert.Equal(1, Plays(c)));
        Assert.True(pk.LoopSource.isPlaying);
        Near(0.5f, pk.LoopSource.volume);
        Assert.NotEmpty(hand.Buzzes);
        ParticleSystem[] ps = pk.MuzzleHolder.GetComponentsInChildren<ParticleSystem>(true);
        // The glow emits at a steady rate of 45, while the sparks are checked by their count of
        // emitted particles, 20.
        Near(45f, ps[0].emission.rateOverTime.constantMax);
        Assert.Equal(20, ps[1].Emitted);
        Assert.True(pk.MuzzleHolder.GetComponentInChildren<Light>().intensity > 1f);
        Assert.True(pk.Weapon.m_isHammerCocked);

        hand.Input.TriggerFloat = 0f;
        // One step after the trigger is released is enough for charging to stop and for the end
        // clip to play once.
        Steps(1);
        Assert.False(pk.IsCharging);
        Assert.Equal(1, Plays(pk.ChargeEndClip));
    }

    [Fact]
    public void FiringEndsTheChargeAtOnceAndReleasingLetsItDecay()
    {
        PeacekeeperChargeFore pk = Peacekeeper(out FVRFireArmRound round, out FVRViveHand hand);
        hand.Input.TriggerFloat = 1f;
        Steps(60);
        // A spent chamber ends the charge at once: one step later the scale and spread are back at
        // exactly 1, with no gradual decay, and the end clip has played.
        pk.Weapon.Chamber.IsSpent = true;
        Steps(1);
        Assert.Equal(1f, pk.MuzzleHolder.localScale.x);
        Assert.Equal(1f, round.ProjectileSpread);
        Assert.Equal(1, Plays(pk.ChargeEndClip));

        // Chambering a round again does not restart the charge while the trigger is still held
        // from before the shot. The trigger has to be released and pulled again.
        pk.Weapon.Chamber.SetRound(round, false);
        Steps(5);
        Assert.False(pk.IsCharging);
        hand.Input.TriggerFloat = 0f;
        Steps(1);
        hand.Input.TriggerFloat = 1f;
        Steps(25);
        Assert.True(pk.IsCharging);
        // Twenty-five held steps give roughly half charge, within 0.03.
        Near(0.5f, pk.ChargeLevel01, 0.03f);

        hand.Input.TriggerFloat = 0f;
        Steps(5);
        // The expected scale follows 1 − level × 0.9, so full charge gives 0.1. Here the level is
        // expected to fall from 0.5 to 0.2 over five released steps, giving 1 − 0.3 × 0.9 = 0.73.
        Near(1f - (0.5f - 0.2f) * 0.9f, pk.MuzzleHolder.localScale.x, 0.03f);
        Steps(20);
        // Twenty more released steps let the charge decay completely, so the scale is back to
        // exactly 1.
        Assert.Equal(1f, pk.MuzzleHolder.localScale.x);
    }

    [Fact]
    public void TheChargeEffectIsBuiltFromAGlowAndASparkParticleSystem()
    {
        PeacekeeperChargeFore pk = Peacekeeper(out FVRFireArmRound round, out FVRViveHand hand);
        // No step has run yet, so these checks read the effect as it is built on activation,
        // before any charge.
        ParticleSystem[] ps = pk.MuzzleHolder.GetComponentsInChildren<ParticleSystem>(true);
        // The order Glow then Sparks is what the first test relies on when it indexes ps[0] and
        // ps[1].
        Assert.Equal(new[] { "Glow", "Sparks" }, ps.Select(p => p.name));
        foreach (ParticleSystem p in ps)
        {
            Assert.Equal(ParticleSystemShapeType.Sphere, p.shape.shapeType);
            Assert.Equal(pk.VFXRadius, p.shape.radius);
            // Both systems start with an emission rate of 0, so nothing is emitted until charging
            // begins.
            Assert.Equal(0f, p.emission.rateOverTime.constantMax);
            Assert.True(p.colorOverLifetime.enabled);
            // The second alpha key is 0, so particles fade out completely by the end of their
            // life.
            Assert.Equal(0f, p.colorOverLifetime.color.alphaKeys[1].alpha);
            Assert.NotNull(p.GetComponent<ParticleSystemRenderer>().material.mainTexture);
        }
        // The glow simulates in local space around the muzzle and renders as billboards. The
        // sparks simulate in world space and render stretched.
        Assert.Equal(ParticleSystemSimulationSpace.Local, ps[0].main.simulationSpace);
        Assert.Equal(0.05f, ps[0].main.startSize.constantMin);
        Assert.Equal(0.11f, ps[0].main.startSize.constantMax);
        Assert.Equal(0.5f, ps[0].main.startLifetime.constantMax);
        Assert.Equal(0.12f, ps[0].main.startSpeed.constantMax);
        Assert.Equal(0.5f, ps[0].colorOverLifetime.color.alphaKeys[0].alpha);
        Assert.Equal(ParticleSystemRenderMode.Billboard, ps[0].GetComponent<ParticleSystemRenderer>().renderMode);
        Assert.Equal(ParticleSystemSimulationSpace.World, ps[1].main.simulationSpace);
        Assert.Equal(ParticleSystemRenderMode.Stretch, ps[1].GetComponent<ParticleSystemRenderer>().renderMode);
    }
}
