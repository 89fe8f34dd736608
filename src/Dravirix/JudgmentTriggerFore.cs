/*
 * Merges two JudgmentWeaponSystem weapons when the one held in a right hand is brought to one held
 * in a non-right hand. Two paths lead to DoMerge: Update polls every instance for a dock point
 * within DockRadius, and OnTriggerEnter reacts to a collider whose parent carries a
 * JudgmentTriggerMain. Both paths need both weapons prepared for merge. DoMerge calls Base2AltP2
 * on each weapon with opposite flags, passing the other weapon.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class JudgmentTriggerFore : MonoBehaviour
    {
        public JudgmentWeaponSystem Weapon;
        /// <summary>
        /// The greatest distance, in world units, between the two weapons' dock points for the
        /// polling path to match.
        /// </summary>
        public float DockRadius = 0.15f;

        private void Awake()
        {
            // Falls back to a parent JudgmentWeaponSystem; if none is found it logs an error, and
            // Update and OnTriggerEnter then return at once.
            if (Weapon == null) Weapon = GetComponentInParent<JudgmentWeaponSystem>();
            if (Weapon == null) Debug.LogError("[Judgment] JudgmentTriggerFore 挂在 " + name + " 上，但找不到 JudgmentWeaponSystem", this);
        }

        private void Update()
        {
            if (Weapon == null || Weapon.Weapon == null) return;
            if (!Weapon.IsPreparedForMerge) return;

            FVRViveHand mother = Weapon.Weapon.m_hand;
            // Only the right-hand side acts, so when each weapon carries this component only one
            // of them starts the merge.
            if (mother == null || !mother.IsThisTheRightHand) return;

            JudgmentWeaponSystem candidate = FindReadyPartner();
            if (candidate != null)
            {
                DoMerge(candidate);
            }
        }

        private JudgmentWeaponSystem FindReadyPartner()
        {
            Transform myDock = Weapon.GetDockPoint();
            // The first instance in list order that passes the checks and is within range wins.
            for (int i = 0; i < JudgmentWeaponSystem.AllInstances.Count; i++)
            {
                JudgmentWeaponSystem other = JudgmentWeaponSystem.AllInstances[i];
                if (other == null || other == Weapon) continue;
                if (other.Weapon == null || !other.IsPreparedForMerge) continue;

                FVRViveHand ohand = other.Weapon.m_hand;
                if (ohand == null || ohand.IsThisTheRightHand) continue;

                float d = Vector3.Distance(myDock.position, other.GetDockPoint().position);
                if (d <= DockRadius) return other;
            }
            return null;
        }

        private void OnTriggerEnter(Collider collider)
        {
            if (Weapon == null || Weapon.Weapon == null) return;
            if (!Weapon.IsPreparedForMerge) return;

            FVRViveHand mother = Weapon.Weapon.m_hand;
            if (mother == null || !mother.IsThisTheRightHand) return;

            // The touching collider is linked to its weapon through the JudgmentTriggerMain in its
            // parents.
            JudgmentTriggerMain main = collider.GetComponentInParent<JudgmentTriggerMain>();
            if (main == null || main.Weapon == null) return;

            JudgmentWeaponSystem other = main.Weapon;
            if (other == Weapon || !other.IsPreparedForMerge) return;
            if (other.Weapon == null || other.Weapon.m_hand == null || other.Weapon.m_hand.IsThisTheRightHand) return;

            DoMerge(other);
        }

        private void DoMerge(JudgmentWeaponSystem other)
        {
            // This weapon gets false and the partner gets true, each told who the other one is.
            Weapon.Base2AltP2(false, other);
            other.Base2AltP2(true, Weapon);
        }
    }
}
