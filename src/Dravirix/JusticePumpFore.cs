/*
 * Runs the fore grip of a closed-bolt weapon as both a sliding pump and a switch between two
 * firing setups keyed to the secondary switch's current mode: FullAuto uses the base round, audio
 * and recoil, and Single uses the alt ones. FixedUpdate swaps the chambered round to match the
 * mode and eases PumpHolder open or shut. UpdateInteraction opens the pump on an up gesture,
 * slides the fore between the two points with the hand, and steps CurPos. Moving the fore forward
 * and then back to rear starts a transform. An up gesture then finishes it by cycling the mode,
 * while a down gesture closes it unchanged.
 */
using System;
using UnityEngine;
using FistVR;
namespace Dravirix
{
    public class JusticePumpFore : FVRAlternateGrip
    {
        public ClosedBoltWeapon Weapon;
        public Transform PumpHolder;
        public ClosedBoltSecondarySwitch Switch;
        public Animator Animator;
        public Transform Point_Forward;
        public Transform Point_Rearward;
        public AudioEvent AudEvent_PumpClose;
        public AudioEvent AudEvent_PumpOpen;
        public AudioEvent AudEvent_PumpForward;
        public AudioEvent AudEvent_PumpRearward;
        public FVRFirearmAudioSet BaseAudioSet;
        public FVRFirearmAudioSet AltAudioSet;
        public FVRFireArmRecoilProfile BaseRecoil;
        public FVRFireArmRecoilProfile AltRecoil;
        public FireArmRoundType BaseRoundType;
        public FireArmRoundType AltRoundType;
        /// <summary>
        /// Hand offset along the fore's local z, captured in BeginInteraction so that grabbing
        /// off-centre does not make the fore jump under the hand.
        /// </summary>
        private float m_handZOffset;
        private float m_curSlideSpeed;
        /// <summary>
        /// Slide positions along z: the current value, the target taken from the hand, and the two
        /// limits read in Awake from Point_Forward and Point_Rearward.
        /// </summary>
        private float m_slideZ_current;
        private float m_slideZ_heldTarget;
        private float m_slideZ_forward;
        private float m_slideZ_rear;
        /// <summary>
        /// Compared with LastPos in UpdateInteraction to detect arrivals at and departures from
        /// each end; LastPos is updated at the end of every call.
        /// </summary>
        public M203_Fore.ForePos CurPos = M203_Fore.ForePos.Rear;
        public M203_Fore.ForePos LastPos = M203_Fore.ForePos.Rear;
        /// <summary>
        /// SmoothDamp velocity for PumpHolder, carried across FixedUpdate calls.
        /// </summary>
        private float m_curPumpRotSpeed = 0.1f;
        /// <summary>
        /// True only during the UpdateInteraction call in which the up gesture is pressed; it is
        /// reset at the start of each call.
        /// </summary>
        private bool m_isTransformButtonPressed;
        /// <summary>
        /// Set when the fore returns to rear after being forwarded and cleared when the transform
        /// finishes. While it is set, the up gesture cannot reopen the pump and FixedUpdate leaves
        /// PumpHolder where it is.
        /// </summary>
        private bool m_isTransforming;
        private bool m_isInspMode;
        /// <summary>
        /// Set on first arrival at the forward end; a return to rear starts the transform only
        /// while it is set.
        /// </summary>
        private bool m_isPumpForwarded;
        public string AnimBase2AltPreName = "Base2AltPre";
        public string AnimAlt2BasePreName = "Alt2BasePre";
        public string AnimBase2AltPostName = "Base2AltPost";
        public string AnimAlt2BasePostName = "Alt2BasePost";
        public string AnimBaseInspName = "BaseInsp";
        public string AnimAltInspName = "AltInsp";
        /// <summary>
        /// While true, the slide position is not updated and PumpHolder eases back to x = 0.
        /// </summary>
        private bool m_isPumpClosed = true;

        /// <summary>
        /// Caches the slide limits from the two point transforms and plays the close sound once at
        /// spawn.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            m_slideZ_current = base.transform.localPosition.z;
            m_slideZ_forward = this.Point_Forward.localPosition.z;
            m_slideZ_rear = this.Point_Rearward.localPosition.z;
            Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            SM.PlayCoreSound(FVRPooledAudioType.Generic, this.AudEvent_PumpClose, this.Weapon.transform.position);
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            this.m_handZOffset = base.transform.InverseTransformPoint(hand.Input.Pos).z;
        }

