/*
 * Keeps the chambered round of a held closed-bolt weapon matched to the fire mode. While the
 * selector sits at either configured position, a chambered round of any other class is replaced by
 * the same round type in that position's class. Update polls every frame and acts only while the
 * weapon is held and has a chambered round.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Events;

namespace Dravirix
{
    public class RoundClassForDiffModes : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;

        public int FireSelectorPosition1;
        public int FireSelectorPosition2;

        public FireArmRoundClass RoundClass1;
        public FireArmRoundClass RoundClass2;

        public void Update()
        {
            if (Weapon.m_hand != null)
            {
                if (Weapon.m_fireSelectorMode == FireSelectorPosition1)
                {
                    if (Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundClass != RoundClass1)
                    {
                        // Looks up the prefab for the current round type in the new class and
                        // points the chamber at its FVRFireArmRound. The proxy refresh then makes
                        // the visible round match.
                        Weapon.Chamber.m_round = AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, RoundClass1).GetGameObject().GetComponent<FVRFireArmRound>();
                        Weapon.Chamber.UpdateProxyDisplay();
                    }
                }

                if (Weapon.m_fireSelectorMode == FireSelectorPosition2)
                {
                    if (Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundClass != RoundClass2)
                    {
                        Weapon.Chamber.m_round = AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, RoundClass2).GetGameObject().GetComponent<FVRFireArmRound>();
                        Weapon.Chamber.UpdateProxyDisplay();
                    }
                }
            }
        }

    }
}
