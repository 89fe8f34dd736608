// Does the game's and Unity's part for one weapon: builds a closed-bolt rifle carrying
// FateWeaponSystem and AudioPlayOnGrab as its prefab would, then grabs it, switches its mode, fires
// it empty, reloads it and lets it go, printing what the scripts did after each step.
using System;
using FistVR;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Shared by Main and Print. Print reads both after each step, so both are set before the first
    /// Print, at prefab activation.
    /// </summary>
    private static ClosedBoltWeapon weapon;
    private static Animator animator;

    public static void Main()
    {
        var type = (FireArmRoundType)1;
        // The loop below registers a round prefab for both classes. Without it,
        // Magazine.RemoveRound(false) returns null for a class, and the GetComponent calls that
        // chamber rounds would throw.
        FireArmRoundClass baseClass = (FireArmRoundClass)1, altClass = (FireArmRoundClass)2;
        foreach (FireArmRoundClass roundClass in new[] { baseClass, altClass })
            AM.RoundPrefabs[(type, roundClass)] = RoundPrefab(type, roundClass);

        // The prefab, built inactive as the game loads it.
        var rifle = new GameObject("Rifle");
        // Kept inactive while the fields below are filled in. As Unity does for an inactive
        // object, the scripts' Awake and OnEnable then wait for SetActive(true) and see a finished
        // weapon.
        rifle.SetActive(false);
        weapon = rifle.AddComponent<ClosedBoltWeapon>();
        weapon.Chamber = Part("Chamber", rifle).AddComponent<FVRFireArmChamber>();
        weapon.Chamber.RoundType = type;
        weapon.Bolt = Part("Bolt", rifle).AddComponent<ClosedBolt>();
        animator = rifle.AddComponent<Animator>();
        Transform baseMuzzle = Part("BaseMuzzle", rifle).transform, altMuzzle = Part("AltMuzzle", rifle).transform;
        var baseRecoil = new FVRFireArmRecoilProfile { name = "BaseRecoil" };
        weapon.RecoilProfile = baseRecoil;
        weapon.MuzzlePos = weapon.CurrentMuzzle = baseMuzzle;
        weapon.LoadMag(Magazine(type, baseClass));
        // Chambers the magazine's top round. The three-round magazine keeps two, so the first
        // Print shows rounds=1+2.
        weapon.Chamber.SetRound(weapon.Magazine.RemoveRound(false).GetComponent<FVRFireArmRound>(), false);

        var fate = rifle.AddComponent<FateWeaponSystem>();
        fate.Weapon = weapon;
        fate.Animator = animator;
        fate.Base2AltAudio = Sound("base-to-alt");
        fate.Alt2BaseAudio = Sound("alt-to-base");
        fate.BaseRecoil = baseRecoil;
        fate.AltRecoil = new FVRFireArmRecoilProfile { name = "AltRecoil" };
        fate.BaseRoundClass = baseClass;
        fate.AltRoundClass = altClass;
        fate.BaseMuzzlePoint = baseMuzzle;
        fate.AltMuzzlePoint = altMuzzle;
        var grabAudio = rifle.AddComponent<Dravirix.AudioPlayOnGrab>();
        grabAudio.Object = weapon;
        grabAudio.GrabAudio = Sound("grab");
        grabAudio.ReleaseAudio = Sound("release");
        rifle.SetActive(true);
        Print("prefab activated");

        var hand = new GameObject("RightHand").AddComponent<FVRViveHand>();
        hand.IsThisTheRightHand = true;
        // BeginInteraction runs now. From then on, the hand's Update and FixedUpdate pass each
        // frame to the weapon.
        hand.ForceSetInteractable(weapon);
        Frames(5);
        Print("right hand grabbed it");

        // A touchpad press to the left, as a controller reports it: Down only on the first frame,
        // Pressed for the three frames it is held.
        hand.Input.TouchpadAxes = Vector2.left;
        hand.Input.TouchpadPressed = hand.Input.TouchpadDown = true;
        Frames(1);
        hand.Input.TouchpadDown = false;
        Frames(2);
        hand.Input.TouchpadPressed = false;
        Print("mode switch pressed");

        // Starting at 1+2, shots 1 and 2 each rechamber from the magazine. Shot 3 finds the
        // magazine empty, leaves the chamber empty and ends the loop.
        for (int shot = 1; weapon.Chamber.IsFull; shot++)
        {
            // The host's part of a shot: the event, the spent case out, the next round in.
            GM.CurrentSceneSettings.OnShotFired(weapon);
            // Emptying the chamber first is what stops the loop: with no round left in the
            // magazine, IsFull stays false.
            weapon.Chamber.SetRound(null, false);
            if (weapon.Magazine.HasARound())
                weapon.Chamber.SetRound(weapon.Magazine.RemoveRound(false).GetComponent<FVRFireArmRound>(), false);
            Frames(1);
            Print("shot " + shot);
        }

        // The empty magazine is detached and kept as LastEjectedMag before a full one goes in. The
        // chamber stays empty, so this step prints 0+3.
        weapon.EjectMag(false);
        weapon.LoadMag(Magazine(type, baseClass));
        Frames(1);
        Print("full magazine inserted");

        // Calls the weapon's EndInteraction and clears the hand, so later frames no longer drive
        // the weapon.
        hand.EndInteractionIfHeld(weapon);
        Frames(1);
        Print("released");
    }

    /// <summary>
    /// Each step advances the engine by 1/90 s, so five frames are 5/90 s, about 0.056 s.
    /// </summary>
    private static void Frames(int count) { for (int i = 0; i < count; i++) EngineLoop.Step(1f / 90f); }

    private static void Print(string step)
    {
        // The sound column shows the newest recorded sound, so a step that plays none repeats the
        // previous step's clip name. It shows '-' only before any sound has been recorded.
        AudioEvent last = SM.Played.Count > 0 ? SM.Played[SM.Played.Count - 1].Event : null;
        Console.WriteLine("{0,-24} recoil={1,-11} muzzle={2,-10} animator={3,-14} sound={4,-12} rounds={5}+{6} bolt={7}",
            step, weapon.RecoilProfile, weapon.CurrentMuzzle, animator.LastState ?? "-", last != null ? last.Clips[0].name : "-",
            weapon.Chamber.IsFull ? 1 : 0, weapon.Magazine != null ? weapon.Magazine.m_numRounds : 0, weapon.Bolt.CurPos);
    }

    /// <summary>
    /// Parents without keeping world position, so the child sits at the parent's origin.
    /// </summary>
    private static GameObject Part(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static FVRObject RoundPrefab(FireArmRoundType type, FireArmRoundClass roundClass)
    {
        var round = new GameObject("Round" + (int)roundClass).AddComponent<FVRFireArmRound>();
        round.RoundType = type;
        round.RoundClass = roundClass;
        return new FVRObject { Prefab = round.gameObject };
    }

    private static FVRFireArmMagazine Magazine(FireArmRoundType type, FireArmRoundClass roundClass)
    {
        var mag = new GameObject("Magazine").AddComponent<FVRFireArmMagazine>();
        mag.RoundType = type;
        // AddRound ignores rounds beyond capacity, and the loop stops once three are in.
        mag.m_capacity = 3;
        while (!mag.IsFull()) mag.AddRound(roundClass, false, false);
        return mag;
    }

    private static AudioEvent Sound(string clipName)
    {
        var audioEvent = new AudioEvent();
        // 22050 samples at 44100 Hz make a 0.5 s clip.
        audioEvent.Clips.Add(AudioClip.Create(clipName, 22050, 1, 44100, false));
        return audioEvent;
    }
}
