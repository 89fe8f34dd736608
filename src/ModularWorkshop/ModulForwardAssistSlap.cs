/*
 * Animates a forward-assist part when the player slaps it with the hand not holding the gun. The
 * firearm comes in through the FireArm setter, which ignores null. Each physics step checks for a
 * slap, then eases assistGeo's local z toward forwardvalue while Slamed is set and back to zero
 * otherwise.
 */
using UnityEngine;
using FistVR;

namespace ModularWorkshop
{
    public class ModulForwardAssistSlap : MonoBehaviour, IPartFireArmRequirement
    {
        private FVRFireArm gun;

        private bool Slamed = false;

        public Transform slapdir;
        public GameObject assistGeo;

        public float forwardvalue;
        /// <summary>
        /// Velocity state for SmoothDamp, shared by both directions so motion carries over when the
        /// target flips.
        /// </summary>
        public float forref;

        public AudioEvent slap;

        public FVRFireArm FireArm
        {
            set
            {
                if (value != null)
                {
                    gun = value;
                }
            }
        }

        private Vector3 velLinearWorld;

        public void FixedUpdate()
        {
            if (gun.m_hand != null)
            {
                velLinearWorld = gun.m_hand.OtherHand.Input.VelLinearWorld;
                // A slap needs the other palm within 0.1 units of slapdir, moving within 50
                // degrees of its forward axis, faster than 1.5 units per second.
                if (!Slamed && Vector3.Distance(gun.m_hand.OtherHand.PalmTransform.position, slapdir.position) < 0.1f && Vector3.Angle(velLinearWorld, slapdir.forward) < 50f && velLinearWorld.magnitude > 1.5f)
                {
                    SM.PlayCoreSound((FVRPooledAudioType)41, slap, assistGeo.transform.position);
                    Slamed = true;
                }
            }
            if (Slamed)
            {
                assistGeo.transform.localPosition = new Vector3(assistGeo.transform.localPosition.x, assistGeo.transform.localPosition.y, Mathf.SmoothDamp(assistGeo.transform.localPosition.z, forwardvalue, ref forref, 0.05f));
            }
            else if (!Slamed)
            {
                assistGeo.transform.localPosition = new Vector3(assistGeo.transform.localPosition.x, assistGeo.transform.localPosition.y, Mathf.SmoothDamp(assistGeo.transform.localPosition.z, 0, ref forref, 0.1f));
            }
            // Once z reaches 90% of forwardvalue, Slamed clears and the part returns; with
            // forwardvalue 0.02 it turns back at 0.018.
            if (assistGeo.transform.localPosition.z >= forwardvalue * 0.9f)
            {
                Slamed = false;
            }
        }
    }

}
