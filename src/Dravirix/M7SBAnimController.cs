/*
 * Each frame sets Proxy's local position to one of three fixed points, chosen from the weapon's
 * state: no magazine, a magazine with no rounds and an empty chamber, or anything else.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class M7SBAnimController : MonoBehaviour //to make hammer behave realistically when empty mag is inserted
    {
        public ClosedBoltWeapon Weapon;

        public Transform Proxy;

        public void Update()
        {
            if (Weapon.Magazine == null)
                Proxy.localPosition = new Vector3(1, 0, 0);
            else if (Weapon.Magazine != null && Weapon.Magazine.HasARound() == false && Weapon.Chamber.IsFull == false)
                Proxy.localPosition = new Vector3(2, 0, 0);
            else
                Proxy.localPosition = new Vector3(0, 0, 0);

        }
    }
}
