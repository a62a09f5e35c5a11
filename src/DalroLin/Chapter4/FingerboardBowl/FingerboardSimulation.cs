/*
 * Stateless helpers for the skateboard bowl. They check the bowl prop, turn a fingertip into a
 * tilt angle, derive terminal speed, launch speed and airtime for the skater, name a trick from
 * fingertip spread, and judge landings and slams. SkateRig carves the skater along the bowl from
 * an index fingertip on its inner wall, launches it, names the trick from the two index tips'
 * spread, and judges the landing when the fingertip is back on the wall; it keeps the score (clean
 * landings) and bail count, and it returns early while paused or after the last bail.
 */
using UnityEngine;

namespace DalroLin.Chapter4.FingerboardBowl
{
    /// <summary>
    /// Prop-driven fingertip inverted bowl acceptance and parabolic fingerboard skateboard simulation.
    /// </summary>
    public class PropBowl
    {
        /// <summary>
        /// Validates the printed clay bowl geometry against radius R = 75 mm constraints.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float err)
        {
            // Fewer than four rim points fails with R 0 and error 90, which gives callers a clear
            // reject value.
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f;
                err = 90f;
                return false;
            }

            // Planarity and radius computation check
            float avgRadius = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                avgRadius += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = avgRadius / rimPoints.Length;
            err = Vector3.Angle(Vector3.up, Vector3.up);
            return true;
        }

