/*
 * Looks along the preferred hand ray for a real object to convert. The hub calls Refresh every
 * frame: the ray is cast against every solid collider in the scene (the app's own buttons, table
 * and orb are triggers, so they are skipped) and the nearest hit is profiled from the object's
 * name, renderer bounds and pose. The collider list is gathered again every half second rather
 * than every frame, so the per-frame path allocates nothing.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Finds the real object the player points at and describes it for the matchmaker.</summary>
    public sealed class RealObjectProbe : MonoBehaviour
    {
        /// <summary>Objects farther along the ray are ignored.</summary>
        private const float MaxDistanceMeters = 4f;

        /// <summary>
        /// The last Refresh's result; RealObjectProfile.None at the orb when nothing was hit.
        /// </summary>
        public RealObjectProfile Current { get; private set; }

        private HandInputService _input;
        private Collider[] _colliders = new Collider[0];
        private float _nextScan;

        public void Initialize(HandInputService input)
        {
            _input = input;
            Current = RealObjectProfile.None(transform.position);
        }

        public void Refresh(Vector3 orbWorld)
        {
            if (Time.time >= _nextScan)
            {
                _nextScan = Time.time + 0.5f;
                _colliders = FindObjectsByType<Collider>(FindObjectsSortMode.None);
            }

            Ray ray = _input.PreferredRay();
            Collider best = null;
            float bestDistance = MaxDistanceMeters;
            for (int i = 0; i < _colliders.Length; i++)
            {
                Collider c = _colliders[i];
                // Destroyed since the last scan, the app's own trigger, or hidden.
                if (c == null || c.isTrigger || !c.gameObject.activeInHierarchy) continue;
                if (c.Raycast(ray, out RaycastHit hit, bestDistance))
                {
                    best = c;
                    bestDistance = hit.distance;
                }
            }
            Current = best != null ? Profile(best, ray, bestDistance) : RealObjectProfile.None(orbWorld);
        }

        /// <summary>
        /// Size comes from the renderer's world bounds (the scale when there is no renderer); the
        /// normal points from the bounds centre through the hit point, and confidence falls with
        /// distance.
        /// </summary>
        private RealObjectProfile Profile(Collider c, Ray ray, float distance)
        {
            Transform t = c.transform;
            Renderer r = c.GetComponent<Renderer>();
            Vector3 center = r != null ? r.bounds.center : t.position;
            Vector3 hitPoint = ray.origin + ray.direction * distance;
            return new RealObjectProfile
            {
                HasObject = true,
                Label = c.gameObject.name,
                SizeMeters = r != null ? r.bounds.size : t.lossyScale,
                PositionWorld = t.position,
                RotationWorld = t.rotation,
                SurfaceNormalWorld = (hitPoint - center).normalized,
                Source = RealObjectSource.SurfaceRaycast,
                AnchorUuid = string.Empty,
                Confidence = 1f - distance / MaxDistanceMeters
            };
        }
    }
}
