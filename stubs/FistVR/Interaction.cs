// Stand-in for the game's hands and interactive objects (FistVR). The hand holds one object and
// drives it each frame as the game does (UpdateInteraction in Update, FVRFixedUpdate in FixedUpdate);
// its Input is set by whoever plays the player's part.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class HandInput
    {
        public Vector3 Pos, Up, VelLinearWorld;
        public Vector2 TouchpadAxes;
        public bool TouchpadPressed, TouchpadDown, BYButtonDown, BYButtonPressed, AXButtonDown;
        public float TriggerFloat;
    }

    public class FVRHapticBuzzer
    {
        public FVRHapticBuzzProfile Buzz_OnHoverInteractive;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public bool IsInStreamlinedMode, IsThisTheRightHand;
        public FVRViveHand OtherHand;
        public Transform PalmTransform;
        public FVRHapticBuzzer Buzzer = new FVRHapticBuzzer();
        /// <summary>Each buzz asked of the hand, in order.</summary>
        public readonly List<FVRHapticBuzzProfile> Buzzes = new List<FVRHapticBuzzProfile>();

        public FVRInteractiveObject CurrentInteractable { get; private set; }

        /// <summary>Lets go of what the hand holds and begins interacting with the object.</summary>
        public void ForceSetInteractable(FVRInteractiveObject interactable)
        {
            if (CurrentInteractable != null) EndInteractionIfHeld(CurrentInteractable);
            CurrentInteractable = interactable;
            if (interactable != null) interactable.BeginInteraction(this);
        }

        public void EndInteractionIfHeld(FVRInteractiveObject interactable)
        {
            if (interactable == null || interactable != CurrentInteractable) return;
            CurrentInteractable = null;
            interactable.EndInteraction(this);
        }

        public void Buzz(FVRHapticBuzzProfile profile) { Buzzes.Add(profile); }

        private void Update()
        {
            if (CurrentInteractable != null) CurrentInteractable.UpdateInteraction(this);
        }

        private void FixedUpdate()
        {
            if (CurrentInteractable != null) CurrentInteractable.FVRFixedUpdate();
        }
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_hand != null; } }

        public virtual void Awake() { }

        public virtual void Start() { }

        /// <summary>A click on the object.</summary>
        public virtual void SimpleInteraction(FVRViveHand hand) { }

        public virtual void BeginInteraction(FVRViveHand hand) { m_hand = hand; }

        public virtual void UpdateInteraction(FVRViveHand hand) { }

        public virtual void EndInteraction(FVRViveHand hand) { m_hand = null; }

        public virtual void FVRFixedUpdate() { }

        public void ForceBreakInteraction()
        {
            if (m_hand != null) m_hand.EndInteractionIfHeld(this);
        }

        /// <summary>The point of segment a-b nearest to p.</summary>
        protected Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
        }
    }

    public class FVRQuickBeltSlot : MonoBehaviour { }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis { X, Y, Z }

        public enum InterpStyle { Position, Rotation }

        public FVRQuickBeltSlot QuickbeltSlot;
    }

    public class FVRAlternateGrip : FVRInteractiveObject { }

    public class HingeForegrip : FVRAlternateGrip { }
}
