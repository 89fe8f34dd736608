/*
 * Cycles the materials on groups of renderers when the player interacts with this object. Each
 * MaterialSet pairs a list of materials with the renderers that receive them, and one shared index
 * picks the material from every set. Awake applies the starting index. Each interaction plays a
 * sound, advances the index and reapplies it.
 */
using FistVR;
using OpenScripts2;
using System;
using System.Linq;
using UnityEngine;
using ModularWorkshop;
namespace Dravirix
{
    public class MaterialSwitch : FVRInteractiveObject
    {
        public GameObject Base;

        public MaterialSet[] MaterialSets;

        /// <summary>
        /// Shared by all sets; ApplyMaterial takes it modulo each set's own length, so it stays in
        /// range for every set even when the lengths differ.
        /// </summary>
        public int CurMaterialIndex = 0;

        public AudioEvent AudEvent_Toggle;

        [Serializable]
        public class MaterialSet
        {
            public Material[] Materials;
            public Renderer[] Renderers;
        }

        public override void Awake()
        {
            base.Awake();
            ApplyMaterial();
        }

        public override void SimpleInteraction(FVRViveHand hand)
        {
            base.SimpleInteraction(hand);

            if (MaterialSets == null || MaterialSets.Length == 0)
            {
                Debug.LogWarning("Cannot toggle materials: MaterialSets is null or empty");
                return;
            }

            SM.PlayCoreSound(FVRPooledAudioType.Generic, AudEvent_Toggle, base.transform.position);

            CurMaterialIndex++;

            // The index wraps at the shortest non-empty Materials array. With sets of 3 and 2
            // materials, minLength is 2, so the index runs 0, 1, 0, and toggling never reaches the
            // third material of the longer set.
            int minLength = MaterialSets.Where(ms => ms.Materials != null && ms.Materials.Length > 0).Select(ms => ms.Materials.Length).DefaultIfEmpty(0).Min();
            if (minLength > 0)
            {
                CurMaterialIndex %= minLength;
            }
            else
            {
                // Reached when no set has any materials, so the index is held at zero.
                CurMaterialIndex = 0;
                Debug.LogWarning("All Materials arrays are empty, resetting CurMaterialIndex");
            }

            ApplyMaterial();
        }

        private void ApplyMaterial()
        {
            if (MaterialSets == null || MaterialSets.Length == 0)
            {
                Debug.LogWarning("MaterialSets is null or empty");
                return;
            }

            for (int i = 0; i < MaterialSets.Length; i++)
            {
                // Null or empty entries are logged and skipped, so the remaining sets still
                // update.
                if (MaterialSets[i] == null || MaterialSets[i].Renderers == null)
                {
                    Debug.LogWarning($"MaterialSet at index {i} or its Renderers is null");
                    continue;
                }

                if (MaterialSets[i].Materials == null || MaterialSets[i].Materials.Length == 0)
                {
                    Debug.LogWarning($"Materials array in MaterialSet at index {i} is null or empty");
                    continue;
                }

                // For a set of 3 materials and CurMaterialIndex 4, this picks material 1.
                int materialIndex = CurMaterialIndex % MaterialSets[i].Materials.Length;
                foreach (Renderer renderer in MaterialSets[i].Renderers)
                {
                    if (renderer != null)
                    {
                        renderer.material = MaterialSets[i].Materials[materialIndex];
                    }
                }
            }
        }
    }
}
