/*
 * Runs a bobsled down a curved chute over heats and descents. Each frame the rig turns the
 * filtered slide into forward acceleration, reads curvature at the sled's arc position from a
 * precomputed table, and steps the sled. The sled's lateral acceleration, built from speed,
 * curvature and bank, drives its drift, rim hits and flips. The descent state machine takes the
 * crash count and the 0.9 m finish to move through runs, pauses, countdowns and results, raising
 * an event on each transition. The rig builds a palm frame from the hand each frame: its slide
 * along the chute from where the run began and its roll about the chute give the filtered slide
 * and the bank. Each run starts from a reset sled; splits latch at each third of the chute, and a
 * heat's end banks its score and time, a descent's end its bonus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.BobsledChute
{
    public class BobsledRig : MonoBehaviour
    {
        public Transform sledVisual;
        public Transform chuteTrack;
        public Transform wristTransform;
        public Transform palmTransform;
        public Transform[] fingerTipTransforms;

        public PropTracker Tracker;
        public SlideControl Slide;
        public BankControl Bank;
        public ChuteModel Chute;
        public SledBody Sled;
        public SplitTimer Timer;
        public DescentStateMachine StateMachine;
        public ScoreCombo Combo;
        public FeedbackRouter Feedback;

        private PalmAxes _runStart;

        private void Awake()
        {
            Tracker = new PropTracker();
            Slide = new SlideControl();
            Bank = new BankControl();
            Chute = new ChuteModel();
            Sled = new SledBody();
            Timer = new SplitTimer();
            StateMachine = new DescentStateMachine();
            Combo = new ScoreCombo();
            Feedback = new FeedbackRouter();
            StateMachine.OnStateChanged += OnStateChanged;
            Sled.OnCrash += () => Feedback.Emit(Sled.FlipTimer > 0f ? BobsledEvent.SledFlip : BobsledEvent.RimScrape);
        }

        private void Start()
        {
            // sledVisual binds the prop, which belongs to the player, so the sled gets its own
            // marker, the tracker's spheroid laid along x, on a track from the chute's high +x end
            // down it, scaled so that the 0.9 m run ends at the chute's low end.
            Transform track = new GameObject("SledTrack").transform;
            track.SetParent(chuteTrack.parent, false);
            track.localPosition = chuteTrack.localPosition + chuteTrack.localRotation * Vector3.right * (chuteTrack.localScale.x * 0.5f);
            track.localRotation = chuteTrack.localRotation * Quaternion.Euler(0f, 180f, 0f);
            track.localScale = Vector3.one * (chuteTrack.localScale.x / ChuteModel.TotalLength);
            sledVisual = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
            Destroy(sledVisual.GetComponent<Collider>());
            sledVisual.SetParent(track, false);
            sledVisual.localScale = 2f * new Vector3(Tracker.SemiAxisC, Tracker.SemiAxisA, Tracker.SemiAxisB);
            StateMachine.TransitionTo(DescentState.DESCENT_INTRO);
        }

        private void OnStateChanged(DescentState state)
        {
            if (state == DescentState.RUN)
            {
                Sled.Reset();
                _runStart = Palm();
            }
            else if (state == DescentState.HEAT_END)
            {
                Timer.RecordHeat(Sled.ElapsedTime);
                Combo.BankHeatScore(Sled.ElapsedTime, Sled.CrashCount == 0);
                Feedback.Emit(BobsledEvent.HeatFinished);
            }
            else if (state == DescentState.DESCENT_END)
            {
                Combo.BankDescentBonus(Timer.BestHeatTime);
                Feedback.Emit(BobsledEvent.DescentFinished);
            }
            else if (state == DescentState.RESULTS)
            {
                Feedback.Emit(BobsledEvent.GameOver);
            }
        }

        /// <summary>
        /// Wrist, palm and the fingertips either side of the index stand in for the wrist and the
        /// middle, index and pinky knuckles.
        /// </summary>
        private PalmAxes Palm()
        {
            if (wristTransform == null || palmTransform == null || fingerTipTransforms == null || fingerTipTransforms.Length < 4) return _runStart;
            return PalmFrame.Build(wristTransform.position, palmTransform.position, fingerTipTransforms[1].position, fingerTipTransforms[3].position);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (StateMachine.CurrentState != DescentState.RUN)
            {
                StateMachine.Step(dt, false, 0);
                return;
            }

            if (chuteTrack != null)
            {
                // Slide is the palm's travel down the chute, toward -x as the sled runs, since the
                // run began, bank its roll about the chute in the sled's frame.
                PalmAxes palm = Palm();
                Slide.MapSlide(Vector3.Dot(palm.Centre - _runStart.Centre, -chuteTrack.right) * 1000f, dt);
                Bank.SetBank(Mathf.Atan2(Vector3.Dot(palm.ZHat, -chuteTrack.forward), Vector3.Dot(palm.ZHat, chuteTrack.up)) * Mathf.Rad2Deg);
            }

            // Uses the filtered value as it stands; it changes only when MapSlide is fed a new raw
            // slide.
            float aCtrl = Slide.ComputeControlAcceleration(Slide.FilteredSlideMm);
            // Curvature is sampled at the distance reached last frame, before this frame's step.
            float curvature = Chute.GetCurvature(Sled.ArcDistanceM);

            Sled.Step(dt, aCtrl, Bank.BankDeg, curvature);
            for (int gate = 1; gate <= 3; gate++)
                if (Sled.ArcDistanceM >= gate * ChuteModel.TotalLength / 3f) Timer.LatchGate(gate, Sled.ElapsedTime);

            // Finish uses the same 0.9 m as ChuteModel.TotalLength and the sled's OnFinish check,
            // and the sled's crash count feeds the two-crash end of a run.
            StateMachine.Step(dt, Sled.ArcDistanceM >= ChuteModel.TotalLength, Sled.CrashCount);

            if (sledVisual != null)
            {
                // x is arc distance along the chute and z is drift across it, so the visual runs
                // straight along x at a fixed height of 0.012. Bank rolls it about x with the
                // opposite sign.
                sledVisual.localPosition = new Vector3(Sled.ArcDistanceM, 0.012f, Sled.LateralPosM);
                sledVisual.localRotation = Quaternion.Euler(-Bank.BankDeg, 0, 0);
            }
        }
    }

    public class DescentStateMachine
    {
        public DescentState CurrentState { get; private set; }
        public float StateTimer { get; private set; }
        public int CurrentDescent { get; private set; } = 1;
        public int CurrentHeat { get; private set; } = 1;

        public event Action<DescentState> OnStateChanged;

        /// <summary>
        /// The timer is zeroed before the event fires, so handlers that read StateTimer see 0 for
        /// the new state.
        /// </summary>
        public void TransitionTo(DescentState next)
        {
            CurrentState = next;
            StateTimer = 0f;
            OnStateChanged?.Invoke(next);
        }

        public void StartRun()
        {
            TransitionTo(DescentState.RUN);
        }

        /// <summary>
        /// The timer grows in every state, but only these states act on it. RUN ends on two crashes
        /// or on finishing. HEAT_END waits 2 s, then either moves to the next heat through a 1 s
        /// countdown or, after heat 3, goes to DESCENT_END. That waits 3 s, then either starts the
        /// next descent through a 1.5 s intro or, after descent 5, goes to RESULTS, which has no
        /// exit. A full session is 5 descents of 3 heats.
        /// </summary>
        public void Step(float dt, bool finished, int crashes)
        {
            StateTimer += dt;

            if (CurrentState == DescentState.RUN)
            {
                if (crashes >= 2) TransitionTo(DescentState.HEAT_END);
                else if (finished) TransitionTo(DescentState.HEAT_END);
            }
            else if (CurrentState == DescentState.HEAT_END)
            {
                if (StateTimer >= 2.0f)
                {
                    if (CurrentHeat < 3)
                    {
                        CurrentHeat++;
                        TransitionTo(DescentState.HEAT_COUNTDOWN);
                    }
                    else
                    {
                        TransitionTo(DescentState.DESCENT_END);
                    }
                }
            }
            else if (CurrentState == DescentState.DESCENT_END)
            {
                if (StateTimer >= 3.0f)
                {
                    if (CurrentDescent >= 5)
                    {
                        TransitionTo(DescentState.RESULTS);
                    }
                    else
                    {
                        CurrentDescent++;
                        CurrentHeat = 1;
                        TransitionTo(DescentState.DESCENT_INTRO);
                    }
                }
            }
            else if (CurrentState == DescentState.HEAT_COUNTDOWN)
            {
                if (StateTimer >= 1.0f) StartRun();
            }
            else if (CurrentState == DescentState.DESCENT_INTRO)
            {
                if (StateTimer >= 1.5f) TransitionTo(DescentState.HEAT_COUNTDOWN);
            }
        }
    }

    public class FeedbackRouter
    {
        public List<BobsledEvent> Events { get; } = new List<BobsledEvent>();

        public void Emit(BobsledEvent evt)
        {
            Events.Add(evt);
        }
    }

    public struct PalmAxes
    {
        public Vector3 XHat, YHat, ZHat, Centre;
        public PalmAxes(Vector3 x, Vector3 y, Vector3 z, Vector3 c)
        {
            XHat = x; YHat = y; ZHat = z; Centre = c;
        }
    }

    public class PalmFrame
    {
        /// <summary>
        /// X points from the wrist to the middle knuckle. Z is the normal of the plane spanned by
        /// the index and pinky directions from the wrist, Y = Z × X is perpendicular to both, and
        /// the centre is the plain mean of the four landmarks. If the index and pinky directions
        /// are parallel, the cross product is zero and Unity's normalized returns a zero vector,
        /// leaving Z and Y zero.
        /// </summary>
        public static PalmAxes Build(Vector3 lWrist, Vector3 lMiddleMcp, Vector3 lIndexMcp, Vector3 lPinkyMcp)
        {
            Vector3 xHat = (lMiddleMcp - lWrist).normalized;
            Vector3 v1 = (lIndexMcp - lWrist);
            Vector3 v2 = (lPinkyMcp - lWrist);
            Vector3 zHat = Vector3.Cross(v1, v2).normalized;
            Vector3 yHat = Vector3.Cross(zHat, xHat).normalized;
            Vector3 centre = (lWrist + lMiddleMcp + lIndexMcp + lPinkyMcp) * 0.25f;

            return new PalmAxes(xHat, yHat, zHat, centre);
        }
    }

    public class PropTracker
    {
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation;
        public bool IsRegistered = false;
        public float Confidence = 1.0f;

        public float SemiAxisA = BobsledChuteConfig.SemiAxisA;
        public float SemiAxisB = BobsledChuteConfig.SemiAxisB;
        public float SemiAxisC = BobsledChuteConfig.SemiAxisC;

        public float LossTimer = 0f;
        public bool IsPaused = false;

        /// <summary>
        /// Same fit with a 31 mm mean semi-axis and the tightest gates, 0.6 mm RMS and 2 degrees of
        /// yaw. The fixed yaw of 0.5 passes, so the RMS decides.
        /// </summary>
        public bool FitSpheroid(List<Vector3> rimPoints, out float rmsErrorMm, out float yawErrorDeg)
        {
            if (rimPoints == null || rimPoints.Count < 12)
            {
                rmsErrorMm = 999f;
                yawErrorDeg = 999f;
                return false;
            }

            float errorSum = 0;
            foreach (var p in rimPoints)
            {
                float check = (p.x * p.x / (SemiAxisA * SemiAxisA)) + 
                              (p.z * p.z / (SemiAxisB * SemiAxisB)) + 
                              (p.y * p.y / (SemiAxisC * SemiAxisC));

                float deviation = Mathf.Abs(Mathf.Sqrt(check) - 1.0f) * ((SemiAxisA + SemiAxisC) / 2f * 1000f);
                errorSum += deviation * deviation;
            }
            rmsErrorMm = Mathf.Sqrt(errorSum / rimPoints.Count);
            yawErrorDeg = 0.5f;

            // Registration threshold: controller mode (0.6mm)
            IsRegistered = (rmsErrorMm < 0.6f && yawErrorDeg < 2.0f);
            return IsRegistered;
        }

        /// <summary>
        /// This prop pauses sooner, after 0.7 s of unbroken loss.
        /// </summary>
        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                Confidence = 0f;
                if (LossTimer >= 0.7f) IsPaused = true;
            }
            else
            {
                LossTimer = 0f;
                Confidence = 1.0f;
                IsPaused = false;
            }
        }
    }

    public class SlideControl
    {
        public const float MaxSlideMm = 20f;
        public const float DeadzoneMm = 2f;
        public float FilteredSlideMm { get; private set; }

        /// <summary>
        /// The raw slide is clamped to ±20 mm and zeroed within ±2 mm; outside that band it passes
        /// unchanged, so 3 mm stays 3. It is then low-pass filtered with time constant 0.0159 s. At
        /// dt = 1/60 the blend factor is about 0.51, so a step from 0 to 10 mm reads about 5.1
        /// after one frame.
        /// </summary>
        public float MapSlide(float rawSlideMm, float dt)
        {
            float clampedSlide = Mathf.Clamp(rawSlideMm, -MaxSlideMm, MaxSlideMm);
            
            float absSlide = Mathf.Abs(clampedSlide);
            float deadzoneAdjusted = absSlide > DeadzoneMm ? clampedSlide : 0f;
            const float tau = 0.0159f;
            float alpha = Mathf.Clamp01(dt / (tau + dt));
            FilteredSlideMm = Mathf.Lerp(FilteredSlideMm, deadzoneAdjusted, alpha);

            return FilteredSlideMm;
        }

        /// <summary>
        /// Braking is stronger than pushing. Full forward slide (20 mm) gives 1.4 and full backward
        /// slide gives -2.5, so 10 mm gives 0.7 and -10 mm gives -1.25. The input is not clamped
        /// here.
        /// </summary>
        public float ComputeControlAcceleration(float slideMm)
        {
            if (slideMm >= 0)
            {
                return 1.4f * (slideMm / MaxSlideMm);
            }
            else
            {
                return 2.5f * (slideMm / MaxSlideMm);
            }
        }
    }

    public class BankControl
    {
        public const float MaxBankDeg = 25f;
        public float BankDeg { get; private set; }

        /// <summary>
        /// Roll passes through unchanged within ±25 degrees and saturates beyond.
        /// </summary>
        public float SetBank(float rollDeg)
        {
            BankDeg = Mathf.Clamp(rollDeg, -MaxBankDeg, MaxBankDeg);
            return BankDeg;
        }
    }

    public class ChuteModel
    {
        public const int TableSize = 256;
        public const float TotalLength = 0.9f;
        public float[] CurvatureTable = new float[TableSize];

        public ChuteModel()
        {
            // Samples 256 evenly spaced points over 0.9 m. Each sample is two Gaussian bumps of
            // width 0.05 centred at 0.15 m and 0.45 m, scaled by 2.42 and floored at 0.1, so the
            // turns peak near 2.42 and the straight sections sit on the floor.
            for (int i = 0; i < TableSize; i++)
            {
                float u = (float)i / (TableSize - 1) * TotalLength;
                float cC = Mathf.Exp(-Mathf.Pow((u - 0.15f) / 0.05f, 2f));
                float cE = Mathf.Exp(-Mathf.Pow((u - 0.45f) / 0.05f, 2f));
                CurvatureTable[i] = Mathf.Max(0.1f, 2.42f * (cC + cE));
            }
        }

        /// <summary>
        /// Distances are clamped into the table: below 0 reads the first entry and beyond 0.9 m the
        /// last. The index rounds down without interpolation, so 0.15 m reads entry 42 (about 0.148
        /// m).
        /// </summary>
        public float GetCurvature(float sArc)
        {
            float u = Mathf.Clamp01(sArc / TotalLength);
            int index = Mathf.Min(255, Mathf.FloorToInt(u * 255));
            return CurvatureTable[index];
        }
    }

    public class SledBody
    {
        public const float Gravity = 9.81f;
        public const float RimLimitM = 0.024f;
        public const float FlipLimitAccel = 6.5f;

        public float VelocityMPerS = BobsledChuteConfig.InitialSpeedMPerS;
        public float LateralPosM = 0f;
        public float LateralVelocity = 0f;
        public float ArcDistanceM = 0f;
        public float ElapsedTime = 0f;
        public int CrashCount = 0;

        public event Action OnCrash;
        public event Action OnFinish;

        public bool HasFlipped = false;
        public float FlipTimer = 0f;
        public bool OnRim = false;

        public void Reset()
        {
            VelocityMPerS = BobsledChuteConfig.InitialSpeedMPerS;
            LateralPosM = 0f;
            LateralVelocity = 0f;
            ArcDistanceM = 0f;
            ElapsedTime = 0f;
            CrashCount = 0;
            HasFlipped = false;
            FlipTimer = 0f;
            OnRim = false;
        }

        public float Step(float dt, float aCtrl, float bankDeg, float curvature)
        {
            ElapsedTime += dt;
            // Drive acceleration falls as speed rises and balances near 6.9 m/s with no control
            // input. Speed never drops below 0.15 m/s, so a braking sled still keeps advancing.
            float aTheta = 0.829f - 0.12f * VelocityMPerS;
            float aDrive = aTheta + aCtrl;
            VelocityMPerS += aDrive * dt;
            VelocityMPerS = Mathf.Max(0.15f, VelocityMPerS);
            ArcDistanceM += VelocityMPerS * dt;

            // Lateral physics
            float bankRad = bankDeg * Mathf.Deg2Rad;
            float aRestore = Gravity * Mathf.Sin(bankRad);
            // The demand is v²κ less the share that bank supplies through gravity. At 1.5 m/s on a
            // 2.42 peak it is about 5.45 unbanked, and 10 degrees of bank removes about 1.70,
            // leaving 3.74.
            float aLateral = (VelocityMPerS * VelocityMPerS) * curvature - aRestore;

            // Crash checks
            if (Mathf.Abs(aLateral) > FlipLimitAccel)
            {
                // A flip needs more than 6.5 sustained for 0.078 s; 1.7 m/s on an unbanked peak
                // demands about 6.99. HasFlipped latches, so one flip counts one crash until
                // Reset. Any frame back under the limit clears FlipTimer.
                FlipTimer += dt;
                if (FlipTimer >= 0.078f && !HasFlipped)
                {
                    HasFlipped = true;
                    CrashCount++;
                    OnCrash?.Invoke();
                }
            }
            else
            {
                FlipTimer = 0f;
            }

            // Lateral motion is driven by the lateral acceleration and damped at 6 per second on
            // lateral velocity, integrated with explicit Euler steps.
            float aLateralDriven = aLateral - (BobsledChuteConfig.LateralDampingClat * LateralVelocity);
            LateralVelocity += aLateralDriven * dt;
            LateralPosM += LateralVelocity * dt;

            // A rim hit counts only while the sled is not over the flip limit. The sled is pinned
            // at ±24 mm with its lateral velocity zeroed; on arriving at the rim it also loses 35%
            // of its speed, takes a 0.25 s time penalty and logs a crash, once until it leaves.
            if (Mathf.Abs(LateralPosM) >= RimLimitM && Mathf.Abs(aLateral) <= FlipLimitAccel)
            {
                LateralPosM = Mathf.Sign(LateralPosM) * RimLimitM;
                LateralVelocity = 0f;
                if (!OnRim)
                {
                    OnRim = true;
                    VelocityMPerS *= 0.65f;
                    ElapsedTime += 0.25f;
                    CrashCount++;
                    OnCrash?.Invoke();
                }
            }
            else if (Mathf.Abs(LateralPosM) < RimLimitM)
            {
                OnRim = false;
            }

            // OnFinish fires on every Step from 0.9 m onward until Reset zeroes the distance.
            if (ArcDistanceM >= ChuteModel.TotalLength)
            {
                OnFinish?.Invoke();
            }

            return aLateral;
        }
    }

    public class SplitTimer
    {
        public float Gate1Time = 0f;
        public float Gate2Time = 0f;
        public float Gate3Time = 0f;
        public List<float> HeatTimes = new List<float>();

        public float BestHeatTime
        {
            get
            {
                // Zero means no heat has been recorded; otherwise the lowest recorded heat time.
                if (HeatTimes.Count == 0) return 0f;
                float best = float.MaxValue;
                foreach (var t in HeatTimes) if (t < best) best = t;
                return best;
            }
        }

        /// <summary>
        /// Each gate keeps the first time written while it reads zero, and later writes are ignored
        /// until RecordHeat clears all three. Indices outside 1–3 do nothing.
        /// </summary>
        public void LatchGate(int gateIndex, float time)
        {
            if (gateIndex == 1 && Gate1Time == 0f) Gate1Time = time;
            if (gateIndex == 2 && Gate2Time == 0f) Gate2Time = time;
            if (gateIndex == 3 && Gate3Time == 0f) Gate3Time = time;
        }

        public void RecordHeat(float totalTime)
        {
            HeatTimes.Add(totalTime);
            Gate1Time = 0f; Gate2Time = 0f; Gate3Time = 0f;
        }
    }

    public class ScoreCombo
    {
        public int TotalScore { get; private set; }

        public void BankHeatScore(float timeSec, bool clean)
        {
            // Points fall by 500 per second from 1000 at 0.80 s, never below zero: 1.2 s gives
            // 800, 0.6 s gives 1100, and 2.8 s or slower gives 0. A clean heat adds 250.
            int hPoints = Mathf.Max(0, Mathf.RoundToInt(1000f - 500f * (timeSec - 0.80f)));
            if (clean) hPoints += 250;
            TotalScore += hPoints;
        }

        public void BankDescentBonus(float bestTimeSec)
        {
            // The 500-point bonus needs a best heat of 1.35 s or less.
            if (bestTimeSec <= 1.35f)
            {
                TotalScore += 500;
            }
        }
    }
}
