/*
 * Animates a forward-assist piece when the off hand slaps it. While the weapon is held, a palm
 * within 0.1 of slapdir, moving faster than 1.5 units per second within 50° of its forward axis,
 * plays the slap sound and sets Slamed. assistGeo then smooth-damps along local Z toward
 * forwardvalue over 0.05 s. Past 90% of that value, Slamed clears and the piece eases back to 0
 * over 0.1 s.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class ForwardAssistSlap : MonoBehaviour
    {
        //Declare
        public ClosedBoltWeapon gun;
        private Vector3 velLinearWorld;
        public Transform slapdir;
        public GameObject assistGeo;
        /// <summary>
        /// forref holds the SmoothDamp velocity shared by both directions.
        /// </summary>
        public float forwardvalue, forref;
        public AudioEvent slap;

        //Program
        bool Slamed = false;
        public void FixedUpdate()
        {
            if (gun.m_hand != null)
            {
                velLinearWorld = gun.m_hand.OtherHand.Input.VelLinearWorld;
                if (!Slamed && Vector3.Distance(gun.m_hand.OtherHand.PalmTransform.position, slapdir.position) < 0.1f && Vector3.Angle(velLinearWorld, slapdir.forward) < 50f && velLinearWorld.magnitude > 1.5f)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Bolt, slap, assistGeo.transform.position);
                    Slamed = true;
                }
            }
            if (Slamed)
            {
                this.assistGeo.transform.localPosition = new Vector3(0f, 0f, Mathf.SmoothDamp(assistGeo.transform.localPosition.z, forwardvalue, ref forref, 0.05f));
            }
            else if (Slamed == false)
            {
                this.assistGeo.transform.localPosition = new Vector3(0f, 0f, Mathf.SmoothDamp(this.assistGeo.transform.localPosition.z, 0f, ref forref, 0.1f));
            }
            if (this.assistGeo.transform.localPosition.z >= forwardvalue * 0.9f)
            {
                Slamed = false;
            }
        }
    }
}
