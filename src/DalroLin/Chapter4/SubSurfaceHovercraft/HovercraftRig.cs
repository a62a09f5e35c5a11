/*
 * Runs the hovercraft minigame over five channels, each a timed run gated by a state machine. The
 * rig starts the first run and seeds each channel's hazards, putting the craft back at its start
 * on each intro. Each frame HovercraftRig steps the state machine with the previous frame's craft x
 * and hull, then, during a run, takes the craft prop's offset from its rest spot as the drive's
 * thrust and the fingertip's touches on its body as ContactBus input: a touch on the left half
 * clicks left (a harpoon along the heading), on the right half right (a sonar ping), and the
 * fingertip sliding down or up on the body scrolls the depth band. It then steps drive, sonar,
 * harpoons, their hits, hazards and combo. The sonar's band index gates mine collisions in
 * HazardDirector.Step. HarpoonSystem.CheckHit likewise compares a harpoon's band with its
 * target's; a matched hit deals 34 and scores through the combo. ContactBus turns accumulated
 * scroll travel into ±1 depth steps and raises click events for subscribers. Harpoons fly with
 * exponentially decaying speed and die after 420 ms. FeedbackRouter records the events.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalroLin.Chapter4.SubSurfaceHovercraft
{
    // ChannelStateMachine FSM.
    public class ChannelStateMachine
    {
        public ChannelState CurrentState { get; private set; } = ChannelState.TITLE;
        public int CurrentChannel { get; private set; } = 1;
        public float StateTimer { get; private set; }
        /// <summary>
        /// Time budget for one channel's run, restored by StartRun.
        /// </summary>
        public float ChannelClock { get; private set; } = SubSurfaceHovercraftConfig.ChannelDurationSec;

        public event System.Action<ChannelState> OnStateChanged;

        /// <summary>
        /// Always resets StateTimer and raises OnStateChanged, even when newState equals the
        /// current state.
        /// </summary>
        public void TransitionTo(ChannelState newState)
        {
            CurrentState = newState;
            StateTimer = 0f;
            OnStateChanged?.Invoke(newState);
        }

        public void StartRun()
        {
            ChannelClock = SubSurfaceHovercraftConfig.ChannelDurationSec;
            TransitionTo(ChannelState.RUN);
        }

        /// <summary>
        /// Only RUN, CHANNEL_END and CHANNEL_INTRO advance here. TITLE, GAME_OVER and RESULTS wait
        /// for an outside TransitionTo or StartRun. The cycle is RUN, then CHANNEL_END for 2 s,
        /// then CHANNEL_INTRO for 2.5 s, then RUN again.
        /// </summary>
        public void Step(float dt, float craftX, int hull)
        {
            StateTimer += dt;
            if (CurrentState == ChannelState.RUN)
            {
                ChannelClock -= dt;
                // Hull loss is checked before reaching x ≥ 0.90 and before clock expiry, so a
                // destroyed craft never counts as finishing.
                if (hull <= 0)
                {
                    TransitionTo(ChannelState.GAME_OVER);
                    return;
                }
                if (craftX >= 0.90f)
                {
                    TransitionTo(ChannelState.CHANNEL_END);
                    return;
                }
                if (ChannelClock <= 0f)
                {
                    TransitionTo(ChannelState.CHANNEL_END);
                    return;
                }
            }
            else if (CurrentState == ChannelState.CHANNEL_END)
            {
                if (StateTimer >= 2.0f)
                {
                    // After channel 5 ends, the game goes to RESULTS instead of a sixth intro.
                    if (CurrentChannel >= 5)
                    {
                        TransitionTo(ChannelState.RESULTS);
                    }
                    else
                    {
                        CurrentChannel++;
                        TransitionTo(ChannelState.CHANNEL_INTRO);
                    }
                }
            }
            else if (CurrentState == ChannelState.CHANNEL_INTRO)
            {
                if (StateTimer >= 2.5f)
                {
                    StartRun();
                }
            }
        }
    }

    // ContactBus (scroll accumulation & click events).
    public class ContactBus
    {
        public const float EnterDistanceMm = 5f;
        public const float ExitDistanceMm = 8f;
        public const float DebounceTimeSec = 0.03f;

        private float _scrollAccumulatorMm = 0f;
        /// <summary>
        /// Negative means no scroll step has been emitted yet, which disables the 40 ms lockout.
        /// </summary>
        private float _lastScrollTime = -1f;
        private float _lastClickTime = -1f;

        public event System.Action<int> OnDepthScrolled;
        public event System.Action OnLeftClicked;
        public event System.Action OnRightClicked;

        public float ScrollAccumulator => _scrollAccumulatorMm;

        /// <summary>
        /// Within 40 ms of the last emitted step, input is discarded, not accumulated. Otherwise
        /// travel accumulates until it reaches 3 mm in either direction. It then emits one step in
        /// that direction and zeroes the accumulator, dropping any surplus. So 2 mm then 1.5 mm
        /// gives +1 and the extra 0.5 mm is lost, and opposite moves cancel.
        /// </summary>
        public bool ProcessScroll(float deltaMm, float dt, float currentTime, out int depthChange)
        {
            depthChange = 0;
            if (_lastScrollTime >= 0f && (currentTime - _lastScrollTime) < 0.04f)
            {
                return false;
            }

            _scrollAccumulatorMm += deltaMm;
            if (Mathf.Abs(_scrollAccumulatorMm) >= 3.0f)
            {
                depthChange = (_scrollAccumulatorMm > 0f) ? 1 : -1;
                _scrollAccumulatorMm = 0f;
                _lastScrollTime = currentTime;
                OnDepthScrolled?.Invoke(depthChange);
                return true;
            }
            return false;
        }

        public void TriggerLeftClick()
        {
            OnLeftClicked?.Invoke();
        }

        public void TriggerRightClick()
        {
            OnRightClicked?.Invoke();
        }
    }

    // DepthSonar discrete depth band indexing & outbound ping rings.
    public class DepthSonar
    {
        public const int MinBand = 0;
        public const int MaxBand = 4;
        public const float PingIntervalSec = 1.4f;
        public const float RingExpansionSpeed = 0.50f;
        public const float MaxRingRadius = 0.22f;

        public int CurrentBand { get; private set; }
        public float PingTimer { get; private set; }
        public float RingRadius { get; private set; }
        public bool IsPingActive { get; private set; }

        public event System.Action<int> OnBandChanged;
        public event System.Action OnPingTriggered;

        /// <summary>
        /// Clamps to bands 0–4. Pushing past either end changes nothing and fires neither a ping
        /// nor the event. On a real change, the ping fires before OnBandChanged.
        /// </summary>
        public void ChangeBand(int delta)
        {
            int prev = CurrentBand;
            CurrentBand = Mathf.Clamp(CurrentBand + delta, MinBand, MaxBand);
            if (CurrentBand != prev)
            {
                TriggerPing();
                OnBandChanged?.Invoke(CurrentBand);
            }
        }

        /// <summary>
        /// Restarts both the ring and PingTimer, so a manual ping or band change postpones the next
        /// automatic ping by a full 1.4 s.
        /// </summary>
        public void TriggerPing()
        {
            IsPingActive = true;
            RingRadius = 0f;
            PingTimer = 0f;
            OnPingTriggered?.Invoke();
        }

        /// <summary>
        /// The ring grows 0.5 units/s to 0.22, taking 0.44 s, then holds at maximum as inactive. It
        /// always finishes before the next automatic ping at 1.4 s.
        /// </summary>
        public void Step(float dt)
        {
            PingTimer += dt;
            if (PingTimer >= PingIntervalSec)
            {
                TriggerPing();
            }

            if (IsPingActive)
            {
                RingRadius += RingExpansionSpeed * dt;
                if (RingRadius >= MaxRingRadius)
                {
                    RingRadius = MaxRingRadius;
                    IsPingActive = false;
                }
            }
        }
    }

    // HovercraftRig core initialization & dependency wiring.
    public class HovercraftRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform craftVisual;
        public Transform patchCenter;
        public Transform indexTipTransform;

        [Header("State")]
        public PlanarDrive Drive;
        public DepthSonar Sonar;
        public HarpoonSystem Harpoons;
        public HazardDirector Hazards;
        public ChannelStateMachine StateMachine;
        public ScoreCombo Combo;
        public FeedbackRouter Feedback;
        public PropTracker Tracker;
        public ContactBus Bus;

        // The craft's rest spot on the board, the fingertip's last height (m) and whether it
        // touches the body.
        private Vector3 _home;
        private float _lastTipY;
        private bool _touching;

        /// <summary>
        /// Creates every model here, so Update never sees them unset.
        /// </summary>
        private void Awake()
        {
            Drive = new PlanarDrive();
            Sonar = new DepthSonar();
            Harpoons = new HarpoonSystem();
            Hazards = new HazardDirector();
            StateMachine = new ChannelStateMachine();
            Combo = new ScoreCombo();
            Feedback = new FeedbackRouter();
            Tracker = new PropTracker();
            Bus = new ContactBus();
        }

        /// <summary>
        /// Wires the models' events, then leaves TITLE for the first channel's run.
        /// </summary>
        private void Start()
        {
            if (craftVisual != null) _home = craftVisual.localPosition;
            if (indexTipTransform != null) _lastTipY = indexTipTransform.position.y;
            Bus.OnDepthScrolled += Sonar.ChangeBand;
            Bus.OnLeftClicked += () => Harpoons.Fire(Drive.VirtualPosition, Drive.Heading, Sonar.CurrentBand);
            Bus.OnRightClicked += Sonar.TriggerPing;
            Sonar.OnBandChanged += band => Feedback.Emit(HovercraftEvent.DepthChanged);
            Harpoons.OnHarpoonFired += () => Feedback.Emit(HovercraftEvent.HarpoonFired);
            Harpoons.OnHazardHit += (matched, points) =>
            {
                if (matched) Combo.RegisterHit(points); else Combo.Break();
                Feedback.Emit(matched ? HovercraftEvent.HazardHit : HovercraftEvent.DepthMismatchThud);
            };
            Hazards.OnHullDamaged += hull => { Combo.Break(); Feedback.Emit(HovercraftEvent.HullDamage); };
            Hazards.OnGameOver += () => Feedback.Emit(HovercraftEvent.GameOver);
            StateMachine.OnStateChanged += state =>
            {
                if (state == ChannelState.CHANNEL_END) Feedback.Emit(HovercraftEvent.ChannelCleared);
                if (state != ChannelState.CHANNEL_INTRO) return;
                Drive.Reset();
                Hazards.SeedChannel(StateMachine.CurrentChannel);
            };
            Hazards.SeedChannel(StateMachine.CurrentChannel);
            StateMachine.StartRun();
        }

        /// <summary>
        /// The state machine runs first, so it reads craft x and hull from the previous frame.
        /// Hazards read the band after the sonar's step.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            StateMachine.Step(dt, Drive.VirtualPosition.x, Hazards.HullIntegrity);
            Vector3 thrust = Vector3.zero;
            if (craftVisual != null)
            {
                Tracker.SetPose(craftVisual.position, craftVisual.rotation);
                if (StateMachine.CurrentState == ChannelState.RUN)
                {
                    thrust = craftVisual.localPosition - _home;
                    Touch(dt);
                }
            }
            Drive.Step(thrust, dt);
            Sonar.Step(dt);
            Harpoons.Step(dt);
            for (int i = 0; i < Harpoons.ActiveHarpoons.Count; i++)
            {
                Harpoon h = Harpoons.ActiveHarpoons[i];
                foreach (var hz in Hazards.Hazards)
                {
                    if (!h.IsAlive) break;
                    if (hz.IsAlive && Harpoons.CheckHit(h, hz.Position, hz.DepthBand, hz.Radius, out _)) hz.TakeDamage(34);
                }
            }
            Hazards.Step(dt, Drive.VirtualPosition, Sonar.CurrentBand);
            Combo.Step(dt);
        }

        /// <summary>
        /// The fingertip's gap to the body along the line from its centre, with the 5 mm enter and
        /// 8 mm exit of ContactBus; each new touch clicks the half it lands on, and a touching
        /// fingertip moving down scrolls deeper.
        /// </summary>
        private void Touch(float dt)
        {
            if (indexTipTransform == null) return;
            Vector3 local = craftVisual.InverseTransformPoint(indexTipTransform.position);
            float gapMm = (Vector3.Scale(local, craftVisual.lossyScale).magnitude
                - Vector3.Scale(local.normalized * 0.5f, craftVisual.lossyScale).magnitude) * 1000f;
            if (!_touching && gapMm <= ContactBus.EnterDistanceMm)
            {
                _touching = true;
                if (local.x < 0f) Bus.TriggerLeftClick(); else Bus.TriggerRightClick();
            }
            else if (_touching && gapMm > ContactBus.ExitDistanceMm)
            {
                _touching = false;
            }
            float tipY = indexTipTransform.position.y;
            if (_touching) Bus.ProcessScroll((_lastTipY - tipY) * 1000f, dt, Time.time, out _);
            _lastTipY = tipY;
        }
    }

    // FeedbackRouter event history.
    public class FeedbackRouter
    {
        /// <summary>
        /// Append-only until Clear is called.
        /// </summary>
        public List<HovercraftEvent> EventHistory { get; } = new List<HovercraftEvent>();

        public void Emit(HovercraftEvent evt)
        {
            EventHistory.Add(evt);
        }

        public void Clear() => EventHistory.Clear();
    }

    // Harpoon projectile with exponentially decaying speed.
    public class Harpoon
    {
        public Vector3 Origin;
        public Vector3 Direction;
        public float Lifetime;
        public float Elapsed;
        public int DepthBand;
        public bool IsAlive;
        public float DistanceTraveled;

        /// <summary>
        /// V0 is the launch speed, Lambda the per-second decay rate, and the lifetime is 0.42 s.
        /// </summary>
        public const float V0 = 0.8f;
        public const float Lambda = SubSurfaceHovercraftConfig.HarpoonDragDecay;
        public const float MaxLifetime = SubSurfaceHovercraftConfig.HarpoonLifeSec;

        public Harpoon(Vector3 origin, Vector3 direction, int depthBand)
        {
            Origin = origin;
            Direction = direction.normalized;
            DepthBand = depthBand;
            Lifetime = MaxLifetime;
            Elapsed = 0f;
            IsAlive = true;
            DistanceTraveled = 0f;
        }

        /// <summary>
        /// Closed-form displacement (V0/Lambda)(1 − e^(−Lambda·t)), the integral of speed
        /// V0·e^(−Lambda·t), so position does not depend on frame size. At t = 0.42 s it is about 2
        /// × (1 − 0.845) ≈ 0.31 units; the limit is 2.
        /// </summary>
        public Vector3 CurrentPosition
        {
            get
            {
                float disp = (V0 / Lambda) * (1f - Mathf.Exp(-Lambda * Elapsed));
                return Origin + Direction * disp;
            }
        }

        /// <summary>
        /// DistanceTraveled uses the same formula. The harpoon dies on the first step where Elapsed
        /// reaches its lifetime, and Elapsed may overshoot by part of a frame.
        /// </summary>
        public void Step(float dt)
        {
            if (!IsAlive) return;
            Elapsed += dt;
            DistanceTraveled = (V0 / Lambda) * (1f - Mathf.Exp(-Lambda * Elapsed));
            if (Elapsed >= Lifetime)
            {
                IsAlive = false;
            }
        }
    }

    // HarpoonSystem proximity hit evaluation.
    public class HarpoonSystem
    {
        public List<Harpoon> ActiveHarpoons { get; } = new List<Harpoon>();
        public int TotalHits { get; private set; }
        public int TotalMisses { get; private set; }

        public event System.Action<bool, int> OnHazardHit;
        public event System.Action OnHarpoonFired;

        public Harpoon Fire(Vector3 origin, Vector3 direction, int currentBand)
        {
            Harpoon h = new Harpoon(origin, direction, currentBand);
            ActiveHarpoons.Add(h);
            OnHarpoonFired?.Invoke();
            return h;
        }

        /// <summary>
        /// Iterates backward so RemoveAt does not shift the next harpoon past the loop index.
        /// </summary>
        public void Step(float dt)
        {
            for (int i = ActiveHarpoons.Count - 1; i >= 0; i--)
            {
                Harpoon h = ActiveHarpoons[i];
                h.Step(dt);
                if (!h.IsAlive)
                {
                    ActiveHarpoons.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Contact radius is the target's radius plus 4 mm, so a seeded mine (0.009) is struck
        /// within 0.013 units. Any contact consumes the harpoon. Only a matching band counts in
        /// TotalHits and raises (true, 34). A wrong band raises (false, 0) and returns false.
        /// TotalMisses changes only through RecordMiss.
        /// </summary>
        public bool CheckHit(Harpoon harpoon, Vector3 targetPos, int targetBand, float targetRadius, out bool bandMatched)
        {
            bandMatched = (harpoon.DepthBand == targetBand);
            if (Vector3.Distance(harpoon.CurrentPosition, targetPos) <= (0.004f + targetRadius))
            {
                harpoon.IsAlive = false;
                if (bandMatched)
                {
                    TotalHits++;
                    OnHazardHit?.Invoke(true, 34);
                    return true;
                }
                else
                {
                    OnHazardHit?.Invoke(false, 0);
                    return false;
                }
            }
            return false;
        }

        public void RecordMiss() => TotalMisses++;
    }

    // HazardEntity unified enemy data structure.
    public class HazardEntity
    {
        public HazardKind Kind;
        public Vector3 Position;
        public Vector3 Velocity;
        public int DepthBand;
        public float Radius;
        public int Health;
        public bool IsAlive;

        public HazardEntity(HazardKind kind, Vector3 pos, int band, float radius, int hp)
        {
            Kind = kind;
            Position = pos;
            DepthBand = band;
            Radius = radius;
            Health = hp;
            IsAlive = true;
            Velocity = Vector3.zero;
        }

        /// <summary>
        /// Returns true when this damage leaves Health at or below zero. With SeedChannel's values,
        /// 34 damage destroys a mine (Health 34) at once and leaves an eel (68) at 34.
        /// </summary>
        public bool TakeDamage(int dmg)
        {
            Health -= dmg;
            if (Health <= 0)
            {
                IsAlive = false;
                return true;
            }
            return false;
        }
    }

    // HazardDirector entity lifecycle & collisions simulation.
    public class HazardDirector
    {
        public List<HazardEntity> Hazards { get; } = new List<HazardEntity>();
        public int HullIntegrity { get; private set; } = 100;

        public bool IsGameOver => HullIntegrity <= 0;

        public event System.Action<int> OnHullDamaged;
        public event System.Action OnGameOver;
        public event System.Action<HazardEntity> OnHazardDestroyed;

        /// <summary>
        /// Calls Reset, so hull starts at 100 with no hazards.
        /// </summary>
        public HazardDirector()
        {
            Reset();
        }

        public void Reset()
        {
            Hazards.Clear();
            HullIntegrity = 100;
        }

        /// <summary>
        /// Replaces the hazards but keeps HullIntegrity, so damage carries across channels. It
        /// places four band-0 mines every 0.15 along x from 0.15 to 0.60, plus one eel in each band
        /// 1–4.
        /// </summary>
        public void SeedChannel(int channelIndex)
        {
            Hazards.Clear();
            Hazards.Add(new HazardEntity(HazardKind.Mine, new Vector3(0.15f, 0f, 0f), 0, 0.009f, 34));
            Hazards.Add(new HazardEntity(HazardKind.Mine, new Vector3(0.30f, 0f, 0f), 0, 0.009f, 34));
            Hazards.Add(new HazardEntity(HazardKind.Mine, new Vector3(0.45f, 0f, 0f), 0, 0.009f, 34));
            Hazards.Add(new HazardEntity(HazardKind.Mine, new Vector3(0.60f, 0f, 0f), 0, 0.009f, 34));
            Hazards.Add(new HazardEntity(HazardKind.Eel, new Vector3(0.20f, 0f, 0.05f), 1, 0.008f, 68));
            Hazards.Add(new HazardEntity(HazardKind.Eel, new Vector3(0.40f, 0f, -0.05f), 2, 0.008f, 68));
            Hazards.Add(new HazardEntity(HazardKind.Eel, new Vector3(0.55f, 0f, 0.02f), 3, 0.008f, 68));
            Hazards.Add(new HazardEntity(HazardKind.Eel, new Vector3(0.70f, 0f, -0.02f), 4, 0.008f, 68));
        }

        /// <summary>
        /// Each hit costs 25 hull, so four hits go 100, 75, 50, 25, 0 and trigger game over.
        /// OnHullDamaged receives the new value before OnGameOver fires. Further calls are ignored
        /// once the game is over.
        /// </summary>
        public void ApplyMineDamage()
        {
            if (IsGameOver) return;
            HullIntegrity -= 25;
            OnHullDamaged?.Invoke(HullIntegrity);
            if (HullIntegrity <= 0)
            {
                HullIntegrity = 0;
                OnGameOver?.Invoke();
            }
        }

        /// <summary>
        /// Only mines in the craft's current band can collide, so the seeded mines hit only in band
        /// 0. Contact needs distance under radius + 0.015 (0.024 for seeded mines), so a craft at x
        /// 0.13 touches the mine at 0.15. The mine is consumed, so each one damages the hull once.
        /// </summary>
        public void Step(float dt, Vector3 craftPos, int craftBand)
        {
            foreach (var h in Hazards)
            {
                if (!h.IsAlive) continue;
                if (h.Kind == HazardKind.Mine && h.DepthBand == craftBand)
                {
                    if (Vector3.Distance(craftPos, h.Position) < (h.Radius + 0.015f))
                    {
                        h.IsAlive = false;
                        ApplyMineDamage();
                    }
                }
            }
        }
    }

    // PlanarDrive: thrust input moves the craft on the channel plane, against skirt drag.
    public class PlanarDrive
    {
        public Vector3 Velocity { get; private set; }
        public Vector3 VirtualPosition { get; private set; }
        /// <summary>
        /// Follows the direction of travel and keeps its last value at rest, so it is never zero.
        /// </summary>
        public Vector3 Heading { get; private set; } = Vector3.forward;

        /// <summary>
        /// Input is a planar thrust scaled by MotionGain; SkirtDragCoeff decays the velocity
        /// exponentially, so a released craft glides to a stop.
        /// </summary>
        public void Step(Vector3 input, float dt)
        {
            input.y = 0f;
            Velocity = (Velocity + input * SubSurfaceHovercraftConfig.MotionGain * dt)
                       * Mathf.Exp(-SubSurfaceHovercraftConfig.SkirtDragCoeff * dt);
            VirtualPosition += Velocity * dt;
            if (Velocity.sqrMagnitude > 1e-8f) Heading = Velocity.normalized;
        }

        /// <summary>Puts the craft back at rest at the channel's start; the heading stays.</summary>
        public void Reset()
        {
            Velocity = Vector3.zero;
            VirtualPosition = Vector3.zero;
        }
    }

    // ScoreCombo: points with a combo that lapses when no hit follows within the window.
    public class ScoreCombo
    {
        public const float ComboWindowSec = 2.5f;

        public int TotalScore { get; private set; }
        public int ComboCount { get; private set; }
        public float ComboTimer { get; private set; }

        /// <summary>
        /// A hit within the window of the last one extends the combo; each scores its points times
        /// the combo count, so three quick 34-point hits score 34, 68 and 102.
        /// </summary>
        public void RegisterHit(int points)
        {
            ComboCount = ComboTimer > 0f ? ComboCount + 1 : 1;
            ComboTimer = ComboWindowSec;
            TotalScore += points * ComboCount;
        }

        public void Break()
        {
            ComboCount = 0;
            ComboTimer = 0f;
        }

        public void Step(float dt)
        {
            if (ComboTimer <= 0f) return;
            ComboTimer -= dt;
            if (ComboTimer <= 0f)
            {
                ComboTimer = 0f;
                ComboCount = 0;
            }
        }
    }

    // PropTracker: the registered pose of the hovercraft prop.
    public class PropTracker
    {
        public bool IsRegistered { get; private set; }
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;

        public void SetPose(Vector3 pos, Quaternion rot)
        {
            Position = pos;
            Rotation = rot;
            IsRegistered = true;
        }
    }
}
