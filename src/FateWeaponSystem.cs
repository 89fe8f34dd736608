/*
 * Switches a closed-bolt weapon between a base and an alternate mode tracked in CurMode, doing
 * nothing unless the weapon is held. Each frame it converts the chambered round to the current
 * mode's round class. It also plays two-part empty-reload animations and gives the bolt a firing
 * impulse when a loaded magazine arrives with the chamber empty. A touchpad press within 45° of
 * left, or BY in streamlined mode, toggles the mode when the chamber holds a live round, swapping
 * audio, recoil, muzzle and bolt tuning. _hasPlayed limits this to one toggle per press.
 */
using FistVR;
using UnityEngine;
using RootMotion.FinalIK;
using UnityEngine.UI;

public class FateWeaponSystem : MonoBehaviour
{
    //Declaration
    public ClosedBoltWeapon Weapon;
    public Animator Animator;
    public AudioEvent Base2AltAudio, Alt2BaseAudio;
    public FVRFirearmAudioSet BaseAudioSet, AltAudioSet;
    public FVRFireArmRecoilProfile BaseRecoil, AltRecoil;
    public FireArmRoundClass BaseRoundClass, AltRoundClass;
    public Transform BaseMuzzlePoint, AltMuzzlePoint;

    public float BaseForwardSpeed, BaseRearwardSpeed, BaseStiffness;
    public float AltForwardSpeed, AltRearwardSpeed, AltStiffness;

    public string AnimBase2AltName = "Base2Alt";
    public string AnimAlt2BaseName = "Alt2Base";
    public string AnimAltReloadP1Name = "Alt_Reload_P1";
    public string AnimAltReloadP2Name = "Alt_Reload_P2";
    public string AnimReloadP1Name = "Reload_P1";
    public string AnimReloadP2Name = "Reload_P2";

    //Program
    private bool _hasPlayed = true;
    private Vector2 dir = Vector2.left, dir2 = Vector2.down;
    private bool _hasPlayedReloadEmptyP1 = false, _hasPlayedReloadEmptyP2 = true;
    /// <summary>
    /// Starts at 0 without writing the base values onto the weapon; they are applied only when
    /// toggling back from 1.
    /// </summary>
    private int CurMode = 0;
    private Vector3 v3, velLinearWorld;

    //Declaration
    public void Awake()
    {
        Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        // Plays the alternate-to-base sound once when the component wakes.
        SM.PlayCoreSound(FVRPooledAudioType.Generic, Alt2BaseAudio, Weapon.transform.position);
    }

