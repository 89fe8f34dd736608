/*
 * Links a collider to its JudgmentWeaponSystem, taken from the parents if unassigned, so fore
 * triggers can find the partner.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class JudgmentTriggerMain : MonoBehaviour
    {
        public JudgmentWeaponSystem Weapon;

        private void Awake()
        {
            if (Weapon == null) Weapon = GetComponentInParent<JudgmentWeaponSystem>();
        }
    }
}
