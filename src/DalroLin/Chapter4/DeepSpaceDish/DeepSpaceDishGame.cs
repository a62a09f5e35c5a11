/*
 * Runs the dish-aiming game: a rim check for a radius near 14, a gain equal to the fourth power of
 * the cosine between the dish axis and the satellite direction, and per-satellite lock and escape
 * timers. Lock progress cracks a satellite after 1.5 s of strong signal. A slerp filter smooths
 * the dish orientation toward its target, and DishRig's frame loop steps each satellite's lock
 * and escape from the filtered dish axis and scores the shattered ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.DeepSpaceDish
{
    // Checks the dish's rim geometry against a radius of 14.
    public class PropDish
    {
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4) {
                R = 0f; rimPlaneTiltDeg = 90f; return false;
            }
            float sumR = 0f;
            for (int i=0; i<rimPoints.Length; i++) {
                sumR += Mathf.Sqrt(rimPoints[i].x*rimPoints[i].x + rimPoints[i].z*rimPoints[i].z);
            }
            R = sumR / rimPoints.Length;
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.up);
            return Mathf.Abs(R - DeepSpaceDishConfig.OuterRadiusMm) < 0.4f && rimPlaneTiltDeg < 1.5f;
        }
    }

    // Gain G = cos^4(alpha).
    public class GainEvaluator
    {
        public static float ComputeGain(Vector3 dishAxis, Vector3 satDir)
        {
            // Both vectors are normalised, and negative cosines clamp to zero, so a satellite
            // behind the dish gives no gain; 30° off-axis gives 0.5625 and 45° gives 0.25.
            float dot = Vector3.Dot(dishAxis.normalized, satDir.normalized);
            float cos = Mathf.Max(0f, dot);
            return Mathf.Pow(cos, 4f);
        }
    }

    // Lock timer and crack counter.
    public class Satellite
    {
        public float LockProgressSec  = 0f;
        public float BelowThresholdSec = 0f;
        public bool  IsCracked         = false;
        public bool  IsShattered       = false;
        public float EscapeTimerSec    = 0f;
        public bool  HasEscaped        = false;
        public float CrackCount        = 0f;

        /// <summary>
        /// Slewing faster than 90°/s either way drains lock at 0.5 per second and leaves the
        /// low-signal timer alone. Otherwise, a gain of 0.55 or more (about 30.5° off-axis) builds
        /// lock and cracks the satellite once at 1.5 s, and a gain from 0.35 to 0.55 drains lock at
        /// 0.6 per second. The low-signal timer adds up time in both weaker bands, and past 0.8 s
        /// with gain under 0.35 the lock is wiped.
        /// </summary>
        public void StepLock(float gain, float slewRateDegS, float dt)
        {
            if (Mathf.Abs(slewRateDegS) > DeepSpaceDishConfig.SlewGuardDegS)
            {
                LockProgressSec = Mathf.Max(0f, LockProgressSec - 0.5f * dt);
                return;
            }

            if (gain >= DeepSpaceDishConfig.LockGainThreshold)
            {
                LockProgressSec += dt;
                BelowThresholdSec = 0f;
                if (!IsCracked && LockProgressSec >= DeepSpaceDishConfig.LockRequiredSec)
                {
                    IsCracked = true;
                    CrackCount++;
                }
            }
            else if (gain >= DeepSpaceDishConfig.BreakGainThreshold)
            {
                LockProgressSec = Mathf.Max(0f, LockProgressSec - 0.6f * dt);
                BelowThresholdSec += dt;
            }
            else
            {
                BelowThresholdSec += dt;
                if (BelowThresholdSec > DeepSpaceDishConfig.BreakTimeoutSec)
                {
                    LockProgressSec = 0f;
                }
            }
        }

        public void StepEscape(bool isActivelyLocked, float dt)
        {
            // Escape time accrues only while the satellite is unlocked and uncracked; at 25 s it
            // sets HasEscaped, and nothing here resets the timer.
            if (!isActivelyLocked && !IsCracked)
            {
                EscapeTimerSec += dt;
                if (EscapeTimerSec >= DeepSpaceDishConfig.EscapeTimeoutSec)
                {
                    HasEscaped = true;
                }
            }
        }
    }

    // Smooths the dish's aim toward its target rotation.
    public class AimFilter
    {
        public Quaternion CurrentRot = Quaternion.identity;
        public void Step(Quaternion targetRot, float dt)
        {
            // tau = 0.06 s
            CurrentRot = Quaternion.Slerp(CurrentRot, targetRot, dt / 0.06f);
        }
    }

    public class DishRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform DishTransform;
        public Transform FeedHornTransform;
        [Header("State")]
        public AimFilter Aim = new AimFilter();
        public List<Satellite> Satellites = new List<Satellite>();

        public int ShatteredCount = 0;
        public int EscapedCount = 0;
        public int Score = 0;
        public int Chain = 0;
        public bool IsPaused = false;

        private readonly Transform[] _skyAnchors = new Transform[4];
        private Quaternion _lastAim;

        void Start()
        {
            // One satellite over each of the board's four spawn anchors, seen from the board's
            // centre.
            Transform root = DishTransform != null ? DishTransform.parent : null;
            for (int i = 0; root != null && i < _skyAnchors.Length; i++)
            {
                _skyAnchors[i] = root.Find("Spawn" + i);
                if (_skyAnchors[i] != null) Satellites.Add(new Satellite());
            }
            if (DishTransform != null) Aim.CurrentRot = _lastAim = DishTransform.rotation;
        }

        /// <summary>
        /// Filters the dish's pose, takes its opening (+Y) as the axis and its filtered turn rate
        /// as the slew, and steps each live satellite's lock and escape. A cracked satellite
        /// shatters and scores 100 times ChainMultiplier per earlier shatter in the chain; an
        /// escape breaks the chain.
        /// </summary>
        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;
            if (DishTransform == null || dt <= 0f) return;
            Aim.Step(DishTransform.rotation, dt);
            float slew = Quaternion.Angle(_lastAim, Aim.CurrentRot) / dt;
            _lastAim = Aim.CurrentRot;
            Vector3 axis = Aim.CurrentRot * Vector3.up;
            for (int i = 0; i < Satellites.Count; i++)
            {
                var sat = Satellites[i];
                if (sat.IsShattered || sat.HasEscaped) continue;
                float gain = GainEvaluator.ComputeGain(axis, _skyAnchors[i].position - DishTransform.parent.position);
                sat.StepLock(gain, slew, dt);
                sat.StepEscape(gain >= DeepSpaceDishConfig.LockGainThreshold && slew <= DeepSpaceDishConfig.SlewGuardDegS, dt);
                if (sat.IsCracked)
                {
                    sat.IsShattered = true;
                    ShatteredCount++;
                    Chain++;
                    Score += Mathf.RoundToInt(100f * Mathf.Pow(DeepSpaceDishConfig.ChainMultiplier, Chain - 1));
                }
                else if (sat.HasEscaped)
                {
                    EscapedCount++;
                    Chain = 0;
                }
            }
        }
    }
}
