/*
 * Models a reflector dish as a 7×7 grid of cells addressed by azimuth and tilt. Each cell maps to
 * a surface normal and to a point 71 mm from the centre against that normal. Three rovers sit on
 * cells: the player moves A and B with TryPlaceRover, spending charges, while C patrols four fixed
 * cells. Reflect, EvaluateReceiverHit and CastBeam give a beam's bounce direction, its miss
 * distance from the receiver and the score for that distance. Step recharges charges and advances
 * the patrol. The rig places A or B on the cell a fingertip taps inside the dish, casts a burst off
 * it, and places the rover models on the dish in metres.
 */
using UnityEngine;

namespace DalroLin.Chapter4.AreciboReflector
{
    /// <summary>
    /// Radar-reflector line-of-beam grid solvers and dish geometry projector.
    /// </summary>
    public struct GridCell
    {
        public int I;
        public int J;

        public GridCell(int i, int j)
        {
            I = i;
            J = j;
        }

        public override bool Equals(object obj) => obj is GridCell cell && I == cell.I && J == cell.J;
        /// <summary>
        /// Equal cells give equal hashes and Equals agrees with ==, so GridCell works as a
        /// dictionary or set key.
        /// </summary>
        public override int GetHashCode() => (I * 397) ^ J;
        public static bool operator ==(GridCell a, GridCell b) => a.I == b.I && a.J == b.J;
        public static bool operator !=(GridCell a, GridCell b) => !(a == b);
    }

    public class DishProjector
    {
        /// <summary>
        /// Calculates nearest grid cell coordinates from incoming world sensor angles.
        /// </summary>
        public static GridCell SnapToGrid(float thetaDeg, float lambdaDeg)
        {
            // Azimuth snaps to 10-degree steps, and tilt snaps to 6.133-degree steps starting at 6
            // degrees; both indices are clamped to 0–6. For example, lambda 34 and theta 20 give i
            // 3 and j 2, since (20−6)/6.133 ≈ 2.28.
            int i = Mathf.Clamp(Mathf.RoundToInt(lambdaDeg / 10f), 0, 6);
            int j = Mathf.Clamp(Mathf.RoundToInt((thetaDeg - 6f) / 6.133f), 0, 6);
            return new GridCell(i, j);
        }

        /// <summary>
        /// Calculates incident angles for given grid cell indices.
        /// </summary>
        public static void GetAnglesForCell(GridCell cell, out float thetaDeg, out float lambdaDeg)
        {
            // This reverses SnapToGrid for in-range cells: j 6 gives a tilt of about 42.8 degrees
            // and i 6 an azimuth of 60.
            lambdaDeg = cell.I * 10f;
            thetaDeg = 6f + cell.J * 6.133f;
        }

        /// <summary>
        /// Calculates normal vector given spherical incident mapping.
        /// </summary>
        public static Vector3 ComputeNormal(float thetaDeg, float lambdaDeg)
        {
            float tRad = thetaDeg * Mathf.Deg2Rad;
            float lRad = lambdaDeg * Mathf.Deg2Rad;
            // Spherical-to-Cartesian conversion with tilt measured from +Y, the axis the bowl and
            // the receiver open along, so a tilt of 0 points along Y whatever the azimuth.
            return new Vector3(Mathf.Sin(tRad) * Mathf.Cos(lRad), Mathf.Cos(tRad), Mathf.Sin(tRad) * Mathf.Sin(lRad)).normalized;
        }

        public static Vector3 ComputeDishPosition(float thetaDeg, float lambdaDeg)
        {
            Vector3 normal = ComputeNormal(thetaDeg, lambdaDeg);
            // Positions lie on the bowl's half of a 71 mm sphere, opposite the up-pointing normal,
            // and the rig scales them by 0.001 to metres.
            return normal * -AreciboReflectorConfig.InnerRadiusRInMm;
        }
    }

    public class Rover
    {
        public string Name;
        public GridCell Cell;
        public float MirrorYawDeg = 0f;

        public Rover(string name, GridCell cell)
        {
            Name = name;
            Cell = cell;
        }

        public Vector3 GetNormal()
        {
            DishProjector.GetAnglesForCell(Cell, out float th, out float lam);
            return DishProjector.ComputeNormal(th, lam);
        }

        public Vector3 GetPosition()
        {
            DishProjector.GetAnglesForCell(Cell, out float th, out float lam);
            return DishProjector.ComputeDishPosition(th, lam);
        }
    }

