/*
 * Runs the dish-aiming game: a rim check for a radius near 14, a gain equal to the fourth power of
 * the cosine between the dish axis and the satellite direction, and per-satellite lock and escape
 * timers. Lock progress cracks a satellite after 1.5 s of strong signal. A slerp filter smooths
 * the dish orientation toward its target, and DishRig's frame loop advances each satellite's
 * escape timer as unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.DeepSpaceDish
{
    // [概念：栅极LUT增益查取表]
    // 14cm 罩屏镜口几何拟合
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
            return Mathf.Abs(R - 14f) < 0.4f && rimPlaneTiltDeg < 1.5f;
        }
    }

    // 增益解算公式 G = cos^4(alpha)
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

    // 锁定定时器与脆性炸裂计数器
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
            if (Mathf.Abs(slewRateDegS) > 90f)
            {
                LockProgressSec = Mathf.Max(0f, LockProgressSec - 0.5f * dt);
                return;
            }

            if (gain >= 0.55f)
            {
                LockProgressSec += dt;
                BelowThresholdSec = 0f;
                if (!IsCracked && LockProgressSec >= 1.5f)
                {
                    IsCracked = true;
                    CrackCount++;
                }
            }
            else if (gain >= 0.35f)
            {
                LockProgressSec = Mathf.Max(0f, LockProgressSec - 0.6f * dt);
                BelowThresholdSec += dt;
            }
            else
            {
                BelowThresholdSec += dt;
                if (BelowThresholdSec > 0.8f)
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
                if (EscapeTimerSec >= 25f)
                {
                    HasEscaped = true;
                }
            }
        }
    }

    // 指向平滑器公式 令角控制滤波器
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

        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;
            for (int i = 0; i < Satellites.Count; i++)
            {
                Satellites[i].StepEscape(false, dt);
            }
        }
    }
}
