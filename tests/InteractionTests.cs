// Clicks, grabs, cranks and slaps: switches, the grab sound, the chamber crank and the slap scripts.
using System.Linq;
using Dravirix;
using FistVR;
using ModularWorkshop;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its parts on an inactive root, wires the fields, then activates the root, as
/// the host does with prefabs; a hand from Grab(null) holds nothing and only stands in as the hand
/// that clicks.
/// </summary>
public class InteractionTests : HostTest
{
    [Fact]
    public void AdvancedSwitchShowsOnlyTheNextSetAndWraps()
    {
        // Three sets of two children each hang under one root, so all six objects share the
        // switch's activation.
        GameObject root = Go("Switch");
        var sw = root.AddComponent<AdvancedSwitch>();
        sw.ObjectsIndexes = Enumerable.Range(0, 3).Select(i => new AdvancedSwitch.ObjectSet { Objects = new[] { Go("A" + i, root), Go("B" + i, root) } }).ToArray();
        root.SetActive(true);
        FVRViveHand hand = Grab(null);

        sw.SimpleInteraction(hand);
        // After one click only set 1 counts as shown, so the switch starts at index 0 and moves to
        // the next set; All() makes a half-shown set read as false.
        Assert.Equal(new[] { false, true, false }, sw.ObjectsIndexes.Select(s => s.Objects.All(o => o.activeSelf)));
        // A total of two active children proves no object of sets 0 or 2 stayed on, only the two
        // of set 1.
        Assert.Equal(2, sw.ObjectsIndexes.Sum(s => s.Objects.Count(o => o.activeSelf)));
        sw.SimpleInteraction(hand);
        sw.SimpleInteraction(hand);
        // Clicks two and three go 1 to 2 and then 2 to 0, so the index wraps from the last set
        // back to the first.
        Assert.Equal(new[] { true, false, false }, sw.ObjectsIndexes.Select(s => s.Objects.All(o => o.activeSelf)));
        // Three clicks give three played sounds, one sound per click.
        Assert.Equal(3, SM.Played.Count);
    }

    /// <summary>
    /// The dynamic lets one body fill either nested Muzzles type, since both take these member
    /// names; set i is marked by the value i in its position, accuracy class and effects length.
    /// </summary>
    private static T MuzzleSet<T>(GameObject root, ClosedBoltWeapon w, int i) where T : new()
    {
        dynamic set = new T();
        set.MuzzlePosition = Go("Muzzle" + i, root).transform;
        // Set i sits at local y = i, so set 1's muzzle is at y 1, the value the dual-barrel test
        // reads back from the holder.
        set.MuzzlePosition.localPosition = new Vector3(0f, i, 0f);
        set.MuzzleObject = Go("Device" + i, root);
        set.MuzzleDamping = (FVRFireArmMechanicalAccuracyClass)i;
        set.CustomMuzzleEffects = new MuzzleEffect[i];
        return set;
    }

    [Fact]
    public void MuzzleSwitchAppliesTheNextMuzzleSetAndWraps()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        var sw = Add<MuzzleSwitch>(root, "Switch");
        sw.Weapon = w;
        sw.MuzzlesIndexes = new[] { MuzzleSet<MuzzleSwitch.Muzzles>(root, w, 0), MuzzleSet<MuzzleSwitch.Muzzles>(root, w, 1) };
        root.SetActive(true);
        FVRViveHand hand = Grab(null);

