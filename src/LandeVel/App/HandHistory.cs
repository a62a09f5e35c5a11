/*
 * Keeps the last eight pointer poses of one hand in a ring and turns the difference between the
 * newest and oldest into linear and angular velocity estimates.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Fixed ring buffer of recent poses for velocity estimates.</summary>
    public sealed class HandHistory
    {
        private readonly Vector3[] _positions = new Vector3[8];
        private readonly Quaternion[] _rotations = new Quaternion[8];
        private readonly float[] _times = new float[8];
        private int _count;
        private int _head;

        public void Push(Vector3 p, Quaternion r)
        {
            _head = (_head + 1) % _positions.Length;
            _positions[_head] = p; _rotations[_head] = r; _times[_head] = Time.time;
            if (_count < _positions.Length) _count++;
        }

        public bool TryVelocity(float now, out Vector3 linear, out Vector3 angularDeg)
        {
            linear = Vector3.zero; angularDeg = Vector3.zero;
            if (_count < 2) return false;
            // Adding twice the length keeps the index non-negative: with head 1 and count 8,
            // oldest is (1 - 7 + 16) % 8 = 2.
            int oldest = (_head - (_count - 1) + _positions.Length * 2) % _positions.Length;
            Vector3 delta = _positions[_head] - _positions[oldest];
            Quaternion rel = _rotations[_head] * Quaternion.Inverse(_rotations[oldest]);
            rel.ToAngleAxis(out float ang, out Vector3 axis);
            // ToAngleAxis returns 0 to 360 degrees, so wrapping keeps the rotation on its shorter
            // path.
            if (ang > 180f) ang -= 360f;
            // The span is the time since the oldest stored sample, so a long frame among short ones
            // (or a gap in tracking) does not inflate the estimate.
            float span = Mathf.Max(0.0001f, now - _times[oldest]);
            linear = delta / span;
            if (axis.sqrMagnitude > 1e-6f) angularDeg = axis.normalized * (ang / span);
            return true;
        }
    }
}
