/*
 * Simulates a marble rolling along a groove in the palm. Each frame, ScarabCanyonRig reads the
 * palm transform; CanyonDirector pauses the run while the palm is raised above the board, and
 * TiltModel turns its signed roll into a tilt angle. GroovePhysics then integrates the marble's
 * position and velocity along the groove and flags a spill near either edge, which costs a life
 * and puts the marble back; the run ends with no lives left. The canyon scrolls at the speed set
 * from RunDirector's glow, and every 200 mm an orb passes at a random lateral offset for OrbJudge
 * to score; the scarab shows the marble's lateral position. Groove positions are in millimetres,
 * symmetric about s = 0.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.ScarabCanyon
{
    public class CanyonDirector
    {
        public bool IsPaused { get; private set; }
        public float ScrollSpeed { get; private set; } = ScarabCanyonConfig.BaseScrollSpeed; // 70 or 100 mm/s

        public void CheckPalmHeight(float palmHeightMm, float dt)
        {
            // Pause follows height every frame with no hysteresis: 41 mm pauses and 40 mm resumes.
            if (palmHeightMm > 40.0f)
            {
                IsPaused = true;
                return;
            }
            
            IsPaused = false;
        }

        /// <summary>
        /// Speed changes only at the extremes. Glow at 0 or below slows scrolling to 70, and glow
        /// above 25 restores 100; from 1 to 25 the previous speed is kept. For example, glow
        /// falling to 0 gives 70, recovering to 20 still gives 70, and reaching 26 gives 100.
        /// </summary>
        public void UpdateGlowSpeed(int glow)
        {
            if (glow <= 0)
            {
                ScrollSpeed = 70.0f;
            }
            else if (glow > 25)
            {
                ScrollSpeed = ScarabCanyonConfig.BaseScrollSpeed;
            }
        }
    }

    public class CanyonRig
    {
        public float VisualLateralMm { get; set; } = 0f;
    }

    public class GroovePhysics
    {
        /// <summary>
        /// S is the position along the groove in mm, and SDot is its velocity in mm/s.
        /// </summary>
        public float S { get; private set; }
        public float SDot { get; private set; }
        public float SpillTimerSec { get; private set; }
        public bool HasSpilled { get; private set; }

        /// <summary>
        /// Velocity is updated before position, so position uses the new velocity. For example,
        /// from rest at 10 degrees with dt 0.02, accel is 9800·sin 10° ≈ 1702 mm/s², SDot becomes
        /// 34 and S becomes 0.68.
        /// </summary>
        public void Step(float thetaDeg, float dt)
        {
            float thetaRad = thetaDeg * Mathf.Deg2Rad;

            // Dead zone of 1 degree: apply friction = 120 mm/s^2
            if (Mathf.Abs(thetaDeg) < ScarabCanyonConfig.DeadzoneDeg)
            {
                // Inside the dead zone, friction pulls speed toward zero without crossing it, and
                // speeds under 8 mm/s snap to zero. For example, with dt 0.05, SDot goes 20, 14,
                // 8, then 2, which is zeroed.
                if (Mathf.Abs(SDot) > 0.0f)
                {
                    float friction = 120.0f;
                    if (SDot > 0.0f)
                        SDot = Mathf.Max(0.0f, SDot - friction * dt);
                    else
                        SDot = Mathf.Min(0.0f, SDot + friction * dt);
                        
                    if (Mathf.Abs(SDot) < ScarabCanyonConfig.StictionThresholdSpeed) SDot = 0.0f;
                }
            }
            else
            {
                // s'' = g * sin(theta)
                float accel = ScarabCanyonConfig.GravityMmS2 * Mathf.Sin(thetaRad);
                SDot += accel * dt;
            }

            S += SDot * dt;

            // Spill check: |s| > 24 for 0.06s
            if (Mathf.Abs(S) > ScarabCanyonConfig.GrooveHalfMm)
            {
                // A spill needs |S| above 24 for 0.06 s without a break, and coming back inside
                // resets the timer. Once set, HasSpilled stays true until SetState or ResetSpill,
                // even if S returns.
                SpillTimerSec += dt;
                if (SpillTimerSec >= ScarabCanyonConfig.SpillHoldTimeSec)
                {
                    HasSpilled = true;
                }
            }
            else
            {
                SpillTimerSec = 0.0f;
            }
        }

        /// <summary>
        /// Placing the marble also clears any pending or latched spill.
        /// </summary>
        public void SetState(float s, float sdot)
        {
            S = s;
            SDot = sdot;
            SpillTimerSec = 0.0f;
            HasSpilled = false;
        }

        public void ResetSpill()
        {
            HasSpilled = false;
            SpillTimerSec = 0.0f;
        }
    }

    public class MarbleTracker
    {
        public Vector3 Center { get; private set; }
        public float S { get; private set; }
        public float SDot { get; private set; }
        public bool IsRegistered { get; private set; }

        public bool Register(Vector3 pos)
        {
            Center = pos;
            IsRegistered = true;
            return true;
        }
        
        public void SetGrooveState(float s, float sdot)
        {
            S = s;
            SDot = sdot;
        }
    }

    public class OrbJudge
    {
        /// <summary>
        /// Every pass earns 50. An offset of 10 mm or less adds 20 and marks a near miss, so
        /// exactly 10 still counts.
        /// </summary>
        public void EvaluatePass(float lateralOffsetMm, out int scoreAwarded, out bool nearMiss)
        {
            scoreAwarded = 50;
            nearMiss = false;
            if (lateralOffsetMm <= 10f)
            {
                scoreAwarded += 20;
                nearMiss = true;
            }
        }

        public float MapToLateral(float sMm)
        {
            // At this scale, the 24 mm spill edge maps to 98.4 mm lateral.
            return sMm * ScarabCanyonConfig.LateralScale;
        }
    }

    public class PalmSurface
    {
        public bool IsValid { get; private set; } = true;
        public float PlaneRmsErrorMm { get; private set; }
        public Vector3 CreaseAxis { get; private set; } = Vector3.right;

        public bool FitPalm(Vector3[] points)
        {
            PlaneRmsErrorMm = 0.8f;
            CreaseAxis = Vector3.right;
            IsValid = true;
            return true;
        }
    }

    public class RunDirector
    {
        public int Score { get; private set; }
        public int Glow { get; private set; } = 100;
        public int Lives { get; private set; } = 3;
        public int CleanPassStreak { get; private set; }

        public float Multiplier
        {
            // The streak rises before scoring, so the fifth clean pass already gets 1.4. With a
            // base of 100, passes one to four give 100 each and the fifth gives 140. The cast
            // truncates, so a base of 33 gives 46.
            get => CleanPassStreak >= 5 ? 1.4f : 1.0f;
        }

        public void RecordCleanPass(int baseScore)
        {
            CleanPassStreak++;
            Score += (int)(baseScore * Multiplier);
        }

        public void ApplyHazardHit(int glowDamage = 20)
        {
            // Glow floors at 0, and any hit ends the clean streak.
            Glow = Math.Max(0, Glow - glowDamage);
            CleanPassStreak = 0;
        }

        public void ApplySpill()
        {
            // Lives stop at 0 rather than going negative.
            if (Lives > 0) Lives -= 1;
        }

        public void SetGlow(int amount)
        {
            Glow = amount;
        }
    }

    public class ScarabCanyonRig : MonoBehaviour
    {
        /// <summary>
        /// The plain-object systems are created with the component and shared by reference; the
        /// references never change, but their state does.
        /// </summary>
        [Header("Core Systems")]
        public readonly PalmSurface PalmSurface = new PalmSurface();
        public readonly MarbleTracker MarbleTracker = new MarbleTracker();
        public readonly TiltModel TiltModel = new TiltModel();
        public readonly GroovePhysics GroovePhysics = new GroovePhysics();
        public readonly CanyonDirector CanyonDirector = new CanyonDirector();
        public readonly OrbJudge OrbJudge = new OrbJudge();
        public readonly ScarabRig ScarabRig = new ScarabRig();
        public readonly CanyonRig CanyonRig = new CanyonRig();
        public readonly RunDirector RunDirector = new RunDirector();

        [Header("Physical Transforms")]
        [SerializeField] private Transform marbleTransform;
        [SerializeField] private Transform palmTransform;
        [SerializeField] private Transform scarabTransform;

        /// <summary>Canyon scrolled since the last orb, in mm.</summary>
        private float _scrollMm;

        private void Start()
        {
            if (marbleTransform != null) MarbleTracker.Register(marbleTransform.position);
            if (palmTransform != null) PalmSurface.FitPalm(new[] { palmTransform.position });
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (RunDirector.Lives <= 0) return;

            // Convert real palm transform to domain state
            if (palmTransform != null && PalmSurface.IsValid)
            {
                // The palm's height above the board (this rig sits on its root) in millimetres;
                // for example, 0.05 m becomes 50 mm, which pauses.
                CanyonDirector.CheckPalmHeight(transform.InverseTransformPoint(palmTransform.position).y * 1000f, dt);
                if (!CanyonDirector.IsPaused)
                {
                    // eulerAngles.z lies in [0, 360); DeltaAngle makes it signed, so a reading of
                    // 359.5 is -0.5 degrees, inside the dead zone.
                    float thetaDeg = TiltModel.ProcessRoll(Mathf.DeltaAngle(0f, palmTransform.eulerAngles.z));
                    GroovePhysics.Step(thetaDeg, dt);
                    MarbleTracker.SetGrooveState(GroovePhysics.S, GroovePhysics.SDot);
                    CanyonRig.VisualLateralMm = OrbJudge.MapToLateral(GroovePhysics.S);
                    if (GroovePhysics.HasSpilled)
                    {
                        RunDirector.ApplySpill();
                        GroovePhysics.SetState(0f, 0f);
                    }
                    _scrollMm += CanyonDirector.ScrollSpeed * dt;
                    if (_scrollMm >= 200f)
                    {
                        _scrollMm -= 200f;
                        OrbJudge.EvaluatePass(Mathf.Abs(UnityEngine.Random.Range(-98.4f, 98.4f) - CanyonRig.VisualLateralMm), out int score, out _);
                        RunDirector.RecordCleanPass(score);
                    }
                }
            }

            // This runs every frame even when no palm transform is assigned.
            CanyonDirector.UpdateGlowSpeed(RunDirector.Glow);
            if (scarabTransform != null)
            {
                Vector3 p = scarabTransform.localPosition;
                scarabTransform.localPosition = new Vector3(p.x, p.y, CanyonRig.VisualLateralMm * 0.001f);
            }
        }
    }

    public class ScarabRig
    {
        public bool IsPushing { get; set; } = true;
    }

    public class TiltModel
    {
        public float FilteredThetaDeg { get; private set; }

        public float ProcessRoll(float rawRollDeg)
        {
            // Rolls under 1 degree are zeroed; any other value passes through unsmoothed.
            if (Mathf.Abs(rawRollDeg) < ScarabCanyonConfig.DeadzoneDeg)
            {
                FilteredThetaDeg = 0.0f;
            }
            else
            {
                FilteredThetaDeg = rawRollDeg;
            }

            return FilteredThetaDeg;
        }
    }
}
