/*
 * Toggles an inspect animation on each simple interaction. The first press saves the weapon's fire
 * selector mode, forces it to 0, and plays the first node and clip. The next press restores the
 * saved mode and plays the second node and clip.
 */
using UnityEngine;
using FistVR;
using Valve.VR.InteractionSystem;
using OpenScripts2;


namespace Dravirix
{
    public class AnimationSwitch : FVRInteractiveObject
    {
        public ClosedBoltWeapon Weapon;

        public Animator Animator;
        public string Insp_P1_Node = "Insp_P1";
        public string Insp_P2_Node = "Insp_P2";

        public AudioEvent Insp_P1_Clip;
        public AudioEvent Insp_P2_Clip;

        /// <summary>
        /// False means the next interaction starts the inspect, and true means it ends it, so the
        /// two halves always alternate.
        /// </summary>
        private bool _hasPlayedInsp = false;

        private int CurrentSelector;

        public void Start()
        {
            base.Start();
        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            if (!_hasPlayedInsp)
            {
                CurrentSelector = Weapon.m_fireSelectorMode;
                Weapon.m_fireSelectorMode = 0;
                Animator.Play(Insp_P1_Node);
                SM.PlayCoreSound(FVRPooledAudioType.ImpactBulletFlesh, Insp_P1_Clip, transform.position);
                _hasPlayedInsp = true;
            }
            else
            {
                Weapon.m_fireSelectorMode = CurrentSelector;
                Animator.Play(Insp_P2_Node);
                SM.PlayCoreSound(FVRPooledAudioType.ImpactBulletFlesh, Insp_P2_Clip, transform.position);
                _hasPlayedInsp = false;
            }
        }

    }

}
