/*
 * Pins a break action's front half at its starting local pose while the latch is closed and leaves
 * it free while open. Start resolves the front part and hinge from whichever references are wired
 * and records the rest pose. FixedUpdate zeroes the rigidbody's velocities during physics, and
 * LateUpdate then snaps the transform back after the frame's Update calls. IsLatched is the shared
 * switch for both, and the drift peaks gathered in LateUpdate feed a once-per-second log.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    /// <summary>
    /// Lock for the break action. While the latch is closed the front half is
    /// held still at its rest pose. Once the latch is opened the front half is
    /// left free again.
    /// </summary>

    public class BreakActionLatchLock : MonoBehaviour
    {

        [Header("References")]
        [Tooltip("Break action that owns the latch state. Leave empty to fall back to the hinge joint limits.")]
        public BreakActionAlt BreakAction;

        [Tooltip("Hinge joint of the front half. Its rigidbody is the part that gets locked.")]
        public HingeJoint Hinge;

        [Tooltip("Front half transform. Leave empty to use the hinge joint's own transform (its rigidbody).")]
        public Transform FrontPart;

        [Tooltip("Optional: an extra transform that springs back to its own rest local position while latched (e.g. the one BreakActionAlt snaps on latch).")]
        public Transform AnchoredPart;

        [Header("Options")]
        [Tooltip("Pin the front half while the latch is closed. Off = vanilla behaviour.")]
        public bool LockWhileLatched = true;

        [Tooltip("Also zero the front half's velocity every physics step while latched.")]
        public bool KillVelocity = true;

        [Tooltip("Log the worst drift seen in the last second (position cm and rotation degrees).")]
        public bool LogDrift = false;

        private Rigidbody _body;
        private Vector3 _restPos;
        private Quaternion _restRot;
        private bool _haveRest;

        private Vector3 _anchorRestPos;
        private bool _haveAnchorRest;

        private float _logTimer;
        private float _maxPosDrift;
        private float _maxRotDrift;

        /// <summary>
        /// Prefers the break action's own latch flag. Without it, a hinge whose upper limit is at
        /// most 0.01 counts as latched, and with neither reference the lock never engages.
        /// </summary>
        public bool IsLatched
        {
            get
            {
                if (BreakAction != null)
                    return BreakAction._isLatched;

                // Fallback: a latched break action closes the hinge limits.
                if (Hinge != null)
                    return Hinge.limits.max <= 0.01f;

                return false;
            }
        }

        private void Start()
        {
            // FrontPart falls back first to the hinge's transform and then to the break action's
            // hinge, so wiring only a break action is enough.
            if (FrontPart == null)
            {
                if (Hinge != null)
                    FrontPart = Hinge.transform;
                else if (BreakAction != null && BreakAction.Hinge != null)
                    FrontPart = BreakAction.Hinge.transform;
            }

            if (Hinge == null && BreakAction != null)
                Hinge = BreakAction.Hinge;

            if (FrontPart != null)
            {
                _body = FrontPart.GetComponent<Rigidbody>();
                // The rest pose is whatever local pose the front half has when Start runs, and
                // every later snap returns it to exactly this pose.
                _restPos = FrontPart.localPosition;
                _restRot = FrontPart.localRotation;
                _haveRest = true;
            }
            else
            {
                Debug.LogError("[BreakLock] No front part / hinge wired up on " + name);
            }

            if (AnchoredPart != null)
            {
                _anchorRestPos = AnchoredPart.localPosition;
                _haveAnchorRest = true;
            }
        }

        private void FixedUpdate()
        {
            // Kinematic bodies are skipped because physics does not move them by velocity.
            if (!LockWhileLatched || !KillVelocity || _body == null || _body.isKinematic)
                return;

            if (!IsLatched)
                return;

            _body.velocity = Vector3.zero;
            _body.angularVelocity = Vector3.zero;
        }

        // Runs after the Update calls, so whatever transform positions they
        // leave behind get overridden here.
        private void LateUpdate()
        {
            if (!_haveRest || FrontPart == null)
                return;

            if (!LockWhileLatched || !IsLatched)
            {
                if (LogDrift)
                    ReportDrift();
                // Free: leave whatever the hinge wants this frame untouched.
                return;
            }

            // Measure what the rigidbody managed to drift before we snap it back.
            float posDrift = Vector3.Distance(FrontPart.localPosition, _restPos) * 100f;
            // Rotation drift is the angle in degrees between the current and rest rotations. The
            // distance above is multiplied by 100, so a 0.004-unit offset reads as 0.40 cm.
            float rotDrift = Quaternion.Angle(FrontPart.localRotation, _restRot);

            if (posDrift > _maxPosDrift) _maxPosDrift = posDrift;
            if (rotDrift > _maxRotDrift) _maxRotDrift = rotDrift;

            // Writing the local pose directly overrides any movement from physics or other scripts
            // this frame.
            FrontPart.localPosition = _restPos;
            FrontPart.localRotation = _restRot;

            // Only the anchored part's position is restored, not its rotation.
            if (_haveAnchorRest && AnchoredPart != null)
                AnchoredPart.localPosition = _anchorRestPos;

            if (LogDrift)
                ReportDrift();
        }

        private void ReportDrift()
        {
            // Time accumulates over both locked and free frames, so a report comes about once per
            // second either way, after which the peaks reset.
            _logTimer += Time.deltaTime;
            if (_logTimer < 1f)
                return;

            _logTimer = 0f;
            Debug.Log(string.Format("[BreakLock] latch {0} - worst drift in the last second: {1:F2} cm / {2:F2} deg",
                IsLatched ? "CLOSED (locked)" : "open (free)", _maxPosDrift, _maxRotDrift));

            _maxPosDrift = 0f;
            _maxRotDrift = 0f;
        }

        private void OnEnable()
        {
            // Re-enabling locks again at the rest pose that Start recorded.
            _haveRest = FrontPart != null;
        }

        private void OnDisable()
        {
            // Cleared while disabled; OnEnable sets it again.
            _haveRest = false;
        }
    }
}
