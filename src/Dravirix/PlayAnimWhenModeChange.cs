/*
 * Plays one of two Animator states when the player presses the fire-selector input on a held
 * closed-bolt weapon, choosing the state by the selector position the weapon reports. Update polls
 * the holding hand every frame: outside streamlined mode it looks for a touchpad press on the left
 * side, and in streamlined mode for the BY button. Nothing runs while the weapon is not held.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Events;

namespace Dravirix
{
    public class PlayAnimWhenModeChange : MonoBehaviour
    {
        public ClosedBoltWeapon Weapon;
        public Animator Animator;
        public string AnimationNode1Name = "animation1";
        public string AnimationNode2Name = "animation2";
        public int FireSelectorPosition1;
        public int FireSelectorPosition2;
        /// <summary>
        /// A touchpad press counts when it lies within 45 degrees of this direction and is
        /// deflected past 0.4. For example, axes (-0.5, 0.2) are about 22 degrees off with
        /// magnitude 0.54, so the press counts.
        /// </summary>
        private Vector2 dir = Vector2.left;

        public void Awake()
        {
            // Forces the Animator to keep animating while off screen, so a state started here
            // still plays.
            Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        public void Update()
        {
            if (Weapon.m_hand != null)
            {
                if (!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed)
                {
                    if (Weapon.m_fireSelectorMode == FireSelectorPosition1)
                    {
                        Animator.Play(AnimationNode1Name);
                    }
                    else if (Weapon.m_fireSelectorMode == FireSelectorPosition2)
                    {
                        Animator.Play(AnimationNode2Name);
                    }
                }
                if (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonPressed)
                {                    
                    if (Weapon.m_fireSelectorMode == FireSelectorPosition1)
                    {
                        Animator.Play(AnimationNode1Name);
                    }
                    else if (Weapon.m_fireSelectorMode == FireSelectorPosition2)
                    {
                        Animator.Play(AnimationNode2Name);
                    }
                }
            }
        }
    

    }
}
