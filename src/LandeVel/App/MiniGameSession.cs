/*
 * Runs a single round frame by frame. Setup stores the scene pieces, fixes the target and time
 * from the difficulty, and spawns any objective markers. Update then counts time down, derives
 * shared prop and hand signals, sends an escaped prop home, and dispatches to one Evaluate method
 * per objective. Objectives raise the score only through Award, a per-second rate, or Bonus, a
 * one-off amount; both are scaled by a combo built from accumulated good time. Penalize and
 * IntegrateIntegrity wear down that combo and a 0 to 100 meter. Win and Lose freeze play until a
 * select input calls Restart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Runs one mini game: pose/hand/prop evaluation, scoring, UI, win/lose, restart.
    /// Objectives use hand tracking, controller poses and the grabbable prop.
    /// </summary>
    [DefaultExecutionOrder(60)]
    public sealed class MiniGameSession : MonoBehaviour
    {
        /// <summary>
        /// Game, Built and Input are assigned by Setup, which must run before the first Update,
        /// because Update and the evaluators read Built and Game directly.
        /// </summary>
        public GameDefinition Game;
        public BuiltMiniGame Built;
        public HandInputService Input;
        /// <summary>
        /// Taken from the prop in Setup. When null, escape returns, catch holding and the
        /// end-of-round grab lock are all skipped.
        /// </summary>
        public GrabInteractable Grab;
        public MiniGameHUD Hud;

        /// <summary>
        /// False after a win or loss until Restart; while false, Update only watches for the replay
        /// input.
        /// </summary>
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsWon { get; private set; }
        public bool IsLost { get; private set; }
        /// <summary>
        /// Set only by Lose, with "TIME OUT" or "INTEGRITY LOST"; Restart leaves the last reason in
        /// place.
        /// </summary>
        public string LoseReason { get; private set; } = "";

        // Penalty and integrity state shown through the hint/status text.
        public int PenaltyCount { get; private set; }
        /// <summary>
        /// Restart resets neither PenaltyCount nor LastPenalty, so both accumulate across replays.
        /// </summary>
        public string LastPenalty { get; private set; } = "";
        /// <summary>
        /// Kept between 0 and 100 by IntegrateIntegrity; reaching 0 ends the round.
        /// </summary>
        public float Integrity { get; private set; } = 100f;

        public float Score { get; private set; }
        /// <summary>
        /// Fixed once in Setup from the difficulty; Restart keeps it.
        /// </summary>
        public float Target { get; private set; }
        public float TimeLeft { get; private set; }
        /// <summary>
        /// Seconds of successful play. Each full 10 s adds one combo step up to x3, each penalty
        /// removes 6 s, and failing objectives drain it.
        /// </summary>
        private float _positiveTime; // accumulates; drives the combo multiplier
        /// <summary>
        /// Time.time of the last Award buzz, limiting those haptics to one per 1.2 s.
        /// </summary>
        private float _lastHaptic;
        private Vector3 _homePosition;
        private Quaternion _homeRotation;

        /// <summary>
        /// Last frame's prop pose, used for rotation speed. Setup seeds it so the first delta is
        /// measured from the real starting pose.
        /// </summary>
        private Vector3 _prevPropPosition;
        private Quaternion _prevPropRotation;
        /// <summary>
        /// Smoothed degrees per second of prop rotation.
        /// </summary>
        private float _propAngularSpeed;
        private float _handSpeed;
        /// <summary>
        /// Distance from the nearer index fingertip to the prop. It stays float.MaxValue when there
        /// is no input service, which fails every hand-near test.
        /// </summary>
        private float _handNear;
        /// <summary>
        /// Set once the prop rises high and free; cleared by a catch or a miss.
        /// </summary>
        private bool _wasAirborne;
        /// <summary>
        /// Seconds left before Penalize accepts another penalty.
        /// </summary>
        private float _penaltyCooldown;
        /// <summary>
        /// Starts at -1, so the first frame always writes the combo status.
        /// </summary>
        private int _lastCombo = -1;

        private readonly List<GameObject> _dynamic = new List<GameObject>();
        /// <summary>
        /// Seconds the pointer ray has kept some target in its cone. It resets when no target is in
        /// the cone and after each lock.
        /// </summary>
        private float _aimLockTime;
        private readonly List<Transform> _targets = new List<Transform>();
        private readonly List<GameObject> _pickups = new List<GameObject>();
        private readonly List<GameObject> _incoming = new List<GameObject>();
        /// <summary>
        /// Countdown to the next incoming drone in Defend.
        /// </summary>
        private float _spawnTimer;
        private float _stirAngle;
        /// <summary>
        /// Previous frame's stir angle in radians; only meaningful once _stirAngleInit is set.
        /// </summary>
        private float _stirLastAngle;
        private bool _stirAngleInit;
        private readonly List<Transform> _checkpoints = new List<Transform>();
        /// <summary>
        /// Gates passed so far. It keeps counting past the gate total and is wrapped with modulo
        /// when indexing.
        /// </summary>
        private int _raceCheckpoint;
        private Transform _cam;

        /// <summary>
        /// Home pose is captured before anything moves, so later ReturnHome calls restore the
        /// prop's placement at Setup time.
        /// </summary>
        public void Setup(GameDefinition game, BuiltMiniGame built, HandInputService input)
        {
            Game = game;
            Built = built;
            Input = input;
            _cam = Camera.main != null ? Camera.main.transform : null;
            Grab = built.Prop != null ? built.Prop.GetComponent<GrabInteractable>() : null;
            _homePosition = built.Prop != null ? built.Prop.position : built.Root.transform.position;
            _homeRotation = built.Prop != null ? built.Prop.rotation : Quaternion.identity;
            if (Grab != null) Grab.SetHome(_homePosition, _homeRotation);

            // Difficulty is clamped to 1..3. For example, difficulty 2 gives a target of 150 and
            // 104 s, while difficulty 0 or 1 gives 125 and 92 s.
            Target = 100f + 25f * Mathf.Clamp(game.Difficulty, 1, 3);
            TimeLeft = 80f + 12f * Mathf.Clamp(game.Difficulty, 1, 3);
            Score = 0f;
            Integrity = 100f;
            IsPlaying = true;

            Hud = MiniGameHUD.Create(built.Root.transform, game.Title, built.SizeMeters, game.Accent);
            Hud.SetHint(game.Instruction);
            InitializeObjective();
            // Seeded after the objective setup so the first Update's rotation delta is zero rather
            // than a jump.
            _prevPropPosition = built.Prop != null ? built.Prop.position : _homePosition;
            _prevPropRotation = built.Prop != null ? built.Prop.rotation : _homeRotation;
            AudioDirector.Instance?.Chime();
        }

        /// <summary>
        /// Spin, Balance, Catch, Stir, Steady and Pour need no extra scene objects, so they fall
        /// through the switch.
        /// </summary>
        private void InitializeObjective()
        {
            switch (Game.Objective)
            {
                case MiniGameObjective.Aim:
                    for (var i = 0; i < 3; i++)
                    {
                        var target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        target.name = "AimTarget" + i;
                        target.transform.SetParent(Built.Root.transform, false);
                        target.transform.localScale = Vector3.one * Mathf.Max(0.02f, Built.SizeMeters * 0.10f);
                        target.GetComponent<Renderer>().material = MaterialLibrary.Glow(Game.Accent, 2.2f);
                        var targetCollider = target.GetComponent<Collider>();
                        // Markers carry no collider, so hits are judged only by distance and ray
                        // angle in code, never by physics contacts.
                        if (targetCollider != null) Destroy(targetCollider);
                        PlaceTarget(target.transform, i);
                        _targets.Add(target.transform);
                    }
                    break;
                case MiniGameObjective.Collect:
                    for (var i = 0; i < 8; i++)
                    {
                        var pickup = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        pickup.name = "Pickup" + i;
                        pickup.transform.SetParent(Built.Root.transform, false);
                        pickup.transform.localScale = Vector3.one * Mathf.Max(0.012f, Built.SizeMeters * 0.055f);
                        pickup.GetComponent<Renderer>().material = MaterialLibrary.Glow(Game.Accent, 2.4f);
                        var pickupCollider = pickup.GetComponent<Collider>();
                        if (pickupCollider != null) Destroy(pickupCollider);
                        PlacePickup(pickup, i);
                        _pickups.Add(pickup);
                    }
                    break;
                case MiniGameObjective.Defend:
                    // The first drone arrives 1.2 s into the round; after that EvaluateDefend sets
                    // the interval.
                    _spawnTimer = 1.2f;
                    break;
                case MiniGameObjective.Race:
                    for (var i = 0; i < 4; i++)
                    {
                        var gate = new GameObject("Checkpoint" + i);
                        gate.transform.SetParent(Built.Root.transform, false);
                        gate.AddComponent<MeshFilter>().sharedMesh = ProceduralMesh.Ring;
                        // Only gate 0 glows brighter, and the intensities are never changed as
                        // gates are passed.
                        gate.AddComponent<MeshRenderer>().material = MaterialLibrary.Glow(Game.Accent, i == 0 ? 2.4f : 1.1f);
                        var angle = i * 90f * Mathf.Deg2Rad;
                        // Gates sit at 0, 90, 180 and 270 degrees. For size 0.2 the radius is
                        // min(0.17, 0.20) = 0.17 m, at a height of 0.07 m.
                        var radius = Mathf.Min(Built.SizeMeters * 0.85f, 0.20f);
                        gate.transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, Built.SizeMeters * 0.35f, Mathf.Sin(angle) * radius);
                        gate.transform.localScale = new Vector3(Built.SizeMeters * 0.45f, 1f, Built.SizeMeters * 0.45f);
                        gate.transform.localRotation = Quaternion.Euler(90f, i * 90f, 0f);
                        _checkpoints.Add(gate.transform);
                    }
                    break;
            }
        }

        private void PlaceTarget(Transform t, int index)
        {
            // The index only selects one of three angles, 30, 150 or 270 degrees, since 120 ×
            // index wraps. Odd indices sit 0.3 × size higher. For example, index 4 gives 510
            // degrees, which is 150 degrees, at the raised height.
            var angle = (index * 120f + 30f) * Mathf.Deg2Rad;
            var radius = Mathf.Min(Built.SizeMeters * 1.4f, 0.22f);
            var height = Built.SizeMeters * 1.2f + (index % 2) * Built.SizeMeters * 0.3f;
            t.localPosition = new Vector3(Mathf.Cos(angle) * radius, height, Mathf.Sin(angle) * radius);
        }

        private void PlacePickup(GameObject pickup, int index)
        {
            var angle = index * 47f * Mathf.Deg2Rad;
            // Pickup i sits at i × 47 degrees, with radius size × 0.7, 0.95 or 1.2 by i mod 3,
            // capped at 0.20 m. Its height is 0.04 m plus size × 0.2 to 0.65 by i mod 4.
            var radius = Mathf.Min(Built.SizeMeters * (0.7f + (index % 3) * 0.25f), 0.20f);
            pickup.transform.localPosition = new Vector3(Mathf.Cos(angle) * radius, 0.04f + Built.SizeMeters * (0.2f + (index % 4) * 0.15f), Mathf.Sin(angle) * radius);
        }

        /// <summary>
        /// Ignored once the round has ended. On resume the status reads "IN PLAY" without the
        /// multiplier until the combo next changes.
        /// </summary>
        public void TogglePause()
        {
            if (IsWon || IsLost) return;
            IsPaused = !IsPaused;
            if (Hud != null) Hud.SetStatus(IsPaused ? "PAUSED  -  MENU TO RESUME" : "IN PLAY", IsPaused ? new Color(1f, 0.85f, 0.5f) : new Color(0.6f, 1f, 0.8f));
        }

        private void Update()
        {
            if (IsWon || IsLost)
            {
                // Back input is left alone here; any select input replays.
                if (Input != null && Input.BackDown) return;
                // Because of the back check above, a frame with both back and select does not
                // replay.
                if (Input != null && (Input.SelectDown || Input.PresetGesture > 0)) Restart();
                return;
            }

            if (!IsPlaying) return;

            // Pause freezes play; Menu resumes (see TogglePause).
            if (IsPaused) return;

            var dt = Time.deltaTime;
            // The clock runs before the prop check, so time still expires when there is no prop.
            TimeLeft -= dt;
            if (TimeLeft <= 0f)
            {
                Lose("TIME OUT");
                return;
            }

            if (Built.Prop == null) return;

            // Derived signals the objectives share.
            var propPositionNow = Built.Prop.position;
            var propRotationNow = Built.Prop.rotation;
            var angleDelta = Quaternion.Angle(_prevPropRotation, propRotationNow);
            // Blends 35% of the instant rate into the running value. For example, from 0, a 5
            // degree turn in 0.02 s (250 deg/s) reads 87.5 deg/s on that frame.
            _propAngularSpeed = Mathf.Lerp(_propAngularSpeed, angleDelta / Mathf.Max(0.0001f, dt), 0.35f);
            var handNear = float.MaxValue;
            var handSpeed = 0f;
            if (Input != null)
            {
                // Both hands are measured regardless of tracking, so an untracked hand's last tip
                // position still counts.
                handNear = Mathf.Min(handNear, Vector3.Distance(Input.Left.IndexTip, propPositionNow));
                handNear = Mathf.Min(handNear, Vector3.Distance(Input.Right.IndexTip, propPositionNow));
                // On a tie the right hand wins here, while ActiveHand picks the left on a tie.
                var activeHand = Vector3.Distance(Input.Left.IndexTip, propPositionNow) < Vector3.Distance(Input.Right.IndexTip, propPositionNow) ? Input.Left : Input.Right;
                handSpeed = activeHand.Velocity.magnitude;
            }
            _handNear = handNear;
            _handSpeed = handSpeed;
            if (_penaltyCooldown > 0f) _penaltyCooldown -= dt;

            // Escape detection: the prop leaving the board is sent home and penalized.
            if (propPositionNow.y < Built.Root.transform.position.y - 0.20f || Vector3.Distance(propPositionNow, Built.Root.transform.position) > 3.0f)
            {
                // The 1 s penalty cooldown keeps an escape that lasts several frames from charging
                // more than once per second.
                if (Grab != null) Grab.ReturnHome();
                Penalize("RESET");
            }

            // Exactly one evaluator runs per frame. An evaluator can call Lose through
            // IntegrateIntegrity.
            switch (Game.Objective)
            {
                case MiniGameObjective.Spin:
                    EvaluateSpin(dt);
                    break;
                case MiniGameObjective.Balance:
                    EvaluateBalance(dt);
                    break;
                case MiniGameObjective.Catch:
                    EvaluateCatch(dt);
                    break;
                case MiniGameObjective.Stir:
                    EvaluateStir(dt);
                    break;
                case MiniGameObjective.Aim:
                    EvaluateAim(dt);
                    break;
                case MiniGameObjective.Defend:
                    EvaluateDefend(dt);
                    break;
                case MiniGameObjective.Collect:
                    EvaluateCollect(dt);
                    break;
                case MiniGameObjective.Steady:
                    EvaluateSteady(dt);
                    break;
                case MiniGameObjective.Pour:
                    EvaluatePour(dt);
                    break;
                case MiniGameObjective.Race:
                    EvaluateRace(dt);
                    break;
            }

            // Updated after evaluation, so every evaluator sees the same previous pose for this
            // frame.
            _prevPropPosition = propPositionNow;
            _prevPropRotation = propRotationNow;

            // Skips the HUD refresh when an evaluator just lost the round, so its status text
            // stays.
            if (IsWon || IsLost) return;
            // The win is checked before the HUD block, so the final score still shows while the
            // status check below leaves the victory text alone.
            if (Score >= Target) Win();

            if (Hud != null)
            {
                Hud.SetScore(Score, Target);
                Hud.SetTimer(TimeLeft);
                if (!IsWon && !IsLost)
                {
                    var combo = ComboMultiplier();
                    // The status is rewritten only when the multiplier changes, not every frame.
                    if (combo != _lastCombo)
                    {
                        _lastCombo = combo;
                        Hud.SetStatus("IN PLAY  x" + combo, new Color(0.65f, 1f, 0.85f));
                    }
                }
            }
        }

        /// <summary>
        /// Consistent successes build a combo multiplier; a mistake pushes it back down.
        /// </summary>
        private int ComboMultiplier()
        {
            // For example, 0 to 9.9 s gives x1, 10 to 19.9 s gives x2, and 20 s or more gives x3.
            // After a penalty, 12 s drops to 6 s and back to x1.
            return Mathf.Clamp(1 + Mathf.FloorToInt(_positiveTime / 10f), 1, 3);
        }

        /// <summary>
        /// Central per-frame award so every objective shares one score rule, scaled by combo.
        /// </summary>
        private void Award(float rate, string hint)
        {
            var dt = Time.deltaTime;
            _positiveTime += dt;
            // Rate is points per second. For example, 3.2 at x2 over one second adds 6.4 points.
            Score += rate * dt * ComboMultiplier();
            if (Hud != null) Hud.SetHint(hint);
            // Award runs every successful frame, so this limits its buzz to one per 1.2 s.
            if (Time.time - _lastHaptic > 1.2f)
            {
                _lastHaptic = Time.time;
                Input?.Haptic(HandSide.Right, 0.12f, 0.03f);
            }
        }

        private void Bonus(float amount, string reason)
        {
            // The popup shows the same multiplied amount. For example, 12 at x3 adds 36 and shows
            // "+36".
            Score += amount * ComboMultiplier();
            if (Hud != null) Hud.SetHint(reason);
            AudioDirector.Instance?.Chime();
            Input?.Haptic(HandSide.Right, 0.35f, 0.06f);
            if (Built != null && Built.Prop != null)
            {
                // Pop the gain just above the prop.
                var popAt = Built.Prop.position + Vector3.up * (Built.SizeMeters * 0.7f);
                ScorePopup.Show(Built.Root.transform, popAt, "+" + Mathf.RoundToInt(amount * ComboMultiplier()), Game.Accent, 0.11f, 0.85f, 0.018f);
                SparkleBurst.Play(Built.Root.transform, Built.Prop.position, Game.Accent, 9, 0.1f, 0.45f, 0.004f);
            }
        }

        private void Penalize(string reason)
        {
            // While the cooldown runs, a repeat penalty changes nothing, including integrity.
            if (_penaltyCooldown > 0f) return;
            _penaltyCooldown = 1.0f;
            LastPenalty = reason;
            PenaltyCount++;
            // Removes 6 s of combo time without going below zero.
            _positiveTime = Mathf.Max(0f, _positiveTime - 6f);
            IntegrateIntegrity(-5f);
            if (Hud != null) Hud.SetHint(reason);
            AudioDirector.Instance?.Error();
            if (Built != null && Built.Prop != null)
            {
                SparkleBurst.Play(Built.Root.transform, Built.Prop.position, new Color(1f, 0.32f, 0.25f), 6, 0.07f, 0.32f, 0.0035f);
            }
        }

        /// <summary>
        /// Shared integrity change; reaching zero loses the game.
        /// </summary>
        private void IntegrateIntegrity(float delta)
        {
            // Clamped, so gains cannot push integrity above 100. Lose runs once, guarded by
            // !IsLost.
            Integrity = Mathf.Clamp(Integrity + delta, 0f, 100f);
            if (Integrity <= 0f && !IsLost) Lose("INTEGRITY LOST");
        }

        private void EvaluateSpin(float dt)
        {
            // Above 220 deg/s pays the full rate and 40 to 220 pays a trickle. Below 40 earns
            // nothing and drains the combo at real time.
            if (_propAngularSpeed > 220f)
            {
                Award(3.2f, $"SPIN {_propAngularSpeed:0} deg/s");
            }
            else if (_propAngularSpeed < 40f)
            {
                _positiveTime = Mathf.Max(0f, _positiveTime - dt);
            }
            else
            {
                Award(0.6f, "KEEP SPINNING");
            }
        }

        private void EvaluateBalance(float dt)
        {
            // Near the prop, reward it standing upright; taking your hand away
            // or letting it tip breaks the streak.
            if (_handNear > Mathf.Max(0.3f, Built.SizeMeters * 2.2f))
            {
                _positiveTime = Mathf.Max(0f, _positiveTime - dt);
                if (Hud != null) Hud.SetHint("BRING YOUR HAND CLOSE TO BALANCE");
                return;
            }

            // The absolute dot is the cosine of the tilt, so upside down also counts as upright.
            // Above 0.72 means within about 44 degrees, and below 0.38 means past about 68
            // degrees.
            var upright = Mathf.Abs(Vector3.Dot(Built.Prop.up, Vector3.up));
            if (upright > 0.72f)
            {
                Award(2.6f, $"BALANCED {upright * 100f:0}%");
            }
            else if (upright < 0.38f)
            {
                // The combo drains three times faster, and integrity falls 4 per second, so about
                // 25 s of tipping from full integrity loses the round.
                _positiveTime = Mathf.Max(0f, _positiveTime - dt * 3f);
                IntegrateIntegrity(-dt * 4f);
                if (Hud != null) Hud.SetHint("TIP RISK");
            }
            else
            {
                Award(0.4f, "CORRECT THE TILT");
            }
        }

        private void EvaluateCatch(float dt)
        {
            // Height above the start signals a fresh throw; grabbing it again
            // while it comes back down is the catch.
            var height = Built.Prop.position.y - Built.Root.transform.position.y;
            var held = Grab != null && Grab.IsHeld;
            // For example, with size 0.2, the prop counts as thrown above 0.17 m while not held,
            // and a grab below 0.18 m after that counts as a catch.
            var flying = height > Built.SizeMeters * 0.85f && !held;
            if (flying) _wasAirborne = true;

            // Requires a throw first, so just holding the prop low never scores.
            if (_wasAirborne && held && height < Built.SizeMeters * 0.9f)
            {
                Bonus(14f, "CLEAN CATCH");
                _wasAirborne = false;
            }
            else if (!flying && !held && Built.Prop.position.y < _homePosition.y + 0.01f && _wasAirborne)
            {
                // A thrown prop back down at its home height (where it rests on the board) without
                // being grabbed costs a penalty, and _wasAirborne is cleared so it is charged once
                // and a later pickup off the floor is no catch.
                _wasAirborne = false;
                Penalize("MISSED CATCH");
            }
            else if (Hud != null)
            {
                Hud.SetHint(held ? "THROW HIGH, THEN CATCH" : "GRAB AND TOSS");
            }
        }

        /// <summary>
        /// Picks the tracked hand nearest the prop, so the closest (or only) tracked
        /// hand drives the objective.
        /// </summary>
        private HandState ActiveHand()
        {
            // With no input service this returns a default HandState.
            if (Input == null) return default;
            var left = Input.Left;
            var right = Input.Right;
            // If neither hand is tracked, the right hand is returned.
            if (!left.IsTracked) return right;
            if (!right.IsTracked) return left;
            var propPosition = Built != null && Built.Prop != null ? Built.Prop.position : transform.position;
            return Vector3.Distance(left.IndexTip, propPosition) <= Vector3.Distance(right.IndexTip, propPosition) ? left : right;
        }

        private void EvaluateStir(float dt)
        {
            if (Input == null || Built.Prop == null) return;
            var tip = ActiveHand().IndexTip;
            var center = Built.Prop.position;

            // Stirring is angular travel: how far around the prop the hand has swept.
            // The hand has to stay near the rim and move quickly, so a tap in place
            // or a straight-line touch does not earn points.
            var towardProp = tip - center;
            // Flattened to the horizontal plane, so the hand's height does not change the radius
            // or angle.
            towardProp.y = 0f;
            var radius = towardProp.magnitude;
            // Angle around the prop's vertical axis, in radians, in the range -pi to pi.
            var angleRad = Mathf.Atan2(towardProp.z, towardProp.x);
            if (!_stirAngleInit)
            {
                _stirLastAngle = angleRad;
                _stirAngleInit = true;
            }

            // Sweep since last frame, in degrees.
            var sweepDeg = Mathf.DeltaAngle(_stirLastAngle * Mathf.Rad2Deg, angleRad * Mathf.Rad2Deg);
            // DeltaAngle wraps into -180 to 180, so crossing the +/-180 boundary reads as a small
            // step, not a 360 degree jump. The first frame after init yields zero sweep.
            _stirLastAngle = angleRad;
            var stirSpeed = Mathf.Abs(sweepDeg) / Mathf.Max(0.0001f, dt);

            // For example, with size 0.2 the fingertip must be 0.06 to 0.22 m from the prop's
            // axis.
            var onRim = radius > Built.SizeMeters * 0.3f && radius < Built.SizeMeters * 1.1f;
            // A 2 degree sweep in 0.02 s is 100 deg/s, which passes the 45 deg/s minimum in either
            // direction.
            var fastEnough = stirSpeed > 45f;

            if (onRim && fastEnough)
            {
                _stirAngle += Mathf.Abs(sweepDeg);
                Award(3.0f, $"STIR {stirSpeed:0} deg/s");
            }
            else
            {
                _positiveTime = Mathf.Max(0f, _positiveTime - dt);
                if (Hud != null) Hud.SetHint("TRACE THE RIM");
            }
        }

        private void EvaluateAim(float dt)
        {
            if (_targets.Count == 0 || Input == null) return;
            // The active hand's ray must stay on a target for 0.35 s before the
            // target counts, so sweeping the ray past the targets cannot chain
            // successes. Losing focus resets the lock clock.
            var ray = ActiveHand().PointerRay;
            Transform locked = null;
            // A dot above 0.96 puts the target within about 16 degrees of the ray; the closest one
            // wins.
            var best = 0.96f;
            for (var i = 0; i < _targets.Count; i++)
            {
                var toTarget = _targets[i].position - ray.origin;
                var dot = Vector3.Dot(ray.direction, toTarget.normalized);
                if (dot > best)
                {
                    best = dot;
                    locked = _targets[i];
                }
            }

            if (locked != null)
            {
                // The clock keeps running if the locked target switches between frames; only an
                // empty cone resets it.
                _aimLockTime += dt;
                if (Hud != null) Hud.SetHint($"LOCK {best * 100f:0}%");
                if (_aimLockTime > 0.35f)
                {
                    Bonus(12f, "TARGET LOCKED");
                    // Random.Range with ints excludes 100, and PlaceTarget reduces the index to
                    // one of three angles, so the target may land where it was.
                    PlaceTarget(locked, Random.Range(0, 100));
                    _aimLockTime = 0f;
                }
            }
            else
            {
                _aimLockTime = 0f;
                _positiveTime = Mathf.Max(0f, _positiveTime - dt * 0.5f);
                if (Hud != null) Hud.SetHint("POINT AT A GLOWING TARGET");
            }
        }

        private void EvaluateDefend(float dt)
        {
            _spawnTimer -= dt;
            if (_spawnTimer <= 0f)
            {
                // Spawns speed up as integrity drops. For example, integrity 50 gives a 1.85 s
                // interval, and 0 gives 1.3 s.
                _spawnTimer = Mathf.Lerp(2.4f, 1.3f, Mathf.Clamp01((100f - Integrity) / 100f));
                SpawnIncoming();
            }

            // Iterates backwards so RemoveAt does not skip the next drone.
            for (var i = _incoming.Count - 1; i >= 0; i--)
            {
                var drone = _incoming[i];
                if (drone == null)
                {
                    _incoming.RemoveAt(i);
                    continue;
                }

                var toTarget = Built.Prop.position - drone.transform.position;
                var distance = toTarget.magnitude;
                // Moves at 0.55 m/s and is capped at the remaining distance, so a drone never
                // overshoots the prop.
                drone.transform.position += toTarget.normalized * Mathf.Min(distance, 0.55f * dt);
                drone.transform.Rotate(Vector3.up, 180f * dt);

                // Contact radius is at least 0.09 m. A hand within max(0.12, 0.7 × size) of the
                // prop at that moment blocks the drone.
                if (distance < Mathf.Max(0.09f, Built.SizeMeters * 0.45f))
                {
                    if (_handNear < Mathf.Max(0.12f, Built.SizeMeters * 0.7f))
                    {
                        Bonus(10f, "BLOCKED");
                        AudioDirector.Instance?.Click();
                    }
                    else
                    {
                        // A hit costs 18, plus 5 more from Penalize unless its cooldown is
                        // running.
                        IntegrateIntegrity(-18f);
                        Penalize("HIT");
                    }
                    Destroy(drone);
                    _incoming.RemoveAt(i);
                }
            }

            if (Hud != null) Hud.SetHint($"DEFEND  integrity {Integrity:0}%");
        }

        private void SpawnIncoming()
        {
            var drone = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            drone.name = "Incoming";
            drone.transform.SetParent(Built.Root.transform, false);
            drone.transform.localScale = Vector3.one * Mathf.Max(0.012f, Built.SizeMeters * 0.07f);
            drone.GetComponent<Renderer>().material = MaterialLibrary.Glow(new Color(1f, 0.25f, 0.18f), 2.5f);
            var collider = drone.GetComponent<Collider>();
            if (collider != null) Destroy(collider);

            var angle = Random.Range(0f, Mathf.PI * 2f);
            var radius = Mathf.Min(Built.SizeMeters * 1.6f, 0.24f);
            drone.transform.position = Built.Root.transform.position + new Vector3(Mathf.Cos(angle) * radius, Built.SizeMeters * 0.8f, Mathf.Sin(angle) * radius);
            _incoming.Add(drone);
        }

        private void EvaluateCollect(float dt)
        {
            var collected = 0;
            for (var i = 0; i < _pickups.Count; i++)
            {
                var pickup = _pickups[i];
                // Hidden or destroyed pickups count as already collected.
                if (pickup == null || !pickup.activeSelf)
                {
                    collected++;
                    continue;
                }

                // Moving the prop over a pickup collects it.
                if (Vector3.Distance(pickup.transform.position, Built.Prop.position) < Mathf.Max(0.06f, Built.SizeMeters * 0.42f))
                {
                    // Deactivated rather than destroyed, so the same objects are reused for the
                    // next tray.
                    pickup.SetActive(false);
                    Bonus(9f, "COLLECTED");
                    collected++;
                }
            }

            // Once all eight are counted, the tray bonus is paid and every pickup reappears in its
            // original spot.
            if (collected >= _pickups.Count)
            {
                Bonus(20f, "TRAY CLEARED");
                for (var i = 0; i < _pickups.Count; i++)
                {
                    if (_pickups[i] == null) continue;
                    _pickups[i].SetActive(true);
                    PlacePickup(_pickups[i], i);
                }
            }
            else if (Hud != null)
            {
                Hud.SetHint($"ROLL OVER PICKUPS  {collected}/{_pickups.Count}");
            }
        }

        private void EvaluateSteady(float dt)
        {
            // Needs the nearer hand within max(0.2, 0.9 × size) of the prop and the active hand's
            // speed below 0.16.
            if (_handNear < Mathf.Max(0.2f, Built.SizeMeters * 0.9f) && _handSpeed < 0.16f)
            {
                Award(2.4f, "STEADY");
            }
            else
            {
                _positiveTime = Mathf.Max(0f, _positiveTime - dt * 0.8f);
                // The hint suggests moving closer only beyond 0.5 m; otherwise it asks for
                // stillness.
                if (Hud != null) Hud.SetHint(_handNear > 0.5f ? "BRING YOUR HAND CLOSER" : "HOLD STILL");
            }
        }

        private void EvaluatePour(float dt)
        {
            // Tilting the prop well off upright with a hand near it counts as pouring.
            var upright = Mathf.Abs(Vector3.Dot(Built.Prop.up, Vector3.up));
            // Below 0.55 means tilted more than about 57 degrees, in either direction. The nearer
            // hand must be within max(0.25, size).
            if (upright < 0.55f && _handNear < Mathf.Max(0.25f, Built.SizeMeters))
            {
                Award(2.8f, "POURING");
            }
            else
            {
                _positiveTime = Mathf.Max(0f, _positiveTime - dt * 0.5f);
                if (Hud != null) Hud.SetHint("TILT OVER THE BASIN");
            }
        }

        private void EvaluateRace(float dt)
        {
            if (_checkpoints.Count == 0) return;
            // The count wraps, so gates repeat in order 0, 1, 2, 3, 0, and so on.
            var current = _checkpoints[_raceCheckpoint % _checkpoints.Count];
            var toGate = Vector3.Distance(Built.Prop.position, current.position);
            // The pass radius scales with the board, so the resting prop stays outside every gate
            // (0.85 × size out) and neighbouring gates never overlap.
            if (toGate < Built.SizeMeters * 0.5f)
            {
                // The label keeps counting across laps. For example, the second lap's first gate
                // shows "CHECKPOINT 5".
                Bonus(12f, "CHECKPOINT " + (_raceCheckpoint + 1));
                _raceCheckpoint++;
                // Every fourth gate adds the lap bonus on the same frame as its checkpoint bonus.
                if (_raceCheckpoint % _checkpoints.Count == 0)
                {
                    Bonus(20f, "LAP COMPLETE");
                }
            }
            else if (Hud != null)
            {
                var dist = Vector3.Distance(Built.Prop.position, current.position);
                Hud.SetHint($"NEXT GATE {dist * 1000f:0} mm");
            }
        }

        private void Win()
        {
            // Clearing IsPlaying stops evaluation, and Update only waits for a replay input after
            // this.
            IsWon = true;
            IsPlaying = false;
            if (Hud != null)
            {
                Hud.SetStatus("VICTORY  -  PRESS A / PINCH TO REPLAY", new Color(0.5f, 1f, 0.7f));
                Hud.SetHint(Game.Title + " mastered");
            }
            AudioDirector.Instance?.Success();
            Input?.Haptic(HandSide.Right, 0.8f, 0.35f);
            Input?.Haptic(HandSide.Left, 0.8f, 0.35f);
            // Locks the prop so it cannot be grabbed until Restart.
            if (Grab != null) Grab.CanGrab = false;
            if (Built != null && Built.Prop != null)
            {
                var at = Built.Prop.position;
                SparkleBurst.Play(Built.Root.transform, at, new Color(0.4f, 1f, 0.75f), 28, 0.36f, 0.95f, 0.007f);
                SparkleBurst.Play(Built.Root.transform, at, Game.Accent, 20, 0.26f, 0.8f, 0.006f);
                ScorePopup.Show(Built.Root.transform, at + Vector3.up * 0.12f, "VICTORY", new Color(0.5f, 1f, 0.75f), 0.16f, 1.4f, 0.026f);
            }
        }

        private void Lose(string reason)
        {
            // Can be reached from the timer or from integrity reaching zero.
            IsLost = true;
            LoseReason = reason;
            IsPlaying = false;
            if (Hud != null)
            {
                Hud.SetStatus(reason + "  -  PRESS A / PINCH TO RETRY", new Color(1f, 0.5f, 0.45f));
                Hud.SetHint("Take a breath, then try again");
            }
            AudioDirector.Instance?.Error();
            if (Grab != null) Grab.CanGrab = false;
            if (Built != null && Built.Prop != null)
            {
                SparkleBurst.Play(Built.Root.transform, Built.Prop.position, new Color(1f, 0.32f, 0.25f), 12, 0.16f, 0.55f, 0.005f);
            }
        }

        /// <summary>
        /// Resets score, time, integrity, combo and objective progress, and clears the drones.
        /// Target, penalty count, spawn timer and pickup or target layout keep their current
        /// values.
        /// </summary>
        public void Restart()
        {
            Score = 0f;
            TimeLeft = 80f + 12f * Mathf.Clamp(Game.Difficulty, 1, 3);
            Integrity = 100f;
            _positiveTime = 0f;
            _raceCheckpoint = 0;
            _stirAngle = 0f;
            _stirAngleInit = false;
            _aimLockTime = 0f;
            _wasAirborne = false;
            _lastCombo = -1;
            IsWon = false;
            IsLost = false;
            IsPaused = false;
            IsPlaying = true;

            // Drones are destroyed explicitly because they are scene objects parented under the
            // game root.
            for (var i = _incoming.Count - 1; i >= 0; i--)
            {
                if (_incoming[i] != null) Destroy(_incoming[i]);
            }
            _incoming.Clear();

            if (Grab != null)
            {
                Grab.CanGrab = true;
                // Re-enables grabbing and sends the prop home, so the new round starts from the
                // Setup pose.
                Grab.ReturnHome();
            }
            if (Hud != null)
            {
                Hud.SetStatus("IN PLAY", new Color(0.65f, 1f, 0.85f));
                Hud.SetHint(Game.Instruction);
                Hud.SetScore(0f, Target);
                Hud.SetTimer(TimeLeft);
            }
        }

        private void OnDestroy()
        {
            // Leaves the prop ungrabbable once the session component is gone.
            if (Grab != null) Grab.CanGrab = false;
        }
    }
}
