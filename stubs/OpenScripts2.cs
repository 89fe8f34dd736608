// Replacement for the OpenScripts2 mod library: the two classes the scripts use, holding what they
// are given (a visual modifier keeps the level it was driven to; a heating effect holds its
// firearm and the heat each shot adds).
using FistVR;
using UnityEngine;

namespace OpenScripts2
{
    public class VisualModifier : MonoBehaviour
    {
        public float Level;

        public void UpdateVisualEffects(float level) { Level = level; }
    }

    public class FirearmHeatingEffect : MonoBehaviour
    {
        public FVRFireArm FireArm;
        public float HeatPerShot;
    }
}
