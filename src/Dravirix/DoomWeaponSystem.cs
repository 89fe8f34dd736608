/*
 * Runs a two-mode closed-bolt weapon with a break-open hinge. FixedUpdate moves the hinge through
 * Latched, Opening, Open and Closing in response to touchpad or button presses, hand flicks and an
 * off-hand slap, and enables the magazine triggers only while the hinge is open. Update does
 * nothing unless the weapon is held. While held, it converts the chambered round to the current
 * mode's round class and plays two-part empty-reload animations keyed to the hinge state. In the
 * alternate mode it also turns each shot counted by ShotFired into a fire animation and extra
 * magazine drain. A touchpad-left press or the BY button cycles the secondary switch and copies
 * that mode's audio, recoil, muzzle, bolt tuning, glow lines and bipod availability onto the
 * weapon.
 */
using FistVR;
using UnityEngine;
using RootMotion.FinalIK;
using UnityEngine.UI;

namespace Dravirix
{
    public class DoomWeaponSystem : MonoBehaviour
    {
        //Declaration
        public ClosedBoltWeapon Weapon;
        public Animator Animator;
        public ClosedBoltSecondarySwitch Switch;
        public PIPScopeController Scope;
        public AudioEvent Base2AltAudio, Alt2BaseAudio, FirstPulloutAudio, BaseReloadEmptyP1Audio, BaseReloadEmptyP2Audio, AltReloadEmptyP1Audio, AltReloadEmptyP2Audio;
        public FVRFirearmAudioSet BaseAudioSet, AltAudioSet;
        public FVRFireArmRecoilProfile BaseRecoil, AltRecoil;
        public FireArmRoundClass BaseRoundClass, AltRoundClass;
        public Transform BaseMuzzlePoint, AltMuzzlePoint;
        public BoxCollider MagGrabTrigger, MagInsertTrigger;
        public FVRFireArmBipod Bipod;
        public BoxCollider BipodTrigger;

        /// <summary>
        /// Copied onto the bolt's forward speed, rearward speed and spring stiffness when the
        /// switch enters the base or alternate mode.
        /// </summary>
        public float BaseForwardSpeed, BaseRearwardSpeed, BaseStiffness;
        public float AltForwardSpeed, AltRearwardSpeed, AltStiffness;

        public GameObject BaseGlowingLineLeft, BaseGlowingLineRight, AltGlowingLineLeft, AltGlowingLineRight;
        public string AnimBase2AltName = "Base2Alt";
        public string AnimAlt2BaseName = "Alt2Base";
        public string AnimAltReloadP1Name = "AltReloadEmptyP1";
        public string AnimAltReloadP2Name = "AltReloadEmptyP2";
        public string AnimBaseReloadP1Name = "BaseReloadEmptyP1";
        public string AnimBaseReloadP2Name = "BaseReloadEmptyP2";
        public string AnimAltRechamberName = "AltRechamber";
        public string AnimAltFireName = "AltFire";
        /// <summary>
        /// Rounds drained after an alternate-mode shot; the loop in Update removes one fewer than
        /// this, so the default 5 removes four.
        /// </summary>
        public int AmountToConsume = 5;

        //Program
        private bool _hasPlayed = true, _hasPlayedReloadEmptyP1 = false, _hasPlayedReloadEmptyP2 = true, AllowRechamberAnim = true;

        //Declaration
        public void Awake()
        {
            // AlwaysAnimate keeps the animator advancing when the weapon is off screen, so states
            // started with Animator.Play still run.
            Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            SM.PlayCoreSound(FVRPooledAudioType.Reload, FirstPulloutAudio, Weapon.transform.position);
            // Paired with the removal in OnDestroy; without it the scene settings would keep
            // calling into a destroyed component.
            GM.CurrentSceneSettings.ShotFiredEvent += this.ShotFired;
        }

        //Program
        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= this.ShotFired;
        }

        //Program to get the number of bullets fired.
        private int LastMode = 0, ShotsSoFar = 0;
        public void ShotFired(FVRFireArm fireArm)
        {
            // The event is raised for every firearm in the scene, so only shots from this weapon
            // are counted.
            if(fireArm == Weapon)
            {
                if(fireArm.m_hand != null)
                {
                    ShotsSoFar++;
                }
            }
        }

