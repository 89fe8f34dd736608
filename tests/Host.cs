// The host's part for the tests, as the game and Unity would do it: a new scene per test, prefabs
// built inactive and then activated, round prefabs in the ammo database, hands that grab and press,
// and frames stepped by the engine loop.
using System;
using FistVR;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class HostTest : IDisposable
{
    protected static readonly FireArmRoundType Type1 = (FireArmRoundType)1;
    protected static readonly FireArmRoundClass ClassA = (FireArmRoundClass)1, ClassB = (FireArmRoundClass)2;

    protected HostTest()
    {
        EngineLoop.Reset();
        SM.Played.Clear();
        AM.RoundPrefabs.Clear();
        GM.CurrentSceneSettings = new FVRSceneSettings();
    }

    /// <summary>No script threw during the test.</summary>
    public void Dispose() { Assert.Empty(EngineLoop.Exceptions); }

    /// <summary>A prefab object: a root starts inactive, a part is put under its parent.</summary>
    protected static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent.transform, false);
        return go;
    }

    protected static T Add<T>(GameObject parent, string name = "Part") where T : Component, new()
    {
        return Go(name, parent).AddComponent<T>();
    }

    protected static void Steps(int frames, float deltaTime = 0.02f)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step(deltaTime);
    }

    protected static AudioEvent Sound() { return new AudioEvent(); }

    protected static AudioClip Clip(float seconds) { return AudioClip.Create("clip", (int)(seconds * 1000), 1, 1000, false); }

    protected static PlayedSound LastSound { get { return SM.Played[SM.Played.Count - 1]; } }

    protected static bool Played(AudioEvent audioEvent) { return SM.Played.Exists(s => s.Event == audioEvent); }

    /// <summary>The round prefab of that class and type, put into the ammo database.</summary>
    protected static FVRFireArmRound Round(FireArmRoundClass roundClass, FireArmRoundType? roundType = null)
    {
        FireArmRoundType type = roundType ?? Type1;
        FVRObject known = AM.GetRoundSelfPrefab(type, roundClass);
        if (known != null) return known.GetGameObject().GetComponent<FVRFireArmRound>();
        var round = Go("Round").AddComponent<FVRFireArmRound>();
        round.RoundType = type;
        round.RoundClass = roundClass;
        AM.RoundPrefabs[(type, roundClass)] = new FVRObject { Prefab = round.gameObject };
        return round;
    }

    protected static FVRFireArmMagazine Mag(int rounds, int capacity = 10)
    {
        var mag = Go("Magazine").AddComponent<FVRFireArmMagazine>();
        mag.RoundType = Type1;
        mag.m_capacity = capacity;
        Round(ClassA);
        for (int i = 0; i < rounds; i++) mag.AddRound(ClassA, false, false);
        return mag;
    }

    /// <summary>A closed-bolt rifle on the root: chamber with a live round, bolt forward, a loaded magazine.</summary>
    protected static ClosedBoltWeapon Rifle(GameObject root, int rounds = 5)
    {
        var w = root.AddComponent<ClosedBoltWeapon>();
        w.Chamber = Add<FVRFireArmChamber>(root, "Chamber");
        w.Chamber.RoundType = Type1;
        w.Bolt = Add<ClosedBolt>(root, "Bolt");
        w.LoadMag(Mag(rounds));
        w.Chamber.SetRound(Round(ClassA), false);
        return w;
    }

    /// <summary>The host's part of a shot: the shot event and the chamber empty for a frame, then the next round in.</summary>
    protected static void Fire(ClosedBoltWeapon w)
    {
        GM.CurrentSceneSettings.OnShotFired(w);
        w.Chamber.SetRound(null, false);
        Steps(1);
        if (w.Magazine != null && w.Magazine.HasARound())
            w.Chamber.SetRound(w.Magazine.RemoveRound(false).GetComponent<FVRFireArmRound>(), false);
        Steps(1);
    }

    /// <summary>A right hand (with its left hand) that grabs the object.</summary>
    protected static FVRViveHand Grab(FVRInteractiveObject obj, bool right = true)
    {
        var hand = new GameObject("Hand").AddComponent<FVRViveHand>();
        hand.IsThisTheRightHand = right;
        hand.PalmTransform = hand.transform;
        hand.OtherHand = new GameObject("OtherHand").AddComponent<FVRViveHand>();
        hand.OtherHand.IsThisTheRightHand = !right;
        hand.OtherHand.PalmTransform = hand.OtherHand.transform;
        hand.OtherHand.OtherHand = hand;
        if (obj != null) hand.ForceSetInteractable(obj);
        return hand;
    }

    /// <summary>Presses (or lets go of) the touchpad in a direction, as the switch and reload inputs.</summary>
    protected static void Touchpad(FVRViveHand hand, Vector2 direction, bool pressed = true)
    {
        hand.Input.TouchpadAxes = direction;
        hand.Input.TouchpadPressed = hand.Input.TouchpadDown = pressed;
    }

    /// <summary>A press held for that many frames, as the game reports it (Down on the first only), then let go.</summary>
    protected static void Touchpad(FVRViveHand hand, Vector2 direction, int frames, float deltaTime = 0.02f)
    {
        Touchpad(hand, direction);
        Steps(1, deltaTime);
        hand.Input.TouchpadDown = false;
        Steps(frames - 1, deltaTime);
        Touchpad(hand, direction, false);
    }

    /// <summary>The other hand's palm moves through the point at speed along its forward.</summary>
    protected static void Slap(FVRViveHand hand, Transform at, float speed = 2f)
    {
        hand.OtherHand.transform.position = at.position;
        hand.OtherHand.Input.Pos = at.position;
        hand.OtherHand.Input.VelLinearWorld = at.forward * speed;
    }

    protected static void Near(float expected, float actual, float tolerance = 1e-3f)
    {
        Assert.InRange(actual, expected - tolerance, expected + tolerance);
    }
}
