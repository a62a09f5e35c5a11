/*
 * Decides from shield values whether a beam or bomb is blocked, and reports fixed damage on a hit.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// ThreatResolver resolves incoming threats based on active shield metrics.
    /// </summary>
    public class ThreatResolver
    {
        /// <summary>
        /// Blocks beam if shield radius meets or exceeds the beam width.
        /// </summary>
        public bool ResolveBeam(float shieldRadiusMm, float beamWidthMm, out int damage)
        {
            // A tie between radius and beam width counts as blocked.
            if (shieldRadiusMm >= beamWidthMm)
            {
                damage = 0;
                return true; // Blocked
            }
            damage = 18;
            return false; // Hit
        }

        /// <summary>
        /// Blocks energy bomb if volumetric shield density meets threshold.
        /// </summary>
        public bool ResolveBomb(float shieldDensity, out int damage)
        {
            // ShieldController sets density to 1 − 0.6p, so this passes only at about p 0.5 or
            // less. Wider beams, by contrast, need a higher p for a larger radius.
            if (shieldDensity >= PulseCoreReactorConfig.BombDensityThreshold)
            {
                damage = 0;
                return true; // Blocked
            }
            damage = 22;
            return false; // Hit
        }
    }
}
