using UnityEngine;

namespace Dravirix
{
    public partial class PeacekeeperChargeFore
    {
        /// <summary>
        /// Makes one child particle system of the charge effect: it emits from a sphere of VFXRadius
        /// around the parent, each particle starts between the two sizes with the given lifetime and
        /// speed, and its colour fades from the start colour to the end colour over its life. The
        /// emission rate starts at 0; ApplyVFX drives it with the charge.
        /// </summary>
        private ParticleSystem MakeParticleSystem(Transform parent, string name, out ParticleSystemRenderer psRenderer,
            Material mat, ParticleSystemRenderMode renderMode, ParticleSystemSimulationSpace space,
            float sizeMin, float sizeMax, float lifetime, float speed, Color startColor, Color endColor)
        {
            var host = new GameObject(name);
            host.transform.SetParent(parent, false);
            ParticleSystem ps = host.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule main = ps.main;
            main.simulationSpace = space;
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            main.startLifetime = lifetime;
            main.startSpeed = speed;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = VFXRadius;

            var fade = new Gradient();
            fade.SetKeys(
                new[] { new GradientColorKey(startColor, 0f), new GradientColorKey(endColor, 1f) },
                new[] { new GradientAlphaKey(startColor.a, 0f), new GradientAlphaKey(endColor.a, 1f) });
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            colorOverLifetime.color = fade;

            ParticleSystem.EmissionModule emission = ps.emission;
            emission.rateOverTime = 0f;

            psRenderer = host.GetComponent<ParticleSystemRenderer>();
            psRenderer.material = mat;
            psRenderer.renderMode = renderMode;
            return ps;
        }
    }
}
