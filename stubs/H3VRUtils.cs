// Replacement for the H3VRUtils mod library: the axis enum of its cull script and the vehicle types
// the scripts hold; a fuel tank holds its current and maximum fuel.
using UnityEngine;

namespace H3VRUtils
{
    public class cullOnZLoc : MonoBehaviour
    {
        public enum dirType { X, Y, Z }
    }
}

namespace H3VRUtils.Vehicles
{
    public class VehicleSeat : MonoBehaviour { }

    public class FuelTank : MonoBehaviour
    {
        public float currentFuel, maxFuel;
    }
}

namespace H3VRUtils.Vehicles.Core
{
    public class VehicleControl : MonoBehaviour { }

    public class VehicleAudioSet { }
}
