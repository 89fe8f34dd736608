/*
 * Each interaction plays the toggle sound and deactivates every object in every set. It then
 * advances to the next set, wrapping to the first, and activates only that set's objects. The
 * index persists between interactions, so the sets cycle in array order.
 */
using FistVR;
using UnityEngine;

namespace Dravirix {
    public class AdvancedSwitch : FVRInteractiveObject
    {
        public ObjectSet[] ObjectsIndexes;
        public AudioEvent AudEvent_Toggle;
        public int CurObjectIndex = 0;

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);
            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Toggle, gameObject.transform.position);
            for (int i = 0; i < ObjectsIndexes.Length; i++)
            {
                for (int o = 0; o < ObjectsIndexes[i].Objects.Length; o++)
                {
                    ObjectsIndexes[i].Objects[o].SetActive(false);
                }
            }
            // With three sets and the index at 2, the next press wraps to set 0. Because the index
            // advances before anything is shown, the first press shows the set after the starting
            // index.
            CurObjectIndex++;
            if (CurObjectIndex >= ObjectsIndexes.Length)
                CurObjectIndex = 0;
            for (int i = 0; i < ObjectsIndexes[CurObjectIndex].Objects.Length; i++)
            {
                ObjectsIndexes[CurObjectIndex].Objects[i].SetActive(true);
            }
        }

        [System.Serializable]
        public class ObjectSet
        {
            public GameObject[] Objects; //All the objects we toggle
        }
    }
}
