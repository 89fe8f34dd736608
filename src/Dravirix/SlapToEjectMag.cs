/*
 * Ejects the magazine of a held closed-bolt weapon when the other hand slaps near a marker fast
 * enough in the marker's direction. FixedUpdate sets a latch on a qualifying slap and ejects while
 * the latch holds. While latched it eases assistGeo's local z toward forwardvalue, otherwise
 * toward zero, and reaching nine tenths of forwardvalue clears the latch.
 */
using FistVR;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Dravirix
{
    public class SlapToEjectMag : MonoBehaviour
    {
        public ClosedBoltWeapon gun;
        private bool Slamed = false;

        private Vector3 velLinearWorld;
        public Transform slapdir;
        public GameObject assistGeo;
        public float forwardvalue;
        public float forref;


        public FistVR.AudioEvent slap;

        public void FixedUpdate()
        {
            if (gun.m_hand != null)
            {
                velLinearWorld = gun.m_hand.OtherHand.Input.VelLinearWorld;
                // A slap needs the palm within 0.1 units of slapdir, motion within 50 degrees of
                // slapdir.forward, and speed above 1.5. For example, a speed of 2.0 straight along
                // forward qualifies.
                if (!Slamed && Vector3.Distance(gun.m_hand.OtherHand.PalmTransform.position, slapdir.position) < 0.1f && Vector3.Angle(velLinearWorld, slapdir.forward) < 50 && velLinearWorld.magnitude > 1.5f)
                {
                    Slamed = true;
                }
            }

            if (Slamed)
            {
                if (gun.Magazine != null) gun.EjectMag(false);
                assistGeo.transform.localPosition = new Vector3(0,0,Mathf.SmoothDamp(assistGeo.transform.localPosition.z, forwardvalue, ref forref, 0.1f));
            }
            else if (!Slamed)
            {
                assistGeo.transform.localPosition = new Vector3(0,0,Mathf.SmoothDamp(assistGeo.transform.localPosition.z, 0, ref forref, 0.1f));
            }

            if (assistGeo.transform.localPosition.z >= forwardvalue * 0.9f)
            {
                Slamed = false;
            }

        }
    }
}
