// The mode-switching weapon systems: Fate, Freedom, Destiny, Doom, Justice and Judgment.
using Dravirix;
using FistVR;
using UnityEngine;
using Xunit;

public class WeaponSystemTests : HostTest
{
    private static FateWeaponSystem Fate(out ClosedBoltWeapon w, int rounds = 2)
    {
        GameObject root = Go("Rifle");
        w = Rifle(root, rounds);
        var fate = root.AddComponent<FateWeaponSystem>();
        fate.Weapon = w;
        fate.Animator = root.AddComponent<Animator>();
        fate.Base2AltAudio = Sound();
        fate.AltRecoil = new FVRFireArmRecoilProfile();
        fate.AltMuzzlePoint = Add<Transform>(root, "AltMuzzle");
        fate.AltRoundClass = ClassB;
        fate.AltForwardSpeed = 7f;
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
        Assert.Equal(7f, w.Bolt.Speed_Forward);
        Assert.Same(fate.Base2AltAudio, LastSound.Event);
        Steps(1);
        Assert.Equal(ClassB, w.Chamber.m_round.RoundClass);
    }
}