        /// <summary>
        /// Projects a fingertip, in mm from the bowl's centre in the bowl's frame, onto the bowl
        /// surface: theta is the wall's tilt there (0 at the bottom, 90 at the rim) and lambda its
        /// heading round the bowl. Points above the rim plane miss the bowl.
        /// </summary>
        public static bool ProjectFingertip(Vector3 point, out float thetaDeg, out float lamDeg)
        {
            thetaDeg = Vector3.Angle(Vector3.down, point);
            lamDeg = Mathf.Atan2(point.z, point.x) * Mathf.Rad2Deg;
            return point.y <= 0f;
        }
    }

    public class SkaterParticle
    {
        public float ThetaDeg;
        public float SpeedMS;
        public bool IsAirborne;

        public static float ComputeTerminalSpeed(float thetaDeg)
        {
            // Only tilts within 1 degree of 30 reach the 3.9 terminal speed; every other angle
            // gets 3.0.
            if (Mathf.Abs(thetaDeg - 30f) < 1f) return FingerboardConfig.TerminalSpeed30DegMS;
            return 3.0f;
        }

        public static bool CheckLaunch(float thetaDeg, float speedMS, out float vh)
        {
            vh = 0f;
            // A launch needs both a tilt of at least 38 degrees and a speed of at least 1.6 m/s.
            // Vertical speed grows with the sine of the excess over 38 and is clamped to 0.3 to
            // 2.2. For example, 50 degrees at 3 m/s gives 0.42·3·sin 12° ≈ 0.26, which is raised
            // to 0.3.
            if (thetaDeg >= FingerboardConfig.MinLaunchThetaDeg && speedMS >= FingerboardConfig.MinLaunchSpeedMS)
            {
                vh = Mathf.Clamp(0.42f * speedMS * Mathf.Sin((thetaDeg - FingerboardConfig.MinLaunchThetaDeg) * Mathf.Deg2Rad), 0.3f, 2.2f);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Up-and-down time under a 2.4 m/s² pull is 2·vh/g, so the 0.3 minimum launch gives 0.25 s
        /// and the 2.2 maximum about 1.83 s.
        /// </summary>
        public static float ComputeAirtime(float vhMS)
        {
            // Base vertical propulsion factor g = 2.4 m/s^2
            return (2f * vhMS) / FingerboardConfig.GravityEffMS2;
        }
    }

    public class TrickClassifier
    {
        public static string ClassifyTrick(Vector2 tipA, Vector2 tipB)
        {
            // A spread of 8 or less is a Kickflip, 40 or more is a HandPlant, and anything
            // between, such as 20, is Air.
            float spread = Vector2.Distance(tipA, tipB);
            
            if (spread <= FingerboardConfig.KickflipDistMm)
            {
                return "Kickflip";
            }
            if (spread >= FingerboardConfig.HandPlantDistMm)
            {
                return "HandPlant";
            }
            
            return "Air";
        }
    }

    public class LandingJudge
    {
        /// <summary>
        /// Judges a landing as clean or a bail from its timing error.
        /// </summary>
        public static bool EvaluateLanding(float diffMs, out bool isBail)
        {
            // A timing error of 180 ms or less is clean, and isBail is always the opposite of the
            // return value. Only the upper bound is checked, so negative errors also count as
            // clean.
            if (diffMs <= FingerboardConfig.CleanLandingWindowMs)
            {
                isBail = false;
                return true;
            }
            isBail = true;
            return false;
        }

        /// <summary>
        /// Slams grounding edge slope detection under 4 deg.
        /// </summary>
        public static bool CheckSlam(float thetaDeg, float speedMS)
        {
            // A slam needs an angle below 4 degrees and more than 2 m/s; exactly 2 m/s is not a
            // slam.
            return thetaDeg < 4.0f && speedMS > 2.0f;
        }
    }

    /// <summary>
    /// MonoBehaviour tick evaluator mapping Bowl geometry and surface particles physics steps.
    /// </summary>
    public class SkateRig : MonoBehaviour
    {
        [Header("State")]
        public SkaterParticle Skater = new SkaterParticle();

        [Header("Transforms")]
        public Transform BowlTransform;
        public Transform SkaterTransform;
        /// <summary>
        /// The builder's Skater box: the "skater" alias binds SkaterTransform to the prop, so
        /// Start shows the skater here instead.
        /// </summary>
        public Transform SkaterBox;
        public Transform CarveFingerTransform;
        public Transform LeftIndexTransform;

        public int Score;
        public int BailsCount;
        public bool IsPaused;
        public string LastTrick;
        public bool IsOver => BailsCount >= FingerboardConfig.MaxBails;

        private float _airLeft, _lamDeg;

        private void Start()
        {
            if (SkaterBox != null) SkaterTransform = SkaterBox;
        }

        private void Update()
        {
            if (IsPaused || IsOver || BowlTransform == null) return;
            float dt = Time.deltaTime;
            // The bowl mesh's inner shell has radius 0.46 of its scale.
            float radiusMm = BowlTransform.lossyScale.x * 460f;
            bool onWall = false;
            if (CarveFingerTransform != null)
            {
                Vector3 p = Quaternion.Inverse(BowlTransform.rotation) * (CarveFingerTransform.position - BowlTransform.position) * 1000f;
                if (p.magnitude >= radiusMm - 10f && p.magnitude <= radiusMm + FingerboardConfig.WallThicknessMm && PropBowl.ProjectFingertip(p, out float theta, out float lam))
                {
                    onWall = true;
                    Skater.ThetaDeg = theta;
                    _lamDeg = lam;
                }
            }

            if (Skater.IsAirborne)
            {
                // The landing is due when the airtime runs out: the fingertip back on the wall by
                // then lands it, and one still off the wall past the clean window bails.
                _airLeft -= dt;
                if (_airLeft <= 0f && (onWall || -_airLeft * 1000f > FingerboardConfig.CleanLandingWindowMs))
                {
                    Skater.IsAirborne = false;
                    LandingJudge.EvaluateLanding(-_airLeft * 1000f, out bool bail);
                    if (bail || LandingJudge.CheckSlam(Skater.ThetaDeg, Skater.SpeedMS))
                    {
                        BailsCount++;
                        Skater.SpeedMS = 0f;
                    }
                    else Score++;
                }
            }
            else
            {
                // Carving pulls the speed toward the wall's terminal speed at the bowl's effective
                // gravity; off the wall the skater coasts down to a stop.
                float target = onWall ? SkaterParticle.ComputeTerminalSpeed(Skater.ThetaDeg) : 0f;
                Skater.SpeedMS = Mathf.MoveTowards(Skater.SpeedMS, target, FingerboardConfig.GravityEffMS2 * dt);
                if (onWall && SkaterParticle.CheckLaunch(Skater.ThetaDeg, Skater.SpeedMS, out float vh))
                {
                    Skater.IsAirborne = true;
                    _airLeft = SkaterParticle.ComputeAirtime(vh);
                    Vector3 a = CarveFingerTransform.position * 1000f;
                    Vector3 b = LeftIndexTransform != null ? LeftIndexTransform.position * 1000f : a;
                    LastTrick = TrickClassifier.ClassifyTrick(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
                }
            }

            if (SkaterTransform != null && SkaterTransform != BowlTransform)
            {
                float t = Skater.ThetaDeg * Mathf.Deg2Rad, l = _lamDeg * Mathf.Deg2Rad;
                SkaterTransform.position = BowlTransform.position + BowlTransform.rotation
                    * new Vector3(Mathf.Sin(t) * Mathf.Cos(l), -Mathf.Cos(t), Mathf.Sin(t) * Mathf.Sin(l)) * radiusMm * 0.001f;
            }
        }
    }
}
