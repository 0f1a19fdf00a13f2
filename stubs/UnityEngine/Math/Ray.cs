// Stand-in for Unity's Ray and RaycastHit (UnityEngine): a ray with a normalized direction, and what a raycast hit.
namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin, m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }
}
