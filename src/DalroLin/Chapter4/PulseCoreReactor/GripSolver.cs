/*
 * Turns thumb-to-index aperture into a compression depth and a 0..1 grip pressure, which the
 * reactor rig feeds to the heat and shield steps.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// GripSolver computes effective deformation delta (mm) and normalized continuous grip pressure (0..1).
    /// </summary>
    public class GripSolver
    {
        public float DeltaMm { get; private set; }
        public float Pressure { get; private set; }

        /// <summary>
        /// Solves deformation delta from thumb-to-index tip holographic aperture distance.
        /// </summary>
        /// <param name="apertureMm">Thumb-to-index aperture (offset 64.0 corresponds to undeformed 0.0 contact).</param>
        public void SolveAperture(float apertureMm)
        {
            // Each millimetre of closing below 64 counts as half a millimetre of compression. An
            // aperture of 58 gives 3 mm and pressure 0.5, 52 or less clamps to 6 mm and pressure
            // 1, and anything above 64 gives 0.
            float delta = (PulseCoreReactorConfig.UndeformedApertureMm - apertureMm) * 0.5f;
            delta = Mathf.Clamp(delta, 0f, PulseCoreReactorConfig.MaxPenetrationMm);
            DeltaMm = delta;
            Pressure = Mathf.Clamp01(delta / PulseCoreReactorConfig.MaxPenetrationMm);
        }
    }
}
