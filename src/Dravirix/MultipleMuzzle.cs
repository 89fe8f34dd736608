using FistVR;
using System;
using UnityEngine;

namespace Dravirix
{
    public class MultipleMuzzle : MonoBehaviour
    {
        public FVRFireArm FireArm;

        public Transform[] MuzzlePoints;

        public void Hook()
        {
            GM.CurrentSceneSettings.ShotFiredEvent += OnShotFired;
        }

        public void Awake()
        {
            Hook();
        }

        public void OnDestroy()
        {
            GM.CurrentSceneSettings.ShotFiredEvent -= OnShotFired;
        }

        public void OnShotFired(FVRFireArm firearm)
        {
            if (firearm == FireArm && firearm.FChambers != null && firearm.FChambers.Count > 0)
            {
                float chamberVelMult = AM.GetChamberVelMult(firearm.FChambers[0].RoundType, Vector3.Distance(firearm.FChambers[0].transform.position, firearm.CurrentMuzzle.position));
                float num = firearm.GetCombinedFixedDrop(firearm.AccuracyClass) * 0.0166666675f;
                Vector2 vector = firearm.GetCombinedFixedDrift(firearm.AccuracyClass) * 0.0166666675f;
                for (int l = 0; l < firearm.FChambers[0].GetRound().NumProjectiles; l++)
                {
                    float num3 = firearm.FChambers[0].GetRound().ProjectileSpread + firearm.m_internalMechanicalMOA + firearm.GetCombinedMuzzleDeviceAccuracy();
                    if (firearm.FChambers[0].GetRound().BallisticProjectilePrefab != null)
                    {
                        for (int i = 0; i < MuzzlePoints.Length; i++)
                        {
                            Transform transform = MuzzlePoints[i];
                            Vector3 vector4 = transform.forward * 0.005f;
                            GameObject gameObject = UnityEngine.Object.Instantiate(firearm.FChambers[0].GetRound().BallisticProjectilePrefab, transform.position - vector4, transform.rotation);
                            Vector2 vector5 = (UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle) * 0.33333334f * num3;
                            gameObject.transform.Rotate(new Vector3(vector5.x + vector.y + num, vector5.y + vector.x, 0f));
                            BallisticProjectile component = gameObject.GetComponent<BallisticProjectile>();
                            component.Fire(component.MuzzleVelocityBase * firearm.FChambers[0].ChamberVelocityMultiplier * 1f * chamberVelMult, gameObject.transform.forward, firearm, true);
                        }
                    }
                }
            }
        }
    }
}
