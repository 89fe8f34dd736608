/*
 * While the weapon is held, swaps its recoil profile and audio set to match whichever of two
 * configured fire selector positions is active. Each flag records that its mode's pair is already
 * applied and clears the other flag, so each pair is assigned once per switch into its mode. Any
 * other selector position leaves the last assigned pair in place, and nothing changes while the
 * weapon is not held.
 */
using UnityEngine;
using FistVR;

namespace Dravirix
{
    public class AudioRecoilForDiffModes : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;

        public int FireSelectorPosition1;
        public int FireSelectorPosition2;

        public FVRFireArmRecoilProfile Recoil1;
        public FVRFireArmRecoilProfile Recoil2;

        public FVRFirearmAudioSet AudioSet1;
        public FVRFirearmAudioSet AudioSet2;

        public bool _hasSetStartAudio = false;
        public bool _hasSetStopAudio = false;

        public void Update()
        {

            if (Weapon.m_hand != null)
            {

                if (Weapon.m_fireSelectorMode == FireSelectorPosition1)
                {
                    _hasSetStartAudio = false;

                    if (!_hasSetStopAudio)
                    {
                        Weapon.RecoilProfile = Recoil1;
                        Weapon.AudioClipSet = AudioSet1;
                    }

                    _hasSetStopAudio = true;
                }
                else if (Weapon.m_fireSelectorMode == FireSelectorPosition2)
                {

                    // Clearing the other flag is what lets a later return to position 1 reapply
                    // Recoil1 and AudioSet1.
                    _hasSetStopAudio = false;

                    if (!_hasSetStartAudio)
                    {
                        Weapon.RecoilProfile = Recoil2;
                        Weapon.AudioClipSet = AudioSet2;
                    }

                    _hasSetStartAudio = true;
                }

            }

        }
    }
}
