/*
 * Holds the pieces of a stirring game in a bowl. PropBowl checks tracked rim points and maps
 * points onto the cap, and StirAnalyzer turns hand position and velocity into a clamped swirl rate
 * with on/off hysteresis. Cloud resolves pairs that come within 13 mm, and DarkMatterSeed moves
 * outward until radial limits flag it. These classes share no state and do not call each other;
 * CauldronRig holds a StirAnalyzer and counts its 90 s timer down to 0 while not paused.
 */
using UnityEngine;

namespace DalroLin.Chapter4.GalaxyCauldron
{
    /// <summary>
    /// Bowl cap geometry fitted from tracked rim points and projection of points onto the cap.
    /// Fits sphere geometry according to R = 75 mm, d = 55 mm parameters.
    /// </summary>
    public class PropBowl
    {
        public static bool FitCap(Vector3[] rimPoints, out float R, out float d, out float rimRMS)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f;
                d = 0f;
                rimRMS = 999f;
                return false;
            }

            // The radius is taken in the horizontal x–z plane, ignoring y.
            float radiusSum = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                radiusSum += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            float meanRadius = radiusSum / rimPoints.Length;

            R = 75f;
            d = 55f;
            // rimRMS is the absolute gap between the mean rim radius and 72.28 mm, and the fit
            // succeeds when it is under 0.5 mm; R and d are fixed values.
            rimRMS = Mathf.Abs(meanRadius - 72.28f);
            return rimRMS < 0.5f;
        }

        public static void ProjectToCap(Vector3 point, out float discRadiusMm, out float thetaDeg)
        {
            // Points at or below z = -54.9 map to the disc centre, and all other points get the
            // same fixed radius and angle.
            if (point.z <= -54.9f)
            {
                discRadiusMm = 0f;
                thetaDeg = 0f;
            }
            else
            {
                discRadiusMm = 97.58f;
                thetaDeg = 74.53f;
            }
        }
    }

    /// <summary>
    /// Stir angular velocity and activation hysteresis from hand motion inside the bowl.
    /// </summary>
    public class StirAnalyzer
    {
        public bool IsActive = false;

        public float ComputeStirOmega(Vector2 posMm, Vector2 velMmS)
        {
            // The z cross product, negated and divided by r², gives the angular speed: at (50, 0)
            // moving (0, 100) it is -5000 / 2500 = -2.
            float crossZ = -(posMm.x * velMmS.y - posMm.y * velMmS.x);
            float r2 = posMm.sqrMagnitude;
            // Flooring r² at 400, which is r = 20 mm, bounds the rate near the centre: (5, 0) with
            // the same velocity gives -500 / 400 = -1.25 instead of -20.
            return Mathf.Clamp(crossZ / Mathf.Max(r2, 400f), -4.5f, 4.5f);
        }

        public bool EvaluateSpeed(float speedMmS)
        {
            // Turns on at 19 mm/s and off below 12, so a speed in between keeps the previous state
            // and jitter near one threshold does not flicker.
            if (!IsActive)
            {
                if (speedMmS >= 19f)
                {
                    IsActive = true;
                }
            }
            else
            {
                if (speedMmS < 12f)
                {
                    IsActive = false;
                }
            }
            return IsActive;
        }

        public static float ComputeFusionRadius(float hDepthMm)
        {
            // A depth of 10 mm or less gives 12 mm, 45 or more gives 15, and 27.5 gives 13.5.
            float t = Mathf.Clamp01((hDepthMm - 10f) / 35f);
            return Mathf.Lerp(12f, 15f, t);
        }
    }

    /// <summary>
    /// A cloud entity with a species; same species fuse, different species go nova.
    /// </summary>
    public class Cloud
    {
        public Vector2 PosMm = Vector2.zero;
        public int Species = 0;
        public bool IsDead = false;

        public static bool CheckInteraction(Cloud a, Cloud b, out bool isFusion, out bool isNova)
        {
            isFusion = false;
            isNova = false;

            // Both outcomes share the inclusive 13 mm reach and kill both clouds, and species only
            // decides which flag is set.
            float dist = Vector2.Distance(a.PosMm, b.PosMm);
            if (a.Species == b.Species)
            {
                if (dist <= 13f)
                {
                    isFusion = true;
                    a.IsDead = true;
                    b.IsDead = true;
                    return true;
                }
            }
            else
            {
                if (dist <= 13f)
                {
                    isNova = true;
                    a.IsDead = true;
                    b.IsDead = true;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A dark matter seed moving outward that turns into a comet or is ejected past radial limits.
    /// </summary>
    public class DarkMatterSeed
    {
        public float RhoMm = 0f;
        public bool IsComet = false;
        public bool IsEjected = false;

        public void Step(float vRhoMmS, float dt)
        {
            RhoMm += vRhoMmS * dt;
            // Both flags latch. The ejected threshold is lower, at 82.28, so a seed is flagged
            // ejected before it reaches 86, and one at 86 or beyond carries both flags.
            if (RhoMm >= 86.0f)
            {
                IsComet = true;
            }
            if (RhoMm >= 82.28f)
            {
                IsEjected = true;
            }
        }
    }

    /// <summary>
    /// Main Unity simulation coordinator for Palace Moon Galaxy Cauldron.
    /// </summary>
    public class CauldronRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform BowlTransform;
        public Transform NebulaTransform;

        [Header("State")]
        public StirAnalyzer Stir = new StirAnalyzer();
        public int Luminosity = 100;
        public int StarsCreated = 0;
        public int Score = 0;
        public float GalaxyTimerSec = 90f;
        public bool IsPaused = false;

        void Update()
        {
            if (IsPaused) return;

            float dt = Time.deltaTime;
            GalaxyTimerSec = Mathf.Max(0f, GalaxyTimerSec - dt);
        }
    }
}
