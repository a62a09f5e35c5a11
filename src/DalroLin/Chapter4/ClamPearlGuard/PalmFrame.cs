/*
 * Builds a smoothed palm pose from the wrist and the index, middle and pinky knuckles. The center
 * sits halfway between the wrist and the knuckle average, and forward points from the wrist to the
 * middle knuckle. Once smoothed confidence drops below 0.2 the drop flag latches, and only
 * ResetDrop clears it and sets confidence back to 1.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Palm frame tracking, center smoothing, confidence updates, and confidence drop handling.
    public class PalmFrame
    {
        private Vector3 _palmCenter = Vector3.zero;
        private Quaternion _palmRotation = Quaternion.identity;
        /// <summary>
        /// Starts at zero. Without a ResetDrop first, an opening update with full raw confidence
        /// and deltaTime under 0.01 s leaves it below 0.2 and sets the drop flag.
        /// </summary>
        private float _confidence;
        private bool _isDropped = false;

        public Vector3 PalmCenter => _palmCenter;
        public Quaternion PalmRotation => _palmRotation;
        public float Confidence => _confidence;
        public bool IsDropped => _isDropped;

        public void UpdatePalm(Vector3 wrist, Vector3 indexMcp, Vector3 middleMcp, Vector3 pinkyMcp, float rawConfidence, float deltaTime)
        {
            // EMA confidence smoothing
            _confidence = Mathf.Clamp01(Mathf.Lerp(_confidence, rawConfidence, deltaTime * 20.0f));
            
            // Midpoint calculation
            Vector3 midpointMcp = (indexMcp + middleMcp + pinkyMcp) / 3.0f;
            Vector3 currentCenter = Vector3.Lerp(wrist, midpointMcp, 0.5f);
            
            // Smooth center using EMA (alpha = deltaTime * 25), snap when deltaTime is 0
            if (deltaTime > 0.0f)
            {
                // Lerp clamps its weight to 1, so at a deltaTime of 0.04 s or more the center
                // snaps to the new value; at 0.011 s it moves about 27% of the way.
                _palmCenter = Vector3.Lerp(_palmCenter, currentCenter, deltaTime * 25.0f);
            }
            else
            {
                _palmCenter = currentCenter;
            }
            
            // Rotation tracking
            Vector3 forward = (middleMcp - wrist).normalized;
            Vector3 side = (indexMcp - pinkyMcp).normalized;
            // If the wrist sits on the middle knuckle, or the index knuckle on the pinky knuckle,
            // the rotation is not updated and keeps its last value.
            if (forward != Vector3.zero && side != Vector3.zero)
            {
                Vector3 up = Vector3.Cross(forward, side).normalized;
                side = Vector3.Cross(up, forward).normalized; // re-orthogonalize
                
                if (forward != Vector3.zero && up != Vector3.zero)
                {
                    Quaternion targetRot = Quaternion.LookRotation(forward, up);
                    // A zero deltaTime snaps straight to the target rotation, the same way the
                    // center snaps.
                    _palmRotation = Quaternion.Slerp(_palmRotation, targetRot, deltaTime > 0.0f ? deltaTime * 25.0f : 1.0f);
                }
            }
            
            // Confidence drop logic: if < 0.2, drop.
            if (_confidence < 0.2f)
            {
                _isDropped = true;
            }
        }

        public void ResetDrop()
        {
            _isDropped = false;
            _confidence = 1.0f;
        }
    }
}
