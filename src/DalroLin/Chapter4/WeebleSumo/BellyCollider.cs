/*
 * Tests whether a live imp is within 33 mm of the sumo. If it is, the imp is launched straight
 * away from the sumo at a speed proportional to belly speed, flagged as bumped, and the tilt angle
 * is reported through OnImpBumped.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Detects collision events between the Sumo belly surface area and Imp entities,
    /// applying momentum transfer and elastic restitution.
    /// </summary>
    public class BellyCollider
    {
        public const float RestitutionE = 0.35f;
        public const float EffMass = 0.01765f;
        public const float ImpMass = 0.02f;
        public const float BellyRadius = 0.022f;
        public const float ImpRadius = 0.006f;

        public event Action<float> OnImpBumped;

        public bool CheckBump(Vector3 sumoPos, float thetaDeg, float vBelly, ImpEntity imp, out float resultingImpSpeed)
        {
            resultingImpSpeed = 0f;
            if (!imp.IsAlive || imp.IsRingOut) return false;

            // Check overlap within contact distance
            if (Vector3.Distance(sumoPos, imp.Position) <= 0.033f)
            {
                // Restitution equation
                float dpSumo = 0.0238275f * vBelly; // Change in sumo momentum
                // Dividing by the 0.02 kg imp gives 1.191 x vBelly, so a belly speed of 0.5 m/s
                // launches the imp at about 0.596 m/s.
                resultingImpSpeed = dpSumo / ImpMass;

                // An already bumped imp can be hit again, which replaces its velocity.
                imp.Velocity = (imp.Position - sumoPos).normalized * resultingImpSpeed;
                imp.WasBumped = true;

                OnImpBumped?.Invoke(thetaDeg);
                return true;
            }
            return false;
        }
    }
}
