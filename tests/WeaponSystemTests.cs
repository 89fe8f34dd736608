// The mode-switching weapon systems: Fate, Freedom, Destiny, Doom, Justice, Judgment and AK117.
using System.Linq;
using Dravirix;
using FistVR;
using UnityEngine;
using Xunit;

public class WeaponSystemTests : HostTest
{
    /// <summary>
    /// Builds a rifle with two rounds by default, and a Fate system with an alternate recoil
    /// profile, muzzle point, round class B, forward bolt speed 7 and a switch sound.
    /// </summary>
    private static FateWeaponSystem Fate(out ClosedBoltWeapon w, int rounds = 2)
    {
        GameObject root = Go("Rifle");
        w = Rifle(root, rounds);
        var fate = root.AddComponent<FateWeaponSystem>();
        fate.Weapon = w;
        fate.Animator = root.AddComponent<Animator>();
        fate.Base2AltAudio = Sound();
        fate.AltRecoil = new FVRFireArmRecoilProfile();
        fate.AltMuzzlePoint = Go("AltMuzzle", root).transform;
        fate.AltRoundClass = ClassB;
        fate.AltForwardSpeed = 7f;
        // Creates a ClassB round to go with AltRoundClass.
        Round(ClassB);
        root.SetActive(true);
        return fate;
    }

