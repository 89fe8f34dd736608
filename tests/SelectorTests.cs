// Scripts that follow the trigger, the fire selector or the magazine of a held closed-bolt weapon.
using Dravirix;
using FistVR;
using H3VRUtils;
using UnityEngine;
using Xunit;

public class SelectorTests : HostTest
{
    /// <summary>
    /// Builds a closed-bolt rifle with the given number of rounds on a new root and grabs it.
    /// Callers then add their own component and activate the root themselves.
    /// </summary>
    private static ClosedBoltWeapon HeldRifle(out GameObject root, out FVRViveHand hand, int rounds = 10)
    {
        root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root, rounds);
        hand = Grab(w);
        return w;
    }

    /// <summary>
    /// Sets a burst of two shots with a fast forward bolt speed of 10 and a default of 3. The tests
    /// read Bolt.Speed_Forward to see which of the two is in force.
    /// </summary>
    private static AN94BurstSystem AN94(out ClosedBoltWeapon w, out FVRViveHand hand)
    {
        w = HeldRifle(out GameObject root, out hand);
        var an = root.AddComponent<AN94BurstSystem>();
        an.Weapon = w;
        an.BurstAmount = 2;
        an.FastForwardSpeed = 10f;
        an.DefForwardSpeed = 3f;
        root.SetActive(true);
        return an;
    }

    [Fact]
    public void AN94UsesFastBoltForTheFirstBurstShotsThenDefault()
    {
        AN94(out ClosedBoltWeapon w, out FVRViveHand hand);
        hand.Input.TriggerFloat = 1f;
        // Two held steps run before the first shot, so the pressed trigger is registered before
        // firing.
        Steps(2);
        Fire(w);
        Assert.Equal(10f, w.Bolt.Speed_Forward);
        Fire(w);
        // After the first of the two burst shots the bolt still uses the fast speed. After the
        // second shot it falls back to the default of 3.
        Assert.Equal(3f, w.Bolt.Speed_Forward);
    }

    [Fact]
    public void AN94ReleasingTheTriggerResetsTheCount()
    {
        AN94(out ClosedBoltWeapon w, out FVRViveHand hand);
        hand.Input.TriggerFloat = 1f;
        Steps(2);
        Fire(w);
        // Releasing the trigger for two steps resets the shot count, so the next first shot uses
        // the fast speed again.
        hand.Input.TriggerFloat = 0f;
        Steps(2);
        hand.Input.TriggerFloat = 1f;
        Steps(2);
        Fire(w);
        Assert.Equal(10f, w.Bolt.Speed_Forward);
    }

    /// <summary>
    /// Sets a spin rate of 90 and a deceleration of 30 around Z, with a one-shot burst and the same
    /// fast and default bolt speeds as the burst-system test.
    /// </summary>
    private static ARX51BarrelSystem ARX51(out ClosedBoltWeapon w, out FVRViveHand hand, int rounds = 10)
    {
        w = HeldRifle(out GameObject root, out hand, rounds);
        var arx = root.AddComponent<ARX51BarrelSystem>();
        arx.Weapon = w;
        arx.SpinningBarrels = Go("Barrels", root);
        arx.SpinnySounds = root.AddComponent<AudioSource>();
        arx.SpinnySounds.clip = Clip(0.5f);
        arx.DirectionOfSpin = cullOnZLoc.dirType.Z;
        arx.SpinRate = 90f;
        arx.DecelerationRate = 30f;
        arx.BurstAmount = 1;
        arx.FastForwardSpeed = 10f;
        arx.DefForwardSpeed = 3f;
        root.SetActive(true);
        return arx;
    }

    [Fact]
    public void ARX51SpinsTheBarrelsWithSoundAndSlowsThemToRest()
    {
        ARX51BarrelSystem arx = ARX51(out ClosedBoltWeapon w, out FVRViveHand hand);
        hand.Input.TriggerFloat = 1f;
        Steps(11);
        // After eleven held steps the barrels have turned 18 degrees around Z, and the spin sound
        // has started exactly once.
        Near(18f, arx.SpinningBarrels.transform.localEulerAngles.z, 0.1f);
        Assert.Single(arx.SpinnySounds.Played);

        hand.Input.TriggerFloat = 0f;
        Steps(200);
        float rest = arx.SpinningBarrels.transform.localEulerAngles.z;
        // After release the barrels keep turning, about 135 degrees further, before they stop.
        Near(18f + 135f, rest, 2f);
        Steps(10);
        // Ten more steps leave the angle unchanged, which shows the barrels have come fully to
        // rest rather than still creeping.
        Assert.Equal(rest, arx.SpinningBarrels.transform.localEulerAngles.z);
    }

    [Fact]
    public void ARX51BurstValuesAndZeroValuesOnEmptyMagazine()
    {
        ARX51BarrelSystem arx = ARX51(out ClosedBoltWeapon w, out FVRViveHand hand, 1);
        hand.Input.TriggerFloat = 1f;
        Steps(2);
        // With a one-shot burst and a single round, the bolt uses the fast speed before the shot
        // and the default speed of 3 after it.
        Assert.Equal(10f, w.Bolt.Speed_Forward);
        Fire(w);
        Assert.Equal(3f, w.Bolt.Speed_Forward);

        hand.Input.TriggerFloat = 0f;
        Steps(2);
        // Releasing the trigger restores the fast speed. Once the chamber is also cleared, the
        // bolt speed drops to 0, which is the empty-magazine case.
        Assert.Equal(10f, w.Bolt.Speed_Forward);
        w.Chamber.SetRound(null, false);
        Steps(1);
        Assert.Equal(0f, w.Bolt.Speed_Forward);
    }

    [Fact]
    public void ConsumeMultipleAmmoRemovesExtraRoundsOncePerShotInItsPosition()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var consume = root.AddComponent<ConsumeMultipleAmmoPerShot>();
        consume.Weapon = w;
        consume.Chamber = w.Chamber;
        // The extra consumption applies only at selector position 1. Starting from 10, a shot in
        // mode 0 costs one round (9 left). Each of the two shots in mode 1 costs three rounds,
        // leaving 3.
        consume.FireSelectorPosition = 1;
        consume.AmountToConsume = 3;
        root.SetActive(true);
        Steps(1);
        Fire(w);
        Assert.Equal(9, w.Magazine.m_numRounds);

        w.m_fireSelectorMode = 1;
        Fire(w);
        Fire(w);
        Assert.Equal(3, w.Magazine.m_numRounds);
    }

    [Fact]
    public void RoundClassFollowsTheSelectorPosition()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var rcd = root.AddComponent<RoundClassForDiffModes>();
        rcd.Weapon = w;
        rcd.FireSelectorPosition1 = 0;
        rcd.FireSelectorPosition2 = 1;
        rcd.RoundClass1 = ClassA;
        rcd.RoundClass2 = ClassB;
        // Creates a ClassB round before activation, as the Fate, Freedom and Destiny setups also
        // do for their alternate class.
        Round(ClassB);
        root.SetActive(true);
        w.m_fireSelectorMode = 1;
        Steps(1);
        Assert.Equal(ClassB, w.Chamber.m_round.RoundClass);
        // The replaced round is also the chamber's proxy round.
        Assert.Same(w.Chamber.m_round, w.Chamber.ProxyRound);
        w.m_fireSelectorMode = 0;
        Steps(1);
        Assert.Equal(ClassA, w.Chamber.m_round.RoundClass);
    }

    [Fact]
    public void AudioRecoilSetFollowsTheSelectorAndKeepsTheLastForOtherPositions()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var ar = root.AddComponent<AudioRecoilForDiffModes>();
        ar.Weapon = w;
        // Only the second position is set, so the first keeps its default of 0, which is the mode
        // the rifle starts in. That is why Recoil1 is in force after the first step.
        ar.FireSelectorPosition2 = 1;
        ar.Recoil1 = new FVRFireArmRecoilProfile();
        ar.Recoil2 = new FVRFireArmRecoilProfile();
        ar.AudioSet2 = new FVRFirearmAudioSet();
        root.SetActive(true);
        Steps(1);
        Assert.Same(ar.Recoil1, w.RecoilProfile);
        w.m_fireSelectorMode = 1;
        Steps(1);
        Assert.Same(ar.Recoil2, w.RecoilProfile);
        Assert.Same(ar.AudioSet2, w.AudioClipSet);
        w.m_fireSelectorMode = 2;
        Steps(1);
        // Mode 2 matches neither position, so the recoil set that was last applied stays in force.
        Assert.Same(ar.Recoil2, w.RecoilProfile);
    }

    [Fact]
    public void MuzzlePointFollowsTheSelector()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var mp = root.AddComponent<MuzzlePointForDiffModes>();
        mp.Weapon = w;
        mp.FireSelectorPosition2 = 1;
        mp.Muzzle1 = Go("Muzzle1", root).transform;
        mp.Muzzle2 = Go("Muzzle2", root).transform;
        root.SetActive(true);
        w.m_fireSelectorMode = 1;
        Steps(1);
        Assert.Same(mp.Muzzle2, w.CurrentMuzzle);
        // Both CurrentMuzzle and MuzzlePos are switched to the second muzzle.
        Assert.Same(mp.Muzzle2, w.MuzzlePos);
    }

    [Fact]
    public void PlayAnimWhenModeChangePlaysThePositionsAnimationOnTheSwitchInput()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var pa = root.AddComponent<PlayAnimWhenModeChange>();
        pa.Weapon = w;
        pa.Animator = root.AddComponent<Animator>();
        pa.FireSelectorPosition2 = 1;
        root.SetActive(true);
        w.m_fireSelectorMode = 1;
        Steps(1);
        // Changing the selector on its own plays nothing. The animation is played only when the
        // switch input, a left touchpad press, arrives.
        Assert.Empty(pa.Animator.Played);
        Touchpad(hand, Vector2.left);
        Steps(1);
        Assert.Equal("animation2", pa.Animator.LastState);

        Touchpad(hand, Vector2.left, false);
        // In streamlined mode the BY button acts as the switch input, and the selector mode at
        // that moment, 0, chooses animation1.
        hand.IsInStreamlinedMode = true;
        hand.Input.BYButtonPressed = true;
        w.m_fireSelectorMode = 0;
        Steps(1);
        Assert.Equal("animation1", pa.Animator.LastState);
    }

    [Fact]
    public void PlayAudioWhenModeChangePlaysThePositionsClipOnceWhileHeld()
    {
        ClosedBoltWeapon w = HeldRifle(out GameObject root, out FVRViveHand hand);
        var pa = root.AddComponent<PlayAudioWhenModeChange>();
        pa.Weapon = w;
        pa.AudioSource = root.AddComponent<AudioSource>();
        pa.FullAutoFireSelectorPosition = 1;
        pa.SemiAutoAudioClips = Clip(1f);
        pa.FullAutoAudioClips = Clip(1f);
        root.SetActive(true);
        w.m_fireSelectorMode = 1;
        Touchpad(hand, Vector2.left);
        Steps(5);
        // Although the touchpad is held for five steps, the full-auto clip is recorded only once.
        Assert.Equal(new[] { pa.FullAutoAudioClips }, pa.AudioSource.Played);
    }

    [Fact]
    public void M7SBHammerProxyFollowsMagazineAndChamber()
    {
        GameObject root = Go("M7SB");
        // The rifle is built with an empty magazine. The proxy's x position marks the state: 0
        // with a round chambered, 2 once the chamber is cleared with the magazine still in, and 1
        // after the magazine is ejected.
        ClosedBoltWeapon w = Rifle(root, 0);
        var m7 = root.AddComponent<M7SBAnimController>();
        m7.Weapon = w;
        m7.Proxy = Go("Proxy", root).transform;
        root.SetActive(true);
        Steps(1);
        Assert.Equal(0f, m7.Proxy.localPosition.x);
        w.Chamber.SetRound(null, false);
        Steps(1);
        Assert.Equal(2f, m7.Proxy.localPosition.x);
        w.EjectMag(false);
        Steps(1);
        Assert.Equal(1f, m7.Proxy.localPosition.x);
    }

    [Fact]
    public void AnimationSwitchInspectsInSafeAndRestoresTheSelector()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        w.m_fireSelectorMode = 2;
        var sw = Add<AnimationSwitch>(root, "Inspect");
        sw.Weapon = w;
        sw.Animator = root.AddComponent<Animator>();
        root.SetActive(true);
        // A free hand is used here, because the switch is driven by direct interaction rather than
        // by a held weapon.
        FVRViveHand hand = Grab(null);
        sw.SimpleInteraction(hand);
        // The first interaction puts the selector on safe (0) and plays Insp_P1. The second
        // restores the earlier mode 2 and plays Insp_P2.
        Assert.Equal(0, w.m_fireSelectorMode);
        Assert.Equal("Insp_P1", sw.Animator.LastState);
        sw.SimpleInteraction(hand);
        Assert.Equal(2, w.m_fireSelectorMode);
        Assert.Equal("Insp_P2", sw.Animator.LastState);
        // The sound recorded last for the inspection has the pooled type ImpactBulletFlesh.
        Assert.Equal(FVRPooledAudioType.ImpactBulletFlesh, LastSound.Type);
    }
}