        //? HINGE CODE
        #region HINGE CODE!!
        //Hingse stuff
        [Header("Base Hinge Params")]
        public Transform Hinge;
        public FVRPhysicalObject.Axis HingeAxis;
        /// <summary>
        /// Cycle is Latched, Opening, Open, Closing, back to Latched; Unlatch and Latch only start
        /// a transition from the resting state at either end.
        /// </summary>
        public Flaregun.HingeState m_hingeState = Flaregun.HingeState.Latched;

        public AudioEvent HingeOpenSound;
        public AudioEvent HingeCloseSound;

        /// <summary>
        /// Full-open hinge angle in degrees; the hinge sits at m_hingeLerp times this, e.g. 33 at
        /// lerp 0.5 with the default 66.
        /// </summary>
        public float RotationOpen = 66f;

        /// <summary>
        /// 0 when latched, 1 when open; moved between them in FixedUpdate while opening or closing.
        /// </summary>
        private float m_hingeLerp;

        public ParticleSystem PSysPlayWhenOpen;

        public Transform SlapPoint;
        /// <summary>
        /// The off hand must come within this distance of SlapPoint for a slap to close the hinge.
        /// </summary>
        public float SlapDistance = .1f;

        //Program
        public void ToggleLatchState()
        {
            // Presses during Opening or Closing do nothing; only a resting hinge toggles.
            if(this.m_hingeState == Flaregun.HingeState.Latched)
            {
                this.Unlatch();
            }else if(this.m_hingeState == Flaregun.HingeState.Open)
            {
                this.Latch();
            }
        }

        //Program
        public void Unlatch()
        {
            if(this.m_hingeState == Flaregun.HingeState.Latched)
            {
                this.m_hingeState = Flaregun.HingeState.Opening;
                this.m_hingeLerp = 0f;
                SM.PlayCoreSound(FVRPooledAudioType.Reload, this.HingeOpenSound, base.transform.position);
                // Opening uncocks the hammer and enables the magazine grab and insert triggers,
                // which Latch disables again.
                Weapon.m_isHammerCocked = false;
                this.MagGrabTrigger.enabled = true;
                this.MagInsertTrigger.enabled = true;
            }
        }

        //Program
        bool HasEjected = false;
        public void Latch()
        {
            if(this.m_hingeState == Flaregun.HingeState.Open)
            {
                this.m_hingeState = Flaregun.HingeState.Closing;
                this.m_hingeLerp = 1f;
                SM.PlayCoreSound(FVRPooledAudioType.Reload, this.HingeCloseSound, base.transform.position);
                // With an empty chamber the bolt gets a firing impulse as if a shot had fired; the
                // hammer is cocked on every close, whether or not the chamber was empty.
                if (!Weapon.Chamber.IsFull) Weapon.Bolt.ImpartFiringImpulse(); Weapon.m_isHammerCocked = true;
                this.MagGrabTrigger.enabled = false;
                this.MagInsertTrigger.enabled = false;
            }
        }

        //Program
        public void SetAnimatedComponent(Transform t, float val, FVRPhysicalObject.InterpStyle interp, FVRPhysicalObject.Axis axis)
        {
            // Maps X, Y and Z to component index 0, 1 and 2; InterpStyles other than Position and
            // Rotation leave the transform untouched.
            int axisIndex = (axis != FVRPhysicalObject.Axis.X) ? ((axis != FVRPhysicalObject.Axis.Y) ? 2 : 1) : 0;
            if (interp == FVRPhysicalObject.InterpStyle.Position)
            {
                Vector3 localPosition = t.localPosition;
                localPosition[axisIndex] = val;
                t.localPosition = localPosition;
            }
            else if (interp == FVRPhysicalObject.InterpStyle.Rotation)
            {
                Vector3 localEulerAngles = t.localEulerAngles;
                localEulerAngles[axisIndex] = val;
                t.localEulerAngles = localEulerAngles;
            }
        }