    [Fact]
    public void FateSwitchesToAltModeOnTouchpadLeftPress()
    {
        FateWeaponSystem fate = Fate(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        Steps(2);
        Touchpad(hand, Vector2.left);
        Steps(1);

        Assert.Equal("Base2Alt", fate.Animator.LastState);
        Assert.Same(fate.AltRecoil, w.RecoilProfile);
        Assert.Same(fate.AltMuzzlePoint, w.CurrentMuzzle);
        // Recoil, muzzle, bolt speed and sound all change in the same step as the press.
        Assert.Equal(7f, w.Bolt.Speed_Forward);
        Assert.Same(fate.Base2AltAudio, LastSound.Event);
        // The chambered round's class changes only one step after the press.
        Steps(1);
        Assert.Equal(ClassB, w.Chamber.m_round.RoundClass);
    }

    [Fact]
    public void FateSwitchesOncePerPressAndOnlyWithALiveRound()
    {
        FateWeaponSystem fate = Fate(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        Steps(2);
        Touchpad(hand, Vector2.left);
        Steps(10);
        // Holding the press for ten steps still plays Base2Alt only once, so a switch needs a new
        // press.
        Assert.Equal(new[] { "Base2Alt" }, fate.Animator.Played);

        Touchpad(hand, Vector2.left, false);
        Steps(1);
        // A press made while the chamber is spent does nothing.
        w.Chamber.IsSpent = true;
        Touchpad(hand, Vector2.left);
        Steps(1);
        Assert.Equal(new[] { "Base2Alt" }, fate.Animator.Played);

        // Once the chamber is live again, the press that is still held switches back on the next
        // step, playing Alt2Base.
        w.Chamber.IsSpent = false;
        Steps(1);
        Assert.Equal("Alt2Base", fate.Animator.LastState);
    }

    [Fact]
    public void FatePlaysTheEmptyReloadThenTheRefill()
    {
        // With no rounds in the magazine, the shot empties the rifle and Reload_P1 plays.
        // Inserting a five-round magazine then plays Reload_P2 and leaves the bolt at the rear.
        FateWeaponSystem fate = Fate(out ClosedBoltWeapon w, 0);
        Grab(w);
        Steps(1);
        Fire(w);
        Assert.Equal("Reload_P1", fate.Animator.LastState);

        w.EjectMag(false);
        w.LoadMag(Mag(5));
        Steps(1);
        Assert.Equal("Reload_P2", fate.Animator.LastState);
        Assert.Equal(ClosedBolt.BoltPos.Rear, w.Bolt.CurPos);
    }

    /// <summary>
    /// Builds a tube-fed shotgun with a ClassA round chambered and a three-round magazine. The
    /// Freedom system gets an alternate recoil profile, class B, two fore-end objects, a sight and
    /// an extra barrel.
    /// </summary>
    private static FreedomWeaponSystem Freedom(out TubeFedShotgun w)
    {
        GameObject root = Go("Shotgun");
        w = root.AddComponent<TubeFedShotgun>();
        w.Chamber = Add<FVRFireArmChamber>(root, "Chamber");
        w.Chamber.RoundType = Type1;
        w.Chamber.SetRound(Round(ClassA), false);
        w.Bolt = Add<TubeFedShotgunBolt>(root, "Bolt");
        w.Handle = Add<TubeFedShotgunHandle>(root, "Handle");
        w.LoadMag(Mag(3));
        var free = root.AddComponent<FreedomWeaponSystem>();
        free.Weapon = w;
        free.Animator = root.AddComponent<Animator>();
        free.AltRecoil = new FVRFireArmRecoilProfile();
        free.AltRoundClass = ClassB;
        free.ForeSG = Go("ForeSG", root);
        free.ForeSR = Go("ForeSR", root);
        free.SightSG = Go("SightSG", root);
        free.AdditionalBarrel = Go("Barrel", root);
        Round(ClassB);
        root.SetActive(true);
        return free;
    }

    [Fact]
    public void FreedomSwitchesPumpToAutomaticWithForeEndAndBarrelSwap()
    {
        FreedomWeaponSystem free = Freedom(out TubeFedShotgun w);
        FVRViveHand hand = Grab(w);
        Steps(2);
        Touchpad(hand, Vector2.left);
        Steps(1);

        // The switch to automatic turns slam fire off and locks the handle.
        Assert.Equal(TubeFedShotgun.ShotgunMode.Automatic, w.Mode);
        Assert.False(w.UsesSlamFireTrigger);
        Assert.True(w.Handle.IsLocked);
        Assert.Equal("Base2Alt", free.Animator.LastState);
        Assert.Same(free.AltRecoil, w.RecoilProfile);
        // The ForeSG fore end is hidden and ForeSR is shown, and the extra barrel is hidden.
        Assert.False(free.ForeSG.activeSelf);
        Assert.True(free.ForeSR.activeSelf);
        Assert.False(free.AdditionalBarrel.activeSelf);
        Steps(1);
        // As with Fate, the round class changes one step after the switch.
        Assert.Equal(ClassB, w.Chamber.m_round.RoundClass);
    }

    [Fact]
    public void FreedomWaitsForHandleForwardAndPlaysAutomaticFireOnce()
    {
        FreedomWeaponSystem free = Freedom(out TubeFedShotgun w);
        FVRViveHand hand = Grab(w);
        Steps(2);
        // With the handle at the rear, the press is held back, and the shotgun stays in pump mode
        // through three steps.
        w.Handle.CurPos = TubeFedShotgunHandle.BoltPos.Rear;
        Touchpad(hand, Vector2.left);
        Steps(3);
        Assert.Equal(TubeFedShotgun.ShotgunMode.PumpMode, w.Mode);

        // Moving the handle forward lets the pending switch to automatic happen on the next step.
        w.Handle.CurPos = TubeFedShotgunHandle.BoltPos.Forward;
        Steps(1);
        Assert.Equal(TubeFedShotgun.ShotgunMode.Automatic, w.Mode);

        Steps(1);
        w.Chamber.SetRound(null, false);
        // Clearing the chamber in automatic plays AltFire exactly once over three steps.
        Steps(3);
        Assert.Single(free.Animator.Played, "AltFire");

        // Run dry in automatic, go back to pump and refill: the sight comes back.
        Touchpad(hand, Vector2.left, false);
        // Emptying the magazine while in automatic hides the SG sight.
        w.Magazine.LoadedRounds.Clear();
        Steps(1);
        Assert.False(free.SightSG.activeSelf);
        // Switching back to pump and adding one round plays EmptyChamber and shows the sight
        // again.
        Touchpad(hand, Vector2.left, 2);
        w.Magazine.AddRound(ClassA, false, false);
        Steps(1);
        Assert.Equal("EmptyChamber", free.Animator.LastState);
        Assert.True(free.SightSG.activeSelf);
    }

    /// <summary>
    /// Builds a ten-round rifle. The Destiny system uses class B and a cost of three rounds per
    /// shot at selector position 1, and has a mag lid, a lever ring, a slap direction and a mag
    /// ejection point.
    /// </summary>
    private static DestinyWeaponSystem Destiny(out ClosedBoltWeapon w)
    {
        GameObject root = Go("Rifle");
        w = Rifle(root, 10);
        var destiny = root.AddComponent<DestinyWeaponSystem>();
        destiny.Weapon = w;
        destiny.Animator = root.AddComponent<Animator>();
        destiny.ModeChangeAudio2 = Sound();
        destiny.MaglidAudio1 = Sound();
        destiny.Recoil2 = new FVRFireArmRecoilProfile();
        destiny.MuzzlePoint2 = Go("Muzzle2", root).transform;
        destiny.RoundClass1 = ClassA;
        destiny.RoundClass2 = ClassB;
        destiny.FireSelectorPosition = 1;
        destiny.AmountToConsume = 3;
        destiny.Maglid = Go("Maglid", root);
        destiny.LeverRing = Go("LeverRing", root);
        destiny.slapdir = Go("SlapDir", root).transform;
        destiny.Point_MagEjection = Go("MagEjection", root).transform;
        Round(ClassB);
        root.SetActive(true);
        return destiny;
    }

    [Fact]
    public void DestinySwitchesModeAndUsesExtraAmmoInItsPosition()
    {
        DestinyWeaponSystem destiny = Destiny(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        w.m_fireSelectorMode = 1;
        Steps(2);
        // The switch is tried at selector position 1.
        Touchpad(hand, Vector2.left, 1);

        // The press plays animation2 and its sound, and moves the lever ring to z 1. It also
        // applies the second recoil profile and muzzle point and chambers a ClassB round.
        Assert.Equal("animation2", destiny.Animator.LastState);
        Assert.True(Played(destiny.ModeChangeAudio2));
        Assert.Equal(1f, destiny.LeverRing.transform.localPosition.z);
        Assert.Same(destiny.Recoil2, w.RecoilProfile);
        Assert.Same(destiny.MuzzlePoint2, w.CurrentMuzzle);
        Assert.Equal(ClassB, w.Chamber.m_round.RoundClass);

        Fire(w);
        // One shot takes three rounds from the magazine, from 10 down to 7, matching the
        // multiple-ammo selector test.
        Assert.Equal(7, w.Magazine.m_numRounds);
    }

    [Fact]
    public void DestinyOpensTheLidAndASlapEjectsTheMagazine()
    {
        DestinyWeaponSystem destiny = Destiny(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        Steps(1);
        FVRFireArmMagazine mag = w.Magazine;
        // A downward press opens the mag lid to z 1 and plays its sound.
        Touchpad(hand, Vector2.down, 2);
        Assert.Equal(1f, destiny.Maglid.transform.localPosition.z);
        Assert.True(Played(destiny.MaglidAudio1));

        // A slap along slapdir ejects the magazine, and it is recorded as the last ejected one.
        Slap(hand, destiny.slapdir);
        Steps(1);
        Assert.Null(w.Magazine);
        Assert.Same(mag, w.LastEjectedMag);
        // The ejection point's x follows the slap: −0.074 after the first slap, and +0.074 after a
        // slap with the opposite sign.
        Near(-0.074f, destiny.Point_MagEjection.localPosition.x);

        Slap(hand, destiny.slapdir, -2f);
        Steps(1);
        Near(0.074f, destiny.Point_MagEjection.localPosition.x);
    }

    /// <summary>
    /// Builds a ten-round rifle. The Doom system gets a two-mode secondary switch, a bipod with its
    /// trigger, magazine triggers, base and alt glow lines, a hinge with open and close sounds, an
    /// open-state particle system and a slap point.
    /// </summary>
    private static DoomWeaponSystem Doom(out ClosedBoltWeapon w)
    {
        GameObject root = Go("Doom");
        w = Rifle(root, 10);
        var doom = root.AddComponent<DoomWeaponSystem>();
        doom.Weapon = w;
        doom.Animator = root.AddComponent<Animator>();
        doom.Switch = Add<ClosedBoltSecondarySwitch>(root, "Switch");
        doom.Switch.Modes = new ClosedBoltWeapon.FireSelectorMode[2];
        doom.Bipod = Add<FVRFireArmBipod>(root, "Bipod");
        doom.BipodTrigger = Add<BoxCollider>(root);
        doom.MagGrabTrigger = Add<BoxCollider>(root);
        doom.MagInsertTrigger = Add<BoxCollider>(root);
        doom.AltRecoil = new FVRFireArmRecoilProfile();
        doom.AltMuzzlePoint = Go("AltMuzzle", root).transform;
        doom.BaseGlowingLineLeft = Go("BaseL", root);
        doom.BaseGlowingLineRight = Go("BaseR", root);
        doom.AltGlowingLineLeft = Go("AltL", root);
        doom.AltGlowingLineRight = Go("AltR", root);
        doom.Hinge = Go("Hinge", root).transform;
        doom.HingeOpenSound = Sound();
        doom.HingeCloseSound = Sound();
        doom.PSysPlayWhenOpen = Add<ParticleSystem>(root);
        doom.SlapPoint = Go("SlapPoint", root).transform;
        doom.BaseRoundClass = ClassA;
        root.SetActive(true);
        return doom;
    }

    [Fact]
    public void DoomHingeOpensWithSoundAndParticlesAndASlapLatchesIt()
    {
        DoomWeaponSystem doom = Doom(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        Steps(1);
        // Holding the touchpad down and then running 30 steps opens the hinge to 66 degrees.
        Touchpad(hand, Vector2.down, 12);
        Steps(30);

        Assert.Equal(Flaregun.HingeState.Open, doom.m_hingeState);
        Near(66f, doom.Hinge.localEulerAngles.x);
        Assert.True(Played(doom.HingeOpenSound));
        // In the open state the particles play, the magazine insert trigger is enabled and the
        // hammer is not cocked.
        Assert.True(doom.PSysPlayWhenOpen.isPlaying);
        Assert.True(doom.MagInsertTrigger.enabled);
        Assert.False(w.m_isHammerCocked);

        // A slap at the slap point closes the hinge. The other hand's velocity is then zeroed
        // before the hinge is given 30 steps to finish.
        Slap(hand, doom.SlapPoint);
        Steps(1);
        hand.OtherHand.Input.VelLinearWorld = Vector3.zero;
        Steps(30);
        // Once latched, the hinge is back at 0 degrees, the close sound has played, the particles
        // have stopped, the insert trigger is off and the hammer is cocked again.
        Assert.Equal(Flaregun.HingeState.Latched, doom.m_hingeState);
        Near(0f, doom.Hinge.localEulerAngles.x);
        Assert.True(Played(doom.HingeCloseSound));
        Assert.False(doom.PSysPlayWhenOpen.isPlaying);
        Assert.False(doom.MagInsertTrigger.enabled);
        Assert.True(w.m_isHammerCocked);
    }

    [Fact]
    public void DoomOpenHingeLatchesOnASwingAndEjectsOnTheOtherSwing()
    {
        DoomWeaponSystem doom = Doom(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        doom.m_hingeState = Flaregun.HingeState.Open;
        // The hinge starts open. A swing at −4 on x ejects the magazine and leaves the hinge open.
        hand.Input.VelLinearWorld = new Vector3(-4f, 0f, 0f);
        Steps(1);
        Assert.Null(w.Magazine);
        Assert.Equal(Flaregun.HingeState.Open, doom.m_hingeState);

        // A swing the other way, at +4 on x, starts closing the hinge.
        hand.Input.VelLinearWorld = new Vector3(4f, 0f, 0f);
        Steps(1);
        Assert.Equal(Flaregun.HingeState.Closing, doom.m_hingeState);
    }

    [Fact]
    public void DoomModeSwitchSwapsLinesAndBipodAndAltFireUsesExtraRounds()
    {
        DoomWeaponSystem doom = Doom(out ClosedBoltWeapon w);
        FVRViveHand hand = Grab(w);
        Steps(1);
        Touchpad(hand, Vector2.left, 2);

        // Switching to the alt mode moves the switch to index 1, plays Base2Alt and uses the
        // alternate muzzle.
        Assert.Equal(1, doom.Switch.CurModeIndex);
        Assert.Equal("Base2Alt", doom.Animator.LastState);
        Assert.Same(doom.AltMuzzlePoint, w.CurrentMuzzle);
        // The alt glow lines show, the base ones hide, and the bipod trigger is enabled.
        Assert.True(doom.AltGlowingLineLeft.activeSelf);
        Assert.False(doom.BaseGlowingLineRight.activeSelf);
        Assert.True(doom.BipodTrigger.enabled);

        Fire(w);
        Assert.Contains("AltFire", doom.Animator.Played);
        // One alt shot takes five rounds from the ten-round magazine.
        Assert.Equal(5, w.Magazine.m_numRounds);

        // Switching back to base while the bipod is expanded folds the bipod, disables its trigger
        // and brings back the base glow lines.
        doom.Bipod.m_isBipodExpanded = true;
        Touchpad(hand, Vector2.left);
        Steps(1);
        Assert.Equal(0, doom.Switch.CurModeIndex);
        Assert.False(doom.Bipod.m_isBipodExpanded);
        Assert.False(doom.BipodTrigger.enabled);
        Assert.True(doom.BaseGlowingLineLeft.activeSelf);
    }

    /// <summary>
    /// Builds a rifle whose selector has only a Single mode, and a secondary switch with FullAuto
    /// then Single. The pump runs between a forward point at z 0.1 and a rear point.
    /// </summary>
    private static JusticePumpFore Justice(out ClosedBoltWeapon w)
    {
        GameObject root = Go("Justice");
        w = Rifle(root);
        w.FireSelector_Modes = new[] { new ClosedBoltWeapon.FireSelectorMode { ModeType = ClosedBoltWeapon.FireSelectorModeType.Single } };
        var sw = Add<ClosedBoltSecondarySwitch>(root, "Switch");
        sw.Modes = new[]
        {
            new ClosedBoltWeapon.FireSelectorMode { ModeType = ClosedBoltWeapon.FireSelectorModeType.FullAuto },
            new ClosedBoltWeapon.FireSelectorMode { ModeType = ClosedBoltWeapon.FireSelectorModeType.Single },
        };
        var pump = Add<JusticePumpFore>(root, "Pump");
        pump.Weapon = w;
        pump.Switch = sw;
        pump.Animator = root.AddComponent<Animator>();
        pump.PumpHolder = Go("PumpHolder", root).transform;
        pump.Point_Forward = Go("Forward", root).transform;
        pump.Point_Forward.localPosition = new Vector3(0f, 0f, 0.1f);
        pump.Point_Rearward = Go("Rearward", root).transform;
        pump.AltAudioSet = new FVRFirearmAudioSet();
        pump.AltRecoil = new FVRFireArmRecoilProfile();
        // The base round type is Type1 and the alternate type is 2. A round of the alternate type
        // is created to go with it.
        pump.BaseRoundType = Type1;
        pump.AltRoundType = (FireArmRoundType)2;
        Round(ClassA, pump.AltRoundType);
        root.SetActive(true);
        return pump;
    }

    /// <summary>Opens the pump, slides it forward and back: the pump then waits to transform.</summary>
    private static FVRViveHand PumpForwardAndBack(JusticePumpFore pump)
    {
        FVRViveHand hand = Grab(pump, false);
        Touchpad(hand, Vector2.up, 1, 0.01f);
        // The hand moves to the forward point and then to the rear point, with five steps at each.
        hand.Input.Pos = pump.Point_Forward.position;
        Steps(5, 0.01f);
        hand.Input.Pos = pump.Point_Rearward.position;
        Steps(5, 0.01f);
        return hand;
    }

    [Fact]
    public void JusticePumpTransformsToTheOtherModeAndRoundType()
    {
        JusticePumpFore pump = Justice(out ClosedBoltWeapon w);
        FVRViveHand hand = PumpForwardAndBack(pump);
        // After one cycle of the pump, Base2AltPre and then BaseInsp have played. The
        // transformation waits for a confirming press.
        Assert.Equal(new[] { "Base2AltPre", "BaseInsp" }, pump.Animator.Played);

        // A further upward press confirms the transformation. It moves the switch to index 1,
        // plays Base2AltPost and applies the alternate audio set and recoil.
        Touchpad(hand, Vector2.up, 2, 0.01f);
        Assert.Equal(1, pump.Switch.CurModeIndex);
        Assert.Equal("Base2AltPost", pump.Animator.LastState);
        Assert.Same(pump.AltAudioSet, w.AudioClipSet);
        Assert.Same(pump.AltRecoil, w.RecoilProfile);
        // After the transformation the bolt has no reciprocating barrel, the hammer is cocked, and
        // the chambered round has the alternate type.
        Assert.False(w.Bolt.HasReciprocatingBarrel);
        Assert.True(w.m_isHammerCocked);
        Assert.Equal(pump.AltRoundType, w.Chamber.m_round.RoundType);
    }

    [Fact]
    public void JusticePumpTransformIsCancelledByTouchpadDown()
    {
        JusticePumpFore pump = Justice(out ClosedBoltWeapon w);
        FVRViveHand hand = PumpForwardAndBack(pump);
        // A downward press instead cancels the transformation. The switch stays at index 0 and
        // Alt2BasePost plays.
        Touchpad(hand, Vector2.down);
        Steps(1, 0.01f);

        Assert.Equal(0, pump.Switch.CurModeIndex);
        Assert.Equal("Alt2BasePost", pump.Animator.LastState);
        // After a cancel the hammer is still cocked and the chambered round keeps Type1.
        Assert.True(w.m_isHammerCocked);
        Assert.Equal(Type1, w.Chamber.m_round.RoundType);
    }

    /// <summary>
    /// Builds an open-bolt pistol with the bolt at the rear, one secondary magazine slot and a
    /// five-round magazine. The Judgment system gets two gun halves, magazine locations and
    /// triggers, and a grip for splitting back. Dock and Fore trigger objects are added too, and
    /// the name keeps the two pistols apart.
    /// </summary>
    private static JudgmentWeaponSystem Judgment(string name)
    {
        GameObject root = Go(name);
        var w = root.AddComponent<OpenBoltReceiver>();
        w.Chamber = Add<FVRFireArmChamber>(root, "Chamber");
        w.Bolt = Add<OpenBoltReceiverBolt>(root, "Bolt");
        w.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Rear;
        w.SecondaryMagazineSlots = new[] { new SecondaryMagazineSlot() };
        w.LoadMag(Mag(5));
        var j = root.AddComponent<JudgmentWeaponSystem>();
        j.Weapon = w;
        j.Animator = root.AddComponent<Animator>();
        j.AltSecondMuzzlePoint = Go("AltSecondMuzzle", root).transform;
        j.Alt2BaseGrip = Add<FVRInteractiveObject>(root, "Alt2BaseGrip");
        j.AltGripCollider = Add<BoxCollider>(root);
        j.GunLeft = Go("GunLeft", root);
        j.GunRight = Go("GunRight", root);
        j.MagazineHolder = Go("MagazineHolder", root);
        j.MagazineGrabTrigger = Add<BoxCollider>(root);
        j.SecondaryMagazineTriggerWell = Add<CapsuleCollider>(root);
        j.MainGunMagazineLocation = Go("MainMagLocation", root);
        j.ForeGunMagazineLocation = Go("ForeMagLocation", root);
        Add<JudgmentTriggerMain>(root, "Dock");
        Add<JudgmentTriggerFore>(root, "Fore");
        root.SetActive(true);
        return j;
    }

    /// <summary>
    /// The right hand holds the main pistol and the left hand holds the fore pistol. Both press
    /// left in the same step, and both then release.
    /// </summary>
    private static void Merge(JudgmentWeaponSystem main, JudgmentWeaponSystem fore, out FVRViveHand right, out FVRViveHand left)
    {
        right = Grab(main.Weapon);
        left = Grab(fore.Weapon, false);
        Steps(1);
        Touchpad(right, Vector2.left);
        Touchpad(left, Vector2.left);
        Steps(1);
        Touchpad(right, Vector2.left, false);
        Touchpad(left, Vector2.left, false);
        Steps(1);
    }

    [Fact]
    public void JudgmentPistolsMergeIntoOneTwoGunWeaponAndSplitAgain()
    {
        JudgmentWeaponSystem main = Judgment("Main"), fore = Judgment("Fore");
        FVRFireArmMagazine foreMag = fore.Weapon.Magazine;
        Merge(main, fore, out FVRViveHand right, out FVRViveHand left);

        Assert.Equal(JudgmentWeaponSystem.ModeAlt, main.CurrentMode);
        Assert.Equal("Base2AltP2", main.Animator.LastState);
        // The fore pistol's magazine moves into the main pistol's secondary slot.
        Assert.Same(foreMag, main.Weapon.SecondaryMagazineSlots[0].Magazine);
        // The fore pistol is deactivated and leaves the left hand. The merged weapon shows both
        // guns and has an active shoulder stock.
        Assert.False(fore.gameObject.activeSelf);
        Assert.Null(left.CurrentInteractable);
        Assert.True(main.GunLeft.activeSelf && main.GunRight.activeSelf);
        Assert.True(main.Weapon.HasActiveShoulderStock);

        // Pressing left again starts the split with Alt2BaseP1. The split finishes once the left
        // hand takes Alt2BaseGrip.
        Touchpad(right, Vector2.left, 1);
        Assert.Equal("Alt2BaseP1", main.Animator.LastState);
        left.ForceSetInteractable(main.Alt2BaseGrip);
        Steps(1);

        Assert.Equal(JudgmentWeaponSystem.ModeBase, main.CurrentMode);
        // After the split the fore pistol is active again and back in the left hand, with its
        // magazine. The secondary slot is empty and Alt2BaseP2 plays on the fore pistol.
        Assert.True(fore.gameObject.activeSelf);
        Assert.Same(fore.Weapon, left.CurrentInteractable);
        Assert.Same(foreMag, fore.Weapon.Magazine);
        Assert.Null(main.Weapon.SecondaryMagazineSlots[0].Magazine);
        Assert.Equal("Alt2BaseP2", fore.Animator.LastState);
    }

    [Fact]
    public void JudgmentAltModeFiresTheSecondaryMagazinesRound()
    {
        JudgmentWeaponSystem main = Judgment("Main"), fore = Judgment("Fore");
        FVRFireArmRound round = Round(ClassA);
        // The round is set to three projectiles with a muzzle velocity of 300 before the merge, so
        // the alt shot can be checked by its projectiles.
        round.NumProjectiles = 3;
        round.BallisticProjectilePrefab = Go("Pellet");
        round.BallisticProjectilePrefab.AddComponent<BallisticProjectile>().MuzzleVelocityBase = 300f;
        Merge(main, fore, out FVRViveHand right, out FVRViveHand left);

        // Firing the merged weapon uses the secondary magazine. That magazine drops from 5 to 4,
        // three projectiles are fired by the main weapon at 300, and AltFire plays.
        GM.CurrentSceneSettings.OnShotFired(main.Weapon);
        Steps(1);
        Assert.Equal(4, main.Weapon.SecondaryMagazineSlots[0].Magazine.m_numRounds);
        var fired = EngineLoop.Components.OfType<BallisticProjectile>().Where(p => p.FiredBy == main.Weapon).ToList();
        Assert.Equal(3, fired.Count);
        Assert.All(fired, p => Assert.Equal(300f, p.FiredVelocity));
        Assert.Equal("AltFire", main.Animator.LastState);
    }

    [Fact]
    public void JudgmentBasePistolPlaysHandedReloadAndFire()
    {
        JudgmentWeaponSystem main = Judgment("Main");
        // The pistol is grabbed with false, as the left hand is in Merge, and the animations use
        // the L variants.
        Grab(main.Weapon, false);
        // An empty magazine with the bolt forward starts the left-handed reload. Its first phase
        // shows GunLeft and hides GunRight.
        main.Weapon.Magazine.LoadedRounds.Clear();
        main.Weapon.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Forward;
        Steps(1);
        Assert.Equal("BaseReloadLP1", main.Animator.LastState);
        Assert.True(main.GunLeft.activeSelf);
        Assert.False(main.GunRight.activeSelf);

        // Adding a round plays the second reload phase and puts the bolt back at the rear.
        main.Weapon.Magazine.AddRound(ClassA, false, false);
        Steps(1);
        Assert.Equal("BaseReloadLP2", main.Animator.LastState);
        Assert.Equal(OpenBoltReceiverBolt.BoltPos.Rear, main.Weapon.Bolt.CurPos);

        // The shot event then plays the left-handed fire animation.
        GM.CurrentSceneSettings.OnShotFired(main.Weapon);
        Steps(1);
        Assert.Equal("BaseFireL", main.Animator.LastState);
    }

    /// <summary>
    /// Builds a rifle with the selector at mode 1. The AK117 controller gets a magazine model
    /// object, and both first-phase reload clips are one shared 0.05 clip.
    /// </summary>
    private static AK117LavaAnimController AK117(out ClosedBoltWeapon w, int rounds)
    {
        GameObject root = Go("AK117");
        w = Rifle(root, rounds);
        w.m_fireSelectorMode = 1;
        var ak = root.AddComponent<AK117LavaAnimController>();
        ak.Weapon = w;
        ak.Animator = root.AddComponent<Animator>();
        ak.AudioSource = root.AddComponent<AudioSource>();
        ak.Magazine = Go("MagazineModel", root);
        ak.Reload_P1_Clip = ak.Reload_Empty_P1_Clip = Clip(0.05f);
        root.SetActive(true);
        return ak;
    }

    [Fact]
    public void AK117PlaysFireThenTheEmptyReloadHidingTheMagazine()
    {
        AK117LavaAnimController ak = AK117(out ClosedBoltWeapon w, 1);
        Grab(w);
        Steps(1);
        // Holding the rifle for one step plays nothing and leaves the bolt forward.
        Assert.Empty(ak.Animator.Played);
        Assert.Equal(ClosedBolt.BoltPos.Forward, w.Bolt.CurPos);
        Fire(w);
        Assert.Contains("Fire", ak.Animator.Played);

        // The second shot on the one-round rifle plays Reload_Empty_P1. It also turns UsesClips
        // on, hides the magazine model and plays the empty-reload clip.
        Fire(w);
        Assert.Equal("Reload_Empty_P1", ak.Animator.LastState);
        Assert.True(w.UsesClips);
        Assert.False(ak.Magazine.activeSelf);
        Assert.Same(ak.Reload_Empty_P1_Clip, ak.AudioSource.Played.Last());

        // Adding one round plays Reload_Empty_P2, turns UsesClips off, shows the magazine again
        // and puts the bolt at the rear.
        w.Magazine.AddRound(ClassA, false, false);
        Steps(1);
        Assert.Equal("Reload_Empty_P2", ak.Animator.LastState);
        Assert.False(w.UsesClips);
        Assert.True(ak.Magazine.activeSelf);
        Assert.Equal(ClosedBolt.BoltPos.Rear, w.Bolt.CurPos);
    }

    [Fact]
    public void AK117TacticalReloadWaitsForItsSoundAndEndsWhenTheMagazineIsFull()
    {
        AK117LavaAnimController ak = AK117(out ClosedBoltWeapon w, 3);
        FVRViveHand hand = Grab(w);
        // A downward press starts the tactical reload. Reload_P1 plays once over two steps and the
        // magazine model is hidden.
        Touchpad(hand, Vector2.down);
        Steps(2);
        Assert.Single(ak.Animator.Played, "Reload_P1");
        Assert.Equal("Reload_P1", ak.Animator.LastState);
        Assert.False(ak.Magazine.activeSelf);

        while (!w.Magazine.IsFull()) w.Magazine.AddRound(ClassA, false, false);
        // Once the magazine is full and the press is released, Reload_P2 plays and the magazine
        // model shows again.
        Touchpad(hand, Vector2.down, false);
        Steps(1);
        Assert.Equal("Reload_P2", ak.Animator.LastState);
        Assert.True(ak.Magazine.activeSelf);

        // At selector mode 0, with UsesClips forced on, the next step turns UsesClips off again.
        w.m_fireSelectorMode = 0;
        w.UsesClips = true;
        Steps(1);
        Assert.False(w.UsesClips);
    }
}