        // From set 0 the first click applies set 1; Assert.Same checks that the weapon gets that
        // set's own transform and array, not copies.
        sw.SimpleInteraction(hand);
        Assert.Same(sw.MuzzlesIndexes[1].MuzzlePosition, w.MuzzlePos);
        Assert.Equal((FVRFireArmMechanicalAccuracyClass)1, w.AccuracyClass);
        Assert.Same(sw.MuzzlesIndexes[1].CustomMuzzleEffects, w.MuzzleEffects);
        Assert.True(sw.MuzzlesIndexes[1].MuzzleObject.activeSelf);
        // Only the chosen set's device stays active; the device of the set left behind is hidden.
        Assert.False(sw.MuzzlesIndexes[0].MuzzleObject.activeSelf);
        // With two sets the second click wraps back to set 0 and hides set 1's device.
        sw.SimpleInteraction(hand);
        Assert.Same(sw.MuzzlesIndexes[0].MuzzlePosition, w.MuzzlePos);
        Assert.False(sw.MuzzlesIndexes[1].MuzzleObject.activeSelf);
    }

    [Fact]
    public void M4TDualBarrelMovesTheMuzzleHolderToTheNextBarrel()
    {
        GameObject root = Go("M4T");
        ClosedBoltWeapon w = Rifle(root);
        var sw = Add<M4TZombieDualBarrelSystem>(root, "Switch");
        sw.Weapon = w;
        sw.MuzzlePozHolder = Go("Holder", root);
        sw.MuzzlesIndexes = new[] { MuzzleSet<M4TZombieDualBarrelSystem.Muzzles>(root, w, 0), MuzzleSet<M4TZombieDualBarrelSystem.Muzzles>(root, w, 1) };
        root.SetActive(true);

        // With the root at the origin, the holder ending at world y 1 means it moved onto set 1's
        // muzzle point, and the weapon's default damping takes set 1's class.
        sw.SimpleInteraction(Grab(null));
        Assert.Equal(1f, sw.MuzzlePozHolder.transform.position.y);
        Assert.Equal((FVRFireArmMechanicalAccuracyClass)1, w.DefaultMuzzleDamping);
        Assert.True(sw.MuzzlesIndexes[1].MuzzleObject.activeSelf);
    }

    /// <summary>
    /// The first renderer set has three materials and the second two, so the shortest list has two
    /// entries.
    /// </summary>
    private static MaterialSwitch Materials(out Renderer first, out Renderer second)
    {
        GameObject root = Go("Skin");
        var sw = root.AddComponent<MaterialSwitch>();
        first = Add<Renderer>(root);
        second = Add<Renderer>(root);
        sw.MaterialSets = new[]
        {
            new MaterialSwitch.MaterialSet { Renderers = new[] { first }, Materials = new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) } },
            new MaterialSwitch.MaterialSet { Renderers = new[] { second }, Materials = new[] { new Material((Shader)null), new Material((Shader)null) } },
        };
        root.SetActive(true);
        return sw;
    }

    [Fact]
    public void MaterialSwitchAppliesTheNextMaterialToEveryRendererSet()
    {
        MaterialSwitch sw = Materials(out Renderer first, out Renderer second);
        // Before any click the first set already shows material 0, so activation applies the
        // starting index.
        Assert.Same(sw.MaterialSets[0].Materials[0], first.material);
        sw.SimpleInteraction(Grab(null));
        Assert.Same(sw.MaterialSets[0].Materials[1], first.material);
        // Every set takes the same index, so one click gives material 1 on both renderers.
        Assert.Same(sw.MaterialSets[1].Materials[1], second.material);
    }

    [Fact]
    public void MaterialSwitchWrapsOverTheShortestMaterialList()
    {
        // Two clicks go 0 to 1 and then to 2, which equals the shortest list length of two and
        // wraps to 0, so the first set's third material is never shown.
        MaterialSwitch sw = Materials(out Renderer first, out Renderer second);
        FVRViveHand hand = Grab(null);
        sw.SimpleInteraction(hand);
        sw.SimpleInteraction(hand);
        Assert.Equal(0, sw.CurMaterialIndex);
        Assert.Same(sw.MaterialSets[0].Materials[0], first.material);
    }

    [Fact]
    public void LaserLightIndicatorFollowsTheCurrentSetting()
    {
        GameObject root = Go("Laser");
        var attachment = root.AddComponent<LaserLightAttachment>();
        // Setting 0 keeps the default light mode and setting 1 uses mode 1; the indicator must
        // tell them apart.
        attachment.Settings.Add(new LaserLightSetting());
        attachment.Settings.Add(new LaserLightSetting { LightMode = (LightAttachmentMode)1 });
        var toggle = root.AddComponent<LaserLightOnOffToggleThing>();
        toggle.Attachment = attachment;
        toggle.OnObject = Go("On", root);
        toggle.OffObject = Go("Off", root);
        root.SetActive(true);
        Steps(1);
        Assert.True(toggle.OffObject.activeSelf && !toggle.OnObject.activeSelf);
        // Only the index changes, with no click, and one frame later the indicator flips, so the
        // toggle follows the current setting frame by frame.
        attachment.SettingsIndex = 1;
        Steps(1);
        Assert.True(toggle.OnObject.activeSelf && !toggle.OffObject.activeSelf);
    }

    [Fact]
    public void AudioPlayOnGrabPlaysOneSoundOnGrabAndOneOnRelease()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        var grab = root.AddComponent<AudioPlayOnGrab>();
        grab.Object = w;
        grab.GrabAudio = Sound();
        grab.ReleaseAudio = Sound();
        root.SetActive(true);
        FVRViveHand hand = Grab(w);
        // Three frames held and three after letting go still give one sound each, so a sound comes
        // from the change of grab state, not from each held frame.
        Steps(3);
        hand.EndInteractionIfHeld(w);
        Steps(3);
        Assert.Equal(new[] { grab.GrabAudio, grab.ReleaseAudio }, SM.Played.Select(s => s.Event));
    }

    [Fact]
    public void PistolCrankTurnedNinetyDegreesKnocksTheSlideBackAndLetsGo()
    {
        GameObject root = Go("Pistol");
        var gun = root.AddComponent<Handgun>();
        gun.Slide = Add<HandgunSlide>(root, "Slide");
        var crank = Add<PistolRotateToChamber>(root, "Crank");
        crank.Weapon = gun;
        crank.RotPiece = Go("RotPiece", root).transform;
        root.SetActive(true);
        FVRViveHand hand = Grab(null);
        // The hand's up starts straight up before it takes the crank, so later tilts are measured
        // from that.
        hand.Input.Up = Vector3.up;
        hand.ForceSetInteractable(crank);
        // The hand's up tilts in 10 degree steps about x, one frame each, up to 50 degrees.
        for (int angle = 10; angle <= 50; angle += 10)
        {
            hand.Input.Up = Quaternion.Euler(new Vector3(angle, 0f, 0f)) * Vector3.up;
            Steps(1);
        }
        // A 50 degree turn reads 310 on the piece's z, since -50 + 360 = 310 in 0 to 360 Euler
        // terms; one sound has played by then.
        Near(310f, crank.RotPiece.localEulerAngles.z, 0.1f);
        Assert.Single(SM.Played);

        // The turn goes on to 100 degrees, past the 90 that knocks the slide back, after which the
        // crank lets go of the hand and its piece returns to 0.
        for (int angle = 60; angle <= 100; angle += 10)
        {
            hand.Input.Up = Quaternion.Euler(new Vector3(angle, 0f, 0f)) * Vector3.up;
            Steps(1);
        }
        Assert.Equal(HandgunSlide.SlidePos.Rear, gun.Slide.CurPos);
        Assert.Null(crank.m_hand);
        Assert.Null(hand.CurrentInteractable);
        Near(0f, crank.RotPiece.localEulerAngles.z);
    }

    /// <summary>Slaps the marker once, then returns the peak and the final z of the pushed geometry.</summary>
    private static float[] SlapAndWatch(FVRViveHand hand, Transform slapdir, GameObject geo)
    {
        // The other palm is put on the marker moving along its forward at 2 units a second.
        Slap(hand, slapdir);
        Steps(1);
        // Velocity is cleared after one frame so only one slap is seen, and 50 frames of 0.02 s
        // give one second to watch the spring-back.
        hand.OtherHand.Input.VelLinearWorld = Vector3.zero;
        float peak = 0f;
        for (int i = 0; i < 50; i++)
        {
            Steps(1);
            peak = Mathf.Max(peak, geo.transform.localPosition.z);
        }
        return new[] { peak, geo.transform.localPosition.z };
    }

    [Fact]
    public void ForwardAssistSlapPlaysASoundAndPushesTheAssistThatSpringsBack()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        var fa = root.AddComponent<ForwardAssistSlap>();
        fa.gun = w;
        fa.slapdir = Go("SlapDir", root).transform;
        fa.assistGeo = Go("Assist", root);
        fa.forwardvalue = 0.02f;
        fa.slap = Sound();
        root.SetActive(true);
        float[] z = SlapAndWatch(Grab(w), fa.slapdir, fa.assistGeo);
        // The peak lands within 0.018 to 0.0201 of the 0.02 push, and the final z is back within
        // 0.002 of rest.
        Assert.InRange(z[0], 0.018f, 0.0201f);
        Assert.InRange(z[1], 0f, 0.002f);
        Assert.Equal(FVRPooledAudioType.Bolt, LastSound.Type);
    }

    [Fact]
    public void ModulForwardAssistSlapWorksOnTheFirearmItIsAttachedTo()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        var fa = root.AddComponent<ModulForwardAssistSlap>();
        fa.slapdir = Go("SlapDir", root).transform;
        fa.assistGeo = Go("Assist", root);
        fa.forwardvalue = 0.02f;
        fa.slap = Sound();
        ((IPartFireArmRequirement)fa).FireArm = w;
        root.SetActive(true);
        float[] z = SlapAndWatch(Grab(w), fa.slapdir, fa.assistGeo);
        Assert.InRange(z[0], 0.018f, 0.0201f);
        Assert.InRange(z[1], 0f, 0.002f);
        // This variant is expected to play on pooled type 41 rather than the Bolt type of the
        // plain slap.
        Assert.Equal((FVRPooledAudioType)41, LastSound.Type);
    }

    [Fact]
    public void SlapToEjectMagEjectsTheMagazineOnASlapOnly()
    {
        GameObject root = Go("Rifle");
        ClosedBoltWeapon w = Rifle(root);
        var slap = root.AddComponent<SlapToEjectMag>();
        slap.gun = w;
        slap.slapdir = Go("SlapDir", root).transform;
        slap.assistGeo = Go("Assist", root);
        slap.forwardvalue = 0.05f;
        root.SetActive(true);
        FVRViveHand hand = Grab(w);
        FVRFireArmMagazine mag = w.Magazine;
        // A slap at 1 unit a second, half the default speed, leaves the magazine in place after
        // two frames.
        Slap(hand, slap.slapdir, 1f);
        Steps(2);
        Assert.Same(mag, w.Magazine);
        // At the default speed of 2 the magazine is out within one frame and is recorded as the
        // last ejected.
        Slap(hand, slap.slapdir);
        Steps(1);
        Assert.Null(w.Magazine);
        Assert.Same(mag, w.LastEjectedMag);
        // Once the palm stops and 15 frames pass, the same magazine can be loaded again and stays
        // in.
        hand.OtherHand.Input.VelLinearWorld = Vector3.zero;
        Steps(15);
        w.LoadMag(mag);
        Steps(2);
        Assert.Same(mag, w.Magazine);
    }
}
