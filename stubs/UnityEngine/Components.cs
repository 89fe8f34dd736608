// Stand-in for Unity's built-in components and engine services (UnityEngine): time, logging,
// animation, audio, physics bodies and colliders, rendering, particles and lights, and the inspector
// attributes. They draw and play nothing: they store what they are given and record what they are
// asked in plain public members.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        /// <summary>
        /// The context is ignored here. Unity uses it to highlight that object when the message is
        /// selected in the console.
        /// </summary>
        public static void LogError(object message, Object context) { Write("Error", message); }

        private static void Write(string level, object message) { Console.Error.WriteLine(level + ": " + message); }
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>Draws nothing: there is no editor view.</summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }

    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        public readonly List<string> Played = new List<string>();
        public readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
        public readonly List<string> Triggers = new List<string>();

        public string LastState { get { return Played.Count > 0 ? Played[Played.Count - 1] : null; } }

        public void Play(string stateName) { Played.Add(stateName); }
        /// <summary>
        /// Any name is stored here. Unity warns when the controller has no parameter of that name,
        /// and sets nothing.
        /// </summary>
        public void SetFloat(string name, float value) { Floats[name] = value; }
        public void SetTrigger(string name) { Triggers.Add(name); }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public int length { get { return keys.Length; } }

        /// <summary>Straight lines between the keys, flat beyond the ends.</summary>
        public float Evaluate(float time)
        {
            // Unity blends between keys along their tangents, so in-between values match this only
            // for linear tangents. Unity gives 0 for a curve with no keys, where keys[0] throws
            // here.
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationClip : Object { }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true, loop;
        public float spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f, pitch = 1f, volume = 1f;
        public AudioRolloffMode rolloffMode;
        /// <summary>Each clip asked for by Play or PlayOneShot, in order.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();

        private float m_playingUntil = float.NegativeInfinity;
        private bool m_looping;

        /// <summary>
        /// This is a timer from Time.time over the clip's length that ignores pitch. In Unity,
        /// playback, and so isPlaying, lasts longer at lower pitch and ends sooner at higher pitch.
        /// </summary>
        public bool isPlaying { get { return m_looping || Time.time < m_playingUntil; } }

        public void Play()
        {
            Played.Add(clip);
            m_looping = loop && clip != null;
            m_playingUntil = Time.time + (clip != null ? clip.length : 0f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Played.Add(clip);
            if (clip != null) m_playingUntil = Math.Max(m_playingUntil, Time.time + clip.length);
        }

        public void Stop()
        {
            m_looping = false;
            m_playingUntil = float.NegativeInfinity;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { }

    public class CapsuleCollider : Collider { }

    public struct JointLimits
    {
        public float max;
    }

    public class HingeJoint : Component
    {
        public JointLimits limits;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain field here. Unity's material getter hands each renderer its own copy of a shared
        /// material on first access.
        /// </summary>
        public Material material;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a shader for any name; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object { }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture2D : Texture
    {
        public readonly int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

        /// <summary>
        /// Keeps the caller's array. Unity copies the colours into the texture's own data.
        /// </summary>
        public void SetPixels(Color[] colors) { pixels = colors; }

        /// <summary>Uploads nothing: there is no GPU.</summary>
        public void Apply() { }
    }

    public class Material : Object
    {
        public readonly Shader shader;
        /// <summary>Every texture, float and colour set on the material, by property name.</summary>
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            Properties = new Dictionary<string, object>(source.Properties);
        }

        public Texture mainTexture { get { object t; return Properties.TryGetValue("_MainTex", out t) ? (Texture)t : null; } }

        /// <summary>The stand-in's shaders declare every property they are asked for.</summary>
        public bool HasProperty(string name) { return true; }

        public void SetTexture(string name, Texture value) { Properties[name] = value; }
        public void SetFloat(string name, float value) { Properties[name] = value; }
        public void SetColor(string name, Color value) { Properties[name] = value; }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightRenderMode { Auto }

    public class Light : Behaviour
    {
        /// <summary>
        /// Fields start at Spot, 0 range and 0 intensity. A Light added in Unity starts as a point
        /// light with range 10 and intensity 1.
        /// </summary>
        public LightType type;
        public Color color;
        public float range, intensity;
        public LightRenderMode renderMode;
    }

    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public readonly MainModule main = new MainModule();
        public readonly ShapeModule shape = new ShapeModule();
        public readonly ColorOverLifetimeModule colorOverLifetime = new ColorOverLifetimeModule();
        public readonly EmissionModule emission = new EmissionModule();
        /// <summary>Particles asked for by Emit.</summary>
        public int Emitted;

        /// <summary>
        /// Starts false until Play. In Unity, a new system with the default play-on-awake setting
        /// starts playing by itself.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Emit(int count) { Emitted += count; }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant, constant); }
        }

        public class MainModule
        {
            public ParticleSystemSimulationSpace simulationSpace;
            public MinMaxCurve startSize, startLifetime, startSpeed;
        }

        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float radius;
        }

        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public Gradient color;
        }

        public class EmissionModule
        {
            public MinMaxCurve rateOverTime;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    /// <summary>AddComponent adds the named component first when the object lacks one.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Stand-in for Unity UI's text label: holds the text it is given.</summary>
    public class Text : MonoBehaviour
    {
        public string text;
    }
}
