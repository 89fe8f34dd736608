/*
 * Drives a weapon that switches between a base mode, where one gun model matching the holding hand
 * is shown, and an alt mode, where two instances merge and the merged one fires extra projectiles
 * from a secondary magazine. Update runs only while the gun is held. It plays reload and fire
 * animations from magazine, bolt and shot-count state, and reads a swap gesture that starts or
 * cancels a pending transform through _isInTransformProcess. Base2AltP2 completes a merge: the
 * fore instance hands its magazine to its partner and hides itself. The split runs in Update when
 * Alt2BaseGrip is grabbed, reactivating the partner and calling Alt2BaseP2 on both.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

namespace Dravirix
{
    public class JudgmentWeaponSystem : MonoBehaviour
    {
        /// <summary>
        /// Static registry shared by every instance: Awake adds this instance unless it is already
        /// listed, and OnDestroy removes it.
        /// </summary>
        public static readonly List<JudgmentWeaponSystem> AllInstances = new List<JudgmentWeaponSystem>();
        /// <summary>
        /// Values held in CurMode; ModeAlt is the merged state in which ShotFired also draws rounds
        /// from the secondary magazine.
        /// </summary>
        public const int ModeBase = 0;
        public const int ModeAlt = 1;

        public OpenBoltReceiver Weapon;
        public Animator Animator;
        public AudioEvent Base2AltP1Audio;
        public AudioEvent Base2AltP2Audio;
        public AudioEvent Alt2BaseP1Audio;
        public AudioEvent Alt2BaseP2Audio;
        public AudioEvent BaseChamberAudio;
        public AudioEvent AltChamberAudio;
        public FVRFirearmAudioSet BaseAudioSet;
        public FVRFirearmAudioSet AltAudioSet;
        public Transform BaseMuzzlePoint;
        public Transform AltMuzzlePoint;
        public Transform AltSecondMuzzlePoint;
        public FVRInteractiveObject Alt2BaseGrip;
        public BoxCollider AltGripCollider;
        public GameObject GunLeft;
        public GameObject GunRight;
        public GameObject MagazineHolder;
        public BoxCollider MagazineGrabTrigger;
        public CapsuleCollider SecondaryMagazineTriggerWell;
        public GameObject MainGunMagazineLocation;
        public GameObject ForeGunMagazineLocation;
        public Transform ForeGunSpawnPoint;

        public string AnimBase2AltP1Name = "Base2AltP1";
        public string AnimBase2AltP2Name = "Base2AltP2";
        public string AnimAlt2BaseP1Name = "Alt2BaseP1";
        public string AnimAlt2BaseP2Name = "Alt2BaseP2";
        public string AnimAltReloadP1Name = "AltReloadP1";
        public string AnimAltReloadP2Name = "AltReloadP2";
        public string AnimBaseReloadLP1Name = "BaseReloadLP1";
        public string AnimBaseReloadLP2Name = "BaseReloadLP2";
        public string AnimBaseReloadRP1Name = "BaseReloadRP1";
        public string AnimBaseReloadRP2Name = "BaseReloadRP2";
        public string AnimBaseFireLName = "BaseFireL";
        public string AnimBaseFireRName = "BaseFireR";
        public string AnimAltFireName = "AltFire";

        /// <summary>
        /// Latch shared by both modes' reload logic. It is set when the first reload animation
        /// plays on an empty or missing magazine with the bolt forward, and cleared when a magazine
        /// with a round is seen, so each phase plays once per reload.
        /// </summary>
        private bool _hasPlayedReloadEmpty = false;
        private FVRViveHand hand;
        private int CurMode = ModeBase;
        /// <summary>
        /// Partner instance recorded by Base2AltP2; the split in Update reactivates it only while
        /// it is inactive, then clears this field.
        /// </summary>
        private JudgmentWeaponSystem _theOtherWeapon;
        /// <summary>
        /// True from the first phase of a swap gesture until the transform completes or the same
        /// gesture is repeated to cancel it; in base mode IsPreparedForMerge reports it.
        /// </summary>
        public bool _isInTransformProcess = false;
        /// <summary>
        /// Shots of Weapon counted by ShotFired and reset by Update, so several shots within one
        /// frame still play a single fire animation.
        /// </summary>
        private int ShotsSoFar = 0;

        public int CurrentMode { get { return CurMode; } }
        public bool IsPreparedForMerge { get { return CurMode == ModeBase && _isInTransformProcess; } }

        /// <summary>停靠锚点：JudgmentTriggerMain 优先，没有则 fallback 到自身位置。</summary>
        private Transform _cachedDockPoint;
        /// <summary>
        /// Looks for a JudgmentTriggerMain first among this object's children, then anywhere under
        /// the root, inactive objects included, and caches its transform. When none is found the
        /// cache stays null, so each later call repeats both searches and returns this transform.
        /// </summary>
        public Transform GetDockPoint()
        {
            if (_cachedDockPoint == null)
            {
                JudgmentTriggerMain t = GetComponentInChildren<JudgmentTriggerMain>(true);
                if (t == null) t = transform.root.GetComponentInChildren<JudgmentTriggerMain>(true);
                if (t != null) _cachedDockPoint = t.transform;
            }
            return _cachedDockPoint != null ? _cachedDockPoint : transform;
        }
        public void Awake()
        {
            if (!AllInstances.Contains(this)) AllInstances.Add(this);

            // AlwaysAnimate keeps the Animator updating even when the model is not rendered, so
            // animations started from Update are not paused off-screen.
            if (Animator != null) Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

            // 预制体没配齐就别硬往下走，直接报错退出
            if (Weapon == null || Animator == null)
            {
                Debug.LogError("[Judgment] 预制体没配好：Weapon=" + (Weapon != null ? "有" : "空") + " / Animator=" + (Animator != null ? "有" : "空"), this);
                // Returning here leaves _subscribedToShotFired false, which tells OnDestroy not to
                // unsubscribe.
                return;
            }

            SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, BaseChamberAudio, Weapon.transform.position);

            // The scene-wide event reports every firearm's shots; ShotFired filters for this
            // instance's Weapon.
            GM.CurrentSceneSettings.ShotFiredEvent += ShotFired;
            _subscribedToShotFired = true;

        }
        private bool _subscribedToShotFired = false;
        public void OnDestroy()
        {
            AllInstances.Remove(this);
            // 只有 Awake 时成功订阅的实例才取消订阅；
            // 否则 CurrentSceneSettings 可能为 null（本来是 Awake 时就没订阅）
            if (_subscribedToShotFired && GM.CurrentSceneSettings != null)
            {
                GM.CurrentSceneSettings.ShotFiredEvent -= ShotFired;
            }
        }

        /// <summary>
        /// Runs for every shot in the scene and ignores shots that are not from Weapon or that are
        /// fired while it is not held. The shot counter rises in both modes. Only in alt mode does
        /// it also take one round from secondary slot 0 and fire that round's projectiles from
        /// AltSecondMuzzlePoint, alongside the shot that raised the event. A missing slot,
        /// magazine, round or FVRFireArmRound component ends the call with no extra shot.
        /// </summary>
        public void ShotFired(FVRFireArm fireArm)
        {
            if (fireArm != Weapon) return;
            if (Weapon == null || Weapon.m_hand == null) return;

            ShotsSoFar++;

            if (CurMode != ModeAlt) return;

            // 副模式（散弹）使用副弹仓发射
            if (Weapon.SecondaryMagazineSlots == null
                || Weapon.SecondaryMagazineSlots.Length < 1
                || Weapon.SecondaryMagazineSlots[0] == null) return;

            FVRFireArmMagazine mag = Weapon.SecondaryMagazineSlots[0].Magazine;
            if (mag == null || !mag.HasARound()) return;

            GameObject roundGo = mag.RemoveRound(false);
            if (roundGo == null) return;

            FVRFireArmRound round = roundGo.GetComponent<FVRFireArmRound>();
            if (round == null) return;

            // 复刻原版 FireSingle 的弹道/扩散/初速乘区
            float chamberVel = AM.GetChamberVelMult(round.RoundType,
                Vector3.Distance(Weapon.Chamber.transform.position, AltSecondMuzzlePoint.position));
            // The fixed drop and drift for the weapon's accuracy class are scaled by the same
            // factor and then added to each projectile's rotation angles.
            float dropAdjust = Weapon.GetCombinedFixedDrop(Weapon.AccuracyClass) * 0.0166667f;
            Vector2 driftAdjust = Weapon.GetCombinedFixedDrift(Weapon.AccuracyClass) * 0.0166667f;

            // One spawn per NumProjectiles, so a round with 8 yields 8 projectiles. A round
            // without a BallisticProjectilePrefab is still removed from the magazine but spawns
            // nothing.
            for (int i = 0; i < round.NumProjectiles; ++i)
            {
                float totalSpread = round.ProjectileSpread + Weapon.m_internalMechanicalMOA + Weapon.GetCombinedMuzzleDeviceAccuracy();
                if (round.BallisticProjectilePrefab != null)
                {
                    // Spawning 0.005 units behind the muzzle along its forward axis places the
                    // projectile just inside it.
                    Vector3 spawnOffset = AltSecondMuzzlePoint.forward * 0.005f;
                    GameObject projObj = Object.Instantiate<GameObject>(
                        round.BallisticProjectilePrefab,
                        AltSecondMuzzlePoint.position - spawnOffset,
                        AltSecondMuzzlePoint.rotation);

                    // 构造 (x, y, 0) 的偏转，z 分量置 0
                    Vector2 insideCircle = (Random.insideUnitCircle + Random.insideUnitCircle + Random.insideUnitCircle) * 0.33333334f * totalSpread;
                    // Averaging three unit-circle samples keeps the offset within totalSpread but
                    // clusters it toward the centre. Rotate works in local space here: the
                    // circle's x plus drift y and drop pitches the projectile, the circle's y plus
                    // drift x yaws it, and roll stays 0.
                    projObj.transform.Rotate(new Vector3(
                        insideCircle.x + driftAdjust.y + dropAdjust,
                        insideCircle.y + driftAdjust.x,
                        0f));

                    BallisticProjectile projectile = projObj.GetComponent<BallisticProjectile>();
                    // Speed is the prefab's base velocity times the chamber multiplier and
                    // chamberVel, for example 400 × 1 × 0.9 = 360, fired along the rotated
                    // forward.
                    projectile.Fire(
                        projectile.MuzzleVelocityBase * Weapon.Chamber.ChamberVelocityMultiplier * 1f * chamberVel,
                        projObj.transform.forward,
                        Weapon,
                        true);
                }
            }
        }

        /// <summary>
        /// Completes a merge and does nothing without a partner or when already in alt mode. In
        /// either role the instance records the partner and enters alt mode. The fore instance
        /// ejects its magazine into the partner's secondary slot 0, is released from the hand and
        /// is deactivated. The other instance switches its visuals, muzzle, audio, colliders and
        /// grip to alt mode.
        /// </summary>
        public void Base2AltP2(bool isForeGun, JudgmentWeaponSystem theOtherGun)
        {
            if (theOtherGun == null) return;
            if (CurMode == ModeAlt) return;

            _theOtherWeapon = theOtherGun;
            CurMode = ModeAlt;
            _isInTransformProcess = false;

            if (isForeGun)
            {
                FVRFireArmMagazine m_CurrentMag = null;
                if (Weapon.Magazine != null)
                {
                    Weapon.EjectMag(false);
                    // EjectMag is called first so the ejected magazine can be read back from
                    // LastEjectedMag and moved into the partner.
                    m_CurrentMag = Weapon.LastEjectedMag;
                }

                if (m_CurrentMag != null) _theOtherWeapon.Weapon.LoadMagIntoSecondary(m_CurrentMag, 0);

                // The interaction is broken before deactivation so no hand stays attached to the
                // hidden gun.
                Weapon.ForceBreakInteraction();
                Weapon.gameObject.SetActive(false);
                return;
            }

            // ===== isForeGun == false 走到这里才是真正的切换 =====
            // 把左右枪先挂起来
            GunLeft.SetActive(true);
            GunRight.SetActive(true);
            // The magazine holder is reparented to the main gun's location and snapped to its
            // origin; Alt2BaseP2 moves it back to the fore gun location.
            MagazineHolder.transform.parent = MainGunMagazineLocation.transform;
            MagazineHolder.transform.localPosition = Vector3.zero;
            Animator.Play(AnimBase2AltP2Name);
            SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Base2AltP2Audio, Weapon.transform.position);
            Weapon.AudioClipSet = AltAudioSet;
            Weapon.MuzzlePos = AltMuzzlePoint;
            Weapon.CurrentMuzzle = AltMuzzlePoint;
            SecondaryMagazineTriggerWell.enabled = true;
            Weapon.HasActiveShoulderStock = true;
            AltGripCollider.enabled = true;
            // Alt2BaseGrip is shown here, and grabbing it while a transform is pending is what
            // triggers the split in Update.
            Alt2BaseGrip.gameObject.SetActive(true);

            // Hammer, magazine release and grab trigger are restored because the first phase of
            // the swap gesture turned them off.
            Weapon.m_isHammerCocked = true;
            Weapon.HasMagReleaseButton = true;
            MagazineGrabTrigger.enabled = true;

            _isInTransformProcess = false;
        }

        /// <summary>
        /// Reverts the alt-mode settings to base mode without any guard and clears the pending
        /// flag; Update calls it on both partners during a split. GunLeft and GunRight are left
        /// alone because Update sets them from the holding hand on every base-mode frame.
        /// </summary>
        public void Alt2BaseP2()
        {
            CurMode = ModeBase;
            MagazineHolder.transform.parent = ForeGunMagazineLocation.transform;
            MagazineHolder.transform.localPosition = Vector3.zero;
            Animator.Play(AnimAlt2BaseP2Name);
            SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Alt2BaseP2Audio, Weapon.transform.position);
            Weapon.AudioClipSet = BaseAudioSet;
            Weapon.MuzzlePos = BaseMuzzlePoint;
            Weapon.CurrentMuzzle = BaseMuzzlePoint;
            SecondaryMagazineTriggerWell.enabled = false;
            Weapon.HasActiveShoulderStock = false;
            AltGripCollider.enabled = false;
            Alt2BaseGrip.gameObject.SetActive(false);

            Weapon.m_isHammerCocked = true;
            Weapon.HasMagReleaseButton = true;
            MagazineGrabTrigger.enabled = true;

            _isInTransformProcess = false;
        }

        /// <summary>
        /// Does nothing unless Weapon is held. The per-mode reload, fire and split logic runs
        /// first, and the swap gesture is handled last.
        /// </summary>
        public void Update()
        {
            hand = Weapon.m_hand;

            if (hand != null)
            {
                FVRFireArmMagazine m_CurrentMag = Weapon.Magazine;
                OpenBoltReceiverBolt m_CurrentBolt = Weapon.Bolt;
                bool IsThisTheRightHand = hand.IsThisTheRightHand;
                if (CurMode == ModeBase)
                {
                    // 装填动画
                    if (IsThisTheRightHand)
                    {
                        GunLeft.SetActive(false);
                        GunRight.SetActive(true);
                    }
                    else
                    {
                        GunLeft.SetActive(true);
                        GunRight.SetActive(false);
                    }

                    // First reload phase: a missing or empty magazine with the bolt forward plays
                    // it once, guarded by _hasPlayedReloadEmpty.
                    if (m_CurrentMag == null || (m_CurrentMag != null && !m_CurrentMag.HasARound()))
                    {
                        if (m_CurrentBolt.CurPos == OpenBoltReceiverBolt.BoltPos.Forward)
                        {
                            if (!_hasPlayedReloadEmpty)
                            {
                                Animator.Play(IsThisTheRightHand ? AnimBaseReloadRP1Name : AnimBaseReloadLP1Name);
                                _hasPlayedReloadEmpty = true;
                            }
                        }
                    }

                    if (m_CurrentMag != null && m_CurrentMag.HasARound() && _hasPlayedReloadEmpty)
                    {
                        Animator.Play(IsThisTheRightHand ? AnimBaseReloadRP2Name : AnimBaseReloadLP2Name);
                        // Second phase: once a magazine with a round is present, the code moves
                        // the bolt to the rear itself.
                        m_CurrentBolt.SetBoltToRear();
                        _hasPlayedReloadEmpty = false;
                    }

                    // 射击动画
                    if(ShotsSoFar > 0)
                    {
                        // Any non-zero count plays one fire animation for the holding hand and
                        // resets the counter.
                        if (IsThisTheRightHand)
                            Animator.Play(AnimBaseFireRName);
                        else
                            Animator.Play(AnimBaseFireLName);
                        ShotsSoFar = 0;
                    }
                }
                else if (CurMode == ModeAlt)
                {
                    // 装填动画
                    if (m_CurrentMag == null || (m_CurrentMag != null && !m_CurrentMag.HasARound()))
                    {
                        if (m_CurrentBolt.CurPos == OpenBoltReceiverBolt.BoltPos.Forward)
                        {
                            if (!_hasPlayedReloadEmpty)
                            {
                                Animator.Play(AnimAltReloadP1Name);
                                _hasPlayedReloadEmpty = true;
                            }
                        }
                    }

                    if (m_CurrentMag != null && m_CurrentMag.HasARound() && _hasPlayedReloadEmpty)
                    {
                        Animator.Play(AnimAltReloadP2Name);
                        m_CurrentBolt.SetBoltToRear();
                        _hasPlayedReloadEmpty = false;
                    }

                    // 射击动画
                    if (ShotsSoFar > 0)
                    {
                        Animator.Play(AnimAltFireName);
                        ShotsSoFar = 0;
                    }

                    // 备用枪
                    if (_isInTransformProcess && Alt2BaseGrip != null && Alt2BaseGrip.m_hand != null)
                    {
                        // Split: Alt2BaseGrip is grabbed while a transform is pending. The grip is
                        // released first. If the partner is missing or already active, nothing
                        // else happens and the transform stays pending.
                        FVRViveHand oldHand = Alt2BaseGrip.m_hand;
                        Alt2BaseGrip.ForceBreakInteraction();

                        if (_theOtherWeapon != null && !_theOtherWeapon.gameObject.activeSelf)
                        {
                            JudgmentWeaponSystem other = _theOtherWeapon;
                            // Without ForeGunSpawnPoint the partner appears at the grip's pose.
                            Transform spawnPoint = ForeGunSpawnPoint != null ? ForeGunSpawnPoint : Alt2BaseGrip.transform;
                            other.transform.position = spawnPoint.position;
                            other.transform.rotation = spawnPoint.rotation;
                            other.gameObject.SetActive(true);

                            if (Weapon.SecondaryMagazineSlots != null && Weapon.SecondaryMagazineSlots.Length > 0 && Weapon.SecondaryMagazineSlots[0] != null)
                            {
                                FVRFireArmMagazine mag = Weapon.SecondaryMagazineSlots[0].Magazine;
                                // The secondary magazine is ejected from this gun and loaded into
                                // the partner's main magazine well, reversing the hand-over in
                                // Base2AltP2.
                                Weapon.EjectSecondaryMagFromSlot(0, false);
                                if (mag != null) other.Weapon.LoadMag(mag);
                            }

                            // Cleared before either instance changes mode, so this gun needs a new
                            // Base2AltP2 call to merge again.
                            _theOtherWeapon = null;

                            other.Alt2BaseP2();
                            // Both instances return to base mode, which also clears this
                            // instance's pending flag. The hand that held the grip is then set
                            // onto the partner's weapon.
                            Alt2BaseP2();

                            // 把手交给备用枪
                            if (oldHand != null)
                                oldHand.ForceSetInteractable(other.Weapon);
                        }
                    }
                    // 备用枪结束
                }
                // 触屏部分
                bool isSwapGesture =
                    (!hand.IsInStreamlinedMode
                        && Vector2.Angle(hand.Input.TouchpadAxes, Vector2.left) <= 45f
                        && hand.Input.TouchpadAxes.magnitude > 0.4f
                        && hand.Input.TouchpadDown)
                    || (hand.IsInStreamlinedMode && hand.Input.BYButtonDown);

                // The swap gesture is a touchpad press within 45 degrees of left and beyond 0.4
                // from the centre, or B/Y in streamlined mode. The four branches toggle on mode
                // and pending flag, so a second gesture cancels the first. In base mode a
                // transform starts only with a loaded magazine and the bolt not forward; for
                // example, an empty magazine ignores the gesture.
                if (isSwapGesture && !_isInTransformProcess && CurMode == ModeBase)
                {
                    if (m_CurrentMag != null && m_CurrentMag.HasARound() && m_CurrentBolt.CurPos != OpenBoltReceiverBolt.BoltPos.Forward)
                    {
                        Animator.Play(AnimBase2AltP1Name);
                        SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Base2AltP1Audio, Weapon.transform.position);
                        // Hammer, magazine release and grab trigger stay off while the transform
                        // is pending; completing or cancelling turns them back on.
                        Weapon.m_isHammerCocked = false;
                        Weapon.HasMagReleaseButton = false;
                        MagazineGrabTrigger.enabled = false;
                        _isInTransformProcess = true;
                    }
                }
                else if (isSwapGesture && _isInTransformProcess && CurMode == ModeBase)
                {
                    // Cancelling a pending merge plays the Alt2BaseP2 animation and restores the
                    // weapon without changing mode.
                    Animator.Play(AnimAlt2BaseP2Name);
                    SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Alt2BaseP2Audio, Weapon.transform.position);
                    Weapon.m_isHammerCocked = true;
                    Weapon.HasMagReleaseButton = true;
                    MagazineGrabTrigger.enabled = true;
                    _isInTransformProcess = false;
                }
                else if (isSwapGesture && !_isInTransformProcess && CurMode == ModeAlt)
                {
                    Animator.Play(AnimAlt2BaseP1Name);
                    SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Alt2BaseP1Audio, Weapon.transform.position);
                    // Starting a split shows Alt2BaseGrip so it can be grabbed; the grab is
                    // handled in the alt-mode block above on a later frame.
                    Alt2BaseGrip.gameObject.SetActive(true);
                    Weapon.m_isHammerCocked = false;
                    Weapon.HasMagReleaseButton = false;
                    MagazineGrabTrigger.enabled = false;
                    _isInTransformProcess = true;
                }
                else if (isSwapGesture && _isInTransformProcess && CurMode == ModeAlt)
                {
                    Animator.Play(AnimBase2AltP2Name);
                    SM.PlayCoreSound(FVRPooledAudioType.NextGenReloads, Base2AltP2Audio, Weapon.transform.position);
                    // Cancelling a split hides Alt2BaseGrip while the gun stays in alt mode,
                    // unlike Base2AltP2, which leaves it shown.
                    Alt2BaseGrip.gameObject.SetActive(false);
                    Weapon.m_isHammerCocked = true;
                    Weapon.HasMagReleaseButton = true;
                    MagazineGrabTrigger.enabled = true;
                    _isInTransformProcess = false;
                }
            }
        }
    }
}
