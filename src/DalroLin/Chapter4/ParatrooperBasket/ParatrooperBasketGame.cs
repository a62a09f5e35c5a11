/*
 * Runs the paratrooper catch with z as the vertical axis. The net's catch radius shrinks with cap
 * tilt and drops to zero past 20°, and a trooper is caught when its x/y position lies within that
 * radius and its height within the net's depth under the rim while it falls at 120 to 260 mm/s.
 * BasketRig reads the cap's tilt from its rim and its board position in millimetres (the board's
 * x/z plane is the model's x/y, its height the model's z), drops one trooper at a time and, for
 * each, moves it and tries a landing. A catch adds 100 times the speed multiplier to the score and
 * a second bounce in the net recovers the trooper; a loss is counted on the frame a trooper not
 * yet recovered first drops below 40 mm. The drop timer ends the round.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.ParatrooperBasket
{
    // Rim fit: R = 15 mm.
    public class PropCap
    {
        /// <summary>
        /// The rim passes when four or more points give a mean horizontal radius from the y axis
        /// within 0.5 of 15 and the plane of the first three, taken in turn from +x towards +z,
        /// tilts under 1.5° from level.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4) {
                R = 0f; rimPlaneTiltDeg = 90f;
                return false;
            }
            float sumR = 0f;
            for (int i = 0; i < rimPoints.Length; i++) {
                sumR += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = sumR / rimPoints.Length;
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.Cross(rimPoints[2] - rimPoints[0], rimPoints[1] - rimPoints[0]));
            return Mathf.Abs(R - ParatrooperBasketConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    // Net radius: 13 * cos(theta) for theta <= 20, 0 for theta > 20.
    public class NetCollider
    {
        public static float ComputeEffectiveRadius(float tiltDeg)
        {
            if (tiltDeg <= ParatrooperBasketConfig.MaxCatchTiltDeg)
            {
                // The radius is 13·cos(tilt): 13 when flat and about 12.22 at exactly 20°. Beyond
                // 20° it is 0, which makes EvaluateLanding reject every trooper.
                return ParatrooperBasketConfig.NetRadiusMm * Mathf.Cos(tiltDeg * Mathf.Deg2Rad);
            }
            return 0f;
        }
    }

    // Net bounce: vNorm <= 0.45 * vIn.
    public class Trooper
    {
        public Vector3 PosMm = Vector3.zero;
        public Vector3 VelMmS = Vector3.zero;
        public int BounceCount = 0;
        public bool IsCaught = false;
        public bool IsMissed = false;
        public bool IsRecovered = false;
        /// <summary>Its steady fall under the canopy, v_z = -h/t.</summary>
        public float DescentMmS = -200f;

        /// <summary>capPosMm is the rim's centre, z its height.</summary>
        public bool EvaluateLanding(Vector3 capPosMm, float rEff, out float scoreMultiplier)
        {
            scoreMultiplier = 0f;
            if (rEff <= 0.001f) return false;
            if (PosMm.z > capPosMm.z || PosMm.z < capPosMm.z - ParatrooperBasketConfig.NetRadiusMm) return false;
            // Both speed bounds are inclusive, and slower falls score more: −150 mm/s gives 1.5,
            // −200 gives 1.0 and −240 gives 0.5.
            if (Vector2.Distance(new Vector2(PosMm.x, PosMm.y), new Vector2(capPosMm.x, capPosMm.y)) <= rEff && VelMmS.z <= ParatrooperBasketConfig.MaxCatchSpeedMmS && VelMmS.z >= ParatrooperBasketConfig.MinCatchSpeedMmS)
            {
                IsCaught = true;
                if (VelMmS.z >= ParatrooperBasketConfig.SoftCatchThresholdMmS) scoreMultiplier = 1.50f;
                else if (VelMmS.z >= -220f) scoreMultiplier = 1.00f;
                else scoreMultiplier = 0.50f;
                // The caught trooper rebounds upward at 45% of its fall speed, so −200 becomes +90
                // mm/s. A BounceCount of 2 or more marks it recovered.
                VelMmS.z = -ParatrooperBasketConfig.NetRestitution * VelMmS.z;
                BounceCount++;
                if (BounceCount >= 2) IsRecovered = true;
                return true;
            }
            return false;
        }

        public void Step(float dt)
        {
            PosMm += VelMmS * dt;
            // After a bounce in the net it falls back, v_impact = -sqrt(2gh), until the canopy holds
            // it at its descent speed again.
            if (IsCaught) VelMmS.z = Mathf.Max(DescentMmS, VelMmS.z - 9810f * dt);
            if (!IsRecovered && PosMm.z < ParatrooperBasketConfig.GroundMissZMm)
            {
                IsMissed = true;
            }
        }
    }

    public class BasketRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform CapTransform;
        public Transform NetTransform;
        [Header("State")]
        public List<Trooper> Troopers = new List<Trooper>();

        public int TroopersRecovered = 0;
        public int TroopersLost = 0;
        public int Score = 0;
        public float TiltDeg = 0f;
        public bool IsPaused = false;
        public float DropTimer = ParatrooperBasketConfig.DropTimerSec;

        // The bowl's rim (radius 0.5 in its own frame) taken in turn from +x towards +z, and the
        // same points about its centre in the board's frame, in mm.
        private static readonly Vector3[] RimLocal = { new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f) };
        private readonly Vector3[] _rimMm = new Vector3[4];

        void Update()
        {
            if (IsPaused || DropTimer <= 0f) return;
            float dt = Time.deltaTime;
            DropTimer = Mathf.Max(0f, DropTimer - dt);

            Vector3 capPos = Vector3.zero;
            if (CapTransform != null)
            {
                for (int k = 0; k < _rimMm.Length; k++)
                    _rimMm[k] = CapTransform.localRotation * Vector3.Scale(CapTransform.localScale, RimLocal[k]) * 1000f;
                PropCap.FitGeometry(_rimMm, out _, out TiltDeg);
                capPos = new Vector3(CapTransform.localPosition.x, CapTransform.localPosition.z, CapTransform.localPosition.y) * 1000f;
            }
            float rEff = NetCollider.ComputeEffectiveRadius(TiltDeg);

            // One trooper drops at a time, from 300 mm over a random point within a cap's width of
            // the board's centre, at a speed inside the catch range.
            Trooper last = Troopers.Count > 0 ? Troopers[Troopers.Count - 1] : null;
            if (last == null || last.IsMissed || last.IsRecovered)
            {
                Vector3 at = Random.insideUnitSphere * (CapTransform != null ? CapTransform.localScale.x * 1000f : 100f);
                float descent = Random.Range(ParatrooperBasketConfig.MinCatchSpeedMmS, ParatrooperBasketConfig.MaxCatchSpeedMmS);
                Troopers.Add(new Trooper { PosMm = new Vector3(at.x, at.y, 300f), VelMmS = new Vector3(0f, 0f, descent), DescentMmS = descent });
            }

            for (int i = 0; i < Troopers.Count; i++)
            {
                // IsMissed is read before Step, so a trooper is counted as lost only on the frame
                // it first misses and is skipped after that; a caught one bounces in the net until
                // it is recovered.
                bool wasMissed = Troopers[i].IsMissed;
                if (Troopers[i].IsRecovered) continue;
                Troopers[i].Step(dt);
                if (!wasMissed)
                {
                    if (Troopers[i].EvaluateLanding(capPos, rEff, out float mult))
                    {
                        Score += (int)(100 * mult);
                        if (Troopers[i].IsRecovered) TroopersRecovered++;
                    }
                    else if (Troopers[i].IsMissed)
                    {
                        TroopersLost++;
                    }
                }
            }
        }
    }
}
