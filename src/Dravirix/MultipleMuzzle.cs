/*
 * Fires extra ballistic projectiles from several muzzle points whenever one specific firearm
 * shoots. Awake subscribes OnShotFired to the scene's shot-fired event, and OnDestroy removes it,
 * so the handler runs only while this component exists. The handler ignores shots from other
 * firearms and reads the round in the first chamber. It spawns projectiles with spread, drop,
 * drift and velocity taken from that firearm.
 */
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
                // Drop and drift are both scaled by one sixtieth before being applied as rotation,
                // which Transform.Rotate treats as degrees.
                float dropAdjust = firearm.GetCombinedFixedDrop(firearm.AccuracyClass) * 0.0166666675f;
                Vector2 driftAdjust = firearm.GetCombinedFixedDrift(firearm.AccuracyClass) * 0.0166666675f;
                // Each projectile in the round spawns once at every muzzle point, so a round with
                // 8 projectiles and 3 points yields 24 spawned objects.
                for (int l = 0; l < firearm.FChambers[0].GetRound().NumProjectiles; l++)
                {
                    float totalSpread = firearm.FChambers[0].GetRound().ProjectileSpread + firearm.m_internalMechanicalMOA + firearm.GetCombinedMuzzleDeviceAccuracy();
                    if (firearm.FChambers[0].GetRound().BallisticProjectilePrefab != null)
                    {
                        for (int i = 0; i < MuzzlePoints.Length; i++)
                        {
                            Transform muzzlePoint = MuzzlePoints[i];
                            // The spawn point sits 0.005 units behind the muzzle point, along its
                            // forward axis.
                            Vector3 spawnOffset = muzzlePoint.forward * 0.005f;
                            GameObject projObj = UnityEngine.Object.Instantiate(firearm.FChambers[0].GetRound().BallisticProjectilePrefab, muzzlePoint.position - spawnOffset, muzzlePoint.rotation);
                            // Averaging three unit-circle samples weights offsets toward the
                            // centre before they are scaled by totalSpread. Drift's y and the drop
                            // go into the x rotation, and drift's x goes into the y rotation.
                            Vector2 insideCircle = (UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle + UnityEngine.Random.insideUnitCircle) * 0.33333334f * totalSpread;
                            projObj.transform.Rotate(new Vector3(insideCircle.x + driftAdjust.y + dropAdjust, insideCircle.y + driftAdjust.x, 0f));
                            BallisticProjectile projectile = projObj.GetComponent<BallisticProjectile>();
                            // Speed is the prefab's base velocity times the chamber's multiplier
                            // and the barrel-length factor computed above.
                            projectile.Fire(projectile.MuzzleVelocityBase * firearm.FChambers[0].ChamberVelocityMultiplier * 1f * chamberVelMult, projObj.transform.forward, firearm, true);
                        }
                    }
                }
            }
        }
    }
}
