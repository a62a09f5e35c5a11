/*
 * Runs the carapace shield over waves of volleys. The prop is registered with the config's rim
 * semi-axis, the wrist's rest pose is taken during calibration, and each frame the aim is
 * the prop's convex face normal turned further by the wrist's turn since then. In INBOUND each
 * volley is announced, fires from one of three fan targets after a telegraph and is resolved
 * against the aim: reflected off the face (scoring when it heads back within the target cone of a
 * fan target), scattered off the rim, or, when the face is turned away or locked out, a torso hit.
 * Every deflection heats the shield; a full shield locks out and vents. The wave state machine
 * takes the volley count and the torso hits through waves to results or game over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.ScarabBuckler
{
    public class BucklerRig : MonoBehaviour
    {
        /// <summary>A fan target hit is the only volley that scores.</summary>
        public const int FanTargetScore = 100;

        public Transform bucklerTransform;
        public Transform wristTransform;
        public Transform bucklerRimTransform;

        public PropTracker Tracker;
        public WristAim Aim;
        public VolleyDirector Volleys;
        public HeatSink Heat;
        public WaveStateMachine StateMachine;
        public FeedbackRouter Feedback;

        public int Score;
        public int Deflections;
        public int TargetHits;
        public int TorsoHits;

        public WaveState State => StateMachine.CurrentState;

        private void Awake()
        {
            Tracker = new PropTracker();
            Aim = new WristAim();
            Volleys = new VolleyDirector();
            Heat = new HeatSink();
            StateMachine = new WaveStateMachine();
            Feedback = new FeedbackRouter();
            StateMachine.OnStateChanged += OnStateChanged;
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // The shield cools in every state, so a lockout always ends in a vent.
            if (Heat.Step(dt)) Feedback.Emit(BucklerEvent.HeatVented);

            WaveState state = StateMachine.CurrentState;
            if (state == WaveState.PRESENT && bucklerTransform != null && !Tracker.IsRegistered)
            {
                Tracker.IsRegistered = true;
                Feedback.Emit(BucklerEvent.PropRegistered);
            }
            // The last calibration frame's wrist pose is the rest the aim is measured from.
            if (state == WaveState.CALIBRATE && wristTransform != null) Aim.Calibrate(wristTransform.rotation);
            if (wristTransform != null) Aim.Step(wristTransform.rotation);

            if (state == WaveState.INBOUND && bucklerTransform != null)
            {
                bool fired = Volleys.Step(dt, out bool announced);
                if (announced) Feedback.Emit(BucklerEvent.BeamTelegraph);
                if (fired) ResolveVolley();
            }

            StateMachine.Step(dt, Tracker.IsRegistered, Volleys.WaveDone, TorsoHits);

            // The rim shows the aim: the prop's pose turned further by the wrist.
            if (bucklerRimTransform != null && bucklerTransform != null)
            {
                bucklerRimTransform.rotation = Aim.Offset * bucklerTransform.rotation;
            }
        }

        private void ResolveVolley()
        {
            Feedback.Emit(BucklerEvent.NovaFired);
            // Fan targets stand in the board's frame: the prop's parent is the board root.
            Quaternion board = bucklerTransform.parent != null ? bucklerTransform.parent.rotation : Quaternion.identity;
            Vector3 incoming = -(board * CarapaceFace.FanTarget(Volleys.SourceIndex));
            BucklerEvent hit = Heat.Locked
                ? BucklerEvent.TorsoDamage
                : CarapaceFace.Resolve(incoming, Aim.Offset * bucklerTransform.up, board, Tracker.RimTiltDeg);

            if (hit == BucklerEvent.FanTargetHit)
            {
                Feedback.Emit(BucklerEvent.BeamDeflected);
                TargetHits++;
                Score += FanTargetScore;
            }
            Feedback.Emit(hit);
            if (hit == BucklerEvent.TorsoDamage)
            {
                TorsoHits++;
                return;
            }
            Deflections++;
            if (Heat.AddDeflection()) Feedback.Emit(BucklerEvent.OverheatLockout);
        }

        private void OnStateChanged(WaveState state)
        {
            if (state == WaveState.INBOUND) Volleys.BeginWave();
            else if (state == WaveState.WAVE_END) Feedback.Emit(BucklerEvent.WaveCleared);
            else if (state == WaveState.GAME_OVER) Feedback.Emit(BucklerEvent.GameOver);
        }
    }

    public class PropTracker
    {
        public float SemiAxisA = ScarabBucklerConfig.SemiAxisA;
        public bool IsRegistered;

        /// <summary>
        /// On a convex face of curvature radius RpCurvatureMm the normals tilt asin(r / Rp) at
        /// radius r, so at the 45 mm rim they reach about 48.6 degrees from the axis.
        /// </summary>
        public float RimTiltDeg => Mathf.Asin(SemiAxisA * 1000f / ScarabBucklerConfig.RpCurvatureMm) * Mathf.Rad2Deg;
    }

    public class WristAim
    {
        public Quaternion Rest = Quaternion.identity;
        public Quaternion Offset = Quaternion.identity;

        public void Calibrate(Quaternion wrist)
        {
            Rest = wrist;
        }

        /// <summary>
        /// The wrist's turn from rest is ignored within the 1.5 degree deadzone and passes
        /// unchanged beyond it, scaled by WristGain: a 10 degree turn aims 28 degrees further
        /// about the same axis.
        /// </summary>
        public Quaternion Step(Quaternion wrist)
        {
            (wrist * Quaternion.Inverse(Rest)).ToAngleAxis(out float angle, out Vector3 axis);
            if (angle > 180f) angle -= 360f;
            Offset = Mathf.Abs(angle) <= ScarabBucklerConfig.DeadzoneDeg
                ? Quaternion.identity
                : Quaternion.AngleAxis(angle * ScarabBucklerConfig.WristGain, axis);
            return Offset;
        }
    }

    public static class CarapaceFace
    {
        public const int FanTargetCount = 3;
        public const float FanSpreadDeg = 30f;
        public const float FanElevationDeg = 30f;

        /// <summary>
        /// Board-frame direction to fan target i: spread 30 degrees apart in yaw about the far side
        /// (+Z, away from the player) and raised 30 degrees.
        /// </summary>
        public static Vector3 FanTarget(int i)
        {
            return Quaternion.Euler(-FanElevationDeg, (i - (FanTargetCount - 1) * 0.5f) * FanSpreadDeg, 0f) * Vector3.forward;
        }

        /// <summary>
        /// A face turned 90 degrees or more from the volley does not meet it. One coming in further
        /// off the axis than the face's normals reach meets the rim and scatters. Otherwise it is
        /// reflected about the aim and scores when it leaves within half the 3 degree full target
        /// cone of any fan target.
        /// </summary>
        public static BucklerEvent Resolve(Vector3 incoming, Vector3 aim, Quaternion board, float rimTiltDeg)
        {
            float incidence = Vector3.Angle(-incoming, aim);
            if (incidence >= 90f) return BucklerEvent.TorsoDamage;
            if (incidence > rimTiltDeg) return BucklerEvent.RimScatter;

            Vector3 reflected = incoming - 2f * Vector3.Dot(incoming, aim) * aim;
            for (int i = 0; i < FanTargetCount; i++)
            {
                if (Vector3.Angle(reflected, board * FanTarget(i)) <= ScarabBucklerConfig.TargetConeDeg * 0.5f)
                    return BucklerEvent.FanTargetHit;
            }
            return BucklerEvent.BeamDeflected;
        }
    }

    public class VolleyDirector
    {
        public const int VolleysPerWave = 5;
        public const float TelegraphSec = 1f;

        public int Fired { get; private set; }
        public int SourceIndex { get; private set; }
        public bool Announced { get; private set; }
        public float Timer { get; private set; }

        public bool WaveDone => Fired >= VolleysPerWave;

        public void BeginWave()
        {
            Fired = 0;
            Announced = false;
        }

        /// <summary>
        /// Announces a volley from the next fan target in turn when none is pending and fires it
        /// TelegraphSec later; the next is announced on the following step.
        /// </summary>
        public bool Step(float dt, out bool announced)
        {
            announced = false;
            if (WaveDone) return false;
            if (!Announced)
            {
                Announced = announced = true;
                Timer = 0f;
                SourceIndex = Fired % CarapaceFace.FanTargetCount;
                return false;
            }
            Timer += dt;
            if (Timer < TelegraphSec) return false;
            Announced = false;
            Fired++;
            return true;
        }
    }

    public class HeatSink
    {
        public const float HeatPerDeflection = 5f;
        /// <summary>The lockout vents a full shield: 2.5 s at 10 per second removes 25.</summary>
        public const float HeatLimit = ScarabBucklerConfig.OverheatLockoutSec * ScarabBucklerConfig.HeatCoolingRate;

        public float Heat;
        public float LockTimer;
        public int Lockouts;

        public bool Locked => LockTimer > 0f;

        /// <summary>Returns true when this deflection fills the shield and locks it out.</summary>
        public bool AddDeflection()
        {
            Heat += HeatPerDeflection;
            if (Heat < HeatLimit) return false;
            LockTimer = ScarabBucklerConfig.OverheatLockoutSec;
            Lockouts++;
            return true;
        }

        /// <summary>Cools only while locked out; returns true on the step the lockout ends.</summary>
        public bool Step(float dt)
        {
            if (!Locked) return false;
            Heat = Mathf.Max(0f, Heat - ScarabBucklerConfig.HeatCoolingRate * dt);
            LockTimer -= dt;
            if (Locked) return false;
            LockTimer = 0f;
            return true;
        }
    }

    public class WaveStateMachine
    {
        public const int WaveCount = 3;
        public const int TorsoLimit = 3;

        public WaveState CurrentState { get; private set; }
        public float StateTimer { get; private set; }
        public int CurrentWave { get; private set; } = 1;

        public event Action<WaveState> OnStateChanged;

        public void TransitionTo(WaveState next)
        {
            CurrentState = next;
            StateTimer = 0f;
            OnStateChanged?.Invoke(next);
        }

        /// <summary>
        /// BOOT presents at once, PRESENT waits for the registered prop, CALIBRATE takes 1 s and
        /// WAVE_INTRO 1.5 s. INBOUND ends in GAME_OVER on the third torso hit, else in WAVE_END
        /// once the wave's volleys are spent; that waits 2 s, then starts the next wave or, after
        /// wave 3, goes to RESULTS. RESULTS and GAME_OVER have no exit.
        /// </summary>
        public void Step(float dt, bool registered, bool waveDone, int torsoHits)
        {
            StateTimer += dt;

            if (CurrentState == WaveState.BOOT) TransitionTo(WaveState.PRESENT);
            else if (CurrentState == WaveState.PRESENT)
            {
                if (registered) TransitionTo(WaveState.CALIBRATE);
            }
            else if (CurrentState == WaveState.CALIBRATE)
            {
                if (StateTimer >= 1.0f) TransitionTo(WaveState.WAVE_INTRO);
            }
            else if (CurrentState == WaveState.WAVE_INTRO)
            {
                if (StateTimer >= 1.5f) TransitionTo(WaveState.INBOUND);
            }
            else if (CurrentState == WaveState.INBOUND)
            {
                if (torsoHits >= TorsoLimit) TransitionTo(WaveState.GAME_OVER);
                else if (waveDone) TransitionTo(WaveState.WAVE_END);
            }
            else if (CurrentState == WaveState.WAVE_END)
            {
                if (StateTimer >= 2.0f)
                {
                    if (CurrentWave >= WaveCount)
                    {
                        TransitionTo(WaveState.RESULTS);
                    }
                    else
                    {
                        CurrentWave++;
                        TransitionTo(WaveState.WAVE_INTRO);
                    }
                }
            }
        }
    }

    public class FeedbackRouter
    {
        public List<BucklerEvent> Events { get; } = new List<BucklerEvent>();

        public void Emit(BucklerEvent evt)
        {
            Events.Add(evt);
        }
    }
}
