/*
 * While the weapon is held in the chosen fire selector position with an empty chamber, removes
 * extra rounds from the magazine once. It arms again only after the chamber holds an unspent
 * round.
 */
using UnityEngine;
using FistVR;

namespace Dravirix
{
    public class ConsumeMultipleAmmoPerShot : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;
        public FVRFireArmChamber Chamber;

        public int FireSelectorPosition;

        public int AmountToConsume;
        
        [HideInInspector]
        public bool _hasConsumedAmmo = false;

        public void Update()
        {

            if (Weapon.m_hand != null && Weapon.m_fireSelectorMode == FireSelectorPosition && !Chamber.IsFull)
            {

                if (!_hasConsumedAmmo)
                {
                    if (Weapon.Magazine != null && Weapon.Magazine.HasARound())
                    {

                        // Starting at 1 removes one fewer round than AmountToConsume. With 3, i
                        // runs through 1 and 2 and takes two rounds, and a value of 1 or less
                        // removes none.
                        for(int i = 1; i < AmountToConsume; i++)
                        {
                            Weapon.Magazine.RemoveRound();
                        }

                        
                    }
                }

                // This is set even when there is no magazine or round, which blocks any removal
                // until the reset below.
                _hasConsumedAmmo = true;

            }

            if (Weapon.m_hand != null && Chamber.IsFull && Chamber.IsSpent == false)
            {
                _hasConsumedAmmo = false;
            }



        }
    }
}
