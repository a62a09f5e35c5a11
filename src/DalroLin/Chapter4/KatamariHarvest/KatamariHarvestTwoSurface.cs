/*
 * Holds the motion models for rolling the ball between palm and surface, and the season timer that
 * judges the quota. The kinematics methods are pure conversions of palm motion. SeasonStateMachine
 * is started with StartSeason, ticked each frame with the current mass, and paused while off-tray.
 * It reports the result through OnFeedback once, when time runs out.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// PalmContact: palm velocity and contact count of a hand.
    /// </summary>
    public class PalmContact
    {
        public Vector3 PalmVelocity { get; set; }
        public int ContactsCount { get; set; } = 3;
    }

    /// <summary>
    /// PropTracker: registration state and pose of the prop.
    /// </summary>
    public class PropTracker
    {
        public bool IsRegistered { get; private set; } = true;
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; } = Quaternion.identity;
    }

    /// <summary>
    /// StrokeAnalyzer: maps the palm's stroke circle to the ball's circle.
    /// </summary>
    public class StrokeAnalyzer
    {
        public float QualityQ { get; private set; } = 0.95f;

        // Ball circle diameter is half the palm circle diameter.
        public float ComputeBallCircleDiameter(float palmCircleDiameterMm)
        {
            // Example: a 120 mm palm circle gives a 60 mm ball circle.
            return palmCircleDiameterMm * 0.5f; 
        }
    }

    /// <summary>
    /// TwoSurfaceKinematics: maps hand velocity to ball motion on the sphere surface.
    /// </summary>
    public class TwoSurfaceKinematics
    {
        // Ball velocity = half the palm velocity (no direction_match gating)
        public Vector3 ComputeBallVelocity(Vector3 palmVelocityMmS)
        {
            // A ball pressed between a moving palm and a still surface moves its centre at half
            // the palm speed, which is the factor used here: 200 mm/s in gives 100 mm/s.
            return palmVelocityMmS * 0.5f; 
        }

        // Rolling constraint: radius 33.5 mm (67 mm diameter sphere)
        public Vector3 ComputeRollingOmega(Vector3 normal, Vector3 palmVelocityMmS, float radiusMm = KatamariHarvestConfig.BallRadiusMm)
        {
            // Spin is the normal crossed with palm velocity, over twice the radius, which matches
            // the half-speed centre motion: 67 mm/s across the normal at 33.5 mm gives 1 rad/s.
            // Only the normal is normalized, not the velocity.
            return Vector3.Cross(normal.normalized, palmVelocityMmS) / (2f * radiusMm);
        }
    }

    /// <summary>
    /// SeasonStateMachine: handles the season countdown, the off-tray pause and the quota check.
    /// </summary>
    public class SeasonStateMachine
    {
        public SeasonState State { get; private set; }
        public float TimeRemainingSec { get; private set; } = KatamariHarvestConfig.SeasonDurationSec;
        public float Quota { get; set; } = 700f;
        public bool IsOffTray { get; private set; }
        public int QuotaEvaluatedCount { get; private set; } = 0;
        public bool QuotaMet { get; private set; } = false;
        
        // Headless controller event emitter
        public event Action<FeedbackEvent> OnFeedback;

        public void StartSeason(float quota = 700f)
        {
            this.Quota = quota;
            this.TimeRemainingSec = KatamariHarvestConfig.SeasonDurationSec;
            this.QuotaEvaluatedCount = 0;
            this.QuotaMet = false;
            this.State = SeasonState.InSeason;
        }

        public void SetOffTray(bool offTray)
        {
            // Only a change fires feedback, and only entering off-tray does; returning to the tray
            // is silent.
            if (this.IsOffTray != offTray)
            {
                this.IsOffTray = offTray;
                if (this.IsOffTray)
                {
                    OnFeedback?.Invoke(FeedbackEvent.OffTray);
                }
            }
        }

        public void Tick(float dt, float currentMass)
        {
            // Being off-tray freezes both the countdown and the quota check, and ticks after the
            // season has ended do nothing.
            if (this.State != SeasonState.InSeason || this.IsOffTray)
                return;

            this.TimeRemainingSec = Mathf.Max(0f, this.TimeRemainingSec - dt);

            // The small tolerance catches the clamped zero. The counter keeps the quota from being
            // judged twice, on top of the State change that already stops further ticks.
            if (this.TimeRemainingSec <= 0.005f && this.QuotaEvaluatedCount == 0)
            {
                // Evaluated exactly once per run
                this.QuotaEvaluatedCount++;
                
                // Meeting the quota exactly counts: mass 700 against quota 700 completes. Success
                // fires QuotaMet and then SeasonEnd; failure fires only SeasonEnd.
                if (currentMass >= this.Quota)
                {
                    this.QuotaMet = true;
                    this.State = SeasonState.Completed;
                    OnFeedback?.Invoke(FeedbackEvent.QuotaMet);
                }
                else
                {
                    this.QuotaMet = false;
                    this.State = SeasonState.Failed;
                }
                
                OnFeedback?.Invoke(FeedbackEvent.SeasonEnd);
            }
        }
    }
}
