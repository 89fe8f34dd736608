/*
 * Each frame, rotates a gauge needle between two Euler angles in proportion to how full the tank
 * is.
 */
using H3VRUtils.Vehicles;
using UnityEngine;

namespace H3VRUtils.Vehicles
{
    public class FuelNeedle : MonoBehaviour
    {        
        public FuelTank tank;

        public GameObject needle;

        public bool isImperial;

        public Vector3 needleNoFuel;
        public Vector3 needleMaxFuel;

        public void Update()
        {
            float currentValue = tank.currentFuel;
            float maxValue = tank.maxFuel;
            if (isImperial) { currentValue *= 0.6213712f; maxValue *= 0.6213712f; }

            // InverseLerp clamps the result to 0–1. For example, currentFuel 50 with maxFuel 100
            // gives t 0.5 in either unit, and a full tank gives 1.
            float interpValue = Mathf.InverseLerp(0, maxValue, currentValue);

            needle.transform.localEulerAngles = Vector3.Lerp(needleNoFuel, needleMaxFuel, interpValue);
        }
    }
}
