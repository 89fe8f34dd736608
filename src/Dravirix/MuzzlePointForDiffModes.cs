/*
 * While the weapon is held, each frame points its muzzle at the transform that matches the current
 * fire selector position.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class MuzzlePointForDiffModes : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;

        public int FireSelectorPosition1;
        public int FireSelectorPosition2;

        public Transform Muzzle1;
        public Transform Muzzle2;
        public void Update()
        {          
            if (Weapon.m_hand != null)
            {
                if (Weapon.m_fireSelectorMode == FireSelectorPosition1)
                {
                    Weapon.MuzzlePos = Muzzle1;
                    Weapon.CurrentMuzzle = Muzzle1;
                }

                // This is checked after the first test, so Muzzle2 wins if both positions are
                // equal; a mode that matches neither keeps the last muzzle.
                if (Weapon.m_fireSelectorMode == FireSelectorPosition2)
                {
                    Weapon.MuzzlePos = Muzzle2;
                    Weapon.CurrentMuzzle = Muzzle2;
                }
            }
        }
    }
}