    public class AreciboSimulation
    {
        public Rover RoverA = new Rover("RoverA", new GridCell(1, 1));
        public Rover RoverB = new Rover("RoverB", new GridCell(3, 3));
        public Rover RoverC = new Rover("RoverC", new GridCell(5, 5));

        public Vector3 ReceiverCenter = new Vector3(0f, AreciboReflectorConfig.ReceiverHeightMm, 0f);
        public int Charges = AreciboReflectorConfig.MaxCharges;
        public float RechargeTimerSec = 0f;
        public float RoverCPatrolTimerSec = 0f;
        public int RoverCPatrolIndex = 0;
        public int ConsecutiveHits = 0;
        public int MissedBeams = 0;
        public int SuccessfulHits = 0;
        public int Score = 0;
        public bool IsPaused = false;
        public Vector3 BowlCenterOffset = Vector3.zero;

        /// <summary>
        /// RoverC starts on the first of these cells, and Step moves it to the next one every 4 s,
        /// wrapping after the fourth.
        /// </summary>
        private readonly GridCell[] roverCPatrolSequence = new GridCell[]
        {
            new GridCell(5, 5), new GridCell(5, 4), new GridCell(4, 4), new GridCell(4, 5)
        };

        public bool TryPlaceRover(bool isRoverA, GridCell cell)
        {
            // Placement needs a charge and a cell that neither the other player rover nor RoverC
            // holds, and a rejected placement spends nothing. Moving a rover onto its own current
            // cell is allowed and still costs a charge.
            if (Charges <= 0) return false;

            Rover target = isRoverA ? RoverA : RoverB;
            Rover other = isRoverA ? RoverB : RoverA;

            if (other.Cell == cell || RoverC.Cell == cell) return false;

            target.Cell = cell;
            Charges--;
            return true;
        }

        public static Vector3 Reflect(Vector3 inDir, Vector3 normal)
        {
            // Uses the mirror formula d − 2(d·n)n, which is a true reflection only for a unit
            // normal such as ComputeNormal returns; the result is renormalised.
            return (inDir - 2f * Vector3.Dot(inDir, normal) * normal).normalized;
        }

        public bool EvaluateReceiverHit(Vector3 rayOrigin, Vector3 rayDir, out float distToCenter)
        {
            // Direct vector intercept detection with target radius 25mm
            float dot = Vector3.Dot(ReceiverCenter - rayOrigin, rayDir);
            if (dot <= 0)
            {
                distToCenter = 999f;
                return false;
            }

            Vector3 projPoint = rayOrigin + rayDir * dot;
            distToCenter = Vector3.Distance(projPoint, ReceiverCenter);

            // The ray counts as a hit if its closest approach passes within 25 mm of the receiver
            // centre.
            return distToCenter <= AreciboReflectorConfig.ReceiverRadiusMm;
        }

        public int CastBeam(Vector3 incomingDir, int bounceCount, float missDist, out int scoreAwarded)
        {
            scoreAwarded = 0;
            if (missDist <= AreciboReflectorConfig.ReceiverRadiusMm)
            {
                // Points fall linearly to zero at 25 mm, rise by half per bounce, and gain a 0.3
                // streak bonus per prior hit, capped at four (×2.2). For example, a 5 mm miss
                // after 2 bounces with 3 prior hits scores 300·0.8·2·1.9 = 912.
                float baseValPts = 300f * (1f - missDist / AreciboReflectorConfig.ReceiverRadiusMm) * (1f + 0.5f * bounceCount);
                float compFactor = 1f + 0.3f * Mathf.Min(4, ConsecutiveHits);
                scoreAwarded = Mathf.RoundToInt(baseValPts * compFactor);
                ConsecutiveHits++;
                SuccessfulHits++;
                Score += scoreAwarded;
                return scoreAwarded;
            }
            else
            {
                // Any miss resets the streak.
                MissedBeams++;
                ConsecutiveHits = 0;
                return 0;
            }
        }

        public void MoveBowl(Vector3 newOffset)
        {
            BowlCenterOffset = newOffset;
        }

