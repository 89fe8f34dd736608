/*
 * Plays a semi-auto or full-auto clip on a shared AudioSource when the player presses the
 * fire-selector input on a held closed-bolt weapon, choosing the clip by the selector position the
 * weapon reports. The input test is the same as in the animation script: a left touchpad press
 * outside streamlined mode, or the BY button inside it. Update polls every frame, so the clip is
 * chosen from the mode value the weapon holds in that frame.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Events;

namespace Dravirix
{
    public class PlayAudioWhenModeChange : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;

        public int SemiAutoFireSelectorPosition;
        public int FullAutoFireSelectorPosition;

        public AudioClip FullAutoAudioClips;
        public AudioClip SemiAutoAudioClips;
        public AudioSource AudioSource;

        private Vector2 dir = Vector2.left;

        public void Update()
        {
            if (Weapon.m_hand != null)
            {
                if (!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed)
                {
                    if (Weapon.m_fireSelectorMode == SemiAutoFireSelectorPosition)
                    {
                       AudioSource.clip = SemiAutoAudioClips;
                       // Play is called only when the source is idle, so a press held across
                       // several frames does not restart the sound.
                       if (!AudioSource.isPlaying)
                       {
                           AudioSource.Play();
                       }
            
                    }
                    else if (Weapon.m_fireSelectorMode == FullAutoFireSelectorPosition)
                    {
						AudioSource.clip = FullAutoAudioClips;
                        if (!AudioSource.isPlaying)
                        {
                           AudioSource.Play();
                        }
                    }
                }
                // In streamlined mode the BY button replaces the touchpad test, and the clip
                // choice per selector position is the same.
                if (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonPressed)
                {                    
                    if (Weapon.m_fireSelectorMode == SemiAutoFireSelectorPosition)
                    {
                       AudioSource.clip = SemiAutoAudioClips;
                       if (!AudioSource.isPlaying)
                       {
                           AudioSource.Play();
                       }
            
                    }
                    else if (Weapon.m_fireSelectorMode == FullAutoFireSelectorPosition)
                    {
						AudioSource.clip = FullAutoAudioClips;
                        if (!AudioSource.isPlaying)
                        {
                           AudioSource.Play();
                        }
                    }
                }
            }
        }

    }
}
