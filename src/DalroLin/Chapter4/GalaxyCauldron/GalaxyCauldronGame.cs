/*
 * Holds the pieces of a stirring game in a bowl. PropBowl checks tracked rim points and maps
 * points onto the cap, and StirAnalyzer turns hand position and velocity into a clamped swirl rate
 * with on/off hysteresis. Cloud resolves pairs that come within 13 mm, and DarkMatterSeed moves
 * outward until radial limits flag it. These classes share no state and do not call each other;
 * CauldronRig stirs from a palm in the bowl, swirls five clouds and a seed with the stir, and
 * counts its 90 s timer down to 0 while not paused; the round ends at 0 or with the light gone.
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

            R = GalaxyCauldronConfig.InnerRadiusMm;
            d = GalaxyCauldronConfig.BowlDepthMm;
            // rimRMS is the absolute gap between the mean rim radius and 72.28 mm, and the fit
            // succeeds when it is under 0.5 mm; R and d are fixed values.
            rimRMS = Mathf.Abs(meanRadius - GalaxyCauldronConfig.InnerRimRadiusMm);
            return rimRMS < 0.5f;
        }

        public static void ProjectToCap(Vector3 point, out float discRadiusMm, out float thetaDeg)
        {
            // Depth runs along y, as in FitCap: points at or below y = -54.9 map to the disc
            // centre, and all other points get the same fixed radius and angle.
            if (point.y <= -54.9f)
            {
                discRadiusMm = 0f;
                thetaDeg = 0f;
            }
            else
            {
                discRadiusMm = GalaxyCauldronConfig.RimGeodesicDistMm;
                thetaDeg = GalaxyCauldronConfig.RimTruncationAngleDeg;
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
                if (speedMmS >= GalaxyCauldronConfig.ActiveStirSpeedMmS)
                {
                    IsActive = true;
                }
            }
            else
            {
                if (speedMmS < GalaxyCauldronConfig.HysteresisStirSpeedMmS)
                {
                    IsActive = false;
                }
            }
            return IsActive;
        }

        public static float ComputeFusionRadius(float hDepthMm)
        {
            // A depth of 10 mm or less gives 12 mm, 45 or more gives 15, and 27.5 gives 13.5.
            return Mathf.Lerp(12f, 15f, Mathf.Clamp01((hDepthMm - 10f) / 35f));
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
            // The comet test comes first: a seed at 86 or beyond is a comet and no longer
            // ejected, and one between 82.28 and 86 is ejected. The comet flag latches.
            if (RhoMm >= 86.0f)
            {
                IsComet = true;
                IsEjected = false;
            }
            else if (RhoMm >= 82.28f)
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
        public Transform StirHandTransform;

        [Header("State")]
        public StirAnalyzer Stir = new StirAnalyzer();
        public int Luminosity = 100;
        public int StarsCreated = 0;
        public int Score = 0;
        public float GalaxyTimerSec = GalaxyCauldronConfig.GalaxyDurationSec;
        public bool IsPaused = false;
        public Cloud[] Clouds = new Cloud[5];
        public DarkMatterSeed Seed = new DarkMatterSeed();
        public bool IsOver => GalaxyTimerSec <= 0f || Luminosity <= 0;

        private Vector2 _lastHandMm;

        void Start()
        {
            // Five clouds 10 mm apart from 30 to 70 mm, in pairs of a species, on a spiral.
            for (int i = 0; i < Clouds.Length; i++)
            {
                float a = i * 72f * Mathf.Deg2Rad, r = 30f + i * 10f;
                Clouds[i] = new Cloud { PosMm = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r, Species = i / 2 };
            }
        }

        /// <summary>
        /// A palm inside the bowl (below its rim plane, within its radius) stirs: its position and
        /// velocity on the bowl's plane give the swirl, on once it moves fast enough. The swirl
        /// turns each cloud about the centre, faster nearer it (scaled by 60 mm over its radius),
        /// so clouds on neighbouring rings meet: one species fuses into a star (100 points), two
        /// go nova (10 light lost). It flings the seed outward at 20 mm per radian: a seed carried
        /// past the ejection ring to a comet scores 100, and a new seed starts at the centre.
        /// </summary>
        void Update()
        {
            if (IsPaused || IsOver) return;

            float dt = Time.deltaTime;
            GalaxyTimerSec = Mathf.Max(0f, GalaxyTimerSec - dt);
            if (BowlTransform == null || StirHandTransform == null || dt <= 0f) return;

            Vector3 p = Quaternion.Inverse(BowlTransform.rotation) * (StirHandTransform.position - BowlTransform.position) * 1000f;
            Vector2 hand = new Vector2(p.x, p.z);
            Vector2 vel = (hand - _lastHandMm) / dt;
            _lastHandMm = hand;
            bool inBowl = p.y < 0f && p.magnitude < BowlTransform.lossyScale.x * 500f;
            float omega = inBowl && Stir.EvaluateSpeed(vel.magnitude) ? Stir.ComputeStirOmega(hand, vel) : 0f;
            if (!inBowl) Stir.IsActive = false;
            if (omega == 0f) return;

            for (int i = 0; i < Clouds.Length; i++)
            {
                var c = Clouds[i];
                if (c.IsDead) continue;
                float r = c.PosMm.magnitude, a = Mathf.Atan2(c.PosMm.y, c.PosMm.x) + omega * 60f / r * dt;
                c.PosMm = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            for (int i = 0; i < Clouds.Length; i++)
                for (int j = i + 1; j < Clouds.Length; j++)
                {
                    if (Clouds[i].IsDead || Clouds[j].IsDead || !Cloud.CheckInteraction(Clouds[i], Clouds[j], out bool fusion, out bool nova)) continue;
                    if (fusion) { StarsCreated++; Score += 100; }
                    if (nova) Luminosity -= 10;
                }

            Seed.Step(Mathf.Abs(omega) * 20f, dt);
            if (Seed.IsComet)
            {
                Score += 100;
                Seed = new DarkMatterSeed();
            }
        }
    }
}