        /// <summary>
        /// Reads the secondary switch each physics step. In FullAuto a chambered round of another
        /// type is replaced by the base type of the same class, and in Single by the alt type.
        /// Other mode types leave the chamber as is, and nothing changes when the target type has
        /// no round of that class. For example, a chambered alt round of class X becomes the base
        /// round of class X only if that pairing exists.
        /// </summary>
        public void FixedUpdate()
        {
            if (Switch.Modes[Switch.CurModeIndex].ModeType == ClosedBoltWeapon.FireSelectorModeType.FullAuto)
            {
                if (Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundType != BaseRoundType)
                {
                    if (AM.DoesClassExistForType(Weapon.Chamber.m_round.RoundClass, BaseRoundType))
                    {
                        GameObject go = AM.GetRoundSelfPrefab(
                            BaseRoundType,
                            Weapon.Chamber.m_round.RoundClass
                        ).GetGameObject();

                        // SetRound with false replaces the chambered round with the prefab's
                        // FVRFireArmRound.
                        Weapon.Chamber.SetRound(go.GetComponent<FVRFireArmRound>(), false);
                    }
                }
            }

            if (Switch.Modes[Switch.CurModeIndex].ModeType == ClosedBoltWeapon.FireSelectorModeType.Single)
            {
                if (Weapon.Chamber != null && Weapon.Chamber.m_round != null &&
                    Weapon.Chamber.m_round.RoundType != AltRoundType)
                {
                    if (AM.DoesClassExistForType(Weapon.Chamber.m_round.RoundClass, AltRoundType))
                    {
                        GameObject go = AM
                            .GetRoundSelfPrefab(AltRoundType, Weapon.Chamber.m_round.RoundClass)
                            .GetGameObject();

                        Weapon.Chamber.SetRound(go.GetComponent<FVRFireArmRound>(), false);
                    }
                }
            }

            // PumpHolder x eases toward 1 when open and 0 when closed, with a 0.1 s smooth time,
            // while y and z are forced to 0. During a transform a closed pump is not moved.
            if (!m_isPumpClosed)
            {
                PumpHolder.localPosition = new Vector3(
                    Mathf.SmoothDamp(PumpHolder.localPosition.x, 1f, ref m_curPumpRotSpeed, 0.1f),
                    0f,
                    0f
                );
            }
            else
            {
                if (!m_isTransforming)
                    PumpHolder.localPosition = new Vector3(
                        Mathf.SmoothDamp(PumpHolder.localPosition.x, 0f, ref m_curPumpRotSpeed, 0.1f),
                        0f,
                        0f
                    );
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);

            Vector2 slideMinMax = new Vector2(m_slideZ_rear, m_slideZ_forward);
            Vector3 heldPointWorld;
            float curLocalZ = m_slideZ_current;

            m_isTransformButtonPressed = false;
            //单双发模式切换
            if (!hand.IsInStreamlinedMode &&
                     hand.Input.TouchpadDown &&
                     Vector3.Angle(hand.Input.TouchpadAxes, Vector2.up) < 45f
                     ||
                     (hand.IsInStreamlinedMode && m_hand.Input.BYButtonDown)
                 )
            {
                m_isTransformButtonPressed = true;
                // The opening check reads Weapon's own fire selector, not the secondary switch.
                // Safe or a running transform blocks it; otherwise the pump opens and the hammer
                // is uncocked.
                if (Weapon.FireSelector_Modes[Weapon.m_fireSelectorMode].ModeType != ClosedBoltWeapon.FireSelectorModeType.Safe
                    && !m_isTransforming)
                {
                    m_isPumpClosed = false;
                    Weapon.PlayAudioAsHandling(AudEvent_PumpOpen, this.gameObject.transform.position);
                    Weapon.m_isHammerCocked = false;
                }
            }

            if (base.IsHeld)
            {
                // The hand position is shifted back by the grab offset, scaled by the weapon's
                // local x scale. It is then projected onto the segment between the two points and
                // expressed as a z in the weapon's local space.
                Vector3 worldPos = hand.Input.Pos - base.transform.forward * this.m_handZOffset * Weapon.transform.localScale.x;
                heldPointWorld = base.GetClosestValidPoint(this.Point_Forward.position, this.Point_Rearward.position, worldPos);
                m_slideZ_heldTarget = Weapon.transform.InverseTransformPoint(heldPointWorld).z;

                // The fore moves at most 5 units per second toward the hand, for example about
                // 0.056 per frame at 90 frames per second.
                curLocalZ = Mathf.MoveTowards(this.m_slideZ_current, m_slideZ_heldTarget, 5f * Time.deltaTime);
            }

            curLocalZ = Mathf.Clamp(curLocalZ, slideMinMax.x, slideMinMax.y);


            // A closed pump keeps m_slideZ_current and its position, but the classification below
            // still uses curLocalZ.
            if (Mathf.Abs(curLocalZ - this.m_slideZ_current) > Mathf.Epsilon)
                if (!m_isPumpClosed)
                {
                    this.m_slideZ_current = curLocalZ;
                    base.transform.localPosition = new Vector3(
                        base.transform.localPosition.x,
                        base.transform.localPosition.y,
                        this.m_slideZ_current
                    );

                }
                else
                {
                    this.m_curSlideSpeed = 0f;
                }

            M203_Fore.ForePos nextPos;

            // Forward allows a 0.003 tolerance and rear only 0.001; anything else counts as Mid.
            if (Mathf.Abs(curLocalZ - this.m_slideZ_forward) < 0.003f)
            {
                nextPos = M203_Fore.ForePos.Forward;
            }
            else if (Mathf.Abs(curLocalZ - this.m_slideZ_rear) < 0.001f)
            {
                nextPos = M203_Fore.ForePos.Rear;
            }
            else
            {
                nextPos = M203_Fore.ForePos.Mid;
            }
            int cp = (int)this.CurPos;
            // Clamping to one integer step from the current value means CurPos changes by at most
            // one enum step per call, so moving from one end to the other takes more than one
            // call.
            this.CurPos = (M203_Fore.ForePos)Mathf.Clamp((int)nextPos, cp - 1, cp + 1);

            // 后移触发检视动画——只在泵处于向前状态时触发
            if (CurPos == M203_Fore.ForePos.Rear && LastPos != M203_Fore.ForePos.Rear && m_isPumpForwarded)
            {
                // The order of these branches matters. A return to rear after forwarding is
                // checked first; it starts the transform and plays the inspect animation for the
                // current mode, which is alt unless the mode is FullAuto.
                Weapon.PlayAudioAsHandling(AudEvent_PumpRearward, this.gameObject.transform.position);
                Animator.Play(Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                    ? AnimAltInspName
                    : AnimBaseInspName);
                this.m_isTransforming = true;
                Weapon.m_isHammerCocked = false;
                
            }
            else if (CurPos != M203_Fore.ForePos.Rear && LastPos == M203_Fore.ForePos.Rear
                )
            {
                // Leaving the rear end marks the pump open, so the slide keeps following the hand.
                m_isPumpClosed = false;
            }
            else if(CurPos == M203_Fore.ForePos.Forward && LastPos != M203_Fore.ForePos.Forward 
                    && !m_isPumpForwarded
                )
            {
                // The first arrival at the forward end plays the pre-animation toward the other
                // mode and records m_isPumpForwarded; the hammer stays uncocked.
                Weapon.PlayAudioAsHandling(AudEvent_PumpForward, this.gameObject.transform.position);
                Animator.Play(Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                ?AnimAlt2BasePreName
                :AnimBase2AltPreName);
                m_isPumpForwarded = true;
                Weapon.m_isHammerCocked = false;
                
            }
            else if(CurPos == M203_Fore.ForePos.Rear && LastPos == M203_Fore.ForePos.Rear)
            {
                // Resting at rear during a transform waits for a choice. An up gesture cycles the
                // switch, then picks the animation, audio set, recoil and reciprocating barrel
                // from the new mode. For example, if cycling leaves Single, the result is
                // Base2AltPost, AltAudioSet, AltRecoil and no reciprocating barrel.
                if (m_isTransforming)
                {
                    if(m_isTransformButtonPressed)
                    {
                        // 切换模式并播放 Post 动画
                        Switch.CycleMode();
                        Weapon.PlayAudioAsHandling(AudEvent_PumpClose, this.gameObject.transform.position);
                        Animator.Play(Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                            ? AnimBase2AltPostName
                            : AnimAlt2BasePostName);
                        Weapon.AudioClipSet = Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                            ? AltAudioSet
                            : BaseAudioSet;
                        Weapon.RecoilProfile = Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                            ? AltRecoil
                            : BaseRecoil;
                        Weapon.Bolt.HasReciprocatingBarrel = Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                            ? false : true;

                        // 结束处理
                        m_isTransforming = false;
                        m_isPumpForwarded = false;
                        m_isPumpClosed = true;
                        Weapon.m_isHammerCocked = true;
                    }
                    else if((hand.IsInStreamlinedMode && m_hand.Input.AXButtonDown) ||
                            (!hand.IsInStreamlinedMode &&
                             hand.Input.TouchpadPressed &&
                             Vector3.Angle(hand.Input.TouchpadAxes, Vector2.down) < 45f))
                    {
                        // The down gesture uses TouchpadPressed, so a press that is held down also
                        // counts. It closes the pump with the Post animation of the unchanged
                        // mode.
                        Weapon.PlayAudioAsHandling(AudEvent_PumpClose, this.gameObject.transform.position);
                        Animator.Play(Switch.Modes[Switch.CurModeIndex].ModeType != ClosedBoltWeapon.FireSelectorModeType.FullAuto
                            ? AnimBase2AltPostName
                            : AnimAlt2BasePostName);

                        //结束处理
                        m_isTransforming = false;
                        m_isPumpForwarded = false;
                        m_isPumpClosed = true;
                        Weapon.m_isHammerCocked = true;
                    }
                }
            }
            // Updating LastPos last makes the checks above compare against the previous call's
            // position.
            LastPos = CurPos;
        }
    }
}
