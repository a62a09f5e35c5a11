/*
 * Runs the pearl-guarding game, where the player must close one hand into a cage before a
 * barracuda strike lands. Each frame the rig updates the palm frame from wrist and knuckle joints.
 * It then classifies the cage from five fingertip distances to the pearl against a per-finger fist
 * calibration, passes openness and wrist pitch to the sun charger, and checks the pearl for a
 * drop. A strike starts once none is active, its telegraph is over and the tide is 1 or more, and
 * its elapsed time counts up in milliseconds. Each frame ResolveStrike turns that time and the
 * cage state into integrity loss and score, which the rig copies into the pearl state as
 * differences, until it answers something other than Wait. A paused or lost session skips the
 * whole frame, so strikes and tide stand still.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    /// <summary>
    /// Barracuda strike state machine evaluating escape windows and defensive cage blocks.
    /// </summary>
    public class BarracudaDirector
    {
        public enum StrikeResult
        {
            Wait,
            Block,
            Bitten,
            GameOver
        }

        /// <summary>
        /// Counts down in milliseconds.
        /// </summary>
        private float _strikeTimer;
        private bool _isTelegraphing;

        public bool IsTelegraphing => _isTelegraphing;

        public void StartStrike(float durationMs)
        {
            _strikeTimer = durationMs;
            _isTelegraphing = true;
        }

        /// <summary>
        /// Takes deltaTime in seconds and subtracts it in milliseconds. Telegraphing ends when the
        /// count reaches zero.
        /// </summary>
        public void UpdateTimer(float deltaTime)
        {
            if (_strikeTimer > 0)
            {
                _strikeTimer -= deltaTime * 1000f;
                if (_strikeTimer <= 0)
                {
                    _isTelegraphing = false;
                }
            }
        }

        /// <summary>
        /// Early strikes (620 ms or less) score 150 for a closed cage if closure took 120 ms or
        /// less, otherwise 60. An open cage there returns Wait with no damage. From 620 to 740 ms a
        /// closed cage blocks for 60 points but loses 11 integrity, and an open one loses 22. Later
        /// strikes always lose 22.
        /// </summary>
        public StrikeResult ResolveStrike(float strikeTimeMs, bool cageClosed, float closureMs, ref int integrity, ref int score)
        {
            StrikeResult result;
            if (strikeTimeMs <= ClamPearlGuardConfig.StrikeTimeEarlyMs)
            {
                if (cageClosed)
                {
                    result = StrikeResult.Block;
                    score += closureMs <= ClamPearlGuardConfig.CageClosureTimeMsMax ? ClamPearlGuardConfig.ScoreFastBonusPoints : ClamPearlGuardConfig.ScoreNormalBlockPoints;
                }
                else
                {
                    result = StrikeResult.Wait;
                }
            }
            else if (strikeTimeMs <= ClamPearlGuardConfig.StrikeTimeLateMs)
            {
                if (cageClosed)
                {
                    integrity -= ClamPearlGuardConfig.DamageEarlyBlock;
                    score += ClamPearlGuardConfig.ScoreNormalBlockPoints;
                    result = StrikeResult.Block;
                }
                else
                {
                    integrity -= ClamPearlGuardConfig.DamageBitten;
                    result = StrikeResult.Bitten;
                }
            }
            else
            {
                integrity -= ClamPearlGuardConfig.DamageBitten;
                result = StrikeResult.Bitten;
            }

            // Integrity at zero or below is floored at 0 and returns GameOver in place of the
            // window's result. Example: 20 integrity bitten for 22 ends at 0.
            if (integrity <= 0)
            {
                integrity = Mathf.Max(0, integrity);
                return StrikeResult.GameOver;
            }

            return result;
        }
    }

    /// <summary>
    /// Defensive cage classification state machine evaluating fingertip curl relative to fist calibration.
    /// </summary>
    public class CageClassifier
    {
        /// <summary>
        /// Set once per closure cycle, so ClosureMs is recorded only the first time the cage
        /// closes.
        /// </summary>
        private bool _wasClosed;
        /// <summary>
        /// Zero means no start time recorded yet.
        /// </summary>
        private float _firstTipCrossTime;
        private float _closureMs;
        private bool _isCageClosed;
        /// <summary>
        /// Milliseconds the tips have stayed crossed. Closing needs 100 ms.
        /// </summary>
        private float _closedTimer;

        public bool IsCageClosed => _isCageClosed;
        public float ClosureMs => _closureMs;
        public bool WasClosed => _wasClosed;

        public void Evaluate(Vector3[] fingertipPositions, Vector3 palmCenter, float[] fistCalib, float timeNow, float deltaTime)
        {
            // Needs five tips and five calibration values. Otherwise the state is left unchanged.
            if (fingertipPositions == null || fingertipPositions.Length < 5 || fistCalib == null || fistCalib.Length < 5)
                return;

            float maxCurl = 0f;
            bool allTipsCrossed = true;
            bool anyTipOpened = false;

            for (int i = 0; i < 5; i++)
            {
                // Converts the distance to millimetres and scales it so that a tip at its
                // calibrated fist distance scores 35. Example: a 40 mm calibration and a tip 48 mm
                // from the palm give 42.
                float curl = (Vector3.Distance(fingertipPositions[i], palmCenter) * 1000f) * ClamPearlGuardConfig.CageCloseThresholdMm / fistCalib[i];
                if (curl > maxCurl) maxCurl = curl;

                // Tips count as crossed only when every curl is under 35, meaning each tip is
                // nearer the palm than its fist distance.
                if (curl >= ClamPearlGuardConfig.CageCloseThresholdMm) allTipsCrossed = false;
                if (curl <= ClamPearlGuardConfig.CageOpenThresholdMm) anyTipOpened = true;
            }

            // When every curl is over 42, the hand counts as open and the whole cycle resets. The
            // last ClosureMs is kept.
            if (!anyTipOpened)
            {
                _wasClosed = false;
                _isCageClosed = false;
                _firstTipCrossTime = 0f;
                _closedTimer = 0f;
                return;
            }

            if (allTipsCrossed)
            {
                if (_firstTipCrossTime == 0f)
                {
                    _firstTipCrossTime = timeNow;
                }

                // After 100 ms of crossed tips the cage closes. ClosureMs runs from the first
                // recorded time to the moment the hold completes.
                _closedTimer += deltaTime * 1000f;
                if (_closedTimer >= ClamPearlGuardConfig.CageClosureDebounceMs)
                {
                    if (!_wasClosed)
                    {
                        // Record closure time once per closure cycle
                        _closureMs = Mathf.Max(0f, (timeNow - _firstTipCrossTime) * 1000f);
                        _wasClosed = true;
                    }
                    _isCageClosed = true;
                }
            }
            else
            {
                // While the hand closes, the closure clock already starts once the loosest tip is
                // under 50, so ClosureMs covers the approach.
                if (!_isCageClosed && maxCurl < 50f && _firstTipCrossTime == 0f)
                {
                    _firstTipCrossTime = timeNow;
                }

                // Once the cage is closed, loosening some tips keeps it closed. Only a fully open
                // hand clears it.
                if (!_isCageClosed)
                {
                    _closedTimer = 0f;
                }
            }
        }

        /// <summary>
        /// Unlike the open-hand reset, this also clears ClosureMs.
        /// </summary>
        public void ResetState()
        {
            _wasClosed = false;
            _isCageClosed = false;
            _firstTipCrossTime = 0f;
            _closureMs = 0f;
            _closedTimer = 0f;
        }
    }

    /// <summary>
    /// Main Clam & Pearl Guard Rig Unity controller.
    /// </summary>
    public class ClamPearlGuardRig : MonoBehaviour
    {
        [SerializeField] private Transform pearlTransform;
        [SerializeField] private Transform wristTransform;
        [SerializeField] private Transform indexMcpTransform;
        [SerializeField] private Transform middleMcpTransform;
        [SerializeField] private Transform pinkyMcpTransform;
        /// <summary>
        /// Order must match fistCalibration, one entry per finger.
        /// </summary>
        [SerializeField] private Transform[] fingertipTransforms = new Transform[5];
        [SerializeField] private float[] fistCalibration = new float[5] { 35f, 35f, 35f, 35f, 35f };
        /// <summary>
        /// How long the barracuda telegraphs; the next strike waits for it to end.
        /// </summary>
        [SerializeField] private float strikeDurationMs = 800f;
        /// <summary>
        /// Binds the first of the builder's two ShellHalf parts; Start finds its twin.
        /// </summary>
        [SerializeField] private Transform shellHalf;
        private Transform _shellHalfB;
        private readonly Vector3[] _tips = new Vector3[5];
        private readonly float[] _curls = new float[5];

        private readonly PalmFrame _palmFrame = new PalmFrame();
        private readonly PearlRegistration _pearlReg = new PearlRegistration();
        private readonly CurlEstimator _curlEstimator = new CurlEstimator();
        private readonly CageClassifier _cageClassifier = new CageClassifier();
        private readonly SunCharger _sunCharger = new SunCharger();
        private readonly BarracudaDirector _barracudaDirector = new BarracudaDirector();
        private readonly PearlState _pearlState = new PearlState();
        private readonly ClamRenderer _clamRenderer = new ClamRenderer();
        private readonly TideDirector _tideDirector = new TideDirector();
        private readonly FeedbackDirector _feedbackDirector = new FeedbackDirector();
        private readonly SessionFSM _sessionFSM = new SessionFSM();

        public CageClassifier Cage => _cageClassifier;
        public SunCharger Sun => _sunCharger;
        public PearlState State => _pearlState;
        public SessionFSM Fsm => _sessionFSM;
        public ClamRenderer Renderer => _clamRenderer;

        private float _strikeElapsedMs = 0f;
        private bool _strikeActive = false;

        /// <summary>
        /// Resets the pearl, enters Playing and records the pearl's starting position when one is
        /// assigned.
        /// </summary>
        private void Start()
        {
            _pearlState.Reset();
            _sessionFSM.ChangeState(SessionFSM.State.Playing);
            if (pearlTransform != null)
            {
                _pearlReg.SetInitialPosition(pearlTransform.localPosition * 1000f);
            }
            // The hand proxies have no knuckles: the middle and pinky fingertips stand in for them.
            if (fingertipTransforms != null && fingertipTransforms.Length == 5)
            {
                if (middleMcpTransform == null) middleMcpTransform = fingertipTransforms[2];
                if (pinkyMcpTransform == null) pinkyMcpTransform = fingertipTransforms[4];
            }
            if (shellHalf != null)
                for (int i = 0; i < shellHalf.parent.childCount; i++)
                    if (shellHalf.parent.GetChild(i).name == shellHalf.name && shellHalf.parent.GetChild(i) != shellHalf) _shellHalfB = shellHalf.parent.GetChild(i);
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            if (_sessionFSM.CurrentState == SessionFSM.State.Paused || _sessionFSM.CurrentState == SessionFSM.State.GameOver)
            {
                return;
            }

            // The palm frame only updates when all four joints are assigned.
            if (wristTransform != null && indexMcpTransform != null && middleMcpTransform != null && pinkyMcpTransform != null)
            {
                _palmFrame.UpdatePalm(
                    wristTransform.position,
                    indexMcpTransform.position,
                    middleMcpTransform.position,
                    pinkyMcpTransform.position,
                    1.0f,
                    dt
                );
            }

            if (fingertipTransforms != null && fingertipTransforms.Length == 5 && fingertipTransforms[0] != null && pearlTransform != null)
            {
                // The rigid hand proxies keep their tips at a fixed distance from the palm, so the
                // cage closes around the pearl: each tip's distance to its centre against the fist
                // calibration, and the same ratio, from 35 (fist) to 42 (open), as a curl angle.
                for (int i = 0; i < 5; i++)
                {
                    _tips[i] = fingertipTransforms[i].position;
                    float curl = Vector3.Distance(_tips[i], pearlTransform.position) * 1000f * 35f / fistCalibration[i];
                    _curls[i] = Mathf.Lerp(120f, 20f, (curl - 35f) / 7f);
                }
                _cageClassifier.Evaluate(_tips, pearlTransform.position, fistCalibration, Time.time, dt);
                _curlEstimator.UpdateCurls(_curls);
            }

            // A closed cage forces openness to 0.
            float openness = _cageClassifier.IsCageClosed ? 0f : _curlEstimator.Openness;
            // Turns the Euler x angle from [0, 360) into a signed value. Example: 350 becomes -10.
            float wristPitch = _palmFrame.PalmRotation.eulerAngles.x > 180 ? _palmFrame.PalmRotation.eulerAngles.x - 360 : _palmFrame.PalmRotation.eulerAngles.x;
            _sunCharger.UpdateCharge(openness, wristPitch, dt);
            _pearlState.AddCharge(_sunCharger.Charge - _pearlState.Charge);
            _pearlState.SetShield(_sunCharger.Bloom);

            // After a drop this check is skipped, so the session change and the cue happen only
            // once.
            if (pearlTransform != null && !_pearlReg.IsDropped)
            {
                _pearlReg.CheckShiftAndDrop(pearlTransform.localPosition * 1000f, dt);
                if (_pearlReg.IsDropped)
                {
                    _sessionFSM.ChangeState(SessionFSM.State.Resume);
                    _feedbackDirector.PlayCue("pearl_drop");
                }
            }

            // A new strike starts once the last one is resolved and its telegraph is over, while the
            // tide stays at 1 or more.
            _barracudaDirector.UpdateTimer(dt);
            if (!_strikeActive && !_barracudaDirector.IsTelegraphing && _tideDirector.CurrentTide >= 1)
            {
                _barracudaDirector.StartStrike(strikeDurationMs);
                _strikeActive = true;
                _strikeElapsedMs = 0f;
            }

            if (_strikeActive)
            {
                _strikeElapsedMs += dt * 1000f;
                // The values go into locals because ResolveStrike takes them by ref, and only the
                // differences are applied. Example: integrity 100 and a late bite give 78, so
                // TakeDamage(22) is called. Wait (an open cage inside the early window) resolves
                // nothing, and the strike is asked again next frame.
                int integ = _pearlState.Integrity;
                int sc = _pearlState.Score;
                var result = _barracudaDirector.ResolveStrike(_strikeElapsedMs, _cageClassifier.IsCageClosed, _cageClassifier.ClosureMs, ref integ, ref sc);
                if (result != BarracudaDirector.StrikeResult.Wait)
                {
                    _pearlState.AddScore(sc - _pearlState.Score);
                    if (integ < _pearlState.Integrity)
                    {
                        _pearlState.TakeDamage(_pearlState.Integrity - integ);
                        _feedbackDirector.SetDucking(0.4f);
                    }
                    if (result == BarracudaDirector.StrikeResult.GameOver)
                    {
                        _sessionFSM.ChangeState(SessionFSM.State.GameOver);
                    }
                    // Clearing the flag lets the next strike start once the telegraph is over.
                    _strikeActive = false;
                    _tideDirector.AdvanceTide();
                }
            }

            // Receives the same openness as the sun charger, so a closed cage shows as a fully
            // closed shell.
            _clamRenderer.UpdateShell(openness, dt);
            if (shellHalf != null) shellHalf.localRotation = Quaternion.Euler(0f, 0f, -_clamRenderer.ShellAngle);
            if (_shellHalfB != null) _shellHalfB.localRotation = Quaternion.Euler(0f, 0f, _clamRenderer.ShellAngle);
            _clamRenderer.SetOcclusion(_palmFrame.IsDropped);
            _tideDirector.UpdateTide(dt);
        }
    }
}