        //Program
        public void FixedUpdate()
        {
            // All hinge input and motion run only while a hand holds the weapon, so a hinge
            // dropped mid-swing stays where it is.
            FVRViveHand hand = Weapon.m_hand;

            if(hand != null)
            {
                // Keeps the particle effect playing only in the Open state, starting or stopping
                // it on the first held step after the state changes.
                if (!PSysPlayWhenOpen.isPlaying && m_hingeState == Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Play();
                }

                if (PSysPlayWhenOpen.isPlaying && m_hingeState != Flaregun.HingeState.Open)
                {
                    PSysPlayWhenOpen.Stop();
                }

                // Hand velocity along this object's local X axis: a flick faster than 3 units per
                // second toward +X closes an open hinge, and one toward −X ejects the magazine
                // while it is open.
                float RightVel = transform.InverseTransformDirection(hand.Input.VelLinearWorld).x;

                if (RightVel > 3f && m_hingeState == Flaregun.HingeState.Open) Latch();

                if (m_hingeState == Flaregun.HingeState.Open && Weapon.Magazine != null && RightVel < -3f)
                {
                    Weapon.EjectMag(false);
                }

                // && binds tighter than ||, so this is (not streamlined, touchpad pressed within
                // 45° of straight down at over 0.4 deflection) or (streamlined and AX pressed).
                if (!hand.IsInStreamlinedMode &&
                    (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.down) <= 45f &&
                    hand.Input.TouchpadAxes.magnitude > 0.4f && hand.Input.TouchpadDown) ||
                    (hand.IsInStreamlinedMode &&
                    hand.Input.AXButtonDown))
                    ToggleLatchState();

                #region HINGE ANIMATION AND OTHER STUFF
                // A slap needs the off hand within SlapDistance of SlapPoint, moving faster than 1
                // unit per second with a direction whose dot with SlapPoint.forward exceeds 0.3
                // (within about 72°). Latch ignores it unless the hinge is Open.
                if (Weapon.IsHeld)
                {
                    FVRViveHand OtherHand = hand.OtherHand;
                    float slapPointDistance = Vector3.Distance(SlapPoint.position, OtherHand.Input.Pos);
                    float slapAlignment = Vector3.Dot(SlapPoint.forward, OtherHand.Input.VelLinearWorld.normalized);
                    if (slapPointDistance < SlapDistance && slapAlignment > 0.3f)
                    {
                        if (OtherHand.Input.VelLinearWorld.magnitude > 1f)
                        {
                            Latch();
                        }
                    }
                }

                if (this.m_hingeState == Flaregun.HingeState.Opening)
                {
                    // Opening speed ramps with lerp squared from 4 to 30 per second: at lerp 0.5
                    // it is 4 + 26·0.25 = 10.5. Inside FixedUpdate, Time.deltaTime returns the
                    // fixed step.
                    this.m_hingeLerp += Time.deltaTime * Mathf.Lerp(4f, 30f, this.m_hingeLerp * this.m_hingeLerp);
                    // Clamping to 1 before the angle is written stops the hinge overshooting
                    // RotationOpen.
                    if (this.m_hingeLerp >= 1f)
                    {
                        this.m_hingeState = Flaregun.HingeState.Open;
                        this.m_hingeLerp = 1f;
                    }
                    this.SetAnimatedComponent(this.Hinge, Mathf.Lerp(0f, RotationOpen, this.m_hingeLerp), FVRPhysicalObject.InterpStyle.Rotation, this.HingeAxis);
                }
                else if (this.m_hingeState == Flaregun.HingeState.Closing)
                {
                    // Closing starts at 3 per second and speeds toward 25 as lerp nears 0, because
                    // (lerp − 1)² grows from 0 to 1.
                    this.m_hingeLerp -= Time.deltaTime * Mathf.Lerp(3f, 25f, (this.m_hingeLerp - 1f) * (this.m_hingeLerp - 1f));
                    if (this.m_hingeLerp <= 0f)
                    {
                        this.m_hingeState = Flaregun.HingeState.Latched;
                        this.m_hingeLerp = 0f;
                    }
                    this.SetAnimatedComponent(this.Hinge, Mathf.Lerp(0f, RotationOpen, this.m_hingeLerp), FVRPhysicalObject.InterpStyle.Rotation, this.HingeAxis);
                }
                #endregion
            }
        }
        #endregion

        private int ShotsSoFar2 = 0;
        /// <summary>
        /// Set once an alternate shot has drained the magazine; cleared only when a live round is
        /// chambered, so further shots before that drain nothing extra.
        /// </summary>
        private bool _hasConsumedAmmo;

        #region UPDATE
        public void Update()
        {
            FVRViveHand hand = Weapon.m_hand;

            if(hand != null)
            {
                #region CHEESY CODE!!
                FVRFireArmChamber FireArmChamber = Weapon.Chamber;
                FVRFireArmMagazine FireArmMag = Weapon.Magazine;
                ClosedBolt FireArmBolt = Weapon.Bolt;

                // Mode index 0 runs the base branch and 1 runs the alternate branch; any other
                // index runs neither, but cycling below still works.
                if (Switch.CurModeIndex == 0)
                {
                    // Base mode discards the shot count, so base-mode shots never reach the
                    // alternate fire logic after a switch.
                    ShotsSoFar = 0;
                    if (FireArmChamber != null)
                    {
                        if (FireArmChamber.m_round != null)
                        {
                            // The chambered round is replaced by the same round type in this
                            // mode's class when that class exists for the type, so a round
                            // chambered in one mode takes on the current mode's class.
                            if (FireArmChamber.m_round.RoundClass != BaseRoundClass)
                            {
                                if (AM.DoesClassExistForType(BaseRoundClass, FireArmChamber.m_round.RoundType))
                                {
                                    FireArmChamber.SetRound(AM.GetRoundSelfPrefab(FireArmChamber.m_round.RoundType, BaseRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                                }
                            }
                        }
                    }
                    // Part one needs no magazine, or an empty one with the bolt forward, plus an
                    // empty chamber and an open hinge; the flag stops it replaying every frame.
                    if (FireArmMag == null || (FireArmMag != null && !FireArmMag.HasARound() && FireArmBolt.CurPos == ClosedBolt.BoltPos.Forward))
                    {
                        if (FireArmChamber.IsFull == false && _hasPlayedReloadEmptyP1 == false && m_hingeState == Flaregun.HingeState.Open)
                        {
                            Animator.Play(AnimBaseReloadP1Name);
                            SM.PlayCoreSound(FVRPooledAudioType.Reload, BaseReloadEmptyP1Audio, Weapon.transform.position);
                            _hasPlayedReloadEmptyP1 = true;
                            _hasPlayedReloadEmptyP2 = false;
                        }
                    }
                    // Part two plays only after part one, once a loaded magazine is in and the
                    // hinge has closed.
                    if (FireArmMag != null && FireArmMag.HasARound() && _hasPlayedReloadEmptyP1 && m_hingeState == Flaregun.HingeState.Latched)
                    {
                        Animator.Play(AnimBaseReloadP2Name);
                        SM.PlayCoreSound(FVRPooledAudioType.Reload, BaseReloadEmptyP2Audio, Weapon.transform.position);
                        _hasPlayedReloadEmptyP1 = false;
                        _hasPlayedReloadEmptyP2 = true;
                    }
                }
                else if (Switch.CurModeIndex == 1)
                {
                    if (FireArmChamber != null)
                    {
                        if (FireArmChamber.m_round != null)
                        {
                            if (FireArmChamber.m_round.RoundClass != AltRoundClass)
                            {
                                if (AM.DoesClassExistForType(AltRoundClass, FireArmChamber.m_round.RoundType))
                                {
                                    FireArmChamber.SetRound(AM.GetRoundSelfPrefab(FireArmChamber.m_round.RoundType, AltRoundClass).GetGameObject().GetComponent<FVRFireArmRound>(), false);
                                }
                            }
                        }
                    }
                    // Unlike the base branch, this check wants the bolt at the rear.
                    if (FireArmMag == null || (FireArmMag != null && !FireArmMag.HasARound() && FireArmBolt.CurPos == ClosedBolt.BoltPos.Rear))
                    {
                        if (FireArmChamber.IsFull == false && _hasPlayedReloadEmptyP1 == false && m_hingeState == Flaregun.HingeState.Open)
                        {
                            _hasPlayedReloadEmptyP2 = false;
                            Animator.Play(AnimAltReloadP1Name);
                            SM.PlayCoreSound(FVRPooledAudioType.Reload, AltReloadEmptyP1Audio, Weapon.transform.position);
                            _hasPlayedReloadEmptyP1 = true;
                        }
                    }
                    // The alternate part two also blocks the rechamber animation until the next
                    // alternate shot.
                    if (FireArmMag != null && FireArmMag.HasARound() && _hasPlayedReloadEmptyP2 == false && m_hingeState == Flaregun.HingeState.Latched)
                    {
                        _hasPlayedReloadEmptyP1 = false;
                        Animator.Play(AnimAltReloadP2Name);
                        SM.PlayCoreSound(FVRPooledAudioType.Reload, AltReloadEmptyP2Audio, Weapon.transform.position);
                        _hasPlayedReloadEmptyP2 = true;
                        AllowRechamberAnim = false;
                    }
                    // Each counted shot plays the fire animation and re-enables rechambering. The
                    // count is zeroed, so several shots between frames still yield one animation.
                    if (ShotsSoFar > 0)
                    {
                        Animator.Play(AnimAltFireName);
                        AllowRechamberAnim = true;
                        ShotsSoFar = 0;
                        if (!_hasConsumedAmmo)
                        {
                            if (FireArmMag != null && FireArmMag.HasARound())
                            {
                                // Runs AmountToConsume − 1 times: with the default 5, four more
                                // rounds leave the magazine on top of the fired one.
                                for (int i = 1; i < AmountToConsume; i++)
                                {
                                    FireArmMag.RemoveRound();
                                }
                            }
                        }

                        _hasConsumedAmmo = true;
                    }

                    // Replays the rechamber animation on every frame the bolt is back with rounds
                    // left, unless an alternate reload has blocked it.
                    if (FireArmBolt.CurPos == ClosedBolt.BoltPos.Rear && FireArmMag != null && FireArmMag.HasARound() && AllowRechamberAnim)
                    {
                        Animator.Play(AnimAltRechamberName);
                    }

                    // A live chambered round re-arms the drain for the next alternate shot.
                    if (FireArmChamber.IsFull && !FireArmChamber.IsSpent)
                    {
                        _hasConsumedAmmo = false;
                    }
                }

                // Same precedence as the hinge toggle: touchpad pressed within 45° of left, or BY
                // in streamlined mode.
                if (!hand.IsInStreamlinedMode && 
                    (Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) <= 45f && 
                    hand.Input.TouchpadAxes.magnitude > 0.4f && hand.Input.TouchpadDown) || 
                    (hand.IsInStreamlinedMode && 
                    hand.Input.BYButtonDown))
                {
                    // Switching needs a live chambered round, a loaded magazine and a latched
                    // hinge; CycleMode advances the switch, and the new index decides which
                    // settings are applied.
                    if (FireArmChamber.IsFull && !FireArmChamber.IsSpent && FireArmMag != null && FireArmMag.HasARound() && m_hingeState == Flaregun.HingeState.Latched)
                    {
                        Switch.CycleMode();

                        if (Switch.CurModeIndex == 0)
                        {
                            Animator.Play(AnimAlt2BaseName);
                            SM.PlayCoreSound(FVRPooledAudioType.Reload, Alt2BaseAudio, Weapon.transform.position);
                            Weapon.AudioClipSet = BaseAudioSet;
                            Weapon.RecoilProfile = BaseRecoil;
                            Weapon.MuzzlePos = BaseMuzzlePoint;
                            Weapon.CurrentMuzzle = BaseMuzzlePoint;
                            FireArmBolt.Speed_Forward = BaseForwardSpeed;
                            FireArmBolt.Speed_Rearward = BaseRearwardSpeed;
                            FireArmBolt.SpringStiffness = BaseStiffness;
                            BaseGlowingLineLeft.SetActive(true); BaseGlowingLineRight.SetActive(true);
                            AltGlowingLineLeft.SetActive(false); AltGlowingLineRight.SetActive(false);
                            // Base mode disables the bipod trigger and folds an expanded bipod, so
                            // the bipod is only available in the alternate mode.
                            BipodTrigger.enabled = false;
                            if (Bipod.m_isBipodExpanded)
                            {
                                Bipod.Contract(false);
                            }
                        }
                        else if (Switch.CurModeIndex == 1)
                        {
                            Animator.Play(AnimBase2AltName);
                            SM.PlayCoreSound(FVRPooledAudioType.Reload, Base2AltAudio, Weapon.transform.position);
                            Weapon.AudioClipSet = AltAudioSet;
                            Weapon.RecoilProfile = AltRecoil;
                            Weapon.MuzzlePos = AltMuzzlePoint;
                            Weapon.CurrentMuzzle = AltMuzzlePoint;
                            FireArmBolt.Speed_Forward = AltForwardSpeed;
                            FireArmBolt.Speed_Rearward = AltRearwardSpeed;
                            FireArmBolt.SpringStiffness = AltStiffness;
                            BaseGlowingLineLeft.SetActive(false); BaseGlowingLineRight.SetActive(false);
                            AltGlowingLineLeft.SetActive(true); AltGlowingLineRight.SetActive(true);
                            BipodTrigger.enabled = true;
                        }
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
