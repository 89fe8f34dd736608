/*
 * Holds a vehicle link and two tuning values, damageMult and sharpyness, which default to 15 and
 * 50.
 */
using UnityEngine;

namespace H3VRUtils.Vehicles.Core
{
    public class DamagingArea : MonoBehaviour
    {        
        
        public VehicleControl vehicle;
        public float damageMult = 15;
        public float sharpyness = 50;

    }
}
