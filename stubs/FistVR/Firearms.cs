// Stand-in for the game's firearms and their parts (FistVR): weapons, bolts, slides, chambers,
// rounds, magazines, clips and attachments. Each holds its fields, and its methods change only the
// state their names say; there are no firing mechanics (the caller plays the host's part of a shot).
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRFireArm : FVRPhysicalObject
    {
        public enum MuzzleState { None }

        public FVRFireArmMagazine Magazine, LastEjectedMag;
        public FireArmRoundType RoundType;
        public float m_internalMechanicalMOA, ClipEjectDelay;
        public SecondaryMagazineSlot[] SecondaryMagazineSlots;
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();
        public Transform MuzzlePos, CurrentMuzzle;
        public FVRFireArmMechanicalAccuracyClass AccuracyClass, DefaultMuzzleDamping;
        public FVRFirearmAudioSet AudioClipSet;
        public FVRFireArmRecoilProfile RecoilProfile;
        public MuzzleState DefaultMuzzleState;
        public MuzzleEffectSize DefaultMuzzleEffectSize;
        public MuzzleEffect[] MuzzleEffects;
        public bool HasActiveShoulderStock, HasMagReleaseButton;

        /// <summary>Drop, drift and accuracy added by muzzle devices: the stand-in's weapons carry none.</summary>
        public float GetCombinedFixedDrop(FVRFireArmMechanicalAccuracyClass accuracyClass) { return 0f; }
        public Vector2 GetCombinedFixedDrift(FVRFireArmMechanicalAccuracyClass accuracyClass) { return new Vector2(0f, 0f); }
        public float GetCombinedMuzzleDeviceAccuracy() { return 0f; }

        public Transform GetMuzzle() { return CurrentMuzzle != null ? CurrentMuzzle : MuzzlePos; }

        public void LoadMag(FVRFireArmMagazine mag)
        {
            Magazine = mag;
            mag.FireArm = this;
        }

        /// <summary>
        /// physicalRelease is ignored here and the magazine object stays where it is; only the
        /// links between weapon and magazine are cleared, and the removed magazine is kept in
        /// LastEjectedMag. The game's weapon also releases the magazine object from the weapon.
        /// </summary>
        public void EjectMag(bool physicalRelease)
        {
            if (Magazine == null) return;
            LastEjectedMag = Magazine;
            Magazine.FireArm = null;
            Magazine = null;
        }

        public void LoadMagIntoSecondary(FVRFireArmMagazine mag, int slot)
        {
            SecondaryMagazineSlots[slot].Magazine = mag;
            mag.FireArm = this;
        }

        public void EjectSecondaryMagFromSlot(int slot, bool physicalRelease)
        {
            FVRFireArmMagazine mag = SecondaryMagazineSlots[slot].Magazine;
            if (mag == null) return;
            mag.FireArm = null;
            SecondaryMagazineSlots[slot].Magazine = null;
        }

        public void PlayAudioAsHandling(AudioEvent audioEvent, Vector3 position)
        {
            SM.PlayCoreSound(FVRPooledAudioType.Generic, audioEvent, position);
        }
    }

    public class SecondaryMagazineSlot
    {
        public FVRFireArmMagazine Magazine;
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public enum FireSelectorModeType { Safe, Single, FullAuto }

        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
        }

        public FVRFireArmChamber Chamber;
        public ClosedBolt Bolt;
        public FireSelectorMode[] FireSelector_Modes;
        public int m_fireSelectorMode;
        public float m_triggerFloat, TriggerResetThreshold = 0.45f;
        public bool m_isHammerCocked, UsesClips;

        /// <summary>The held weapon reads its trigger from the hand.</summary>
        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            m_triggerFloat = hand.Input.TriggerFloat;
        }
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Rear }

        public BoltPos CurPos;
        public float Speed_Forward, Speed_Rearward, SpringStiffness;
        public bool HasReciprocatingBarrel;

        public void ImpartFiringImpulse() { CurPos = BoltPos.Rear; }
    }

    public class ClosedBoltSecondarySwitch : MonoBehaviour
    {
        public ClosedBoltWeapon.FireSelectorMode[] Modes;
        public int CurModeIndex;

        public void CycleMode() { CurModeIndex = (CurModeIndex + 1) % Modes.Length; }
    }

    public class OpenBoltReceiver : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public OpenBoltReceiverBolt Bolt;
        public bool m_isHammerCocked;
    }

    public class OpenBoltReceiverBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Rear }

        public BoltPos CurPos;

        public void SetBoltToRear() { CurPos = BoltPos.Rear; }
    }

    public class TubeFedShotgun : FVRFireArm
    {
        public enum ShotgunMode { PumpMode, Automatic }

        public ShotgunMode Mode;
        public bool UsesSlamFireTrigger;
        public FVRFireArmChamber Chamber;
        public TubeFedShotgunBolt Bolt;
        public TubeFedShotgunHandle Handle;
    }

    public class TubeFedShotgunBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Rear }

        public BoltPos CurPos;
        public float Speed_Forward, Speed_Rearward, SpringStiffness;

        public void ImpartFiringImpulse() { CurPos = BoltPos.Rear; }
    }

    public class TubeFedShotgunHandle : FVRInteractiveObject
    {
        public enum BoltPos { Forward, Rear }

        public BoltPos CurPos;
        public bool IsLocked;

        public void LockHandle() { IsLocked = true; }
    }

    public class Handgun : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
        public HandgunSlide Slide;
        public bool IsSlideLockUp;

        public void DropSlideRelease() { IsSlideLockUp = false; }
    }

    public class HandgunSlide : FVRInteractiveObject
    {
        public enum SlidePos { Forward, Locked, Rear }

        public SlidePos CurPos;
        public float m_slideZ_current, m_slideZ_lock;

        public void KnockToRear() { CurPos = SlidePos.Rear; }
    }

    public class LeverActionFirearm : FVRFireArm
    {
        public enum ZPos { Forward, Mid, Rear }

        public FVRFireArmChamber Chamber;
        public ZPos m_curLeverPos;
        public bool m_isHammerCocked, m_isLeverReleasePressed;
    }

    public class BreakActionAlt : MonoBehaviour
    {
        public bool _isLatched;
        public HingeJoint Hinge;
    }

    public class Flaregun : FVRFireArm
    {
        public enum HingeState { Open, Opening, Closing, Latched }
    }

    public class M203_Fore : FVRInteractiveObject
    {
        public enum ForePos { Forward, Mid, Rear }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public FVRFireArmRound m_round;
        public bool IsFull, IsSpent;
        public FireArmRoundType RoundType;
        public float ChamberVelocityMultiplier = 1f;
        /// <summary>The round the chamber's proxy shows, refreshed by UpdateProxyDisplay.</summary>
        public FVRFireArmRound ProxyRound;

        public FVRFireArmRound GetRound() { return m_round; }

        public void SetRound(FVRFireArmRound round, bool animate)
        {
            m_round = round;
            IsFull = round != null;
            IsSpent = false;
            UpdateProxyDisplay();
        }

        /// <summary>Chambers a round of the chamber's type in the given class from the ammo database.</summary>
        public void Autochamber(FireArmRoundClass roundClass)
        {
            FVRObject prefab = AM.GetRoundSelfPrefab(RoundType, roundClass);
            if (prefab != null) SetRound(prefab.GetGameObject().GetComponent<FVRFireArmRound>(), false);
        }

        public void UpdateProxyDisplay() { ProxyRound = m_round; }
    }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public FireArmRoundClass RoundClass;
        public int NumProjectiles = 1;
        public float ProjectileSpread;
        public GameObject BallisticProjectilePrefab;
    }

    public class FVRLoadedRound
    {
        public FireArmRoundClass LR_Class;
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public FVRFireArm FireArm;
        public FireArmRoundType RoundType;
        public bool IsIntegrated;
        public int m_capacity;
        /// <summary>The rounds from the bottom (index 0) to the top of the stack.</summary>
        public List<FVRLoadedRound> LoadedRounds = new List<FVRLoadedRound>();

        public int m_numRounds { get { return LoadedRounds.Count; } }

        public bool HasARound() { return m_numRounds > 0; }

        public bool IsFull() { return m_numRounds >= m_capacity; }

        /// <summary>
        /// makeSound and updateDisplay are ignored here, so no insert sound is played and no round
        /// display is refreshed. The game's magazine does both when asked. A full magazine takes no
        /// round.
        /// </summary>
        public void AddRound(FireArmRoundClass roundClass, bool makeSound, bool updateDisplay)
        {
            if (!IsFull()) LoadedRounds.Add(new FVRLoadedRound { LR_Class = roundClass });
        }

        /// <summary>Takes the top round.</summary>
        public void RemoveRound() { RemoveRound(m_numRounds - 1); }

        /// <summary>Takes the top round and gives its prefab from the ammo database.</summary>
        public GameObject RemoveRound(bool b)
        {
            if (!HasARound()) return null;
            FireArmRoundClass roundClass = LoadedRounds[m_numRounds - 1].LR_Class;
            RemoveRound();
            FVRObject prefab = AM.GetRoundSelfPrefab(RoundType, roundClass);
            return prefab != null ? prefab.GetGameObject() : null;
        }

        /// <summary>Takes the round at index i.</summary>
        public void RemoveRound(int i)
        {
            if (i >= 0 && i < m_numRounds) LoadedRounds.RemoveAt(i);
        }
    }

    public class FVRFireArmClip : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public AudioEvent LoadFromClipToMag, RemoveClip;
        public List<FVRLoadedRound> LoadedRounds = new List<FVRLoadedRound>();

        public bool HasARound() { return LoadedRounds.Count > 0; }

        /// <summary>Takes the top round and gives its class.</summary>
        public FireArmRoundClass RemoveRoundReturnClass()
        {
            FireArmRoundClass roundClass = LoadedRounds[LoadedRounds.Count - 1].LR_Class;
            LoadedRounds.RemoveAt(LoadedRounds.Count - 1);
            return roundClass;
        }
    }

    public class FVRFireArmMagazineReloadTrigger : MonoBehaviour
    {
        public FVRFireArmMagazine Magazine;
    }

    public class BallisticProjectile : MonoBehaviour
    {
        public float MuzzleVelocityBase;
        /// <summary>What Fire was asked; the stand-in flies nothing.</summary>
        public float FiredVelocity;
        public Vector3 FiredDirection;
        public FVRFireArm FiredBy;

        public void Fire(float muzzleVelocity, Vector3 direction, FVRFireArm firearm, bool b)
        {
            FiredVelocity = muzzleVelocity;
            FiredDirection = direction;
            FiredBy = firearm;
        }
    }

    public class FVRFireArmBipod : MonoBehaviour
    {
        public bool m_isBipodExpanded;

        public void Contract(bool playSound) { m_isBipodExpanded = false; }
    }

    public enum LaserAttachmentMode { Off }

    public enum LightAttachmentMode { Off }

    public class LaserLightSetting
    {
        public LaserAttachmentMode LaserMode;
        public LightAttachmentMode LightMode;
    }

    public class LaserLightAttachment : MonoBehaviour
    {
        public List<LaserLightSetting> Settings = new List<LaserLightSetting>();
        public int SettingsIndex;
    }
}
