/*
 * Checks a fitted pearl against size and error limits and watches its drift from a baseline.
 * FitSphere records the RMS error and radius. SetInitialPosition sets the baseline, and each
 * CheckShiftAndDrop compares a new position with it, updating the offset for a moderate shift and
 * latching a drop for a large one.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Tracks the Pearl (nacre sphere) registration, registration drift offset, and drop states.
    public class PearlRegistration
    {
        private Vector3 _offset = Vector3.zero;
        private Vector3 _initialPosition = Vector3.zero;
        private float _currentRadius = ClamPearlGuardConfig.PearlRadiusTarget;
        private float _rmsError = 0.1f;
        private bool _isDropped = false;

        public Vector3 Offset => _offset;
        public float CurrentRadius => _currentRadius;
        public float RmsError => _rmsError;
        public bool IsDropped => _isDropped;

        // Simulates fitting a sphere to captured sample points. Returns true if successful (RMS <= 0.35 mm).
        public bool FitSphere(Vector3[] samplePoints, float sampleRadius)
        {
            if (samplePoints == null || samplePoints.Length == 0) return false;
            
            // Calculate mean center
            Vector3 sum = Vector3.zero;
            foreach (var p in samplePoints) sum += p;
            // The center is the plain mean of the samples, and each error is measured against the
            // caller's sampleRadius, not a fitted radius.
            Vector3 center = sum / samplePoints.Length;
            
            // Calculate RMS error
            float sumSq = 0.0f;
            foreach (var p in samplePoints)
            {
                float dist = Vector3.Distance(p, center);
                float diff = Mathf.Abs(dist - sampleRadius);
                sumSq += diff * diff;
            }
            _rmsError = Mathf.Sqrt(sumSq / samplePoints.Length);
            // The stored radius is the caller's value, so the range test checks sampleRadius
            // itself: 8.5 passes and 8.7 fails whatever the samples are.
            _currentRadius = sampleRadius;

            // Tolerance limits: RMS <= 0.35 mm and Radius in [8.38, 8.62] mm.
            return _rmsError <= ClamPearlGuardConfig.SphereFitRmsMax && _currentRadius >= ClamPearlGuardConfig.PearlRadiusMin && _currentRadius <= ClamPearlGuardConfig.PearlRadiusMax;
        }

        public void UpdateOffset(Vector3 newOffset)
        {
            _offset = newOffset;
        }

        public void CheckShiftAndDrop(Vector3 currentSpherePos, float deltaTime)
        {
            // Registration offset computed as distance from baseline.
            float distanceFromBaseline = Vector3.Distance(_initialPosition, currentSpherePos);
            
            // A drift of 12 or more latches a drop, and between 7 and 12 the offset follows the
            // pearl. At 7 or less the previous offset stays. Example: with the baseline at the
            // origin, a pearl at (9, 0, 0) gives an offset of (9, 0, 0).
            if (distanceFromBaseline >= ClamPearlGuardConfig.DropThresholdMm)
            {
                _isDropped = true;
            }
            else if (distanceFromBaseline > ClamPearlGuardConfig.ShiftToleranceMm)
            {
                _offset = currentSpherePos - _initialPosition;
            }
        }

        public void ResetDrop()
        {
            _isDropped = false;
            // The baseline goes back to the origin, so drift is measured from there until
            // SetInitialPosition runs again.
            _initialPosition = Vector3.zero;
        }

        public void SetInitialPosition(Vector3 pos)
        {
            _initialPosition = pos;
            _isDropped = false;
        }
    }
}
