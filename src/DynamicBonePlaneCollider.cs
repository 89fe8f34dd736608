/*
 * Keeps dynamic-bone particles on one side of a plane that passes through the collider's
 * transformed center. The plane's normal is the transform axis picked by the direction setting, or
 * world up if none matches. Collide pushes a particle that is on the wrong side back onto the
 * plane and reports whether it moved it. The selection gizmo draws that same normal, so the plane
 * can be placed in the editor.
 */
using UnityEngine;

[AddComponentMenu("Dynamic Bone/Dynamic Bone Plane Collider")]
public class DynamicBonePlaneCollider : DynamicBoneColliderBase
{
    private void OnValidate()
    {
    }

    /// <summary>
    /// The particle radius is ignored, so a particle is projected onto the plane itself rather than
    /// held a radius away from it. For example, with an Outside bound and d = -0.2, subtracting n *
    /// d moves the particle 0.2 along n, which puts it on the plane.
    /// </summary>
    public override bool Collide(ref Vector3 particlePosition, float particleRadius)
    {
        Vector3 n = Vector3.up;
        switch (m_Direction)
        {
            case Direction.X:
                n = transform.right;
                break;
            case Direction.Y:
                n = transform.up;
                break;
            case Direction.Z:
                n = transform.forward;
                break;
        }
        Vector3 center = transform.TransformPoint(m_Center);
        Plane plane = new Plane(n, center);
        float d = plane.GetDistanceToPoint(particlePosition);

        // Outside keeps particles on the side the normal points to. The other bound keeps them on
        // the opposite side.
        if (m_Bound == Bound.Outside)
        {
            if (d < 0.0f)
            {
                particlePosition = particlePosition - n * d;
                return true;
            }
        }
        else
        {
            if (d > 0.0f)
            {
                particlePosition = particlePosition - n * d;
                return true;
            }
        }

        return false;
    }

    private void OnDrawGizmosSelected()
    {
        if (!enabled)
            return;

        // Yellow marks an Outside plane and magenta marks the other bound. The drawn line shows
        // one unit of the normal from the center.
        if (m_Bound == Bound.Outside)
            Gizmos.color = Color.yellow;
        else
            Gizmos.color = Color.magenta;

        Vector3 n = Vector3.up;
        switch (m_Direction)
        {
            case Direction.X:
                n = transform.right;
                break;
            case Direction.Y:
                n = transform.up;
                break;
            case Direction.Z:
                n = transform.forward;
                break;
        }
        Vector3 center = transform.TransformPoint(m_Center);
        Gizmos.DrawLine(center, center + n);
    }
}
