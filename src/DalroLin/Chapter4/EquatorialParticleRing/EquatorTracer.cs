/*
 * Turns motion around the ring into a running traced arc length, current and peak angular speed,
 * and a debounced travel direction. Callers feed either a speed through ProcessSweep or a signed
 * step through ProcessDisplacement; both add to the same totals.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class EquatorTracer
    {
        private float _lastLambda;
        private bool _hasLast;
        private float _directionSettleTimer;

        public float ArcLengthMm { get; set; }
        public float OmegaRadS { get; private set; }
        public float OmegaPeakRadS { get; private set; }
        public float DirectionSign { get; private set; } = 1f; // +1 / -1

        /// <summary>
        /// Direction state is left as is, so the settled sign carries into the next trace.
        /// </summary>
        public void ResetTrace()
        {
            ArcLengthMm = 0f;
            OmegaRadS = 0f;
            OmegaPeakRadS = 0f;
            _hasLast = false;
        }

        public void ProcessSweep(float speedMmS, float dt, float radiusMm = EquatorialParticleRingConfig.BallRadiusMm)
        {
            ArcLengthMm += speedMmS * dt;
            // Angular speed is speed over radius: 74 mm/s on the default 37 mm radius gives 2
            // rad/s.
            OmegaRadS = speedMmS / radiusMm;
            if (OmegaRadS > OmegaPeakRadS) OmegaPeakRadS = OmegaRadS;
        }

        public void ProcessDisplacement(float deltaMm, float dt, float radiusMm = EquatorialParticleRingConfig.BallRadiusMm)
        {
            ArcLengthMm += Mathf.Abs(deltaMm);
            // The 0.0001 s floor keeps a zero dt from dividing by zero; 0.74 mm in 0.01 s gives
            // 0.74/37/0.01 = 2 rad/s.
            OmegaRadS = Mathf.Abs(deltaMm) / radiusMm / Mathf.Max(0.0001f, dt);
            if (OmegaRadS > OmegaPeakRadS) OmegaPeakRadS = OmegaRadS;

            // Mathf.Sign returns 1 for zero, so a still frame counts as positive. A new sign
            // restarts the settle timer, and DirectionSign changes only after the sign holds for
            // 0.06 s, which is four frames at 60 fps.
            float newSign = Mathf.Sign(deltaMm);
            if (newSign != _pendingSign)
            {
                _pendingSign = newSign;
                _directionSettleTimer = dt;
            }
            else
            {
                _directionSettleTimer += dt;
            }
            if (_directionSettleTimer >= 0.06f)
            {
                DirectionSign = _pendingSign;
            }
        }
        private float _pendingSign = 1f;
    }
}
