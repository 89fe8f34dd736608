/*
 * Interactive parking-brake handle. It holds its vehicle, a local position and an Euler rotation
 * for both brake off and brake on, an isOn flag for the current state, and a vehicle audio set.
 */
using H3VRUtils.Vehicles.Core;
using UnityEngine;

namespace H3VRUtils.Vehicles
{
    public class ParkingBrakeClick : FistVR.FVRInteractiveObject
    {
        public VehicleControl vehicle;

        /// <summary>
        /// the position with the brake off
        /// </summary>
        public Vector3 positionOff;

        /// <summary>
        /// the position with the brake on
        /// </summary>
        public Vector3 positionOn;

        /// <summary>
        /// the rotation with the brake off
        /// </summary>
        public Vector3 rotationOff;

        /// <summary>
        /// the rotation with the brake on
        /// </summary>
        public Vector3 rotationOn;

        public bool isOn;

        public VehicleAudioSet audioSet;
    }
}
