// Stand-in for the game's core services (FistVR): sound manager, ammo database, scene settings with
// the shot event, audio events and the asset type. Plain: the sound manager plays nothing but
// records each sound, and the ammo database holds the round prefabs its caller puts in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FVRPooledAudioType { Generic, GenericClose, UIChirp, NextGenReloads, ImpactBulletFlesh, Bolt, Reload }

    public enum FireArmRoundType { }

    public enum FireArmRoundClass { }

    public enum FVRFireArmMechanicalAccuracyClass { }

    public enum MuzzleEffectSize { }

    public class FVRFirearmAudioSet : UnityEngine.Object { }

    public class FVRFireArmRecoilProfile : UnityEngine.Object { }

    public class FVRHapticBuzzProfile : UnityEngine.Object { }

    public class MuzzleEffect { }

    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();
        public Vector2 VolumeRange = new Vector2(1f, 1f);
        public Vector2 PitchRange = new Vector2(1f, 1f);
    }

    public class FVRObject
    {
        /// <summary>The prefab the asset loads.</summary>
        public GameObject Prefab;

        public GameObject GetGameObject() { return Prefab; }
    }

    /// <summary>One sound asked of the sound manager; Type is null for a generic sound.</summary>
    public struct PlayedSound
    {
        public FVRPooledAudioType? Type;
        public AudioEvent Event;
        public Vector3 Position;
    }

    public static class SM
    {
        public static readonly List<PlayedSound> Played = new List<PlayedSound>();

        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 position)
        {
            Played.Add(new PlayedSound { Type = type, Event = audioEvent, Position = position });
        }

        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 position)
        {
            Played.Add(new PlayedSound { Event = audioEvent, Position = position });
        }
    }

    public static class AM
    {
        /// <summary>The ammo database: round prefab by round type and class, filled as the game's loader would.</summary>
        public static readonly Dictionary<(FireArmRoundType, FireArmRoundClass), FVRObject> RoundPrefabs =
            new Dictionary<(FireArmRoundType, FireArmRoundClass), FVRObject>();

        public static bool DoesClassExistForType(FireArmRoundClass roundClass, FireArmRoundType roundType)
        {
            return RoundPrefabs.ContainsKey((roundType, roundClass));
        }

        public static FVRObject GetRoundSelfPrefab(FireArmRoundType roundType, FireArmRoundClass roundClass)
        {
            FVRObject prefab;
            RoundPrefabs.TryGetValue((roundType, roundClass), out prefab);
            return prefab;
        }

        /// <summary>Every round type keeps its full velocity here: the stand-in has no barrel-length table.</summary>
        public static float GetChamberVelMult(FireArmRoundType roundType, float chamberToMuzzleDistance) { return 1f; }
    }

    public class FVRSceneSettings
    {
        public event Action<FVRFireArm> ShotFiredEvent;

        /// <summary>Raises ShotFiredEvent, as the game does for each shot.</summary>
        public void OnShotFired(FVRFireArm fireArm)
        {
            if (ShotFiredEvent != null) ShotFiredEvent(fireArm);
        }
    }

    public static class GM
    {
        public static FVRSceneSettings CurrentSceneSettings = new FVRSceneSettings();
    }

    public class KillAfter : MonoBehaviour
    {
        public float DieTime;
    }
}
