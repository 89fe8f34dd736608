/*
 * Holds inspector references to a physical object and a LockPos GameObject.
 */
using H3VRUtils.Vehicles;
using UnityEngine;

namespace H3VRUtils
{
    class LockGun : MonoBehaviour
    {

        public FistVR.FVRPhysicalObject Firearm;

        public GameObject LockPos;

        public void Update()
        {

        }
    }
}
