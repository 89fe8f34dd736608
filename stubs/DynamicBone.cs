// Replacement for the DynamicBone library's collider base: the shape settings a collider holds and
// the Collide call that the bone solver makes for each particle.
using UnityEngine;

public abstract class DynamicBoneColliderBase : MonoBehaviour
{
    public enum Direction { X, Y, Z }

    public enum Bound { Outside, Inside }

    public Direction m_Direction = Direction.Y;
    public Vector3 m_Center;
    public Bound m_Bound = Bound.Outside;

    /// <summary>Moves a particle of the given radius out of the collider; true when it moved.</summary>
    public abstract bool Collide(ref Vector3 particlePosition, float particleRadius);
}
