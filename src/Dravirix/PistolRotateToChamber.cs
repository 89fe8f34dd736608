/*
 * Turns a crank piece as the hand rotates about this object's local x axis, counting only one
 * direction, clicking at 45 degrees, and at 90 degrees snapping the piece back, knocking the
 * handgun's slide to the rear and releasing the hand.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class PistolRotateToChamber : FVRInteractiveObject
    {
        public Handgun Weapon;
        public Transform RotPiece;
        public AudioEvent HandleCrank;
        
        private float m_curRot;
        Vector3 lastHandForward = Vector3.zero;
        
        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            // Starts the turn reference from the hand's up vector projected onto the crank plane.
            lastHandForward = Vector3.ProjectOnPlane(m_hand.Input.Up, transform.right);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
        }

        public override void FVRFixedUpdate()
        {
            if (IsHeld)
            {
                float last = m_curRot;

                Vector3 handForward = Vector3.ProjectOnPlane(m_hand.Input.Up, -transform.right);
                Vector3 lastForward = Vector3.ProjectOnPlane(lastHandForward, -transform.right);
                // Signed angle between last and current hand up around -right, via atan2 of the
                // cross and dot products.
                float turnAngle = Mathf.Atan2(Vector3.Dot(-transform.right, Vector3.Cross(handForward, lastForward)), Vector3.Dot(handForward, lastForward)) * Mathf.Rad2Deg;

                // Only positive turns count, so the crank never winds back; m_curRot grows more
                // negative.
                if (turnAngle > 0f)
                {
                    m_curRot -= turnAngle;
                }
                
                // Plays the crank sound once when the rotation first passes -45.
                if (last > -45f && m_curRot <= -45f)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, HandleCrank, transform.position);
                }

                if (m_curRot <= -90f) // finished
                {
                    RotPiece.localEulerAngles = new Vector3(0f, 0f, 0f);
                    Weapon.Slide.KnockToRear();
                    SM.PlayCoreSound(FVRPooledAudioType.GenericClose, HandleCrank, transform.position);
                    m_curRot = 0f;
                    // Rotation is reset and the hand released so the next grab starts a fresh
                    // turn.
                    m_hand.EndInteractionIfHeld(this);
                    ForceBreakInteraction();
                }
                else
                {
                    RotPiece.localEulerAngles = new Vector3(0f, 0f, m_curRot);
                }

                // Stored so the next step measures only this step's turn.
                lastHandForward = handForward;
            }
            
            base.FVRFixedUpdate();
        }
    }
}
