/*
 * Interactive object that holds a reference to a vehicle seat.
 */
using H3VRUtils.Vehicles;
using UnityEngine;

namespace H3VRUtils.Vehicles
{
    class EnterVehicle : FistVR.FVRInteractiveObject
    {
        public VehicleSeat vehicleSeat;
    }
}
