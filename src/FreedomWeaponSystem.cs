/*
 * Switches a held tube-fed shotgun between a pump-action base mode and an automatic alternate
 * mode, and keeps its Animator in step with the chamber, magazine, bolt and handle. Update does
 * nothing unless a hand holds the weapon. While held, it first converts the chambered round to the
 * current mode's round class, then picks chamber and empty animations from a few latch flags, and
 * last watches for the mode-switch input. A switch swaps the audio set, recoil, muzzle, bolt
 * spring values, extra barrel and fore-end objects as one block, and only happens with bolt and
 * handle both forward. The reload latches are shared by both modes, so a sequence begun in one
 * mode can finish in the other.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;

public class FreedomWeaponSystem : MonoBehaviour
{
    public TubeFedShotgun Weapon;

    public Animator Animator;
    public AnimationClip clip;

    /// <summary>
    /// Base2AltAudio plays on entering automatic mode, and Alt2BaseAudio plays on returning to pump
    /// mode and once more in Awake.
    /// </summary>
    public AudioEvent Base2AltAudio;
    public AudioEvent Alt2BaseAudio;

    //Mode 1
    public FVRFirearmAudioSet BaseAudioSet;
    /// <summary>
    /// Written onto Weapon when switching into PumpMode; the two speeds and the stiffness go to
    /// Weapon.Bolt.
    /// </summary>
    public FVRFireArmRecoilProfile BaseRecoil;
    public FireArmRoundClass BaseRoundClass;
    public Transform BaseMuzzlePoint;
    public float BaseForwardSpeed;
    public float BaseRearwardSpeed;
    public float BaseStiffness;

    //Mode 2
    public FVRFirearmAudioSet AltAudioSet;
    /// <summary>
    /// Written onto Weapon when switching into Automatic, mirroring the base set field for field.
    /// </summary>
    public FVRFireArmRecoilProfile AltRecoil;
    public FireArmRoundClass AltRoundClass;
    public Transform AltMuzzlePoint;
    public float AltForwardSpeed;
    public float AltRearwardSpeed;
    public float AltStiffness;

    /// <summary>
    /// Passed straight to Animator.Play, so each must match a state name in the Animator exactly.
    /// </summary>
    public string AnimBase2AltName = "Base2Alt";
    public string AnimAlt2BaseName = "Alt2Base";
    public string AnimAltIdleName = "AltIdle";
    public string AnimAltFireName = "AltFire";
    public string AnimAltRechamberName = "AltRechamber";
    public string AnimAltEmptyName = "AltEmpty";
    public string AnimAltEmptyChamberName = "AltEmptyChamber";
    public string AnimEmptyName = "Empty";
    public string AnimEmptyChamberName = "EmptyChamber";
    public string AnimChamber1Name = "Chamber1";
    public string AnimChamber2Name = "Chamber2";

    /// <summary>
    /// SightSG is hidden when the automatic empty animation starts and is shown again when a loaded
    /// magazine returns.
    /// </summary>
    public GameObject SightSG;
    public GameObject SightSR;

    /// <summary>
    /// Entering automatic hides ForeSG and shows ForeSR; the pump-mode Chamber2 animation only
    /// plays while ForeSG is active in the hierarchy.
    /// </summary>
    public GameObject ForeSG;
    public GameObject ForeSR;

    /// <summary>
    /// Active in pump mode and hidden in automatic mode.
    /// </summary>
    public GameObject AdditionalBarrel;

    /// <summary>
    /// Edge latch for the switch input: it is cleared on every held frame without the input and set
    /// after a switch, so holding the input switches once rather than every frame.
    /// </summary>
    private bool _hasPlayed = true;

    /// <summary>
    /// The touchpad counts as a switch press when it is pressed, its axes lie within 45 degrees of
    /// this direction and their magnitude is above 0.4; for example, (-0.6, 0.3) is about 26.6
    /// degrees off with magnitude 0.67, so it qualifies.
    /// </summary>
    Vector2 dir = Vector2.left;

    Vector2 dir2 = Vector2.down;

    private Vector3 v3;
    private Vector3 velLinearWorld;

    /// <summary>
    /// Starts true, so no automatic fire animation plays until the chamber has been seen full at
    /// least once.
    /// </summary>
    private bool _hasPlayedFire = true;
    /// <summary>
    /// P1 is true while an empty animation has played and is waiting for a loaded magazine; P2 is
    /// false while the recovery animation is still pending.
    /// </summary>
    private bool _hasPlayedReloadEmptyP1 = false;
    private bool _hasPlayedReloadEmptyP2 = true;

    public void Awake()
    {
        // AlwaysAnimate keeps the Animator updating even when the weapon is off screen.
        Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        SM.PlayCoreSound(FVRPooledAudioType.Generic, Alt2BaseAudio, Weapon.transform.position);
    }

    /// <summary>
    /// Reverses the fore-end swap made on entering automatic mode.
    /// </summary>
    public void DisableForeSR()
    {
        ForeSR.SetActive(false);
        ForeSG.SetActive(true);
    }

    public void Update()
    {


        // With no holding hand nothing below runs, so latch flags keep their values while the
        // weapon is dropped.
        if (Weapon.m_hand != null)
        {
            if (Weapon.Mode == TubeFedShotgun.ShotgunMode.PumpMode)
            {
                // If the chambered round is not of the base class but the base class exists for
                // its round type, it is swapped for the base-class round of the same type.
                if (Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundClass != BaseRoundClass)
                {
                    if (AM.DoesClassExistForType(BaseRoundClass, Weapon.Chamber.m_round.RoundType))
                    {
                        Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, BaseRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                    }
                }

                //Animation
                if (Weapon.Handle.CurPos == TubeFedShotgunHandle.BoltPos.Rear)
                {
                    // With the handle rearward and the chamber empty or spent, Chamber1 is played
                    // on every such frame while a magazine is present and no empty sequence is
                    // pending.
                    if (!Weapon.Chamber.IsFull || Weapon.Chamber.IsSpent)
                        if (Weapon.Magazine != null && _hasPlayedReloadEmptyP1 == false) //检测是否有弹匣装载
                        {
                            Animator.Play(AnimChamber1Name);
                        }
                }

                if (Weapon.Handle.CurPos == TubeFedShotgunHandle.BoltPos.Forward)
                {
                    // Chamber2 needs the handle forward, a live chambered round, a magazine, no
                    // pending empty sequence and the base fore-end showing.
                    if (Weapon.Chamber.IsFull && !Weapon.Chamber.IsSpent && Weapon.Magazine != null && _hasPlayedReloadEmptyP1 == false && ForeSG.activeInHierarchy) //检测是否有弹匣装载
                    {
                        Animator.Play(AnimChamber2Name);
                    }
                }

                // Plays Empty a single time when the magazine is gone and the chamber is empty or
                // spent; setting P1 stops repeats until a loaded magazine arrives.
                if (Weapon.Magazine == null)
                    if (!Weapon.Chamber.IsFull || Weapon.Chamber.IsSpent) //检测戴膛是否有子弹
                        if (_hasPlayedReloadEmptyP1 == false)
                        {
                            Animator.Play(AnimEmptyName);
                            _hasPlayedReloadEmptyP1 = true;
                            _hasPlayedReloadEmptyP2 = false;
                        }



                // A magazine holding a round ends any pending empty sequence, including one begun
                // in automatic mode, by playing EmptyChamber, showing the sight the automatic
                // empty animation hid and resetting both latches.
                if (Weapon.Magazine != null && Weapon.Magazine.HasARound() && _hasPlayedReloadEmptyP1 == true)
                {
                    Animator.Play(AnimEmptyChamberName);
                    SightSG.SetActive(true);
                    _hasPlayedReloadEmptyP1 = false;
                    _hasPlayedReloadEmptyP2 = true;
                }
            }

            if (Weapon.Mode == TubeFedShotgun.ShotgunMode.Automatic)
            {
                // Same round conversion as in pump mode, but to AltRoundClass.
                if (Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundClass != AltRoundClass)
                {
                    if (AM.DoesClassExistForType(AltRoundClass, Weapon.Chamber.m_round.RoundType))
                    {
                        Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, AltRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                    }
                }


                //Fire animation
                if (Weapon.Chamber.IsFull == false && _hasPlayedFire == false && Weapon.Magazine != null)
                {

                    // Trace: a full chamber re-arms the flag, firing empties the chamber, and
                    // AltFire plays once; the next chambered round re-arms it again.
                    Animator.Play(AnimAltFireName);
                    _hasPlayedFire = true;
                }
                else if (Weapon.Chamber.IsFull == true && _hasPlayedFire == true)
                {
                    _hasPlayedFire = false;
                }

                //Reloading animation


                if ((Weapon.Magazine == null || (Weapon.Magazine != null && !Weapon.Magazine.HasARound()))
                    && Weapon.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward && Weapon.Chamber.IsFull == false && _hasPlayedReloadEmptyP1 == false)
                {
                    // Runs once when ammunition runs out with the bolt forward and the chamber
                    // empty; P2 is cleared so the recovery branch can run later.
                    _hasPlayedReloadEmptyP2 = false;
                    Animator.Play(AnimAltEmptyName);
                    SightSG.SetActive(false);
                    _hasPlayedReloadEmptyP1 = true;
                }
                else if (Weapon.Magazine != null && Weapon.Magazine.HasARound() && _hasPlayedReloadEmptyP2 == false)
                {
                    // Runs once when a loaded magazine is present and recovery is pending, then
                    // sets P2; the pump branch also clears P2, so this can fire right after a
                    // switch into automatic mode with a loaded magazine.
                    _hasPlayedReloadEmptyP1 = false;
                    Animator.Play(AnimAltEmptyChamberName);
                    SightSG.SetActive(true);
                    Weapon.Bolt.ImpartFiringImpulse(); //Trying to let the bolt return properly
                    _hasPlayedReloadEmptyP2 = true;
                }
            }

            // && binds tighter than ||, so the input is either a non-streamlined touchpad press
            // toward the left or the streamlined BY button; the latch clears on every frame where
            // neither is true.
            if (!(Weapon.m_hand.IsInStreamlinedMode == false && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed == true || Weapon.m_hand.IsInStreamlinedMode == true && Weapon.m_hand.Input.BYButtonDown == true))
            {
                _hasPlayed = false;
            }

            if (Weapon.m_hand.IsInStreamlinedMode == false && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed == true || Weapon.m_hand.IsInStreamlinedMode == true && Weapon.m_hand.Input.BYButtonDown == true)
            {

                // Input arriving with the bolt or handle out of battery is ignored, but the latch
                // stays clear, so a held touchpad press still switches once both come forward.
                if (Weapon.Bolt.CurPos == TubeFedShotgunBolt.BoltPos.Forward && Weapon.Handle.CurPos == TubeFedShotgunHandle.BoltPos.Forward)
                {

                    if (Weapon.Mode == TubeFedShotgun.ShotgunMode.Automatic && _hasPlayed == false)
                    {
                        // Returning to pump mode turns the slam-fire trigger back on and restores
                        // the base values and the extra barrel; the fore-end objects are not
                        // swapped here.
                        Weapon.Mode = TubeFedShotgun.ShotgunMode.PumpMode;
                        Weapon.UsesSlamFireTrigger = true;

                        Animator.Play(AnimAlt2BaseName);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, Alt2BaseAudio, Weapon.transform.position);

                        Weapon.AudioClipSet = BaseAudioSet;
                        Weapon.RecoilProfile = BaseRecoil;
                        Weapon.MuzzlePos = BaseMuzzlePoint;
                        Weapon.CurrentMuzzle = BaseMuzzlePoint;
                        AdditionalBarrel.SetActive(true);
                        Weapon.Bolt.Speed_Forward = BaseForwardSpeed;
                        Weapon.Bolt.Speed_Rearward = BaseRearwardSpeed;
                        Weapon.Bolt.SpringStiffness = BaseStiffness;
                        _hasPlayed = true;
                    }
                    else if (Weapon.Mode == TubeFedShotgun.ShotgunMode.PumpMode && _hasPlayed == false)
                    {
                        // Entering automatic mode turns slam fire off and locks the handle before
                        // the animation and property swap.
                        Weapon.Mode = TubeFedShotgun.ShotgunMode.Automatic;
                        Weapon.UsesSlamFireTrigger = false;

                        Weapon.Handle.LockHandle();
                        Animator.Play(AnimBase2AltName);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, Base2AltAudio, Weapon.transform.position);
                        Weapon.AudioClipSet = AltAudioSet;
                        Weapon.RecoilProfile = AltRecoil;
                        Weapon.MuzzlePos = AltMuzzlePoint;
                        Weapon.CurrentMuzzle = AltMuzzlePoint;

                        ForeSG.SetActive(false);
                        ForeSR.SetActive(true);

                        AdditionalBarrel.SetActive(false);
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