        public void Step(float dt, bool pause = false)
        {
            // A pause freezes both the recharge and patrol timers.
            if (pause)
            {
                IsPaused = true;
                return;
            }

            IsPaused = false;

            // Charge recharge clocking cooldown 4.0s max 5
            if (Charges < AreciboReflectorConfig.MaxCharges)
            {
                RechargeTimerSec += dt;
                if (RechargeTimerSec >= AreciboReflectorConfig.ChargeRechargeSec)
                {
                    Charges++;
                    RechargeTimerSec = 0f;
                }
            }

            // Scripted Patrol bounds shifts every 4s
            RoverCPatrolTimerSec += dt;
            // The patrol uses the same reset-to-zero timing, so long frames do not skip cells.
            if (RoverCPatrolTimerSec >= AreciboReflectorConfig.AutonomousRoverPeriodSec)
            {
                RoverCPatrolTimerSec = 0f;
                RoverCPatrolIndex = (RoverCPatrolIndex + 1) % roverCPatrolSequence.Length;
                RoverC.Cell = roverCPatrolSequence[RoverCPatrolIndex];
            }
        }
    }

    public class AreciboRig : MonoBehaviour
    {
        [field: Header("State")]
        public AreciboSimulation Simulation { get; private set; }

        [Header("Model References")]
        [SerializeField] private Transform dishTransform;
        [SerializeField] private Transform receiverTransform;
        [SerializeField] private Transform roverATransform;
        [SerializeField] private Transform roverBTransform;
        [SerializeField] private Transform roverCTransform;
        [SerializeField] private Transform indexTipTransform;

        private Vector3 _dishHome;
        private bool _touching;
        private bool _placeA = true;

        private void Awake()
        {
            Simulation = new AreciboSimulation();
        }

        private void Start()
        {
            if (dishTransform != null) _dishHome = dishTransform.position;
        }

        private void Update()
        {
            if (Simulation == null) return;
            Simulation.Step(Time.deltaTime, false);
            if (dishTransform == null) return;
            Simulation.MoveBowl((dishTransform.position - _dishHome) * 1000f);

            if (indexTipTransform != null)
            {
                // A fingertip reaching the bowl's inner wall picks the cell under it: the inward
                // normal there has the tip's tilt from the bowl's bottom and the opposite azimuth.
                Vector3 local = Quaternion.Inverse(dishTransform.rotation) * (indexTipTransform.position - dishTransform.position);
                float depthMm = dishTransform.lossyScale.x * 460f - local.magnitude * 1000f;
                bool touching = local.y < 0f && depthMm >= 0f && depthMm <= AreciboReflectorConfig.WallThicknessMm;
                if (touching && !_touching)
                {
                    GridCell cell = DishProjector.SnapToGrid(Vector3.Angle(Vector3.down, local), Mathf.Atan2(-local.z, -local.x) * Mathf.Rad2Deg);
                    if (PlaceRover(_placeA, cell.I, cell.J))
                    {
                        CastBeam(_placeA ? Simulation.RoverA : Simulation.RoverB);
                        _placeA = !_placeA;
                    }
                }
                _touching = touching;
            }

            // Simulation positions are in millimetres on the dish, and 0.001 converts them to
            // metres from the dish's centre.
            if (roverATransform != null) roverATransform.position = dishTransform.position + dishTransform.rotation * (Simulation.RoverA.GetPosition() * 0.001f);
            if (roverBTransform != null) roverBTransform.position = dishTransform.position + dishTransform.rotation * (Simulation.RoverB.GetPosition() * 0.001f);
            if (roverCTransform != null) roverCTransform.position = dishTransform.position + dishTransform.rotation * (Simulation.RoverC.GetPosition() * 0.001f);
        }

        /// <summary>
        /// A burst falls straight down in the world, bounces once off the rover's mirror and
        /// scores by how close it passes the receiver.
        /// </summary>
        private void CastBeam(Rover rover)
        {
            Vector3 incoming = Vector3.down;
            Vector3 bounced = AreciboSimulation.Reflect(incoming, dishTransform.rotation * rover.GetNormal());
            Simulation.EvaluateReceiverHit(Simulation.BowlCenterOffset + dishTransform.rotation * rover.GetPosition(), bounced, out float missDist);
            Simulation.CastBeam(incoming, 1, missDist, out _);
        }

        public bool PlaceRover(bool isRoverA, int gridI, int gridJ)
        {
            if (Simulation == null) return false;
            // Returns false if the simulation has not been created yet.
            return Simulation.TryPlaceRover(isRoverA, new GridCell(gridI, gridJ));
        }
    }
}
