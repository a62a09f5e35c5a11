/*
 * Animates an object around the local pose it had at Start: a constant spin about a local axis, a
 * vertical sine bob and a sine scale pulse, each skipped when its amount is zero.
 */
using UnityEngine;

namespace LandeVel.App
{
    public sealed class AccessoryAnimator : MonoBehaviour
    {
        public float SpinDegPerSec = 18f;
        public Vector3 SpinAxis = Vector3.up;
        public float BobAmplitude;
        public float BobSpeed = 1.2f;
        public float PulseAmount;
        public float PulseSpeed = 1.8f;
        public float Phase;

        private Vector3 _basePos;
        private Vector3 _baseScale;
        private float _timeOffset;

        private void Start()
        {
            _basePos = transform.localPosition;
            _baseScale = transform.localScale;
            // With no Phase set, the instance id spreads objects apart in time; an id ending in
            // -45 gives a 1.35 s offset.
            _timeOffset = Phase == 0f ? Mathf.Abs(GetInstanceID() % 100) * 0.03f : Phase;
        }

        private void Update()
        {
            if (SpinDegPerSec != 0f && SpinAxis.sqrMagnitude > 0.0001f)
                transform.Rotate(SpinAxis.normalized, SpinDegPerSec * Time.deltaTime, Space.Self);

            // While bobbing or pulsing, position or scale is rewritten from the Start values each
            // frame, overriding other changes.
            if (BobAmplitude != 0f)
            {
                transform.localPosition = _basePos + Vector3.up * (Mathf.Sin((Time.time + _timeOffset) * BobSpeed) * BobAmplitude);
            }

            if (PulseAmount != 0f)
            {
                transform.localScale = _baseScale * (1f + Mathf.Sin((Time.time + _timeOffset) * PulseSpeed) * PulseAmount);
            }
        }
    }
}
