/*
 * Cycles a closed-bolt weapon through muzzle setups on each interaction. Each press plays a toggle
 * sound, hides all muzzle models and shows only the selected one. It assigns the selected entry's
 * transform directly as the weapon's MuzzlePos and copies that entry's state, accuracy, damping
 * and effects onto the weapon.
 */
using FistVR;
using System;
using UnityEngine;

namespace Dravirix
{
    public class MuzzleSwitch : FVRInteractiveObject
    {
        public ClosedBoltWeapon Weapon;

        /// <summary>
        /// The weapon's settings change only on interaction, so the starting value is not applied
        /// until then. From 0, the first press selects entry 1, and with three entries presses go
        /// 1, 2, 0.
        /// </summary>
        public int CurMuzzleIndex = 0;

        public Muzzles[] MuzzlesIndexes;

        public AudioEvent AudEvent_Toggle;


        [Serializable]
        public class Muzzles
        {
            public Transform MuzzlePosition;

            public GameObject MuzzleObject;

            public FVRFireArm.MuzzleState MuzzleState;

            public FVRFireArmMechanicalAccuracyClass MuzzleDamping;

            public MuzzleEffectSize CustomMuzzleEffectSize;

            public MuzzleEffect[] CustomMuzzleEffects;
        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Toggle, base.transform.position);

            for (int i = 0; i < MuzzlesIndexes.Length; i++)
            {
                MuzzlesIndexes[i].MuzzleObject.SetActive(value: false);
            }
            CurMuzzleIndex++;

            // Wraps back to the first entry after the last one.
            if (CurMuzzleIndex >= MuzzlesIndexes.Length)
            {
                CurMuzzleIndex = 0;
            }
            Weapon.DefaultMuzzleState = MuzzlesIndexes[CurMuzzleIndex].MuzzleState;
            Weapon.MuzzlePos = MuzzlesIndexes[CurMuzzleIndex].MuzzlePosition;
            Weapon.AccuracyClass = MuzzlesIndexes[CurMuzzleIndex].MuzzleDamping;
            Weapon.DefaultMuzzleDamping = MuzzlesIndexes[CurMuzzleIndex].MuzzleDamping;
            Weapon.DefaultMuzzleEffectSize = MuzzlesIndexes[CurMuzzleIndex].CustomMuzzleEffectSize;
            Weapon.MuzzleEffects = MuzzlesIndexes[CurMuzzleIndex].CustomMuzzleEffects;
            MuzzlesIndexes[CurMuzzleIndex].MuzzleObject.SetActive(value: true);
        }
    }

}