    //Program
    public void Update()
    {
        if(Weapon.m_hand != null)
        {
            if(CurMode == 0)
            {
                if (Weapon.Chamber != null)
                {
                    if (Weapon.Chamber.m_round != null)
                    {
                        if (Weapon.Chamber.m_round.RoundClass != BaseRoundClass)
                        {
                            // Replaces the chambered round with the same round type in the base
                            // class when that class exists for it.
                            if (AM.DoesClassExistForType(BaseRoundClass, Weapon.Chamber.m_round.RoundType))
                            {
                                Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, BaseRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                            }
                        }
                    }
                }
                // Part one plays when there is no magazine, or an empty one with the bolt forward,
                // and the chamber is empty; the flag stops it repeating every frame.
                if (Weapon.Magazine == null || (Weapon.Magazine != null && !Weapon.Magazine.HasARound() && Weapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward))
                {
                    if (Weapon.Chamber.IsFull == false && _hasPlayedReloadEmptyP1 == false)
                    {
                        Animator.Play(AnimReloadP1Name);
                        _hasPlayedReloadEmptyP1 = true;
                        _hasPlayedReloadEmptyP2 = false;
                    }
                }
                if (Weapon.Magazine != null && Weapon.Magazine.HasARound() && _hasPlayedReloadEmptyP1)
                {
                    Animator.Play(AnimReloadP2Name);
                    _hasPlayedReloadEmptyP1 = false;
                    // When a loaded magazine arrives after part one and the chamber is still
                    // empty, the bolt gets a firing impulse as if a shot had fired.
                    if (!Weapon.Chamber.IsFull) Weapon.Bolt.ImpartFiringImpulse();
                    _hasPlayedReloadEmptyP2 = true;
                }
            }
            if(CurMode == 1)
            {
                if (Weapon.Chamber != null)
                {
                    if (Weapon.Chamber.m_round != null)
                    {
                        if (Weapon.Chamber.m_round.RoundClass != AltRoundClass)
                        {
                            if (AM.DoesClassExistForType(AltRoundClass, Weapon.Chamber.m_round.RoundType))
                            {
                                Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, AltRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                            }
                        }
                    }
                }
                // Same trigger as the base branch, but here part one arms part two by clearing its
                // flag, and part two waits on that flag.
                if (Weapon.Magazine == null || (Weapon.Magazine != null && !Weapon.Magazine.HasARound() && Weapon.Bolt.CurPos == ClosedBolt.BoltPos.Forward))
                {
                    if (Weapon.Chamber.IsFull == false && _hasPlayedReloadEmptyP1 == false)
                    {
                        _hasPlayedReloadEmptyP2 = false;
                        Animator.Play(AnimAltReloadP1Name);
                        _hasPlayedReloadEmptyP1 = true;
                    }
                }
                if (Weapon.Magazine != null && Weapon.Magazine.HasARound() && _hasPlayedReloadEmptyP2 == false)
                {
                    _hasPlayedReloadEmptyP1 = false;
                    Animator.Play(AnimAltReloadP2Name);
                    if (!Weapon.Chamber.IsFull) Weapon.Bolt.ImpartFiringImpulse();
                    _hasPlayedReloadEmptyP2 = true;
                }
            }
                //Program
                if (!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, Vector2.left) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed)
            {

            }
            else
            {
                // In streamlined mode, a frame with BY down keeps _hasPlayed. Every other frame
                // without the left press clears it, re-arming the toggle.
                if (!Weapon.m_hand.IsInStreamlinedMode || !Weapon.m_hand.Input.BYButtonDown)
                {
                    _hasPlayed = false;
                }
            }
            //Program to toggle between other modes
            if (!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, Vector2.left) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed || Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonDown)
            {
                // && binds tighter than ||, so the press is the held touchpad within 45° of left
                // or BY down in streamlined mode; with a spent or empty chamber it is ignored.
                if (Weapon.Chamber.IsFull && !Weapon.Chamber.IsSpent)
                {
                    // else-if stops one press switching 1 to 0 and straight back in the same
                    // frame, and _hasPlayed blocks repeats while the pad stays pressed.
                    if (CurMode == 1 && !_hasPlayed)
                    {
                        CurMode = 0;
                        Animator.Play(AnimAlt2BaseName);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, Alt2BaseAudio, Weapon.transform.position);
                        // Copies the base audio, recoil, muzzle, bolt speeds and stiffness onto
                        // the weapon; the alternate branch does the same with the Alt values.
                        Weapon.AudioClipSet = BaseAudioSet;
                        Weapon.RecoilProfile = BaseRecoil;
                        Weapon.MuzzlePos = BaseMuzzlePoint;
                        Weapon.CurrentMuzzle = BaseMuzzlePoint;
                        Weapon.Bolt.Speed_Forward = BaseForwardSpeed;
                        Weapon.Bolt.Speed_Rearward = BaseRearwardSpeed;
                        Weapon.Bolt.SpringStiffness = BaseStiffness;
                        _hasPlayed = true;
                    }
                    else if (CurMode == 0 && !_hasPlayed)
                    {
                        CurMode = 1;
                        Animator.Play(AnimBase2AltName);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, Base2AltAudio, Weapon.transform.position);
                        Weapon.AudioClipSet = AltAudioSet;
                        Weapon.RecoilProfile = AltRecoil;
                        Weapon.MuzzlePos = AltMuzzlePoint;
                        Weapon.CurrentMuzzle = AltMuzzlePoint;
                        Weapon.Bolt.Speed_Forward = AltForwardSpeed;
                        Weapon.Bolt.Speed_Rearward = AltRearwardSpeed;
                        Weapon.Bolt.SpringStiffness = AltStiffness;
                        _hasPlayed = true;
                    }
                }
            }
        }
    }
}
