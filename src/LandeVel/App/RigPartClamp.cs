/*
 * Holds each tracked part within a sphere around a root, running in LateUpdate at execution order
 * 20. Init stores the root and the part list and caches each part's renderers by index; every
 * frame, parts with NaN offsets are snapped to the root, parts beyond the radius are pulled onto
 * its surface, and parts whose largest renderer half-extent exceeds the radius are shrunk. Every
 * correction increments the public count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Keeps rig part transforms within a radius of the root: parts that move too far
    /// (or to NaN) are pulled back, and parts whose renderers grow larger than the
    /// radius are scaled down. Every correction is counted.
    /// </summary>
    [DefaultExecutionOrder(20)]
    public sealed class RigPartClamp : MonoBehaviour
    {
        private Transform _root;
        private List<Transform> _parts;
        private float _radius;
        private int _clamps;
        private Renderer[][] _rends;

        public int ClampCount => _clamps;

        public void Init(Transform root, List<Transform> parts, float radiusMeters)
        {
            _root = root;
            _parts = parts;
            // Radii below 0.15 m are raised to 0.15 m.
            _radius = Mathf.Max(0.15f, radiusMeters);
            _rends = new Renderer[parts.Count][];
            for (int i = 0; i < parts.Count; i++)
                _rends[i] = parts[i] != null ? parts[i].GetComponentsInChildren<Renderer>(true) : new Renderer[0];
        }

        private static float LargestHalfExtent(Renderer[] rends)
        {
            float max = 0f;
            for (int i = 0; i < rends.Length; i++)
            {
                if (rends[i] == null || !rends[i].enabled) continue;
                // Bounds are world-space, so this reflects the part's current world scale.
                Vector3 e = rends[i].bounds.extents;
                float h = Mathf.Max(e.x, Mathf.Max(e.y, e.z));
                if (h > max) max = h;
            }
            return max;
        }

        private void LateUpdate()
        {
            if (_root == null || _parts == null) return;
            Vector3 anchor = _root.position;
            for (int i = 0; i < _parts.Count; i++)
            {
                Transform part = _parts[i];
                if (part == null) continue;
                Vector3 off = part.position - anchor;
                // A NaN offset cannot be clamped by direction, so the part is snapped to the
                // anchor itself.
                if (float.IsNaN(off.x) || float.IsNaN(off.y) || float.IsNaN(off.z))
                {
                    part.position = anchor;
                    _clamps++;
                    continue;
                }
                if (off.sqrMagnitude > _radius * _radius)
                {
                    // With radius 0.5, a part 0.8 m away is moved to 0.5 m along the same
                    // direction.
                    part.position = anchor + off.normalized * _radius;
                    _clamps++;
                }
                float ext = LargestHalfExtent(_rends[i]);
                if (ext > _radius)
                {
                    // Scaling by radius / extent brings the half-extent to the radius; an extent
                    // of 0.6 with radius 0.3 halves the local scale.
                    part.localScale *= _radius / ext;
                    _clamps++;
                }
            }
        }
    }
}
