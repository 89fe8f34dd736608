// Parts and helpers: the break latch lock, angle display, fuse magazine, hand proximity, multiple
// muzzles, transform-driven audio, the shotgun speedloader, the plane collider, the fuel needle and
// the hopper.
using System.Linq;
using Dravirix;
using FistVR;
using H3VRUtils.Vehicles;
using ModularWorkshop;
using OpenScripts2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartTests : HostTest
{
    /// <summary>
    /// Both cases apply the same 20 degree tilt and upward velocity 1; only whether the break
    /// action is latched differs.
    /// </summary>
    [Fact]
    public void BreakActionLatchLockHoldsTheFrontHalfWhileLatchedOnly()
    {
        GameObject root = Go("Shotgun");
        var latch = root.AddComponent<BreakActionLatchLock>();
        latch.BreakAction = root.AddComponent<BreakActionAlt>();
        latch.BreakAction.Hinge = Add<HingeJoint>(root, "Front");
        latch.BreakAction._isLatched = true;
        // The Rigidbody sits on the hinge's object, so that object's transform is the front half
        // the latch holds.
        var body = latch.BreakAction.Hinge.gameObject.AddComponent<Rigidbody>();
        Transform front = body.transform;
        // The front half rests at z 0.3 with no rotation, which is the pose the test expects back
        // while latched.
        front.localPosition = new Vector3(0f, 0f, 0.3f);
        root.SetActive(true);
        Steps(1);
        // The nudge moves it up 0.01, tilts it 20 degrees and sets velocity 1, all of which one
        // latched frame undoes.
        front.localPosition = new Vector3(0f, 0.01f, 0.3f);
        front.localEulerAngles = new Vector3(20f, 0f, 0f);
        body.velocity = Vector3.up;
        Steps(1);
        Assert.Equal(0.3f, front.localPosition.z);
        Assert.Equal(0f, front.localPosition.y);
        Near(0f, Quaternion.Angle(front.localRotation, Quaternion.identity));
        Assert.Equal(0f, body.velocity.magnitude);

        // Unlatched, the same tilt and velocity survive a frame: x stays 20 and the speed stays 1.
        latch.BreakAction._isLatched = false;
        front.localEulerAngles = new Vector3(20f, 0f, 0f);
        body.velocity = Vector3.up;
        Steps(1);
        Near(20f, front.localEulerAngles.x);
        Assert.Equal(1f, body.velocity.magnitude);
    }

    /// <summary>
    /// With no break action set, IsLatched is read from the hinge: its limits as created count as
    /// latched, and a max of 45 degrees counts as open with no frame in between.
    /// </summary>
    [Fact]
    public void BreakActionLatchLockFallsBackToTheHingeLimits()
    {
        GameObject root = Go("Shotgun");
        var latch = root.AddComponent<BreakActionLatchLock>();
        latch.Hinge = Add<HingeJoint>(root, "Front");
        root.SetActive(true);
        Assert.True(latch.IsLatched);
        latch.Hinge.limits = new JointLimits { max = 45f };
        Assert.False(latch.IsLatched);
    }

    [Fact]
    public void DispAngleWritesTheBaseTiltIntoTheText()
    {
        GameObject root = Go("Display");
        var disp = root.AddComponent<DispAngle>();
        disp.Base = Go("Base", root).transform;
        disp.DispText = root.AddComponent<Text>();
        root.SetActive(true);
        // A z of -30 shows as 30, the size of the tilt without its sign.
        disp.Base.localEulerAngles = new Vector3(0f, 0f, -30f);
        Steps(1);
        Assert.Equal("30", disp.DispText.text);
        // In the XZ mode an x of 45 with a z of 10 shows 45, so the z tilt does not change the
        // number here.
        disp.UseXZAngle = true;
        disp.Base.localEulerAngles = new Vector3(45f, 0f, 10f);
        Steps(1);
        Assert.Equal("45", disp.DispText.text);
    }

    private static DoomMagazine FuseMagazine(out ClosedBoltSecondarySwitch sw)
    {
        GameObject root = Go("Doom");
        ClosedBoltWeapon w = Rifle(root);
        sw = Add<ClosedBoltSecondarySwitch>(root, "Switch");
        // The rifle's loaded magazine is ejected and an empty one of capacity 5 takes its place.
        w.EjectMag(false);
        FVRFireArmMagazine mag = Mag(0, 5);
        w.LoadMag(mag);
        var doomMag = mag.gameObject.AddComponent<DoomMagazine>();
        doomMag.Magazine = mag;
        // Refills come as ClassB, one every 0.1 s, so they differ from the ClassA rounds Mag
        // makes.
        doomMag.AmmoClass = ClassB;
        doomMag.DelayBetweenRounds = 0.1f;
        doomMag.Fuse = Add<FVRInteractiveObject>(mag.gameObject, "Fuse");
        // The fuse floats without gravity while attached; the eject test checks gravity comes on.
        doomMag.Fuse.gameObject.AddComponent<Rigidbody>().useGravity = false;
        Add<FirearmHeatingEffect>(doomMag.Fuse.gameObject, "Heat");
        // The fuse's collider starts disabled, and the eject test expects it enabled once the fuse
        // is thrown off.
        Add<BoxCollider>(doomMag.Fuse.gameObject).enabled = false;
        doomMag.FuseAttachPos = Go("Attach", mag.gameObject).transform;
        // With the roots at the origin, the attach point sits at world y 0.1 and the eject point
        // at y 0.3, the values the tests read back.
        doomMag.FuseAttachPos.localPosition = new Vector3(0f, 0.1f, 0f);
        doomMag.FuseEjectPos = Go("Eject", mag.gameObject).transform;
        doomMag.FuseEjectPos.localPosition = new Vector3(0f, 0.3f, 0f);
        root.SetActive(true);
        // The magazine is its own root from Mag, built inactive, so it is activated apart from the
        // rifle.
        mag.gameObject.SetActive(true);
        return doomMag;
    }

    [Fact]
    public void DoomMagazineRefillsOverTimeAndSetsHeatPerShotByMode()
    {
        DoomMagazine doomMag = FuseMagazine(out ClosedBoltSecondarySwitch sw);
        var heat = doomMag.Fuse.GetComponentInChildren<FirearmHeatingEffect>();
        // A single 0.05 s frame already adds a round, before the 0.1 s delay has run out.
        Steps(1, 0.05f);
        Assert.Equal(1, doomMag.Magazine.m_numRounds);
        // Twenty more frames are one second, ample for the four rounds left at 0.1 s each, and the
        // last slot holds ClassB.
        Steps(20, 0.05f);
        Assert.True(doomMag.Magazine.IsFull());
        Assert.Equal(ClassB, doomMag.Magazine.LoadedRounds[4].LR_Class);
        Assert.Same(doomMag.Magazine.FireArm, heat.FireArm);
        // Mode 0 gives 0.04 heat per shot; switching to mode 1 gives 0.2 on the next frame.
        Assert.Equal(0.04f, heat.HeatPerShot);
        // The fuse is held at the attach point's y of 0.1, checked to four decimals.
        Assert.Equal(0.1f, doomMag.Fuse.transform.position.y, 4);
        sw.CurModeIndex = 1;
        Steps(1, 0.05f);
        Assert.Equal(0.2f, heat.HeatPerShot);
    }

    [Fact]
    public void DoomMagazineEjectsTheFuseWhenEmptiedFasterThanItRefills()
    {
        DoomMagazine doomMag = FuseMagazine(out ClosedBoltSecondarySwitch sw);
        FVRInteractiveObject fuse = doomMag.Fuse;
        // One frame puts a round in; taking it out empties the magazine, and the next 0.02 s frame
        // comes before another 0.1 s refill.
        Steps(1, 0.05f);
        doomMag.Magazine.RemoveRound();
        Steps(1, 0.02f);

        // On ejection the fuse field is cleared and the fuse is unparented, moved to y 0.3, given
        // gravity, velocity -3 on x, its collider, a KillAfter of 5 s and pooled sound type 10,
        // while the capacity drops to 0.
        Assert.Null(doomMag.Fuse);
        Assert.Null(fuse.transform.parent);
        Assert.Equal(0.3f, fuse.transform.position.y, 4);
        Assert.True(fuse.GetComponent<Rigidbody>().useGravity);
        Assert.Equal(-3f, fuse.GetComponent<Rigidbody>().velocity.x, 4);
        Assert.True(fuse.GetComponentInChildren<BoxCollider>(true).enabled);
        Assert.Equal(5f, fuse.GetComponent<KillAfter>().DieTime);
        Assert.Equal((FVRPooledAudioType)10, LastSound.Type);
        Assert.Equal(0, doomMag.Magazine.m_capacity);
        // Half a second later the magazine is still empty, so no refills come once the fuse is
        // gone.
        Steps(10, 0.05f);
        Assert.Equal(0, doomMag.Magazine.m_numRounds);
    }

    private static HandProximityAnimator Proximity(out Collider[] hands)
    {
        GameObject root = Go("Panel");
        // The panel is on layer 23; the test uses the two colliders on layer 9 as hands and the
        // one on 15 as head or body.
        root.layer = 23;
        var hpa = root.AddComponent<HandProximityAnimator>();
        hpa.HandEnter_Node = "Open";
        hpa.HandExit_Node = "Close";
        hpa.HeadOrBodyEnter_Node = "Wake";
        hpa.EnterAudio = Sound();
        root.AddComponent<Animator>();
        root.SetActive(true);
        hands = new[] { 9, 9, 15 }.Select(layer => { var go = new GameObject("Collider"); go.layer = layer; return go.AddComponent<Collider>(); }).ToArray();
        return hpa;
    }

    [Fact]
    public void HandProximityAnimatesWhenTheFirstHandEntersAndTheLastLeaves()
    {
        HandProximityAnimator hpa = Proximity(out Collider[] c);
        // Two hands enter and one leaves: only one Open plays, so the second entry plays nothing
        // and no Close comes while a hand is still inside.
        hpa.gameObject.SendMessage("OnTriggerEnter", c[0]);
        hpa.gameObject.SendMessage("OnTriggerEnter", c[1]);
        hpa.gameObject.SendMessage("OnTriggerExit", c[0]);
        Assert.Equal(new[] { "Open" }, hpa.Animator.Played);
        Assert.Equal(FVRPooledAudioType.UIChirp, LastSound.Type);
        // Close plays only when the last hand leaves.
        hpa.gameObject.SendMessage("OnTriggerExit", c[1]);
        Assert.Equal(new[] { "Open", "Close" }, hpa.Animator.Played);
    }

    [Fact]
    public void HandProximityIgnoresTheBodyUnlessAskedAndForgetsHandsWhenDisabled()
    {
        HandProximityAnimator hpa = Proximity(out Collider[] c);
        // The body collider is ignored while LookForHeadOrBody is off, and plays Wake once it is
        // on.
        hpa.gameObject.SendMessage("OnTriggerEnter", c[2]);
        Assert.Empty(hpa.Animator.Played);
        hpa.LookForHeadOrBody = true;
        hpa.gameObject.SendMessage("OnTriggerEnter", c[2]);
        Assert.Equal("Wake", hpa.Animator.LastState);

        // A hand enters, the panel is disabled and enabled, and another hand enters; a second Open
        // proves the count of hands inside was reset, else this would only be a second hand and
        // play nothing.
        hpa.gameObject.SendMessage("OnTriggerEnter", c[0]);
        hpa.gameObject.SetActive(false);
        hpa.gameObject.SetActive(true);
        hpa.gameObject.SendMessage("OnTriggerEnter", c[1]);
        Assert.Equal(2, hpa.Animator.Played.Count(s => s == "Open"));
    }

    [Fact]
    public void MultipleMuzzleFiresEachProjectileOfTheRoundFromEveryMuzzlePoint()
    {
        GameObject root = Go("Shotgun");
        ClosedBoltWeapon w = Rifle(root);
        // The chamber is listed in FChambers so the shot can find the round it fires.
        w.FChambers.Add(w.Chamber);
        w.CurrentMuzzle = Go("Muzzle", root).transform;
        FVRFireArmRound round = Round(ClassA);
        round.NumProjectiles = 2;
        round.BallisticProjectilePrefab = Go("Pellet");
        round.BallisticProjectilePrefab.AddComponent<BallisticProjectile>().MuzzleVelocityBase = 400f;
        var mm = root.AddComponent<MultipleMuzzle>();
        mm.FireArm = w;
        // Three muzzle points times the round's two projectiles give the six projectiles expected.
        mm.MuzzlePoints = new[] { Go("A", root).transform, Go("B", root).transform, Go("C", root).transform };
        root.SetActive(true);

        // A shot from another rifle spawns no projectile with a shooter, so only the linked
        // firearm's shots are handled.
        GM.CurrentSceneSettings.OnShotFired(Rifle(Go("Other")));
        Assert.DoesNotContain(EngineLoop.Components.OfType<BallisticProjectile>(), p => p.FiredBy != null);
        GM.CurrentSceneSettings.OnShotFired(w);
        var fired = EngineLoop.Components.OfType<BallisticProjectile>().Where(p => p.FiredBy == w).ToList();
        Assert.Equal(6, fired.Count);
        // Each projectile takes the prefab's base velocity of 400.
        Assert.All(fired, p => Assert.Equal(400f, p.FiredVelocity));
    }

    [Fact]
    public void PlayAudioWhenTransformPlaysEachEndsClipOnArrivalAndRearmsTheOther()
    {
        GameObject root = Go("Lever");
        var pat = root.AddComponent<PlayAudioWhenTransform>();
        pat.ObservedObject = Go("Handle", root);
        pat.DirectionOfObservation = PlayAudioWhenTransform.dirtype.y;
        pat.StopOfObservation = 1f;
        // Each clip is 0.01 s, ten samples at 1000 Hz, so each has ended within a frame of 0.02 s.
        pat.AudioClipsStartOfObservation = Clip(0.01f);
        pat.AudioClipsStopOfObservation = Clip(0.01f);
        pat.AudioSource = root.AddComponent<AudioSource>();
        root.SetActive(true);
        // The handle rests at 0, goes through 0.5 to the stop at 1 and back to 0, two frames each;
        // the expected list is one clip per arrival at an end and none for 0.5.
        Steps(2);
        pat.ObservedObject.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        Steps(2);
        pat.ObservedObject.transform.localPosition = new Vector3(0f, 1f, 0f);
        Steps(2);
        pat.ObservedObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        Steps(2);
        AudioClip start = pat.AudioClipsStartOfObservation, stop = pat.AudioClipsStopOfObservation;
        Assert.Equal(new[] { start, stop, start }, pat.AudioSource.Played);
    }

    private static UniversalShotgunSpeedloader Speedloader<T>(int clipRounds, int tubeRounds, FireArmRoundType clipType, out FVRFireArmMagazine tube) where T : FVRFireArm, new()
    {
        GameObject gun = Go("Gun");
        gun.AddComponent<T>().RoundType = Type1;
        // The tube is an integrated magazine of capacity 4, loaded into a gun of type T.
        tube = Mag(tubeRounds, 4);
        tube.IsIntegrated = true;
        gun.GetComponent<T>().LoadMag(tube);
        Collider trigger = Add<Collider>(gun, "ReloadTrigger");
        // The tagged trigger points at the tube, and the clip is sent OnTriggerEnter with it
        // directly, as contact would.
        trigger.gameObject.tag = "FVRFireArmMagazineReloadTrigger";
        trigger.gameObject.AddComponent<FVRFireArmMagazineReloadTrigger>().Magazine = tube;
        gun.SetActive(true);

        GameObject clipGo = Go("Clip");
        var loader = clipGo.AddComponent<UniversalShotgunSpeedloader>();
        loader.Clip = clipGo.AddComponent<FVRFireArmClip>();
        loader.Clip.RoundType = clipType;
        loader.Clip.LoadFromClipToMag = Sound();
        // Clip rounds are ClassB so loaded shells can be told from the tube's ClassA.
        for (int i = 0; i < clipRounds; i++) loader.Clip.LoadedRounds.Add(new FVRLoadedRound { LR_Class = ClassB });
        clipGo.SetActive(true);
        Grab(loader.Clip);
        clipGo.SendMessage("OnTriggerEnter", trigger);
        return loader;
    }

    [Fact]
    public void SpeedloaderLoadsShellsOneByOneAndStopsAtAFullTube()
    {
        UniversalShotgunSpeedloader loader = Speedloader<TubeFedShotgun>(5, 1, Type1, out FVRFireArmMagazine tube);
        // Entering the trigger loads a shell at once, 1 to 2; two frames of 0.05 s load the next,
        // 2 to 3.
        Assert.Equal(2, tube.m_numRounds);
        Steps(2, 0.05f);
        Assert.Equal(3, tube.m_numRounds);
        // Ten more frames fill the tube to 4 and stop there, leaving 5 - 3 = 2 in the clip and
        // three load sounds, one per shell.
        Steps(10, 0.05f);
        Assert.Equal(4, tube.m_numRounds);
        Assert.Equal(2, loader.Clip.LoadedRounds.Count);
        Assert.Equal(ClassB, tube.LoadedRounds[3].LR_Class);
        Assert.Equal(3, SM.Played.Count(s => s.Event == loader.Clip.LoadFromClipToMag));
    }

    [Fact]
    public void SpeedloaderLoadsALeverGunButNotAnotherRoundType()
    {
        Speedloader<LeverActionFirearm>(5, 3, Type1, out FVRFireArmMagazine tube);
        Steps(5, 0.05f);
        Assert.Equal(4, tube.m_numRounds);
        // A clip of round type 2 loads nothing into a fresh gun, so the tube stays at 3.
        Speedloader<LeverActionFirearm>(5, 3, (FireArmRoundType)2, out tube);
        Steps(5, 0.05f);
        Assert.Equal(3, tube.m_numRounds);
    }

    private static bool Collide(DynamicBonePlaneCollider collider, ref Vector3 p) { return collider.Collide(ref p, 0.01f); }

    [Fact]
    public void PlaneColliderPushesParticlesBackOntoTheNormalsSide()
    {
        GameObject root = Go("Plane");
        var collider = root.AddComponent<DynamicBonePlaneCollider>();
        // Direction X with the plane turned 90 degrees about z makes its normal point up, so the
        // plane lies flat at y 1.
        collider.m_Direction = DynamicBoneColliderBase.Direction.X;
        root.transform.localPosition = new Vector3(0f, 1f, 0f);
        root.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
        root.SetActive(true);
        Vector3 below = new Vector3(0f, 0.5f, 2f), above = new Vector3(0f, 1.5f, 2f);
        // A point at y 0.5 below the plane is pushed up to y 1 with x 0 and the call returns true;
        // a point at y 1.5 stays and returns false.
        Assert.True(Collide(collider, ref below));
        Near(1f, below.y);
        Near(0f, below.x);
        Assert.False(Collide(collider, ref above));
        Assert.Equal(1.5f, above.y);
    }

    [Fact]
    public void PlaneColliderInsideBoundKeepsParticlesOnTheOtherSide()
    {
        GameObject root = Go("Plane");
        var collider = root.AddComponent<DynamicBonePlaneCollider>();
        // With the bound set to Inside and the center at y 0.2, the expected side flips: 0.5 drops
        // to 0.2 and -1 is left alone.
        collider.m_Bound = DynamicBoneColliderBase.Bound.Inside;
        collider.m_Center = new Vector3(0f, 0.2f, 0f);
        root.SetActive(true);
        Vector3 above = new Vector3(0.3f, 0.5f, 0f), below = new Vector3(0f, -1f, 0f);
        Assert.True(Collide(collider, ref above));
        Near(0.2f, above.y);
        Assert.False(Collide(collider, ref below));
    }

    private static FuelNeedle Needle(float fuel, bool imperial)
    {
        GameObject root = Go("Dash");
        var needle = root.AddComponent<FuelNeedle>();
        needle.tank = root.AddComponent<FuelTank>();
        needle.tank.maxFuel = 100f;
        needle.tank.currentFuel = fuel;
        needle.isImperial = imperial;
        needle.needle = Go("Needle", root);
        // The needle reads 90 degrees on z at full, against a tank max of 100.
        needle.needleMaxFuel = new Vector3(0f, 0f, 90f);
        root.SetActive(true);
        Steps(1);
        return needle;
    }

    [Fact]
    public void FuelNeedleAngleFollowsTheTanksFuel()
    {
        // Fifty of 100 is half of full, so 0.5 times 90 gives 45.
        Near(45f, Needle(50f, false).needle.transform.localEulerAngles.z);
    }

    [Fact]
    public void FuelNeedleConvertsToImperialAndStopsAtFull()
    {
        // A full tank in imperial still reads 90, and 150 in a 100 tank stops at 90 rather than
        // 150 / 100 * 90 = 135.
        Near(90f, Needle(100f, true).needle.transform.localEulerAngles.z);
        Near(90f, Needle(150f, false).needle.transform.localEulerAngles.z);
    }

    [Fact]
    public void AlyxHopperPullsRoundsWhileTheSlideIsLockedThenFeedsTheChamber()
    {
        GameObject root = Go("Pistol");
        var gun = root.AddComponent<Handgun>();
        gun.Chamber = Add<FVRFireArmChamber>(root, "Chamber");
        gun.Chamber.RoundType = Type1;
        gun.Slide = Add<HandgunSlide>(root, "Slide");
        // The slide starts locked at z -0.05 with the lock up, the state in which the hopper pulls
        // rounds.
        gun.Slide.CurPos = HandgunSlide.SlidePos.Locked;
        gun.Slide.m_slideZ_current = gun.Slide.m_slideZ_lock = -0.05f;
        gun.IsSlideLockUp = true;
        gun.LoadMag(Mag(0));
        // ClassA goes in first and ClassB on top, and Round registers ClassB's prefab.
        gun.Magazine.AddRound(ClassA, false, false);
        gun.Magazine.AddRound(ClassB, false, false);
        Round(ClassB);
        var hopper = Add<AlyxModulHopper>(root, "Hopper");
        hopper.Objects = Enumerable.Range(0, 4).Select(i => Go("Round" + i, root)).ToList();
        hopper.ObjectWhenEmpty = Go("Empty", root);
        hopper.bullet1 = Go("Bullet1", root);
        hopper.bullet2 = Go("Bullet2", root);
        hopper.AnimG = root.AddComponent<Animator>();
        hopper.AnimS = hopper.AnimG;
        hopper.HopperCapacity = 4;
        // The class list has capacity + 1 entries, five for a hopper of four.
        hopper.curClasses = new FireArmRoundClass[hopper.HopperCapacity + 1].ToList();
        ((IPartFireArmRequirement)hopper).FireArm = gun;
        root.SetActive(true);

        // Ten frames pull both magazine rounds into the hopper with one Grab trigger each and show
        // two of the four display objects.
        Steps(10, 0.02f);
        Assert.Equal(2, hopper.curNumber);
        Assert.Equal(0, gun.Magazine.m_numRounds);
        Assert.Equal(0.2f, hopper.AnimG.Floats["Blend"]);
        Assert.Equal(new[] { true, true, false, false }, hopper.Objects.Select(o => o.activeSelf));
        Assert.True(hopper.bullet1.activeSelf);
        Assert.Equal(2, hopper.AnimG.Triggers.Count(t => t == "Grab"));

        // Pulling the slide 0.01 behind the lock point feeds ClassB, the last round pulled, drops
        // the count to 1 and lowers the lock.
        gun.Slide.m_slideZ_current = -0.06f;
        Steps(1);
        Assert.Equal(1, hopper.curNumber);
        Assert.Equal(ClassB, gun.Chamber.m_round.RoundClass);
        Assert.False(gun.IsSlideLockUp);
        // Once the chamber is emptied, the next frame feeds ClassA and the count reaches 0, hiding
        // the first bullet.
        gun.Chamber.SetRound(null, false);
        Steps(1);
        Assert.Equal(0, hopper.curNumber);
        Assert.Equal(ClassA, gun.Chamber.m_round.RoundClass);
        Assert.False(hopper.bullet1.activeSelf);

        // A full hopper releases the slide; the slide runs forward with the chamber empty and the
        // top round's class is fed.
        var classes = new[] { ClassA, ClassB, (FireArmRoundClass)3, (FireArmRoundClass)4 };
        // Each class's prefab is registered before its round is added, so it can be fed later.
        foreach (FireArmRoundClass c in classes) { Round(c); gun.Magazine.AddRound(c, false, false); }
        gun.Chamber.SetRound(null, false);
        gun.Slide.m_slideZ_current = gun.Slide.m_slideZ_lock;
        gun.IsSlideLockUp = true;
        // Thirty frames fill the hopper to its capacity of 4 and release the lock.
        Steps(30);
        Assert.Equal(4, hopper.curNumber);
        Assert.False(gun.IsSlideLockUp);
        gun.Slide.m_slideZ_current = 0f;
        gun.Slide.CurPos = HandgunSlide.SlidePos.Forward;
        // With the slide forward one frame takes a round, 4 to 3, and the next shows class 4, the
        // last one added, in the chamber.
        Steps(1);
        Assert.Equal(3, hopper.curNumber);
        Steps(1);
        Assert.Equal(classes[3], gun.Chamber.m_round.RoundClass);
    }
}
