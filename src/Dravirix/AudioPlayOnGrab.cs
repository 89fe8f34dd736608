/*
 * Plays a grab sound once when the watched object gains a hand and a release sound once when it
 * loses it, by checking m_hand against isGrabbed every frame.
 */
using UnityEngine;
using FistVR;

namespace Dravirix
{
    public class AudioPlayOnGrab : MonoBehaviour
    {

        public FVRPhysicalObject Object;

        public AudioEvent GrabAudio;
        public AudioEvent ReleaseAudio;

        /// <summary>
        /// Mirrors the last seen hand state so that each sound plays only on a change, not every
        /// frame.
        /// </summary>
        private bool isGrabbed;

        public void Update()
        {

            if (Object.m_hand != null)
            {
                if (!isGrabbed)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, GrabAudio, Object.transform.position);
                    isGrabbed = true;
                }

            }
            else
            {
                if (isGrabbed)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, ReleaseAudio, Object.transform.position);
                    isGrabbed = false;
                }
            }
        }
    }
}
