/*
 * Plays Animator states and UI chirp sounds when hands, or optionally a head or body collider,
 * enter or leave this object's trigger. Enters and exits on each layer are counted, so the enter
 * state plays only for the first overlapping collider and the exit state only when the last one
 * leaves. Both counts reset on enable and disable. Awake falls back to a local Animator and warns
 * when the object itself sits on the hand layer. Any of the four state names can be left empty to
 * turn off that transition.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class HandProximityAnimator : MonoBehaviour
    {
        /// <summary>
        /// If unassigned, Awake takes the Animator on the same GameObject.
        /// </summary>
        public Animator Animator;

        public AudioEvent EnterAudio;
        public AudioEvent ExitAudio;

        /// <summary>
        /// Empty names are skipped by Play, so no state change happens for that event.
        /// </summary>
        public string HandEnter_Node = "";
        public string HandExit_Node = "";
        public string HeadOrBodyEnter_Node = "";
        public string HeadOrBodyExit_Node = "";

        /// <summary>
        /// A collider is checked against HandLayer first; if both flags are on and the two layers
        /// are equal, the hand branch always wins.
        /// </summary>
        public bool LookForHands = true;
        public bool LookForHeadOrBody = false;

        public int HandLayer = 9;
        public int HeadOrBodyLayer = 15;

        public bool LogEvents = false;
        public bool PlayAudio = true;

        /// <summary>
        /// The number of matching colliders currently inside the trigger; a hand made of several
        /// colliders raises it past one without replaying the enter state.
        /// </summary>
        private int handCount = 0;
        private int bodyCount = 0;

        public void Awake()
        {
            if (Animator == null)
            {
                Animator = GetComponent<Animator>();
            }

            if (Animator != null)
            {
                Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            // Compares the object's own layer with HandLayer and only warns; it still runs with
            // the same setup.
            if (gameObject.layer == HandLayer)
            {
                Debug.LogWarning("[HandProximityAnimator] " + gameObject.name
                    + " is on layer " + gameObject.layer
                    + " (HandTrigger), which does NOT collide with itself in H3VR -> the hand can never reach this trigger."
                    + " Move it to layer 23 (PlayerAndRBTrigger).");
            }

            // Logged on every Awake, whatever LogEvents is set to.
            Debug.Log("[HandProximityAnimator] " + gameObject.name + " armed on layer " + gameObject.layer
                + " (hand=" + HandLayer + ", body=" + HeadOrBodyLayer + ")");
        }

        public void OnEnable()
        {
            // Zeroed so that colliders left inside when the object was switched off cannot leave a
            // stale count that blocks the next enter.
            handCount = 0;
            bodyCount = 0;
        }

        public void OnDisable()
        {
            handCount = 0;
            bodyCount = 0;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (LookForHands && other.gameObject.layer == HandLayer)
            {
                // Example: two hand colliders enter, raising the count to 1 and then 2, and only
                // the first plays HandEnter_Node; the exit state plays only when the second has
                // left and the count is back at 0.
                handCount++;
                if (LogEvents)
                {
                    Debug.Log("[HandProximityAnimator] hand enter (" + handCount + ") via " + other.gameObject.name);
                }
                if (handCount == 1)
                {
                    Play(HandEnter_Node);
                    if (PlayAudio && EnterAudio != null)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.UIChirp, EnterAudio, transform.position);
                    }
                }
            }
            else if (LookForHeadOrBody && other.gameObject.layer == HeadOrBodyLayer)
            {
                bodyCount++;
                if (LogEvents)
                {
                    Debug.Log("[HandProximityAnimator] head/body enter (" + bodyCount + ") via " + other.gameObject.name);
                }
                if (bodyCount == 1)
                {
                    Play(HeadOrBodyEnter_Node);
                    if (PlayAudio && EnterAudio != null)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.UIChirp, EnterAudio, transform.position);
                    }
                }
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (LookForHands && other.gameObject.layer == HandLayer)
            {
                // The guard keeps the count at zero for an exit with no matching enter, such as
                // after a reset, and the exit state and sound then still play.
                if (handCount > 0) handCount--;
                if (LogEvents)
                {
                    Debug.Log("[HandProximityAnimator] hand exit (" + handCount + ") via " + other.gameObject.name);
                }
                if (handCount == 0)
                {
                    Play(HandExit_Node);
                    if (PlayAudio && ExitAudio != null)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.UIChirp, ExitAudio, transform.position);
                    }
                }
            }
            else if (LookForHeadOrBody && other.gameObject.layer == HeadOrBodyLayer)
            {
                if (bodyCount > 0) bodyCount--;
                if (LogEvents)
                {
                    Debug.Log("[HandProximityAnimator] head/body exit (" + bodyCount + ") via " + other.gameObject.name);
                }
                if (bodyCount == 0)
                {
                    Play(HeadOrBodyExit_Node);
                    if (PlayAudio && ExitAudio != null)
                    {
                        SM.PlayCoreSound(FVRPooledAudioType.UIChirp, ExitAudio, transform.position);
                    }
                }
            }
        }

        private void Play(string node)
        {
            // An empty name returns silently, while a missing Animator logs a warning on every
            // call.
            if (string.IsNullOrEmpty(node))
            {
                return;
            }
            if (Animator == null)
            {
                Debug.LogWarning("[HandProximityAnimator] no Animator assigned on " + gameObject.name);
                return;
            }
            if (LogEvents)
            {
                Debug.Log("[HandProximityAnimator] Animator.Play(" + node + ")");
            }
            Animator.Play(node);
        }
    }
}
